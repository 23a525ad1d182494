/*
 * Drives custom player motion by writing the velocity field of the game's PlayerVelocity from a
 * Harmony prefix on its FixedUpdate. Dash stores one FrDashRun per body in Runs. On each physics
 * tick, Physics first advances a dash. If there is none, a registered mover may claim the tick;
 * otherwise root and float statuses apply, and then any active pull. A second prefix skips the
 * game's Gravity.FixedUpdate while a dash, a NoGravity entry, Hold or Float applies. Both prefixes
 * do nothing unless Busy. FrRunner runs Watchdog every frame, and ClearAll drops all state.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using ElnoTix.Util;
using ElnoTix.Core;

namespace ElnoTix.Sections.Frames
{
    /// <summary>
    /// State of one dash. Left is the distance still to cover, TimeLeft is the remaining time
    /// budget in scaled seconds, and ExitKeep is the fraction of Speed kept along Dir when the dash
    /// ends.
    /// </summary>
    internal sealed class FrDashRun
    {
        public Player Owner;
        public CharacterData Data;
        public PlayerVelocity Pv;
        public Vector2 Dir;
        public Vector2 StartPos;
        public Transform Homing;
        public float Speed;
        public float Left;
        public float TimeLeft;
        public float ExitKeep;
        public float StopShort;
        public float StartedAt;
        public int Ticks;
        /// <summary>
        /// Set by the first physics tick that reaches this run. Watchdog uses it to detect dashes
        /// that are never ticked.
        /// </summary>
        public bool Seen;
        public string Tag;
        public Action<Vector2, Vector2> OnStep;
        public Action OnEnd;
    }

    /// <summary>
    /// Custom movement: dashes, per-player movers, pulls and status drag.
    ///
    /// The work happens in a <b>Harmony prefix</b> on the real
    /// <c>PlayerVelocity.FixedUpdate</c>, so it runs inside the engine's own physics
    /// clock and follows its time scale: while the clock is stopped a dash
    /// <i>waits</i> instead of running out without ever being applied.
    /// </summary>
    internal static class FrMove
    {
        /// <summary>
        /// Gates both prefixes: while nothing is active, the game's velocity and gravity run
        /// untouched.
        /// </summary>
        internal static bool Busy
        {
            get { return Runs.Count > 0 || Movers.Count > 0 || Pulls.Count > 0 || FrStatus.ActiveCount > 0; }
        }

        /// <summary>The single dash. Returns false if the game pieces are missing —
        /// without them the dash would silently do nothing.</summary>
        internal static bool Dash(Player p, Vector2 dir, float distance, float speed,
            float exitKeep, string tag,
            Action<Vector2, Vector2> onStep = null, Action onEnd = null,
            Transform homing = null, float stopShort = 0f)
        {
            if (p == null || p.data == null || p.data.playerVel == null || FrNet.VelocityField == null) return false;
            // Rejects near-zero distances, speeds and directions. Dir is normalized below, so a
            // zero vector cannot be used.
            if (distance <= 0.05f || speed <= 0.5f || dir.sqrMagnitude < 1e-4f) return false;

            PlayerVelocity pv = p.data.playerVel;
            FrDashRun old;
            // A new dash on the same body ends the old one with arrived false, so the old OnEnd
            // does not run.
            if (Runs.TryGetValue(pv, out old)) Finish(old, false);

            // TimeLeft allows 60% slack plus 0.05 s. Example: distance 6 at speed 30 takes 0.2 s,
            // so the budget is 0.2*1.6+0.05 = 0.37 s. After that the dash ends even if blocked.
            FrDashRun r = new FrDashRun
            {
                Owner = p,
                Data = p.data,
                Pv = pv,
                Dir = dir.normalized,
                Speed = speed,
                Left = distance,
                TimeLeft = distance / speed * 1.6f + 0.05f,
                ExitKeep = Mathf.Clamp01(exitKeep),
                StartedAt = Time.time,
                StartPos = p.transform.position,
                Tag = tag,
                OnStep = onStep,
                OnEnd = onEnd,
                Homing = homing,
                StopShort = stopShort
            };
            Runs[pv] = r;
            // Owned from this tick.
            FrNet.VelocityField.SetValue(pv, r.Dir * speed);
            // Makes sure the watchdog object exists.
            FrRunner.Ensure();
            return true;
        }

        internal static bool Dashing(Player p)
        {
            return p != null && p.data != null && p.data.playerVel != null
                && Runs.ContainsKey(p.data.playerVel);
        }

        internal static void StopDash(Player p)
        {
            if (p == null || p.data == null || p.data.playerVel == null) return;
            FrDashRun r;
            if (Runs.TryGetValue(p.data.playerVel, out r)) Finish(r, false);
        }

        /// <summary>Pull the player toward a point for a while.</summary>
        internal static void SetPull(Player p, Vector2 center, float strength, float seconds)
        {
            if (p == null) return;
            // Keyed by playerID, so a new pull replaces any earlier pull on that player.
            Pulls[p.playerID] = new Pull { Center = center, Until = Time.time + seconds, Strength = strength };
            FrRunner.Ensure();
        }

        /// <summary>
        /// Returns true whenever pv has a run, including the tick that ends it and ticks where the
        /// clock is stopped. Physics then skips movers, statuses and pulls for that tick.
        /// </summary>
        private static bool Tick(PlayerVelocity pv, CharacterData d)
        {
            FrDashRun r;
            if (!Runs.TryGetValue(pv, out r)) return false;
            r.Seen = true;
            // A stun, death, leaving play, an unsimulated body, an inactive owner or a Hold status
            // stops the dash.
            bool alive = d != null && !d.dead && d.isPlaying && !d.isStunned && Simulated(d)
                && r.Owner != null && r.Owner.gameObject.activeInHierarchy
                && !FrStatus.Has(r.Owner, FrStatus.Hold); // a stun or a root ends a dash

            // A target can walk away under a homing dash.
            float dt = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
            // Re-aims at the target each tick and caps Left at the distance to it minus StopShort.
            // Within 0.05 of that point, Left becomes zero and the dash ends as arrived.
            if (r.Homing != null && r.Owner != null)
            {
                Vector2 to = (Vector2)r.Homing.position - (Vector2)r.Owner.transform.position;
                float rem = to.magnitude - r.StopShort;
                if (rem <= 0.05f) r.Left = 0f;
                else { r.Dir = to.normalized; r.Left = Mathf.Min(r.Left, rem); }
            }

            // The dash counts as arrived when the distance is used up, or when the time budget ran
            // out while the player could still act. A dash cut by a stun or death does not count
            // as arrived.
            if (r.Left <= 0.001f || r.TimeLeft <= 0f || !alive)
            {
                Finish(r, alive || r.Left <= 0.001f);
                return true;
            }
            // dt is fixedDeltaTime scaled by the game's time scale, never below zero. At zero the
            // dash keeps its velocity but spends neither distance nor time.
            if (dt <= 0f) return true; // the clock is stopped: the dash waits

            float step = r.Speed;
            // On the last tick, the speed is reduced so the tick covers exactly what is left.
            // Example: speed 30, dt 0.02, Left 0.4. Since 0.6 > 0.4, step becomes 20.
            if (r.Speed * dt > r.Left) step = r.Left / dt;
            // Each tick we own the velocity.
            FrNet.VelocityField.SetValue(pv, r.Dir * step);
            Vector2 before = r.Owner != null ? (Vector2)r.Owner.transform.position : Vector2.zero;
            // OnStep receives the segment this tick's velocity should cover, starting from the
            // current position. Its exceptions are logged so they cannot stop the dash.
            try { r.OnStep?.Invoke(before, before + r.Dir * step * dt); }
            catch (Exception e) { FrLog.Warn("dash step", e); }
            // Left and TimeLeft fall by the planned movement, not the body's actual movement. A
            // blocked body still uses them up.
            r.Left -= step * dt;
            r.TimeLeft -= dt;
            r.Ticks++;
            return true;
        }

        /// <summary>
        /// Removes the run from Runs only if it is still the current one for its body. Example of
        /// exit speed: Speed 30 and ExitKeep 0.3 give keep = 9. If the velocity along Dir is 30, 21
        /// is removed along Dir. Sideways parts and speeds already at or below 9 are left
        /// unchanged.
        /// </summary>
        internal static void Finish(FrDashRun run, bool arrived)
        {
            if (run == null) return;
            FrDashRun cur;
            if (Runs.TryGetValue(run.Pv, out cur) && ReferenceEquals(cur, run)) Runs.Remove(run.Pv);
            try
            {
                if (run.Pv != null && FrNet.VelocityField != null)
                {
                    // Keep part of the dash; never add to the player's own speed.
                    Vector2 v = (Vector2)FrNet.VelocityField.GetValue(run.Pv);
                    float along = Vector2.Dot(v, run.Dir);
                    float keep = run.Speed * run.ExitKeep;
                    if (along > keep) FrNet.VelocityField.SetValue(run.Pv, v - run.Dir * (along - keep));
                }
                // Logs once per tag, and only for dashes that were ticked at least once.
                if (run.Ticks > 0 && run.Owner != null)
                {
                    float moved = ((Vector2)run.Owner.transform.position - run.StartPos).magnitude;
                    // Proves the prefix runs on the engine and the body is moving.
                    FrLog.Once("WARFRAMES", "dash:" + run.Tag,
                        run.Tag + " dash OK (FrMovePhysics on PlayerVelocity.FixedUpdate is running): moved " +
                        moved.ToString("0.0") + " units in " + run.Ticks + " ticks.");
                }
                // OnEnd runs only on arrival, never when a dash is cut or replaced.
                if (arrived) run.OnEnd?.Invoke();
            }
            catch (Exception e) { FrLog.Warn("dash end", e); }
        }

        /// <summary>
        /// Reads the body's private simulated field through reflection. If the read throws, the
        /// body is treated as simulated, so the dash goes on.
        /// </summary>
        internal static bool Simulated(CharacterData d)
        {
            try
            {
                return d != null && d.playerVel != null
                    && Traverse.Create(d.playerVel).Field("simulated").GetValue<bool>();
            }
            catch { return true; }
        }

        // ------------------------------------------------------- the engine prefix ---

        internal static void Physics(PlayerVelocity pv)
        {
            // Only bodies belonging to the local player are driven. Priority order: dash, then
            // mover, then statuses, then pull.
            CharacterData d = pv.GetComponent<CharacterData>() ?? pv.GetComponentInParent<CharacterData>();
            if (d == null || d.player == null || !Players.IsLocal(d)) return; // only ours
            if (d.dead) return;

            // A dash runs in the engine's own clock, so a stopped clock holds it.
            if (Runs.Count > 0 && Tick(pv, d)) return;

            Func<PlayerVelocity, bool> m;
            // A mover returning true claims the tick and nothing below runs. A mover that throws
            // is removed and the tick continues as unclaimed.
            if (Movers.Count > 0 && Movers.TryGetValue(pv, out m) && m != null)
            {
                bool claimed;
                try { claimed = m(pv); }
                catch (Exception e) { Movers.Remove(pv); FrLog.Warn("mover", e); claimed = false; }
                if (claimed) return;
            }

            Player p = d.player;
            if (FrStatus.ActiveCount > 0)
            {
                // Hold zeroes velocity and returns before float or pull, so a rooted player cannot
                // be pulled.
                if (FrStatus.Has(p, FrStatus.Hold))
                {
                    // Rooted: hold still.
                    FrNet.VelocityField.SetValue(pv, Vector2.zero);
                    return;
                }
                float drift = FrStatus.Value(p, FrStatus.Float);
                if (drift > 0f)
                {
                    Vector2 v0 = (Vector2)FrNet.VelocityField.GetValue(pv);
                    // Over about 1/6 s the velocity eases toward half its horizontal speed, with
                    // the Float value as its vertical speed.
                    float a = Mathf.Clamp01(Time.fixedDeltaTime * 6f);
                    FrNet.VelocityField.SetValue(pv, Vector2.Lerp(v0, new Vector2(v0.x * 0.5f, drift), a));
                }
            }

            Pull pull;
            if (Pulls.Count > 0 && Pulls.TryGetValue(p.playerID, out pull))
            {
                // The first tick after the pull expires removes it and applies nothing.
                if (Time.time >= pull.Until) { Pulls.Remove(p.playerID); return; }
                Vector2 to = pull.Center - (Vector2)p.transform.position;
                float rem = to.magnitude;
                // No pull within 0.4 units of the centre. Speed is capped at 8 times the remaining
                // distance, so it slows near the centre. Example: 1 unit away with strength 20
                // aims for 8. The velocity blends 10*fixedDeltaTime toward that per tick.
                if (rem > 0.4f)
                {
                    Vector2 v0 = (Vector2)FrNet.VelocityField.GetValue(pv);
                    Vector2 want = to / rem * Mathf.Min(pull.Strength, rem * 8f);
                    FrNet.VelocityField.SetValue(pv, Vector2.Lerp(v0, want, Mathf.Clamp01(Time.fixedDeltaTime * 10f)));
                }
            }
        }

        /// <summary>True while this player's tick should not be touched by the game's gravity.</summary>
        internal static bool SkipGravity(CharacterData d)
        {
            // Gravity is skipped for bodies that are dashing or listed in NoGravity. It is also
            // skipped while Hold or Float applies, so the custom velocity is not pulled down.
            if (d == null || d.playerVel == null) return false;
            PlayerVelocity pv = d.playerVel;
            if (Runs.ContainsKey(pv) || NoGravity.Contains(pv)) return true;
            Player p = d.player;
            return FrStatus.ActiveCount > 0
                && (FrStatus.Has(p, FrStatus.Hold) || FrStatus.Has(p, FrStatus.Float));
        }

        /// <summary>
        /// Ends runs whose owner or body is gone, that no physics tick reached within 0.5 s, or
        /// that have run over 3 s. Runs are collected first because Finish removes entries from
        /// Runs.
        /// </summary>
        internal static void Watchdog()
        {
            if (Runs.Count == 0) return;
            List<FrDashRun> dead = null;
            foreach (FrDashRun r in Runs.Values)
            {
                bool gone = r.Owner == null || r.Pv == null || !r.Owner.gameObject.activeInHierarchy;
                bool stalled = !r.Seen && Time.time - r.StartedAt > 0.5f;
                if (stalled)
                    FrLog.Warn("dash stall", new Exception(
                        "a dash started but PlayerVelocity.FixedUpdate never ticked it"));
                if (gone || stalled || Time.time - r.StartedAt > 3f)
                    (dead = dead ?? new List<FrDashRun>()).Add(r);
            }
            if (dead != null) foreach (FrDashRun r in dead) Finish(r, false);
        }

        /// <summary>
        /// Finishes runs from a copy because Finish edits Runs. None of them count as arrived, so
        /// no OnEnd runs.
        /// </summary>
        internal static void ClearAll()
        {
            foreach (FrDashRun r in new List<FrDashRun>(Runs.Values)) Finish(r, false);
            Runs.Clear();
            Movers.Clear();
            NoGravity.Clear();
            Pulls.Clear();
        }

        /// <summary>
        /// Keyed by body. A body has at most one dash at a time.
        /// </summary>
        internal static readonly Dictionary<PlayerVelocity, FrDashRun> Runs =
            new Dictionary<PlayerVelocity, FrDashRun>();
        /// <summary>
        /// Per-body tick overrides. Returning true claims the tick.
        /// </summary>
        internal static readonly Dictionary<PlayerVelocity, Func<PlayerVelocity, bool>> Movers =
            new Dictionary<PlayerVelocity, Func<PlayerVelocity, bool>>();
        /// <summary>
        /// Bodies listed here skip the game's gravity.
        /// </summary>
        internal static readonly HashSet<PlayerVelocity> NoGravity = new HashSet<PlayerVelocity>();
        private static readonly Dictionary<int, Pull> Pulls = new Dictionary<int, Pull>();

        private sealed class Pull { public Vector2 Center; public float Until; public float Strength; }
    }

    /// <summary>
    /// A single object that persists across scene loads. It is created on the first dash or pull
    /// and runs Watchdog every frame.
    /// </summary>
    public class FrRunner : MonoBehaviour
    {
        private static FrRunner instance;

        internal static void Ensure()
        {
            if (instance != null) return;
            GameObject go = new GameObject("GV_FrRunner");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<FrRunner>();
        }

        private void Update()
        {
            try { FrMove.Watchdog(); }
            catch (Exception e) { FrLog.Warn("watchdog", e); }
        }
    }

    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class FrMovePhysicsPatch
    {
        /// <summary>
        /// After an exception, the body's dash and mover are dropped without Finish, so no OnEnd
        /// runs and the failure does not repeat every tick. The game's own FixedUpdate still runs
        /// afterwards.
        /// </summary>
        private static void Prefix(PlayerVelocity __instance)
        {
            if (__instance == null || !FrMove.Busy) return;
            try { FrMove.Physics(__instance); }
            catch (Exception e)
            {
                FrMove.Runs.Remove(__instance);
                FrMove.Movers.Remove(__instance);
                FrLog.Warn("movement tick", e);
            }
        }
    }

    [HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    internal static class FrGravityPatch
    {
        /// <summary>
        /// Returning false skips the game's Gravity.FixedUpdate. Any error falls back to running
        /// it.
        /// </summary>
        private static bool Prefix(Gravity __instance)
        {
            if (!FrMove.Busy || __instance == null) return true;
            try { return !FrMove.SkipGravity(__instance.GetComponent<CharacterData>() ?? __instance.GetComponentInParent<CharacterData>()); }
            catch { return true; }
        }
    }

    /// <summary>One frame per player.</summary>
    internal static class FrGate
    {
        private static bool exclusive;
        /// <summary>
        /// The flag makes the exclusive set register only once.
        /// </summary>
        internal static void OneFramePerPlayer()
        {
            if (exclusive) return;
            exclusive = true;
            CardGate.Exclusive("Revenant", "Ash", "Atlas", "Grendel", "Styanax", "Mesa", "Rhino");
        }
    }
}
