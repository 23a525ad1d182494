/*
 * Gives each player a fuel-limited flight mode, plus a block-triggered launcher that forces a
 * short flight. Only the owning client decides each frame whether to fly: it flies while jump is
 * held in the air and fuel remains, or during a forced window. On a change it updates its own
 * state and sends TnWingRpc to the other clients, where the RPC only sets wingsOn and plays
 * effects. While flying, the component registers itself in TnFlight.Flying, keyed by its
 * PlayerVelocity, and TickPhysics steers that velocity through a reflected field. TnLauncher's
 * block dash hands off to BeginForced on the same object's TnArchwing.
 */
namespace ElnoTix.Sections.Tenno
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnboundLib;
    using UnboundLib.Networking;
    using ElnoTix.Core;
    using ElnoTix.Util;
    using ElnoTix.Cards;

    public class TnArchwing : Technique
    {
        /// <summary>
        /// A fuel of -1 marks it as not yet filled, and Update fills it on the first frame.
        /// sinceFly starts high so the slow airborne refill is active at once. hold counts the
        /// seconds jump has been held while airborne.
        /// </summary>
        private float fuel = -1f, hold, sinceFly = 10f;
        /// <summary>
        /// A Time.time deadline for forced flight, where 0 means there is none.
        /// </summary>
        private float forcedUntil;
        private float nextLauncherCheck;
        /// <summary>
        /// flying is the owner's flight state and also gates TickPhysics. wingsOn only drives
        /// drawing, and on remote clients it is set by TnWingRpc.
        /// </summary>
        private bool flying, wingsOn, launcherOwned;
        private SpriteRenderer wingL, wingR, glow;
        private float sparkTimer, soundTimer, flap;
        private Vector2 lastPos;

        /// <summary>
        /// Fuel drains one unit per second of flight, so this is the flight time in seconds, with a
        /// floor of 0.2.
        /// </summary>
        private static float Capacity => Mathf.Max(0.2f, TnConfig.WingFuel.Value);

        private void Start()
        {
            // Falls back to the beam sprite when the wing sprite is unavailable.
            Sprite ws = Fx.Sprite("tn_wing", 0f, 0.22f) ?? Fx.BeamSprite;
            wingL = Fx.MakeSprite("GV_TnWingL", ws, Color.clear, 11);
            wingR = Fx.MakeSprite("GV_TnWingR", ws, Color.clear, 11);
            glow = Fx.MakeSprite("GV_TnWingGlow", Visuals.GlowSprite, Color.clear, 10);
            // Seeds the position-delta velocity estimate that DrawWings uses.
            lastPos = transform.position;
        }

        // round reset: fuel back, forced flight ended
        internal static void ResetAll()
        {
            foreach (TnArchwing a in UnityEngine.Object.FindObjectsOfType<TnArchwing>())
            {
                a.fuel = Capacity;
                a.forcedUntil = 0f;
                a.StopFlying(false);
                a.wingsOn = false;
            }
        }

        /// <summary>
        /// Only opens the window: OnwerUpdate starts the flight on the next owner frame. For
        /// example, 0.1 seconds is clamped to 0.2.
        /// </summary>
        internal void BeginForced(float seconds) { forcedUntil = Time.time + Mathf.Max(0.2f, seconds); }

        private void Update()
        {
            float dt = Time.deltaTime;
            if (fuel < 0f) fuel = Capacity;
            // Only the owner decides flight. Remote copies just draw from wingsOn.
            if (IsLocal) OwnerUpdate(dt);
            DrawWings(dt);
        }

        private void OwnerUpdate(float dt)
        {
            if (data == null || data.input == null) return;
            if (Time.time >= nextLauncherCheck)
            {
                nextLauncherCheck = Time.time + 0.5f;
                launcherOwned = CardGate.Has(player, "Archwing Launcher");
            }
            // A wall grab counts as grounded, so it blocks flight and gives the full refill rate.
            bool grounded = data.isGrounded || data.isWallGrab;
            bool alive = Alive && !data.isStunned && !data.input.stunnedInput;
            bool forced = Time.time < forcedUntil;
            bool shouldFly;
            // Forced flight ignores fuel, the hold delay and grounding, and needs only an alive,
            // unstunned player.
            if (forced) shouldFly = alive;
            else if (launcherOwned) shouldFly = false; // the Launcher wins the wings
            else
            {
                // Any break in the conditions resets hold to zero, so the delay must be held
                // without a gap.
                if (alive && !grounded && data.input.jumpIsPressed) hold += dt; else hold = 0f;
                shouldFly = alive && !grounded && hold >= Mathf.Max(0f, TnConfig.WingHoldDelay.Value) && fuel > 0.001f;
            }
            // Forced flight does not drain fuel.
            if (shouldFly && !forced)
            {
                fuel = Mathf.Max(0f, fuel - dt);
                sinceFly = 0f;
            }
            else if (!shouldFly)
            {
                sinceFly += dt;
                float rf = Mathf.Max(0f, TnConfig.WingRefill.Value);
                // With rf 2 and dt 0.02, the grounded refill adds 0.04. In the air, after 0.8
                // seconds without flying, it adds 0.014. Before that it adds nothing. The result
                // is capped at Capacity.
                fuel = Mathf.Min(Capacity, fuel + ((grounded ? rf : (sinceFly > 0.8f ? rf * 0.35f : 0f)) * dt));
            }
            if (shouldFly != flying)
            {
                SetFlying(shouldFly);
                // Called directly as well, so the owner hears and sees the takeoff effects. On the
                // owner the RPC leaves wingsOn alone, because SetFlying has already set it.
                TnWingRpc(player.playerID, shouldFly, forced);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(TnArchwing), nameof(TnWingRpc), player.playerID, shouldFly, forced);
                if (shouldFly) TnLog.First(forced ? "launcher_flight" : "archwing",
                    "Archwing flight started for the first time (" + (forced ? "launcher" : "hold jump") + ").");
            }
            // Refreshed every flying frame, using the launcher rate during forced flight and the
            // wing rate otherwise.
            if (flying) TnFireRate.Set(player, "archwing", forced ? Mathf.Max(1f, TnConfig.LaFireRate.Value) : Mathf.Max(1f, TnConfig.WingFireRate.Value), 0.15f);
        }

        private void SetFlying(bool on)
        {
            flying = on;
            wingsOn = on;
            var pv = data != null ? data.playerVel : null;
            if (pv == null) return;
            // Removal happens only when this instance is the registered entry, so it never
            // unregisters another component's flight.
            if (on) TnFlight.Flying[pv] = this;
            else if (TnFlight.Flying.TryGetValue(pv, out TnArchwing a) && a == this) TnFlight.Flying.Remove(pv);
        }

        internal void StopFlying(bool notify)
        {
            // Clears the forced window even when not flying, which keeps a stale window from
            // starting flight again.
            forcedUntil = 0f;
            if (!flying) return;
            SetFlying(false);
            if (notify && IsLocal && player != null)
            {
                TnWingRpc(player.playerID, false, false);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(TnArchwing), nameof(TnWingRpc), player.playerID, false, false);
            }
        }

        internal void TickPhysics(PlayerVelocity pv)
        {
            if (!flying || TnNet.VelocityField == null || data == null) return;
            // Scaled by TimeHandler.timeScale; a paused or negative scale gives dt of 0 or less,
            // and the step is skipped.
            float dt = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
            if (dt <= 0f) return;
            Vector2 vel = (Vector2)TnNet.VelocityField.GetValue(pv);
            float spd = Mathf.Max(1f, TnConfig.WingSpeed.Value);
            Vector2 dir = data.input != null ? (Vector2)data.input.direction : Vector2.zero;
            // Stick input counts only at magnitude 0.2 or more (0.04 squared). With no input and
            // vel (10,-3), spd 8, the target is (6, 2.4): horizontal speed damps and the player
            // drifts upward.
            Vector2 want = dir.sqrMagnitude >= 0.04f ? dir.normalized * spd : new Vector2(vel.x * 0.6f, spd * 0.3f); // no input: float up
            // The velocity moves toward the target by at least 10 units per second squared.
            vel = Vector2.MoveTowards(vel, want, Mathf.Max(10f, TnConfig.WingAccel.Value) * dt);
            vel.y += 20f * dt; // counter gravity so the glide holds still instead of drifting down
            TnNet.VelocityField.SetValue(pv, vel);
        }

        /// <summary>
        /// Runs on every client, the sender included. Effects play only when the wings turn on and
        /// the body is visible.
        /// </summary>
        [UnboundRPC]
        public static void TnWingRpc(int playerID, bool on, bool launched)
        {
            Player p = Players.ById(playerID);
            TnArchwing a = p != null ? p.GetComponent<TnArchwing>() : null;
            if (a == null) return;
            if (!Players.IsLocal(p.data)) a.wingsOn = on;
            if (!on || !BodyVisibility.Visible(p)) return;
            Sfx.Play("tn_wing", launched ? 0.9f : 0.7f, UnityEngine.Random.Range(0.95f, 1.06f), 0f);
            Vector2 pos = p.transform.position;
            Fx.Flash(pos, 2.8f, TnColors.A(TnColors.Void, 0.8f), 0.18f);
            TnFx.Wisps(pos, 8, 6f, TnColors.A(TnColors.White, 0.8f), 0.4f, 0.14f);
        }

        private void DrawWings(float dt)
        {
            // Runs on all clients, from wingsOn rather than from the owner-only flying flag.
            bool show = wingsOn && Alive && BodyVisibility.Visible(player);
            if (wingL != null) wingL.enabled = show;
            if (wingR != null) wingR.enabled = show;
            if (glow != null) glow.enabled = show;
            Vector2 pos = transform.position;
            // Velocity is estimated from position change, so it also works for remote players.
            // lastPos updates even while hidden, to avoid a jump when the wings reappear.
            Vector2 vel = dt > 0f ? (pos - lastPos) / dt : Vector2.zero;
            lastPos = pos;
            if (!show || wingL == null || wingR == null || glow == null) return;
            float sc = Mathf.Abs(this.transform.lossyScale.x);
            // The flap phase advances at 10 radians per second, plus up to 10 more at speeds of
            // about 16.7 or higher.
            flap += dt * (10f + Mathf.Min(10f, vel.magnitude * 0.6f));
            // Swings the wing angle between -10 and 18 degrees.
            float ang = 4f + 14f * Mathf.Sin(flap);
            float sz = 1.7f * sc;
            Vector3 center = new Vector3(pos.x, pos.y + 0.2f * sc, 0f);
            wingR.transform.position = center;
            wingR.transform.rotation = Quaternion.Euler(0f, 0f, ang);
            wingR.transform.localScale = new Vector3(sz, sz, 1);
            wingL.transform.position = center;
            wingL.transform.rotation = Quaternion.Euler(0f, 0f, -ang);
            // The negative x scale mirrors the right wing's sprite to make the left wing.
            wingL.transform.localScale = new Vector3(-sz, sz, 1);
            // A flicker factor between 0.5 and 1 that dims the wings and the glow together.
            float w = 0.75f + 0.25f * Mathf.Sin(Time.time * 23f);
            wingL.color = wingR.color = new Color(1f, 1f, 1f, 0.9f * w);
            BodyVisibility.SortWithBody(player, wingR, true);
            BodyVisibility.SortWithBody(player, wingL, true);
            glow.transform.position = center;
            glow.transform.localScale = new Vector3(3.6f * sc, 2.4f * sc, 1);
            glow.color = TnColors.A(TnColors.Void, 0.3f * w);
            BodyVisibility.SortWithBody(player, glow, true);
            // light sparks trail out the back of the wings
            sparkTimer -= dt;
            if (sparkTimer <= 0f)
            {
                sparkTimer = 0.03f;
                // Sparks trail opposite the motion, or downward when moving slower than 1 unit per
                // second.
                Vector2 back = vel.sqrMagnitude > 1f ? -vel.normalized : Vector2.down;
                Vector2 sp = pos + back * 0.5f * sc + UnityEngine.Random.insideUnitCircle * 0.25f * sc;
                Fx.Spark(sp, back * UnityEngine.Random.Range(5f, 10f), 0.12f, TnColors.White, 0.28f, 10);
                Fx.Drift(Visuals.GlowSprite, sp, back * 2f, 0.5f * sc, TnColors.A(TnColors.Deep, 0.4f), 0.4f, 0f, 9);
            }
            soundTimer -= dt;
            if (soundTimer <= 0f)
            {
                soundTimer = 0.32f; // low-volume looping layer while flying
                Sfx.Play("tn_wing", 0.18f, UnityEngine.Random.Range(1.2f, 1.35f), 0.1f);
            }
        }

        private void OnDisable()
        {
            // Ends flight and its registry entry without notifying others, and hides the wings at
            // once.
            StopFlying(false);
            wingsOn = false;
            if (wingL != null) wingL.enabled = false;
            if (wingR != null) wingR.enabled = false;
            if (glow != null) glow.enabled = false;
        }

        private void OnDestroy()
        {
            // Unregisters the flight, then destroys the sprite objects created in Start.
            StopFlying(false);
            if (wingL != null) UnityEngine.Object.Destroy(wingL.gameObject);
            if (wingR != null) UnityEngine.Object.Destroy(wingR.gameObject);
            if (glow != null) UnityEngine.Object.Destroy(glow.gameObject);
        }
    }

    /// <summary>
    /// On block, fires a dash along the aim that damages players it passes and then triggers forced
    /// Archwing flight. It does nothing without a TnArchwing on the same object.
    /// </summary>
    public class TnLauncher : BlockTechnique
    {
        private float readyAt;
        private int epoch = -1;
        internal static void RearmAll()
        {
            foreach (TnLauncher l in UnityEngine.Object.FindObjectsOfType<TnLauncher>()) l.readyAt = 0f;
        }
        protected override void OnBlock()
        {
            if (!IsLocal || !Alive) return;
            // A new round epoch rearms the launcher.
            if (epoch != TnRound.Epoch) { epoch = TnRound.Epoch; readyAt = 0f; }
            if (Time.time < readyAt) return;
            TnArchwing wing = GetComponent<TnArchwing>();
            if (wing == null) return;
            // The cooldown, at least 0.5 seconds, starts before the dash, so repeated blocks
            // cannot stack launches.
            readyAt = Time.time + Mathf.Max(0.5f, TnConfig.LaCooldown.Value);
            Vector2 aim = AimOwner();
            float dist = Mathf.Max(1f, TnConfig.LaDistance.Value);
            float spd = Mathf.Max(5f, TnConfig.LaSpeed.Value);
            TnVoidDash.Broadcast(player, transform.position, aim, dist, spd, TnWake.Style.Launch);
            // One set per launch, handed to every slice callback of this dash.
            var hit = new HashSet<int>();
            float dmg = Mathf.Max(0f, TnConfig.LaDamage.Value) * DamageScale(Gun);
            float kb = Mathf.Max(0f, TnConfig.DashKnockback.Value), rad = Mathf.Max(0f, TnConfig.DashHitRadius.Value);
            float flight = Mathf.Max(0.2f, TnConfig.LaFlight.Value);
            // The second callback, when TnDash invokes it, starts forced flight, but only if the
            // wing still exists and the player is alive.
            TnDash.Begin(player, aim, dist, spd, 0.6f, "Archwing Launcher",
                (a, b) => TnVoidDash.SliceAlong(player, a, b, aim, hit, dmg, kb, rad),
                () => { if (wing != null && Alive) wing.BeginForced(flight); });
            TnLog.First("launcher", $"Archwing Launcher fired for the first time ({dist:0.#} unit launch, {flight:0.#}s flight).");
        }
    }
}
