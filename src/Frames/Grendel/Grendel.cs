/*
 * Two Grendel abilities that share one pattern: the caster runs an effect locally, then sends the
 * same static RPC to the other clients, so visuals play everywhere. GdRegurgitate either spits out
 * the player held in the belly and splashes them after a delay, or lobs a gravity glob, spending a
 * morsel for a stronger one. GdPulverize sets a roll deadline on every client through GdBallOn and
 * registers Tick as a velocity override that steers, bounces and flags hard landings. Its Update
 * then runs rams, the pending slam and healing on the owner only, and LateUpdate draws the ball.
 * EndLocal undoes the roll and is reached from expiry, OnDisable, OnDestroy and StopAll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Frames.Grendel
{
    // ===== Regurgitate ====================================================================
    // With a foe in the belly: spit it out, and a bile splash follows where it lands.
    // Empty: lob a bile glob on a curve that splashes on walls and players; if Grendel has
    // a morsel stored, one is spent for a stronger glob.

    public class GdRegurgitate : FrAbility
    {
        /// <summary>
        /// Sits in the double slot, with its cooldown read from config on each query.
        /// </summary>
        internal override FrSlot Slot { get { return FrSlot.Double; } }
        protected override float Cooldown { get { return GdCfg.RgCooldown.Value; } }
        internal override Color PipColor { get { return GdColors.Toxin; } }

        /// <summary>
        /// Both paths return true; no branch reports a failed cast.
        /// </summary>
        protected override bool Cast()
        {
            // If no GdGrendel is found, the belly branch is skipped even when a victim exists, and
            // the glob uses the plain multiplier.
            GdGrendel grendel = GdGrendel.Of(player);
            Vector2 aim = Aim;

            var victim = GdBelly.VictimOf(player);
            if (grendel != null && victim != null)
            {
                // priority: spit out the player in the belly
                grendel.Spit(victim, aim, Mathf.Max(0f, GdCfg.RgExpel.Value));
                // An expelled victim is splashed with multiplier 1, independent of RgEmpty and
                // RgBonus.
                StartCoroutine(SplashLater(victim, 1f));
                FrLog.Once("GRENDEL", "expel",
                    "Regurgitate: a swallowed foe was expelled as the bile.");
                return true;
            }

            // Negative config values clamp to 0; with RgBonus 0.5, a stored morsel gives mult 1.5
            // whatever RgEmpty is.
            float mult = Mathf.Max(0f, GdCfg.RgEmpty.Value);   // Empty: a plain glob...
            if (grendel != null && grendel.morsels > 0)        // ...or a stronger one that spends a morsel
            { grendel.SetMorsels(grendel.morsels - 1); mult = 1f + Mathf.Max(0f, GdCfg.RgBonus.Value); }

            // The glob starts 0.8 units along the aim from the caster rather than at its centre.
            Vector2 origin = Technique.Ahead(transform.position, aim, 0.8f);
            // The same id goes to every client so that all copies of the projectile share it.
            int id = FrProj.NewId(player);
            GdGlob(player.playerID, id, origin.x, origin.y, aim.x, aim.y, mult);
            // Remote clients receive the identical arguments, including mult, so every copy has
            // the same speed, size and splash strength.
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GdRegurgitate), nameof(GdGlob),
                    player.playerID, id, origin.x, origin.y, aim.x, aim.y, mult);
            FrLog.Once("GRENDEL", "glob", "Regurgitate: a bile glob.");
            return true;
        }

        IEnumerator SplashLater(Player v, float mult)
        {
            // The victim can die or be deactivated during the 0.35 s wait, so both are checked
            // before splashing at its position.
            yield return new WaitForSeconds(0.35f);
            if (v != null && v.gameObject.activeInHierarchy)
                OwnerSplash(player, v.transform.position, mult);
        }

        /// <summary>
        /// Plays the splash visuals everywhere, then hits each enemy whose body overlaps the
        /// radius; slow, vulnerability and poison are applied only when FrNet.Damage succeeds.
        /// </summary>
        internal static void OwnerSplash(Player owner, Vector2 at, float mult)
        {
            // A null owner means there is no one to credit, so nothing happens, not even the
            // visuals.
            if (owner == null) return;
            GdSplashFx(at.x, at.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(GdRegurgitate), nameof(GdSplashFx), at.x, at.y);

            // The radius never goes below 0.5, so a config of 0.2 still splashes 0.5 units wide.
            float radius = Mathf.Max(0.5f, GdCfg.RgRadius.Value);
            float gunScale = FrNet.GunScale(owner);
            foreach (var foe in FrAim.Enemies(owner))
            {
                Vector2 to = (Vector2)foe.transform.position - at;
                // The test is edge to edge: a foe 1.4 units away with body radius 0.5 is hit by a
                // radius of 1.
                if (to.magnitude > radius + Players.Radius(foe)) continue;
                // A refused hit skips every status below.
                if (!FrNet.Damage(foe, owner, to, Mathf.Max(0f, GdCfg.RgDamage.Value) * gunScale * mult))
                    continue;
                // Slow strength is clamped to 0–1 for 2 s, and vulnerability to 0–2 for 3 s.
                FrStatus.Apply(foe, FrStatus.Slow, Mathf.Clamp01(GdCfg.RgSlow.Value), 2f);
                FrStatus.Apply(foe, FrStatus.Vuln, Mathf.Clamp(GdCfg.RgStrip.Value, 0f, 2f), 3f);
                // The poison scales with gun damage but not with mult, so morsels and expels do
                // not change it.
                FrNet.Dot(foe, owner, Mathf.Max(0f, GdCfg.RgToxin.Value) * gunScale, 2f, GdColors.Toxin);
            }
        }

        [UnboundRPC]
        public static void GdGlob(int playerID, int id, float x, float y, float dx, float dy, float mult)
        {
            // An unknown player id drops the RPC on this client.
            Player owner = Players.ById(playerID);
            if (owner == null) return;
            // Normalising makes the speed independent of the aim's length; a zero aim stays zero,
            // leaving only the upward kick of 3.
            Vector2 dir = new Vector2(dx, dy).normalized;
            // Speed is at least 5; the size grows with mult, from 0.6 at mult 0 to 0.85 at mult 1.
            FrProj p = FrProj.Spawn(id, owner, new Vector2(x, y),
                dir * Mathf.Max(5f, GdCfg.RgSpeed.Value) + Vector2.up * 3f,
                FrFx.Get("gd_bile", Visuals.GlowSprite),
                0.6f + 0.25f * mult, Color.white, GdColors.Toxin.A(0.45f));
            // Gravity 30 on top of the upward kick gives the lobbed curve, and Life caps the
            // flight at 2.2 s.
            p.Gravity = 30f;
            p.Radius = 0.45f;
            p.Life = 2.2f;
            p.Trail = GdColors.Bile.A(0.85f);
            // Only the owner's copy splashes on walls, and it splashes 0.3 units off the surface
            // along its normal.
            p.OnWall = (q, at, nrm) => { if (q.OwnerCopy) OwnerSplash(q.Owner, at + nrm * 0.3f, mult); };
            p.OnPlayer = (q, victim) => OwnerSplash(q.Owner, victim.transform.position, mult);
            Sfx.Play("fr_gd_spit", 0.8f, 1.1f);
        }

        [UnboundRPC]
        public static void GdSplashFx(float x, float y)
        {
            // Cosmetic only, with no damage, so every client runs it.
            Vector2 at = new Vector2(x, y);
            float radius = Mathf.Max(0.5f, GdCfg.RgRadius.Value);
            Fx.Ring(at, 0.3f, radius * 2f, GdColors.Toxin.A(0.85f), 0.3f);
            Fx.Flash(at, radius * 1.4f, GdColors.Bile.A(0.6f), 0.2f);
            Fx.Sparks(at, Vector2.up, 200f, 18, 4f, 12f, GdColors.Bile, 0.45f, 0.15f);
            // Six drifting blobs alternate between toxin and olive colours.
            for (int i = 0; i < 6; i++)
                Fx.Drift(Visuals.GlowSprite,
                    at + UnityEngine.Random.insideUnitCircle * radius * 0.6f,
                    UnityEngine.Random.insideUnitCircle * 2f + Vector2.up,
                    UnityEngine.Random.Range(0.6f, 1.2f),
                    (i % 2 == 0 ? GdColors.Toxin : GdColors.Olive).A(0.55f), 0.9f, 0f, 14);
            Sfx.Play("fr_gd_splash", 0.85f, 1f);
        }
    }

    // ===== Pulverize ======================================================================
    // Ult: curl into a ball and roll for the duration (left/right steers, unarmed meanwhile).
    // Ramming a foe damages, weakens and launches it while the ball bounces back; landing
    // from a hard fall slams the ground around you (damage scaled by fall speed).
    // Rolling fast heals over time.

    public class GdPulverize : FrAbility
    {
        /// <summary>
        /// Compared against Time.time; GdBallOn sets it on every client, so Rolling is true on
        /// remote copies as well.
        /// </summary>
        internal float until;          // Time.time the roll ends; 0 = not rolling
        /// <summary>
        /// Tick stores the vertical speed after its own changes, so a bounce it has just applied
        /// counts as the previous speed on the next step.
        /// </summary>
        private float prevVy;          // vertical speed last frame (slam detection)
        private float healAcc;
        /// <summary>
        /// Maps a foe's playerID to the earliest Time.time it can be rammed again.
        /// </summary>
        private readonly Dictionary<int, float> nextRam = new Dictionary<int, float>();
        /// <summary>
        /// Tick sets this during the physics step; Update on the owner consumes it, together with
        /// slamSpeed.
        /// </summary>
        private bool slamPending;
        private float slamSpeed;

        internal override FrSlot Slot { get { return FrSlot.Ult; } }
        /// <summary>
        /// The cooldown covers the roll plus the rest period, e.g. 4 s roll + 6 s = 10 s after the
        /// cast.
        /// </summary>
        protected override float Cooldown { get { return GdCfg.PvSeconds.Value + GdCfg.PvCooldown.Value; } }
        internal override Color PipColor { get { return GdColors.Flesh; } }

        private SpriteRenderer ball, glow;
        private float lastX;           // x position last frame, drives the roll angle
        private float roll;            // ball rotation, rolling angle

        internal bool Rolling { get { return Time.time < until; } }

        /// <summary>
        /// Registration lets StopAll reach every live instance; OnDestroy removes it again.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            FrRegistry<GdPulverize>.All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            FrRegistry<GdPulverize>.All.Remove(this);
            EndLocal();
            if (ball != null) Destroy(ball.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }

        /// <summary>
        /// Ends the roll on every registered instance through EndLocal.
        /// </summary>
        internal static void StopAll()
        {
            FrRegistry<GdPulverize>.ForEach(g => g.EndLocal());
        }

        protected override bool Cast()
        {
            // The duration is clamped, e.g. a config of 20 gives an 8 s roll.
            float seconds = Mathf.Clamp(GdCfg.PvSeconds.Value, 0.5f, 8f);
            GdBallOn(player.playerID, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GdPulverize), nameof(GdBallOn),
                    player.playerID, seconds);

            // Jam is applied for the same clamped duration as the roll.
            FrStatus.Apply(player, FrStatus.Jam, 1f, seconds);
            // Tick is keyed by this player's velocity component and removes itself once the roll
            // ends.
            if (data.playerVel != null) FrMove.Movers[data.playerVel] = Tick;
            FrRunner.Ensure();
            // Clearing the ram timers and prevVy keeps a previous roll from delaying hits or
            // faking a landing.
            nextRam.Clear();
            prevVy = 0f;
            FrLog.Once("GRENDEL", "pulverize",
                string.Format("Pulverize: ball form for {0:0.0}s.", seconds));
            return true;
        }

        [UnboundRPC]
        public static void GdBallOn(int playerID, float seconds)
        {
            Player p = Players.ById(playerID);
            // Players without this component ignore the RPC.
            GdPulverize g = p != null ? p.GetComponent<GdPulverize>() : null;
            if (g == null) return;
            g.until = Time.time + seconds;
            FrHide.Set(p, "ball", true, true);
            // Resetting lastX keeps LateUpdate's first roll step from jumping by the distance
            // moved since the last roll.
            g.lastX = p.transform.position.x;
            Fx.Flash(p.transform.position, 2.4f, GdColors.Bile.A(0.7f), 0.15f);
            Sfx.Play("fr_gd_curl", 0.9f, 1f);
        }

        private void EndLocal()
        {
            // EndLocal can run many times; the closing sparks play only when a roll was actually
            // set.
            bool was = until > 0f;
            until = 0f;
            if (player == null) return;
            FrHide.Set(player, "ball", false, true);
            Func<PlayerVelocity, bool> mover;
            // The mover is removed only if it is this instance's Tick; delegates from the same
            // method and instance compare equal, so any other mover on the same component stays.
            if (data != null && data.playerVel != null && FrMove.Movers.TryGetValue(data.playerVel, out mover)
                && mover == (Func<PlayerVelocity, bool>)Tick)
                FrMove.Movers.Remove(data.playerVel);
            if (ball != null) ball.enabled = false;
            if (glow != null) glow.enabled = false;
            if (was && player.gameObject.activeInHierarchy)
                Fx.Sparks(transform.position, Vector2.up, 360f, 12, 3f, 9f, GdColors.Bile, 0.35f, 0.13f);
        }

        // ----- roller: absolute-velocity override, steering + bounce -----

        private bool Tick(PlayerVelocity pv)
        {
            // The override drops itself as soon as the roll has expired or the player is dead.
            if (!Rolling || data == null || data.dead)
            {
                FrMove.Movers.Remove(pv);
                return false;
            }

            Vector2 velocity = (Vector2)FrNet.VelocityField.GetValue(pv);
            float dt = Time.fixedDeltaTime;
            // only input.direction.x steers, capped and approached over time
            float steer = data.input != null ? data.input.direction.x : 0f;
            // With PvSpeed 10, PvAccel 40 and a 0.02 s step, x velocity moves at most 0.8 per step
            // toward ±10, and it drifts toward 0 with no input.
            velocity.x = Mathf.MoveTowards(velocity.x, steer * Mathf.Max(2f, GdCfg.PvSpeed.Value),
                Mathf.Max(5f, GdCfg.PvAccel.Value) * dt);

            // landing from a fall bounces back up, and a hard drop is a ground slam
            if (data.isGrounded && prevVy < -12f)
            {
                // A fall at -20 with PvBounce 0.5 rebounds at 10; since -20 is below -18, a slam
                // is also queued at speed 20, while falls between -12 and -18 only bounce.
                velocity.y = -prevVy * Mathf.Clamp01(GdCfg.PvBounce.Value);
                if (prevVy < -18f) { slamPending = true; slamSpeed = -prevVy; }
            }
            prevVy = velocity.y;
            FrNet.VelocityField.SetValue(pv, velocity);
            return false;
        }

        // ----- the damage half: OWNER instance only -----

        private void Update()
        {
            // Expiry is checked on every client so that the ball ends everywhere, but rams, the
            // slam and healing run only on the owner.
            if (until <= 0f) return;
            if (!Rolling || !Alive) { EndLocal(); return; }
            if (!IsLocal) return;

            Vector2 at = transform.position;
            // The same 1.35 hull factor is used for the drawn ball in LateUpdate.
            float playerR = Players.Radius(player) * 1.35f;     // the ball's hull
            Vector2 vel = data.playerVel != null ? (Vector2)FrNet.VelocityField.GetValue(data.playerVel) : Vector2.zero;

            foreach (var foe in FrAim.Enemies(player))
            {
                Vector2 to = (Vector2)foe.transform.position - at;
                if (to.magnitude > playerR + Players.Radius(foe)) continue;
                float ready;
                if (nextRam.TryGetValue(foe.playerID, out ready) && Time.time < ready) continue;
                // Each foe can be rammed only once per 0.45 s, even while it stays overlapped.
                nextRam[foe.playerID] = Time.time + 0.45f;      // one hit per pass, not 50 per second

                // The push points from the ball toward the foe; if they overlap, it falls back to
                // the roll direction, then to the right.
                Vector2 push = to.sqrMagnitude > 0.01f ? to.normalized
                             : vel.sqrMagnitude > 0.1f ? vel.normalized : Vector2.right;
                // Vulnerability and the launch require a successful hit; the launch tilts the push
                // upward by half before normalising.
                if (FrNet.Damage(foe, player, push, Dmg(GdCfg.PvRam.Value)))
                {
                    FrStatus.Apply(foe, FrStatus.Vuln, Mathf.Clamp(GdCfg.PvStrip.Value, 0f, 2f), 3f);
                    // pinball, no Slow
                    FrNet.Launch(foe, (push + Vector2.up * 0.5f).normalized * Mathf.Max(0f, GdCfg.PvLaunch.Value), 0.45f);
                }
                // the ball lurches off its own hit: backward along its roll + a hop
                if (data.playerVel != null)
                    FrNet.VelocityField.SetValue(data.playerVel, -push * 10f + Vector2.up * 9f);
                // The hit effect plays at the midpoint between the ball and the foe.
                GdRamFx(at.x + to.x * 0.5f, at.y + to.y * 0.5f, false);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(GdPulverize), nameof(GdRamFx),
                        at.x + to.x * 0.5f, at.y + to.y * 0.5f, false);
                FrLog.Once("GRENDEL", "ram", "Pulverize: rammed a foe.");
            }

            // One queued slam fires once; the damage scales by slamSpeed/25 clamped to 0.8–1.6, so
            // 20 gives 0.8, 30 gives 1.2 and 45 or more gives 1.6.
            if (slamPending)
            {
                slamPending = false;
                float radius = Mathf.Max(0.5f, GdCfg.PvSlamRadius.Value);
                GdRamFx(at.x, at.y - 0.4f, true);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(GdPulverize), nameof(GdRamFx), at.x, at.y - 0.4f, true);
                foreach (var foe in FrAim.Enemies(player))
                {
                    Vector2 to = (Vector2)foe.transform.position - at;
                    if (to.magnitude > radius + Players.Radius(foe)) continue;
                    if (FrNet.Damage(foe, player, Vector2.up, Dmg(GdCfg.PvSlam.Value)
                        * Mathf.Clamp(slamSpeed / 25f, 0.8f, 1.6f)))
                        FrNet.Launch(foe, (to.normalized + Vector2.up * 1.2f).normalized * 11f, 0.3f);
                }
            }

            // rolling fast heals, paid out in chunks
            if (vel.magnitude > 8f)
            {
                // With PvHeal 6 per second, 3 builds up after 0.5 s of fast rolling and is paid
                // out at once; a leftover below 3 carries into the next roll because Cast does not
                // reset it.
                healAcc += Mathf.Max(0f, GdCfg.PvHeal.Value) * Time.deltaTime;
                if (healAcc >= 3f) { FrNet.Heal(player, healAcc); healAcc = 0f; }
            }
        }

        [UnboundRPC]
        public static void GdRamFx(float x, float y, bool slam)
        {
            Vector2 at = new Vector2(x, y);
            // A slam draws a quake at the configured slam radius, while a ram draws a fixed 2.4
            // ring; both shake the screen, the slam harder.
            if (slam) FrFx.Quake(at, Mathf.Max(0.5f, GdCfg.PvSlamRadius.Value), GdColors.Olive, GdColors.Bile);
            else
            {
                Fx.Ring(at, 0.3f, 2.4f, GdColors.Flesh.A(0.85f), 0.22f);
                Fx.Sparks(at, Vector2.up, 300f, 12, 5f, 12f, GdColors.Bile, 0.35f, 0.14f);
            }
            Fx.Shake(Vector2.up * (slam ? 0.6f : 0.35f));
            Sfx.Play(slam ? "fr_gd_slam" : "fr_gd_ram", 0.85f, UnityEngine.Random.Range(0.95f, 1.05f));
        }

        // ----- the ball visual: cosmetic, local -----

        private void LateUpdate()
        {
            // The sprites are created lazily on the first frame a roll is visible, and afterwards
            // only toggled.
            bool should = Rolling && player != null && player.gameObject.activeInHierarchy && data != null && !data.dead;
            if (ball == null)
            {
                if (!should) return;
                glow = FrFx.Make("KeepGdBallGlow", Visuals.GlowSprite, GdColors.Bile.A(0.35f), 15);
                ball = FrFx.Make("KeepGdBall",
                    FrFx.Get("gd_ball", Visuals.DotSprite), Color.white, 16);
            }
            ball.enabled = glow.enabled = should;
            if (!should) return;

            Vector2 pos = transform.position;
            float r = Players.Radius(player) * 1.35f;
            // Roll angle in degrees is distance over radius: moving 0.5 with r 0.7 turns about 41°
            // clockwise.
            float dx = pos.x - lastX;                       // roll from horizontal distance actually travelled
            lastX = pos.x;
            roll -= dx / Mathf.Max(0.1f, r) * Mathf.Rad2Deg;    // no-slip roll: arc = radius x angle
            ball.transform.position = glow.transform.position = pos;
            ball.transform.rotation = Quaternion.Euler(0f, 0f, roll);
            ball.transform.localScale = new Vector3(r * 2f, r * 2f, 1f);
            glow.transform.localScale = new Vector3(r * 3.2f, r * 3.2f, 1f);
            // While moving more than 0.05 per frame, about 35% of frames throw a dust spark
            // opposite to the direction of travel.
            if (Mathf.Abs(dx) > 0.05f && UnityEngine.Random.value < 0.35f)
                Fx.Spark(pos + Vector2.down * r * 0.8f, new Vector2(-Mathf.Sign(dx) * 3f, 2f), 0.14f, GdColors.Bile, 0.3f, 17);
        }

        /// <summary>
        /// Disabling runs the same teardown as expiry.
        /// </summary>
        private void OnDisable()
        {
            // prefab pooling across matches: the ball must never leak into the next round
            EndLocal();
        }
    }
}
