/*
 * Implements two Warframe-style abilities plus the card definitions that attach them: a teleport
 * storm that hops around a foe striking repeatedly, and a volley of homing shurikens thrown every
 * few trigger pulls. The local player decides each action, pays energy from WaEnergy, then calls a
 * static RPC method on its own client first and on the others second, so every client moves
 * players and plays effects the same way. Damage, marks and launches come only from the owner's
 * side: the storm coroutine, or the owner's shuriken copy. Shuriken hits add marks; a storm
 * strikes once plus once per mark and clears those marks when done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx.Configuration;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace ElnoTix.Sections.Warframe
{
    // =============================================================================================
    /// <summary>Bladestorm: an air-jump with no jumps left teleport-strikes the nearest marked foe,
    ///  once plus once per mark.</summary>
    // =============================================================================================
    public class WaBladestormEffect : Technique, IWaUser
    {
        /// <summary>
        /// Time.time before which no new storm may start; set by both cooldowns, pushed at least
        /// 0.5 s ahead by every strike RPC, and reset to 0 by RearmAll.
        /// </summary>
        internal float readyAt;
        /// <summary>
        /// The PlayerJump whose JumpAction currently calls OnJump; kept so the handler can be
        /// removed on rebinding and on destroy.
        /// </summary>
        private PlayerJump boundJump;
        /// <summary>
        /// Frame number of the last real jump; -1 until one happens. LateUpdate compares it with
        /// the current frame.
        /// </summary>
        private int lastJumpFrame = -1;
        /// <summary>
        /// True while a Storm coroutine runs; blocks both triggers from starting a second storm on
        /// top of it.
        /// </summary>
        private bool storming;

        /// <summary>
        /// Registering here lets RearmAll reach every live instance.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            WaRegistry<WaBladestormEffect>.All.Add(this);
        }

        private void Start()
        {
            // Energy must exist before LateUpdate or TryFatal call TrySpend, which otherwise find
            // no energy component and give up.
            WaEnergy.Ensure(player);
            BindJump();
        }

        /// <summary>
        /// Clears every instance's cooldown and halts any storm in progress, leaving storming
        /// false.
        /// </summary>
        internal static void RearmAll() => WaRegistry<WaBladestormEffect>.ForEach(e => { e.readyAt = 0f; e.StopStorm(); });

        /// <summary>
        /// Resubscribes only when the jump component has changed, removing the old handler first so
        /// OnJump is never attached twice. A null data or jump simply unbinds.
        /// </summary>
        private void BindJump()
        {
            var j = data != null ? data.jump : null;
            if (j == boundJump) return;
            if (boundJump != null) boundJump.JumpAction -= OnJump;
            boundJump = j;
            if (boundJump != null) boundJump.JumpAction += OnJump;
        }

        /// <summary>
        /// Records the frame a jump actually fired, so a press on that frame is not treated as a
        /// failed air-jump.
        /// </summary>
        private void OnJump() => lastJumpFrame = Time.frameCount;

        private void Update()
        {
            // Rechecks the binding about once a second at 60 fps in case data.jump was replaced.
            if (Time.frameCount % 60 == 0) BindJump();
        }

        /// <summary>
        /// LateUpdate runs after all Update calls of the frame, so a jump fired during Update has
        /// already set lastJumpFrame. Only the local owner reads input and starts storms.
        /// </summary>
        private void LateUpdate()
        {
            if (!IsLocal || data == null || data.input == null) return;
            var gi = data.input;
            // Jump pressed while the vanilla jump did not fire = air-jump with no jumps left.
            if (!gi.jumpWasPressed || lastJumpFrame == Time.frameCount) return;
            // Fatal Teleport on the same card also triggers on jumps; do not double count this frame.
            if (GetComponent<WaFatalTeleportEffect>() != null) return;
            // Dead, busy, stunned or cooling-down players cannot trigger. The next check also
            // demands airborne with no jumps left, clear of a recent wall grab and of a jump in
            // the last 0.1 s.
            if (!Alive || storming || data.isStunned || gi.stunnedInput || Time.time < readyAt) return;
            // Only a real mid-air jump counts (not the first jump off the ground).
            if (data.isGrounded || data.currentJumps > 0 || data.sinceWallGrab <= 0.1f || data.sinceJump < 0.1f) return;

            // Only a foe carrying this player's marks qualifies; with none, nothing is spent.
            Player target = MarkedTarget();
            if (target == null) return;
            var en = WaEnergy.Of(player);
            // Energy is spent only once a target exists; a failed TrySpend aborts without starting
            // a cooldown.
            if (en == null || !en.TrySpend(WaCfg.BsCost.Value)) return;

            // Cooldown is floored at 0.5 s whatever the config says.
            readyAt = Time.time + Mathf.Max(0.5f, WaCfg.BsCooldown.Value);
            // Strike count is 1 plus current marks: a foe with 2 marks takes 3 strikes. Damage
            // multiplier 1 and fatal false keep Empowered unarmed.
            StartCoroutine(Storm(target, 1 + WaMarks.Count(player, target), 1f, false));
            WaLog.Once("bladestorm", "Bladestorm on player " + target.playerID
                + " (" + (1 + WaMarks.Count(player, target)) + " strikes).");
        }

        /// <summary>
        /// Returns the nearest enemy with at least one mark from this player within max(3,
        /// BsRange). The comparison is strict, so a foe exactly at the limit is missed and the
        /// first of equally near foes wins. Null when there is no PlayerManager or no candidate.
        /// </summary>
        private Player MarkedTarget()
        {
            if (PlayerManager.instance == null) return null;
            Player best = null;
            float bestD = Mathf.Max(3f, WaCfg.BsRange.Value);
            foreach (Player p in PlayerManager.instance.players)
            {
                if (!WaAim.IsEnemy(player, p) || WaMarks.Count(player, p) <= 0) continue;
                float d = Vector2.Distance(transform.position, p.transform.position);
                if (d < bestD) { bestD = d; best = p; }
            }
            return best;
        }

        // ---------------------------------------------------------------------------------------------
        // Fatal Teleport: the same storm on the nearest foe in range, which then arms the Empowered
        // state for the next shot.
        // ---------------------------------------------------------------------------------------------
        internal bool TryFatal()
        {
            // Unlike the jump trigger, this path skips the grounded and stun checks and needs no
            // marks on the target. Returns true only when a storm was started and energy spent.
            if (!IsLocal || !Alive || storming || Time.time < readyAt) return false;
            // Nearest enemy within max(3, FtRange), marked or not.
            Player target = WaAim.Nearest(player, transform.position, Mathf.Max(3f, WaCfg.FtRange.Value));
            if (target == null) return false;
            var en = WaEnergy.Of(player);
            if (en == null || !en.TrySpend(WaCfg.FtCost.Value)) return false;

            readyAt = Time.time + Mathf.Max(0.5f, WaCfg.FtCooldown.Value);
            int strikes = 1 + WaMarks.Count(player, target);
            // FtDamage, clamped at 0, multiplies the BsDamage-based strike damage; fatal true arms
            // Empowered when the storm ends.
            StartCoroutine(Storm(target, strikes, Mathf.Max(0f, WaCfg.FtDamage.Value), true));
            WaLog.Once("fatal", "Fatal Teleport on player " + target.playerID + " (" + strikes + " strikes).");
            return true;
        }

        /// <summary>
        /// Damage is fixed at start: BsDamage 40, GunScale 1.5 and multiplier 1 give 60 per strike.
        /// Each strike picks a landing spot, teleports on all clients through WaStormStrike,
        /// damages locally, then waits gap seconds.
        /// </summary>
        private IEnumerator Storm(Player target, int strikes, float damageMult, bool fatal)
        {
            storming = true;
            float dmg = Mathf.Max(0f, WaCfg.BsDamage.Value) * WaNet.GunScale(player) * damageMult;
            // Gap is floored at 0.04 s so strikes never fire all in one frame.
            float gap = Mathf.Max(0.04f, WaCfg.BsGap.Value);
            // Clearance radius for a landing spot, 5% larger than the player.
            float r = Util.Players.Radius(player) * 1.05f;
            for (int i = 0; i < strikes; i++)
            {
                // Stops early if the owner dies or the target stops counting as an enemy; the
                // clean-up after the loop still runs.
                if (!Alive || !WaAim.IsEnemy(player, target)) break;
                Vector2 tp = target.transform.position;
                // Hop around the target; every other strike comes from the other side.
                float side = (i % 2 == 0 ? 1f : -1f) * (transform.position.x <= tp.x ? 1f : -1f);
                // The hop distance grows with the target's size.
                float rad = 1.7f * WaAim.Scale(target);
                // Landing offsets in order of preference: chosen side low, chosen side high,
                // straight above, then the other side low and high.
                Vector2[] cand =
                {
                    new Vector2(side * rad, 0.4f), new Vector2(side * rad, 1.5f),
                    new Vector2(0f, 2.4f), new Vector2(-side * rad, 0.4f), new Vector2(-side * rad, 1.5f)
                };
                Vector2 at;
                // With no free spot the player stays put, and the strike still happens from there.
                if (!WaAim.FreeSpot(tp, cand, r, out at)) at = transform.position;
                bool last = i == strikes - 1;
                // Runs the strike locally, then sends it to the other clients; RPC_Others excludes
                // the sender, so the local call is not repeated.
                WaStormStrike(player.playerID, target.playerID, at.x, at.y, last);
                if (Util.Players.Networked)
                    NetworkingManager.RPC_Others(typeof(WaBladestormEffect), nameof(WaStormStrike),
                        player.playerID, target.playerID, at.x, at.y, last);

                // Scaling velocity by zero keeps the player from carrying momentum out of each
                // teleport.
                Warp.ScaleVelocity(player, 0f);
                // Strike direction runs from the landing spot to where the target stood when the
                // spot was chosen.
                Vector2 dir = tp - at;
                // A blocking target takes neither damage nor launch, though the strike visuals
                // still play.
                if (!WaNet.Blocking(target))
                {
                    WaNet.Damage(target, player, dir, dmg);
                    // Only the final strike launches: 16 units along the strike direction plus 6
                    // upward, for 0.4 s.
                    if (last) WaNet.Launch(target, dir.normalized * 16f + Vector2.up * 6f, 0.4f);
                }
                yield return new WaitForSeconds(gap);
            }
            // Marks are cleared and Empowered armed even when the loop broke early.
            WaMarks.OwnerClear(player, target);
            if (fatal) WaEmpower.Arm(player, WaCfg.StEmpowerSeconds.Value);
            // A stopped coroutine never reaches this line, which is why StopStorm resets the flag
            // itself.
            storming = false;
        }

        /// <summary>
        /// Without resetting storming, a coroutine stopped mid-storm would leave the effect unable
        /// to storm again.
        /// </summary>
        private void StopStorm()
        {
            StopAllCoroutines();
            storming = false;
        }

        /// <summary>
        /// Disabling the component ends any storm immediately.
        /// </summary>
        private void OnDisable() => StopStorm();

        /// <summary>
        /// Removes the jump handler and registry entry so neither keeps calling or referencing a
        /// destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            if (boundJump != null) boundJump.JumpAction -= OnJump;
            WaRegistry<WaBladestormEffect>.All.Remove(this);
        }

        /// <summary>
        /// Runs on every client: moves the striking player and plays the trail, cross, sparks and
        /// sound. It deals no damage. Dead or unknown players are ignored.
        /// </summary>
        [UnboundRPC]
        public static void WaStormStrike(int playerID, int targetID, float x, float y, bool last)
        {
            Player self = Util.Players.ById(playerID);
            if (self == null || self.data == null || self.data.dead) return;
            var fx = self.GetComponent<WaBladestormEffect>();
            // Each strike keeps readyAt at least 0.5 s ahead on every copy of the effect,
            // including remote ones.
            if (fx != null) fx.readyAt = Mathf.Max(fx.readyAt, Time.time + 0.5f);

            Vector2 before = self.transform.position;
            Vector2 at = new Vector2(x, y);
            Warp.MoveTo(self, at);
            Player target = Util.Players.ById(targetID);
            // If the target is unknown on this client, the effects centre on the landing spot.
            Vector2 tp = target != null ? (Vector2)target.transform.position : at;

            // A trail from the old spot to the new one, then a white-and-gold cross on the target.
            Fx.Beam(before, at, 0.35f, WaColors.A(WaColors.Mark, 0.55f), 0.2f);   // vanished trail
            Fx.Beam(before, at, 0.12f, WaColors.A(Color.white, 0.9f), 0.14f);
            Fx.Flash(before, 1.6f, WaColors.A(WaColors.Mark, 0.6f), 0.15f);
            // A random angle between 0 and 180 degrees orients the cross; the second beam uses
            // (-d.y, d.x), the same vector turned 90 degrees, so the two arms are perpendicular.
            float a = UnityEngine.Random.Range(0f, 180f) * Mathf.Deg2Rad;
            Vector2 d = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 1.3f;
            Fx.Beam(tp - d, tp + d, 0.2f, WaColors.A(Color.white, 0.95f), 0.16f);
            Fx.Beam(tp - new Vector2(-d.y, d.x), tp + new Vector2(-d.y, d.x), 0.2f, WaColors.A(WaColors.Mark, 0.9f), 0.16f);
            Fx.Sparks(tp, Vector2.up, 360f, 10, 5f, 12f, WaColors.Mark, 0.25f, 0.11f);
            // The final strike adds a ring and a camera shake along the teleport direction.
            if (last)
            {
                Fx.Ring(tp, 0.3f, 3f, WaColors.A(WaColors.Mark, 0.9f), 0.3f);
                Fx.Shake((tp - before).normalized * 1.3f);
            }
            Sfx.Play("wa_storm", 0.8f, UnityEngine.Random.Range(0.92f, 1.1f));
        }
    }

    // =============================================================================================
    /// <summary>Seeking Shuriken: every few own shots, throws homing shurikens that seek nearby foes,
    ///  mark them and deal damage.</summary>
    // =============================================================================================
    public class WaShurikenEffect : Technique, IWaUser
    {
        /// <summary>
        /// The gun whose ShootPojectileAction calls OnShoot; null on every copy except the first.
        /// </summary>
        private Gun boundGun;
        /// <summary>
        /// Shots before this time are ignored, so one trigger pull counts once.
        /// </summary>
        private float windowUntil;
        /// <summary>
        /// Trigger pulls counted since this component began; every SsEvery-th one throws.
        /// </summary>
        private int shots;

        private void Start()
        {
            // Energy is ensured as for the storm, though the throw itself spends none.
            WaEnergy.Ensure(player);
            Bind();
        }

        private void Update()
        {
            // Rebinds about twice a second at 60 fps in case the Gun changes.
            if (Time.frameCount % 30 == 0) Bind();
        }

        /// <summary>
        /// GetComponent returns the first WaShurikenEffect on the object, so only that copy
        /// subscribes and each player throws once per trigger. Other copies bind null, which
        /// unbinds them.
        /// </summary>
        private void Bind()
        {
            // Only the first copy's component binds; further copies raise its count.
            Gun g = GetComponent<WaShurikenEffect>() == this ? Gun : null;
            if (g == boundGun) return;
            Unbind();
            boundGun = g;
            if (boundGun != null) boundGun.ShootPojectileAction += OnShoot;
        }

        private void Unbind()
        {
            if (boundGun != null) boundGun.ShootPojectileAction -= OnShoot;
            boundGun = null;
        }

        private void OnDestroy() => Unbind();

        /// <summary>
        /// Exceptions are caught and logged so a failure here does not escape into the gun's shoot
        /// callback.
        /// </summary>
        private void OnShoot(GameObject bullet)
        {
            try
            {
                if (!IsLocal || !Alive || boundGun == null || Time.time < windowUntil) return;
                // A single trigger pull can spawn several bullets on burst guns;
                // keep the window open through the burst so one trigger pull counts once.
                float burstTime = Mathf.Max(0, boundGun.bursts - 1) * Mathf.Max(0f, boundGun.timeBetweenBullets);
                windowUntil = Time.time + 0.08f + burstTime;
                shots++;
                // With SsEvery 4, the 4th, 8th, 12th pulls throw; values below 1 act as 1.
                if (shots % Mathf.Max(1, WaCfg.SsEvery.Value) != 0) return;

                // SsCount 3, SsPerCopy 1 and 3 copies give 3 + 1×2 = 5 shurikens, clamped between
                // 1 and max(1, SsMaxCount).
                int copies = Cards.Copies.Of<WaShurikenEffect>(player);
                int count = Mathf.Clamp(WaCfg.SsCount.Value + Mathf.Max(0, WaCfg.SsPerCopy.Value) * (copies - 1),
                    1, Mathf.Max(1, WaCfg.SsMaxCount.Value));
                Vector2 aim = AimOwner();
                // The spawn point sits ahead of the player along the aim, by its radius plus 0.3.
                Vector2 from = Ahead(transform.position, aim, Util.Players.Radius(player) + 0.3f);
                Player target = WaAim.Nearest(player, from, Mathf.Max(3f, WaCfg.SsRange.Value));
                // -1 sends no target; each shuriken then finds its own.
                int tid = target != null ? target.playerID : -1;
                // Thrown locally first, then on the other clients, as with storm strikes.
                WaShurikenThrow(player.playerID, tid, from.x, from.y, aim.x, aim.y, count);
                if (Util.Players.Networked)
                    NetworkingManager.RPC_Others(typeof(WaShurikenEffect), nameof(WaShurikenThrow),
                        player.playerID, tid, from.x, from.y, aim.x, aim.y, count);
                WaLog.Once("shuriken", "Seeking Shuriken thrown (" + count + ").");
            }
            catch (System.Exception ex) { WaLog.Warn("Seeking Shuriken", ex); }
        }

        /// <summary>
        /// Runs on every client and spawns the fan of shurikens. Count is clamped again against
        /// this client's own SsMaxCount.
        /// </summary>
        [UnboundRPC]
        public static void WaShurikenThrow(int playerID, int targetID, float ox, float oy, float dx, float dy, int count)
        {
            Player p = Util.Players.ById(playerID);
            if (p == null || p.data == null) return;
            count = Mathf.Min(count, Mathf.Max(1, WaCfg.SsMaxCount.Value));
            Vector2 from = new Vector2(ox, oy);
            Vector2 dir = new Vector2(dx, dy);
            // A near-zero aim falls back to pointing right, so Atan2 gets a usable direction.
            if (dir.sqrMagnitude < 0.0001f) dir = Vector2.right;
            float baseAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            Player target = Util.Players.ById(targetID);
            for (int i = 0; i < count; i++)
            {
                // Spreads the fan evenly over 60 degrees: count 3 gives -30, 0, +30; count 5 gives
                // -30, -15, 0, 15, 30; a single shuriken flies straight.
                float off = count == 1 ? 0f : -30f + 60f * i / (count - 1);
                float a = (baseAng + off) * Mathf.Deg2Rad;
                WaShurikenProj.Spawn(p, target, from, new Vector2(Mathf.Cos(a), Mathf.Sin(a)));
            }
            Sfx.Play("wa_shuriken", 0.7f, UnityEngine.Random.Range(0.95f, 1.1f));
        }
    }

    // ---------------------------------------------------------------------------------------------
    /// <summary>The seeking shuriken: spins, turns toward the nearest enemy and, for its owner, deals
    ///  damage and adds a mark on contact.</summary>
    // ---------------------------------------------------------------------------------------------
    public class WaShurikenProj : MonoBehaviour
    {
        /// <summary>
        /// Every live shuriken, so ClearAll can remove them all at once.
        /// </summary>
        private static readonly List<WaShurikenProj> All = new List<WaShurikenProj>();
        /// <summary>
        /// Seconds a shuriken lives before destroying itself unhit.
        /// </summary>
        private const float Life = 2.5f;

        private Player owner;
        private Player target;
        /// <summary>
        /// Fixed at spawn; only the owner's client's copy deals damage and adds marks, while other
        /// copies only show the hit.
        /// </summary>
        private bool isOwner;
        /// <summary>
        /// Position is simulated in this field and copied to the sprites, rather than read from the
        /// transform.
        /// </summary>
        private Vector2 pos, dir;
        private float age, speed;
        /// <summary>
        /// Sprites made by WaFx.Make and destroyed explicitly in OnDestroy.
        /// </summary>
        private SpriteRenderer body, trail;

        /// <summary>
        /// Speed is floored at 5 and the direction normalised, so step length depends on speed
        /// alone.
        /// </summary>
        internal static void Spawn(Player owner, Player target, Vector2 from, Vector2 dir)
        {
            var go = new GameObject("GV_WaShuriken");
            var s = go.AddComponent<WaShurikenProj>();
            s.owner = owner;
            s.target = target;
            s.isOwner = Players.IsLocal(owner.data);
            s.pos = from;
            s.dir = dir.normalized;
            s.speed = Mathf.Max(5f, WaCfg.SsSpeed.Value);
            s.trail = WaFx.Make("ShurikenTrail", Fx.BeamSprite, WaColors.A(WaColors.Mark, 0.5f), 15);
            s.body = WaFx.Make("Shuriken", WaFx.Shuriken, Color.white, 17);
            All.Add(s);
        }

        /// <summary>
        /// Iterates a copy of the list and skips entries already destroyed, then empties the list.
        /// </summary>
        internal static void ClearAll()
        {
            foreach (var s in All.ToArray())
                if (s != null) Destroy(s.gameObject);
            All.Clear();
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            // A missing owner or an age of 2.5 s ends the shuriken.
            if (owner == null || age >= Life) { Destroy(gameObject); return; }

            // Turn toward the nearest valid target (lost targets are re-acquired).
            if (target == null || !WaAim.IsEnemy(owner, target))
                target = WaAim.Nearest(owner, pos, Mathf.Max(3f, WaCfg.SsRange.Value));
            // Homing starts after 0.1 s so the fan spreads first. Turning is capped at SsTurn
            // degrees per second: 360 at dt 0.016 allows about 5.8 degrees per frame.
            if (target != null && age > 0.1f)
            {
                Vector2 to = (Vector2)target.transform.position - pos;
                Vector2 want = to.normalized;
                float ang = Mathf.MoveTowardsAngle(Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg,
                    Mathf.Atan2(want.y, want.x) * Mathf.Rad2Deg, Mathf.Max(0f, WaCfg.SsTurn.Value) * dt);
                dir = new Vector2(Mathf.Cos(ang * Mathf.Deg2Rad), Mathf.Sin(ang * Mathf.Deg2Rad));
            }

            float step = speed * dt;
            // The terrain cast looks 0.1 past this frame's step.
            float clip = step + 0.1f;
            Vector2 hit;
            // Terrain is ignored for the first 0.05 s, so a throw beside a wall is not destroyed
            // at once; a hit closer than the cast length ends the shuriken with sparks.
            if (age > 0.05f && Technique.CastTerrain(pos, dir, clip, out hit) < clip - 0.001f)
            {
                Fx.Sparks(pos, -dir, 90f, 5, 3f, 7f, WaColors.PaleGold, 0.2f, 0.08f);
                Destroy(gameObject);
                return;
            }

            Vector2 next = pos + dir * step;
            // Testing the whole segment from pos to next means a fast shuriken cannot pass through
            // a target between frames; the hit radius is the target's radius plus 0.3.
            if (target != null &&
                Bullets.DistanceToSegment(target.transform.position, pos, next) <= Util.Players.Radius(target) + 0.3f)
            {
                // Effects and destruction happen on every client; damage and marks only on the
                // owner's, and never against a blocking target.
                if (isOwner && !WaNet.Blocking(target))
                {
                    float dmg = Mathf.Max(0f, WaCfg.SsDamage.Value) * WaNet.GunScale(owner);
                    WaNet.Damage(target, owner, dir, dmg);
                    WaMarks.OwnerAdd(owner, target);
                }
                Fx.Star(target.transform.position, 1.2f, WaColors.Mark, 0.2f);
                Fx.Sparks(next, dir, 70f, 6, 4f, 10f, WaColors.Mark, 0.22f, 0.1f);
                Destroy(gameObject);
                return;
            }

            pos = next;
            body.transform.position = new Vector3(pos.x, pos.y, 0f);
            // 1080 degrees per second, three full turns a second.
            body.transform.rotation = Quaternion.Euler(0f, 0f, age * 1080f);            // fast spin
            body.transform.localScale = new Vector3(0.55f, 0.55f, 1f);
            // The trail stretches 1.4 units behind the current position.
            Fx.Stretch(trail, pos - dir * 1.4f, pos, 0.18f);
        }

        /// <summary>
        /// Unlists the shuriken and removes its separate sprite objects.
        /// </summary>
        private void OnDestroy()
        {
            All.Remove(this);
            if (body != null) Destroy(body.gameObject);
            if (trail != null) Destroy(trail.gameObject);
        }
    }

    // =============================================================================================
    // EXALTED BLADE -- the gun becomes a blade whose slashes fire waves.
    // =============================================================================================
    public class WaExaltedBladeCard : ComponentCard<WaExaltedBladeEffect>
    {
        /// <summary>
        /// Cards below read config values whenever their text or stats are built, so displayed
        /// numbers follow the current settings.
        /// </summary>
        protected override string Art { get { return "wa_exalted"; } }
        protected override string GetTitle() { return "Exalted Blade"; }
        protected override string GetDescription() { return "Your gun is a sword of light: slashes fire waves. Block: heavy swing."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] {
                S.Good("Wave Damage", "x" + WaCfg.EbWaveShotDamage.Value.ToString("0.##")),
                S.Good("Heavy Wave", WaFmt.Num(WaCfg.EbWaveDamage.Value)),
                S.Bad("Your gun", "Blade")
            };
        }
        /// <summary>
        /// Only one copy allowed, since AllowMultiple is not overridden here.
        /// </summary>
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string Section { get { return "WARFRAME"; } }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.TechWhite; }
    }

    // =============================================================================================
    // IRON SKIN -- armour that soaks hits when under the HP threshold, costs energy.
    // =============================================================================================
    public class WaIronSkinCard : ComponentCard<WaIronSkinEffect>
    {
        protected override string Art { get { return "wa_ironskin"; } }
        protected override string GetTitle() { return "Iron Skin"; }
        protected override string GetDescription()
        {
            // Threshold is clamped to 0..1 and shown as a percent: 0.35 shows 35, 1.2 shows 100.
            int threshold = Mathf.RoundToInt(Mathf.Clamp01(WaCfg.IsThreshold.Value) * 100f);
            return "Under " + threshold + "% HP (energy): iron armour soaks the next hits. Stacks.";
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] {
                S.Good("Absorb", WaFmt.Num(WaCfg.IsPool.Value) + " +" + WaFmt.Num(WaCfg.IsPool.Value * WaCfg.IsPoolPerCopy.Value)),
                S.Good("Duration", WaFmt.Secs(WaCfg.IsSeconds.Value)),
                S.Good("Cooldown", WaFmt.Secs(WaCfg.IsCooldown.Value))
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string Section { get { return "WARFRAME"; } }
        /// <summary>
        /// Multiple copies are allowed, matching "Stacks." in the description.
        /// </summary>
        protected override bool AllowMultiple { get { return true; } }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DefensiveBlue; }
    }

    // =============================================================================================
    // SNOW GLOBE -- standing still raises a dome that slows foes and their bullets.
    // =============================================================================================
    public class WaSnowGlobeCard : ComponentCard<WaSnowGlobeEffect>
    {
        protected override string Art { get { return "wa_snowglobe"; } }
        protected override string GetTitle() { return "Snow Globe"; }
        protected override string GetDescription() { return "Stand still (energy): an ice dome slows enemy bullets & foes. Stacks."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] {
                S.Good("Radius", WaCfg.SgRadius.Value.ToString("0.#")),
                S.Good("Duration", WaFmt.Secs(WaCfg.SgSeconds.Value)),
                S.Good("Size Per Copy", WaFmt.Pct(WaCfg.SgRadiusPerCopy.Value))
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string Section { get { return "WARFRAME"; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.ColdBlue; }
    }

    // =============================================================================================
    // MOLECULAR PRIME -- hits prime foes first (slow + damage taken), then they explode.
    // =============================================================================================
    public class WaPrimeCard : ComponentCard<WaPrimeEffect>
    {
        protected override string Art { get { return "wa_prime"; } }
        protected override string GetTitle() { return "Molecular Prime"; }
        protected override string GetDescription() { return "Hits prime foes (energy): slowed, +damage taken, then they detonate."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] {
                S.Good("Damage Taken", WaFmt.Pct(WaCfg.MpTaken.Value)),
                S.Good("Detonation", WaFmt.Num(WaCfg.MpBoom.Value)),
                S.Good("Per Copy", WaFmt.Pct(WaCfg.MpTakenPerCopy.Value))
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string Section { get { return "WARFRAME"; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.MagicPink; }
    }

    // =============================================================================================
    // BLADESTORM -- hits mark foes; air-jump = teleport storm.
    // =============================================================================================
    public class WaBladestormCard : ComponentCard<WaBladestormEffect>
    {
        /// <summary>
        /// Attaches WaBladestormEffect, the jump-triggered storm above.
        /// </summary>
        protected override string Art { get { return "wa_bladestorm"; } }
        protected override string GetTitle() { return "Bladestorm"; }
        protected override string GetDescription() { return "Hits mark foes. Air-jump with no jumps left: teleport-strike them."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] {
                S.Good("Strike Damage", WaFmt.Num(WaCfg.BsDamage.Value)),
                S.Good("Strikes", "1+mark"),
                S.Good("Energy", WaFmt.Num(WaCfg.BsCost.Value))
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string Section { get { return "WARFRAME"; } }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    // =============================================================================================
    // SWITCH TELEPORT -- double-tap block swaps places with a foe; the next shot is empowered.
    // =============================================================================================
    public class WaSwitchCard : ComponentCard<WaSwitchEffect>
    {
        protected override string Art { get { return "wa_switch"; } }
        protected override string GetTitle() { return "Switch Teleport"; }
        protected override string GetDescription() { return "Double-tap block: swap places with a foe. Next shot hits harder."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] {
                S.Good("Empowered Shot", S.Pct(WaCfg.StEmpowerDamage.Value)),
                S.Good("Range", WaFmt.Num(WaCfg.StRange.Value)),
                S.Good("Energy", WaFmt.Num(WaCfg.StCost.Value))
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string Section { get { return "WARFRAME"; } }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
    }

    // =============================================================================================
    // PEACEMAKER -- shooting above an energy threshold: spend energy, fire a burst of fast empowered shots.
    // =============================================================================================
    public class WaPeacemakerCard : ComponentCard<WaPeacemakerEffect>
    {
        protected override string Art { get { return "wa_peacemaker"; } }
        protected override string GetTitle() { return "Peacemaker"; }
        /// <summary>
        /// Threshold and duration are inserted from config each time the description is read.
        /// </summary>
        protected override string GetDescription() { return "Shoot at " + WaFmt.Num(WaCfg.PmThreshold.Value) + "+ energy: " + WaFmt.Secs(WaCfg.PmSeconds.Value) + " of fast, homing, ammo-free empowered shots."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] {
                S.Good("Fire Rate", WaFmt.Pct(WaCfg.PmFireRate.Value)),
                S.Good("Damage", S.Pct(WaCfg.PmDamage.Value)),
                S.Good("Energy", WaFmt.Num(WaCfg.PmCost.Value))
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string Section { get { return "WARFRAME"; } }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    // =============================================================================================
    // WORLD ON FIRE -- nearby foes get fireballs dropped on them.
    // =============================================================================================
    public class WaWorldOnFireCard : ComponentCard<WaWorldOnFireEffect>
    {
        protected override string Art { get { return "wa_worldonfire"; } }
        protected override string GetTitle() { return "World on Fire"; }
        protected override string GetDescription() { return "Foes near you get fireballs dropped on them (energy each). Stacks."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] {
                S.Good("Fireball", WaFmt.Num(WaCfg.WfDamage.Value)),
                S.Good("Every", WaFmt.Secs(WaCfg.WfInterval.Value)),
                S.Good("Per Copy", WaFmt.Pct(WaCfg.WfDamagePerCopy.Value))
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string Section { get { return "WARFRAME"; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    // =============================================================================================
    // ELECTRIC SHIELD -- reloading plants a shield that stops foe shots and charges your own.
    // =============================================================================================
    public class WaElectricShieldCard : ComponentCard<WaElectricShieldEffect>
    {
        protected override string Art { get { return "wa_eshield"; } }
        protected override string GetTitle() { return "Electric Shield"; }
        protected override string GetDescription() { return "Reloading (energy) plants a shield: stops foe shots, charges yours."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] {
                S.Good("Charged Shots", S.Pct(WaCfg.EsBonus.Value)),
                S.Good("Duration", WaFmt.Secs(WaCfg.EsSeconds.Value)),
                S.Good("Energy", WaFmt.Num(WaCfg.EsCost.Value))
            };
        }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string Section { get { return "WARFRAME"; } }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.ColdBlue; }
    }

    // =============================================================================================
    // PLACEHOLDER EFFECTS
    // =============================================================================================
    public class WaIronShrapnelEffect : MonoBehaviour, IWaUser { }
    public class WaChillingGlobeEffect : MonoBehaviour, IWaUser { }

    /// <summary>
    /// Has no members; LateUpdate in WaBladestormEffect checks whether it is present on the player
    /// and, if so, leaves jump-triggered storms alone.
    /// </summary>
    public class WaFatalTeleportEffect : MonoBehaviour, IWaUser { }

    public class WaChromaticBladeEffect : MonoBehaviour, IWaUser { }
}
