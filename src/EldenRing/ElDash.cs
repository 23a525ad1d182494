using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Sections.EldenRing
{
    /// <summary>
    /// A distance dash without teleporting. The dash holds PlayerVelocity's
    /// "velocity" field at the dash vector for the travel window.
    /// </summary>
    internal sealed class ElDashRun
    {
        public Player Owner;
        public CharacterData Data;
        public PlayerVelocity Pv;
        public Vector2 Dir;
        public Vector2 StartPos;
        public float Speed;
        public float Left;        // world units still to cover
        public float TimeLeft;    // safety timeout
        public float ExitKeep;    // fraction of dash speed kept along the dash axis on release
        public float StartedAt;   // Time.time at Begin - drives the stall watchdog
        public int Ticks;         // times PlayerVelocity.FixedUpdate actually ran us
        public bool Seen;
        public bool EndOnGround;
        public string Tag;

        /// <summary>Invoked with the from/to world points of the segment just covered.</summary>
        public Action<Vector2, Vector2> OnStep;

        /// <summary>Invoked once when the travel window ends.</summary>
        public Action<bool /*landed*/> OnEnd;
    }

    internal static class ElDash
    {
        internal static readonly Dictionary<PlayerVelocity, ElDashRun> Runs =
            new Dictionary<PlayerVelocity, ElDashRun>();

        /// <summary>Starts a dash. Returns false if the owner cannot take one right now.</summary>
        internal static bool Begin(Player p, Vector2 dir, float distance, float speed, float exitKeep,
            string tag, Action<Vector2, Vector2> onStep = null, Action<bool> onEnd = null, bool endOnGround = false)
        {
            if (p == null || p.data == null || p.data.playerVel == null || ElNet.VelocityField == null) return false;
            // Tiny distances, very slow speeds and zero directions are rejected, which also keeps
            // the timeout division below finite.
            if (distance <= 0.05f || speed <= 0.5f || dir.sqrMagnitude < 0.0001f) return false;

            PlayerVelocity pv = p.data.playerVel;
            // Only one dash per body is allowed. A running one is ended with no glide and its
            // OnEnd fires as not landed.
            if (Runs.TryGetValue(pv, out ElDashRun old)) Finish(old, false, false);

            var run = new ElDashRun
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
                EndOnGround = endOnGround
            };
            Runs[pv] = run;
            // The velocity is set right away so the first physics tick already moves at dash
            // speed.
            ElNet.VelocityField.SetValue(pv, run.Dir * speed);
            // The runner must exist before any dash, or a dash that never gets ticked would never
            // be ended.
            ElRunner.Ensure();
            return true;
        }

        internal static bool IsDashing(CharacterData d)
        {
            return d != null && d.playerVel != null && Runs.Count > 0 && Runs.ContainsKey(d.playerVel);
        }

        // ---- driven by ElDashPatch.Prefix, i.e. from inside PlayerVelocity.FixedUpdate ----

        internal static void Tick(PlayerVelocity pv)
        {
            if (!Runs.TryGetValue(pv, out ElDashRun run)) return;
            run.Seen = true;

            CharacterData d = run.Data;
            bool ok = d != null && !d.dead && d.isPlaying && !d.isStunned
                && ElNet.Simulated(d) && run.Owner != null && run.Owner.gameObject.activeInHierarchy;
            float dt = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);

            // Waiting two ticks stops a dash that starts on the ground from ending at once.
            if (run.EndOnGround && run.Ticks > 1 && d != null && d.isGrounded) { Finish(run, false, true); return; }
            if (run.Left <= 0.001f || run.TimeLeft <= 0f || !ok) { Finish(run, true, false); return; }
            // This check comes after the end checks, so a zero time scale still ends a dash whose
            // owner died.
            if (dt <= 0f) return; // hit stop: hold the line, lose no distance

            float fullStep = run.Speed * dt;
            // The last step slows down so the dash covers exactly the remaining distance. Example:
            // 0.3 left at 30 speed with dt 0.02 gives 15 speed.
            float stepSpeed = fullStep > run.Left ? run.Left / dt : run.Speed;
            ElNet.VelocityField.SetValue(pv, run.Dir * stepSpeed);

            Vector2 from = run.Owner.transform.position;
            try { run.OnStep?.Invoke(from, from + run.Dir * stepSpeed * dt); }
            catch (Exception ex) { ElLog.Warn("dashstep", "Dash step failed: " + ex); }

            run.Left -= stepSpeed * dt;
            run.TimeLeft -= dt;
            run.Ticks++;
        }

        internal static void Finish(ElDashRun run, bool glide, bool landed)
        {
            if (run == null) return;
            // The entry is removed only if it is still this run, so a run replaced by a newer dash
            // does not remove the new one.
            if (Runs.TryGetValue(run.Pv, out ElDashRun cur) && ReferenceEquals(cur, run)) Runs.Remove(run.Pv);
            try
            {
                // Trim the speed along the dash axis to what the exit keeps.
                if (run.Pv != null && ElNet.VelocityField != null)
                {
                    Vector2 v = (Vector2)ElNet.VelocityField.GetValue(run.Pv);
                    float along = Vector2.Dot(v, run.Dir);
                    // Without glide, all forward speed along the dash axis is removed. Sideways
                    // speed and backward speed are never touched.
                    float keep = glide ? run.Speed * run.ExitKeep : 0f;
                    if (along > keep) ElNet.VelocityField.SetValue(run.Pv, v - run.Dir * (along - keep));
                }
                // First time the hook has demonstrably run through the real game code.
                if (run.Ticks > 0 && run.Owner != null)
                {
                    float moved = ((Vector2)run.Owner.transform.position - run.StartPos).magnitude;
                    ElLog.First("dash:" + run.Tag, string.Format("{0} dash OK (ElDashPatch on PlayerVelocity.FixedUpdate is running): moved {1:0.0} units in {2} ticks.",
                        run.Tag, moved, run.Ticks));
                }
                run.OnEnd?.Invoke(landed);
            }
            catch (Exception ex) { ElLog.Warn("dashend", "Dash end failed: " + ex.Message); }
        }

        /// <summary>
        /// Ends dashes whose owner is gone, that were never ticked by
        /// PlayerVelocity.FixedUpdate, or that have run for too long, so nobody is
        /// left stranded mid-air.
        /// </summary>
        internal static void Watchdog()
        {
            if (Runs.Count == 0) return;
            List<ElDashRun> dead = null;
            foreach (ElDashRun r in Runs.Values)
            {
                bool gone = r.Owner == null || r.Pv == null || !r.Owner.gameObject.activeInHierarchy;
                bool stalled = !r.Seen && Time.time - r.StartedAt > 0.5f;
                if (stalled) ElLog.Warn("dashstall", "A dash started but PlayerVelocity.FixedUpdate never ticked it: ElDashPatch is not running.");
                // Three seconds is a hard ceiling that no dash can outlast, whatever its timeout.
                if (gone || stalled || Time.time - r.StartedAt > 3f) (dead ?? (dead = new List<ElDashRun>())).Add(r);
            }
            // Finishing happens after the loop because Finish removes entries from Runs.
            if (dead != null) foreach (ElDashRun r in dead) Finish(r, false, false);
        }

        /// <summary>Cancels any dash this player owns (death, round end, handler reset).</summary>
        internal static void Stop(Player p)
        {
            if (p == null || p.data == null || p.data.playerVel == null) return;
            if (!Runs.TryGetValue(p.data.playerVel, out ElDashRun run)) return;
            // OnEnd is cleared first so a cancelled dash does not run its landing or end effects.
            run.OnEnd = null;
            Finish(run, false, false);
        }

        internal static void ClearAll()
        {
            // The values are copied before the loop because Finish changes Runs while it runs.
            foreach (ElDashRun r in new List<ElDashRun>(Runs.Values)) { r.OnEnd = null; Finish(r, false, false); }
            Runs.Clear();
        }
    }

    /// <summary>
    /// The dash drive: a prefix on PlayerVelocity.FixedUpdate, the method that
    /// applies the "velocity" field to the rigidbody every tick.
    /// </summary>
    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class ElDashPatch
    {
        private static void Prefix(PlayerVelocity __instance)
        {
            // This returns early so the hook costs almost nothing on every body's tick when no one
            // is dashing.
            if (ElDash.Runs.Count == 0 || __instance == null) return;
            try { ElDash.Tick(__instance); }
            catch (Exception ex)
            {
                // One broken dash must never take down movement for every player.
                ElDash.Runs.Remove(__instance);
                ElLog.Warn("dashtick", "Dash tick failed (further errors hidden): " + ex);
            }
        }
    }

    /// <summary>
    /// Skips gravity for a character that is dashing, so the dash holds its altitude.
    /// </summary>
    [HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    internal static class ElDashGravityPatch
    {
        private static bool Prefix(Gravity __instance)
        {
            if (ElDash.Runs.Count == 0 || __instance == null) return true;
            // Returning false skips the original Gravity.FixedUpdate for this tick.
            return !ElDash.IsDashing(__instance.GetComponent<CharacterData>());
        }
    }
}
