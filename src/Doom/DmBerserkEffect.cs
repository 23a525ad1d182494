/*
 * Berserk starts on the owning client when it is alive, off cooldown, and its health is above zero
 * but under a configured fraction of max health. Rage sets the cooldown and then starts the rage
 * through DmBerserkSet, called locally and sent to the other clients by RPC. That method sets
 * activeUntil on every machine and shows the aura and fists. While Active, Brawl runs each frame
 * and either punches every enemy in reach or lunges through DmDasher at the nearest enemy with a
 * clear line. Calm undoes what the start added, and ResetAll also clears the cooldown.
 */
using System;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Doom
{
    /// <summary>
    /// Berserk. Below a health threshold the player rages for a few seconds, punching every enemy
    /// in reach and lunging at the nearest one otherwise. The cooldown always outlasts the rage
    /// so it cannot be turned back on at once.
    /// </summary>
    public class DmBerserkEffect : Technique
    {
        /// <summary>
        /// One tag keys the lunge dash, the aura and a log entry, so Calm can stop exactly the dash
        /// and aura that this effect started.
        /// </summary>
        const string DashTag = "berserk";

        /// <summary>
        /// Game time at which rage may trigger again; zero means ready now. Rage and DmBerserkSet
        /// can both push it later.
        /// </summary>
        internal float readyAt;
        /// <summary>
        /// Only DmBerserkSet writes a start value here, so the owner's own rage also passes through
        /// that RPC body.
        /// </summary>
        float activeUntil;
        float punchTimer;
        float lungeReadyAt;
        /// <summary>
        /// Flips between 0 and 1 on each punch so the two fists take turns.
        /// </summary>
        int side;

        internal bool Active => Time.time < activeUntil;

        internal static int CopyCount(Player p) { return Copies.Capped<DmBerserkEffect>(p, DmCfg.BsMaxCopies.Value); }

        internal static float Duration(Player p)
        {
            // Example: base 3s, 0.5s per copy, 3 copies gives 3 + 0.5 × 2 = 4s. The result is
            // clamped to 0.5 to 6 seconds, and a negative per-copy value counts as zero.
            return Mathf.Clamp(DmCfg.BsDuration.Value + Mathf.Max(0f, DmCfg.BsDurationPerCopy.Value) * (CopyCount(p) - 1), 0.5f, 6f);
        }

        protected override void Awake()
        {
            base.Awake();
            DmRegistry<DmBerserkEffect>.All.Add(this);
        }

        internal static void ResetAll()
        {
            // Unlike OnDisable and OnDestroy, this also zeroes readyAt, so every berserk can
            // trigger again at once.
            DmRegistry<DmBerserkEffect>.ForEach(b => b.Calm(true));
        }

        void Update()
        {
            // Only the owner decides to rage or punch. Other clients learn of it only through the
            // two RPCs below.
            if (!IsLocal || data == null) return;
            try
            {
                if (!Active)
                {
                    // Example: BsHealthBelow 0.35 and max 100 gives a threshold of 35, so 30 HP
                    // triggers. Max health is floored at 1, and zero or negative health never
                    // triggers.
                    if (Alive && Time.time >= readyAt && data.health > 0f
                        && data.health < Mathf.Clamp01(DmCfg.BsHealthBelow.Value) * Mathf.Max(1f, data.maxHealth))
                        Rage();
                    return;
                }
                // A dead owner stops brawling, but activeUntil is left to run out on its own.
                if (!Alive) return;
                Brawl(Time.deltaTime);
            }
            catch (Exception ex) { DmLog.Warn("Berserk", ex); }
        }

        void Rage()
        {
            float s = Duration(player);
            // The cooldown is at least the duration plus 0.5s. With a 4s rage and a 2s configured
            // cooldown, readyAt is now + 4.5, so the rage cannot restart while it runs.
            readyAt = Time.time + Mathf.Max(s + 0.5f, DmCfg.BsCooldown.Value);

            DmBerserkSet(player.playerID, s);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DmBerserkEffect), nameof(DmBerserkSet), player.playerID, s);

            DmLog.Once(DashTag, $"Berserk started ({s:0.#}s) at {data.health:0}/{data.maxHealth:0} HP.");
        }

        void Brawl(float dt)
        {
            if (PlayerManager.instance == null) return;

            punchTimer -= dt;
            if (punchTimer > 0f) return;

            Vector2 from = transform.position;
            float myRadius = Players.Radius(player);
            float reach = Mathf.Max(0.2f, DmCfg.BsReach.Value);

            Player nearest = null;
            // Starts at the lunge range, floored at 1, so only enemies closer than that can become
            // the lunge target.
            float nearestDist = Mathf.Max(1f, DmCfg.BsLungeRange.Value);
            bool hit = false;

            foreach (Player e in PlayerManager.instance.players)
            {
                if (!DmAim.IsEnemy(player, e)) continue;
                Vector2 d = (Vector2)e.transform.position - from;
                float dist = d.magnitude;

                // Reach is measured between body edges: both radii plus the reach value.
                if (dist <= myRadius + Players.Radius(e) + reach)
                {
                    // When the bodies nearly overlap, the offset gives no usable direction, so the
                    // owner's aim is used.
                    Punch(e, dist > 0.05f ? d / dist : AimOwner());
                    hit = true;
                    // An enemy in punch reach is never chosen as the lunge target.
                    continue;
                }

                if (dist < nearestDist && DmAim.Clear(from, e.transform.position)) { nearest = e; nearestDist = dist; }
            }

            // One pass punches every enemy in reach, then waits the punch interval, at least 0.1s,
            // before checking again.
            if (hit) { punchTimer = Mathf.Max(0.1f, DmCfg.BsPunchInterval.Value); return; }

            // With nothing hit, reach is checked again every 0.05s.
            punchTimer = 0.05f;
            // A lunge needs a target, 0.6s since the last lunge, and no dash already in progress.
            if (nearest == null || Time.time < lungeReadyAt || DmDasher.IsDashing(player)) return;

            lungeReadyAt = Time.time + 0.6f;
            // Arrive is both radii plus 60% of the reach. This is inside the punch distance
            // checked above, so a finished lunge leaves the target punchable.
            DmDasher.Begin(player, new DmDasher.Spec
            {
                Target = nearest,
                Speed = 42f,
                Distance = nearestDist,
                MaxTime = 0.3f,
                Arrive = myRadius + Players.Radius(nearest) + reach * 0.6f,
                Keep = 0.2f,
                Owner = DashTag
            });
        }

        void Punch(Player e, Vector2 dir)
        {
            // Example: 20 base damage, scale 1, 0.25 per copy and 2 copies gives 20 × 1.25 = 25.
            float dmg = Mathf.Max(0f, DmCfg.BsPunchDamage.Value) * DmAim.Scale(player)
                * (1f + Mathf.Max(0f, DmCfg.BsDamagePerCopy.Value) * (CopyCount(player) - 1));

            DmNet.Hit(e, player, dir, dmg);
            // A blocking target still takes the hit call but is not launched. The 0.35 upward bias
            // is added before normalizing.
            if (!DmNet.Blocking(e))
                DmNet.Launch(e, (dir + Vector2.up * 0.35f).normalized * Mathf.Max(0f, DmCfg.BsLaunch.Value), 0.4f);

            side = 1 - side;
            DmBerserkPunch(player.playerID, e.playerID, side);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DmBerserkEffect), nameof(DmBerserkPunch), player.playerID, e.playerID, side);

            DmLog.Once("punch", $"Berserk punch hit player {e.playerID} for {dmg:0}.");
        }

        void Calm(bool clearCooldown)
        {
            // With clearCooldown false, as from OnDisable and OnDestroy, the cooldown stays in
            // force.
            activeUntil = 0f;
            if (clearCooldown) readyAt = 0f;
            if (player == null) return;

            DmState.SetBerserk(player.playerID, 0f);
            DmDasher.Stop(player, DashTag);
            DmAura.Hide(player, DashTag);

            var fx = GetComponent<DmFistsFx>();
            if (fx != null) Destroy(fx);
        }

        void OnDisable() { Calm(false); }
        void OnDestroy() { Calm(false); DmRegistry<DmBerserkEffect>.All.Remove(this); }

        [UnboundRPC]
        public static void DmBerserkSet(int playerID, float seconds)
        {
            // Runs on every client, the owner included, so all of them keep the same state and
            // visuals.
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead) return;

            var fx = p.GetComponent<DmBerserkEffect>();
            if (fx != null)
            {
                // Max keeps a cooldown already set by Rage from being shortened.
                fx.activeUntil = Time.time + seconds;
                fx.readyAt = Mathf.Max(fx.readyAt, Time.time + Mathf.Max(seconds + 0.5f, DmCfg.BsCooldown.Value));
            }
            DmState.SetBerserk(playerID, seconds);
            DmAura.Show(p, DashTag, DmColors.Blood, seconds, 3f, null);

            // Reuses a fists component if one exists; Refresh only extends its lifetime.
            var f = p.GetComponent<DmFistsFx>() ?? p.gameObject.AddComponent<DmFistsFx>();
            f.Refresh(seconds);

            Sfx.Play("dm_berserk", 1f, 1f);
            Vector2 at = p.transform.position;
            Fx.Flash(at, 4f, DmColors.A(DmColors.Blood, 0.85f), 0.25f);
            Fx.Ring(at, 0.4f, 4.5f, DmColors.Blood, 0.35f);
            Fx.Shake(Vector2.up * 1.5f);
        }

        [UnboundRPC]
        public static void DmBerserkPunch(int playerID, int targetID, int side)
        {
            Player p = Players.ById(playerID);
            Player t = Players.ById(targetID);
            if (p == null || t == null) return;

            var f = p.GetComponent<DmFistsFx>();
            // The fists may be missing on this client; the punch sound and sparks still play.
            if (f != null) f.Punch(t.transform.position, side);

            Vector2 at = t.transform.position;
            Vector2 d = (at - (Vector2)p.transform.position).normalized;

            Sfx.Play("dm_punch", 0.9f, UnityEngine.Random.Range(0.9f, 1.1f));
            Fx.Flash(at, 2.2f, DmColors.A(DmColors.Hot, 0.9f), 0.12f);
            Fx.Sparks(at, d, 120f, 12, 6f, 16f, DmColors.Blood, 0.3f, 0.14f);
            Fx.Shake(d * 1.2f);
        }
    }
}
