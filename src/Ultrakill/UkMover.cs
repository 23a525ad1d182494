/*
 * Moves a player's body through scripted dashes and pulls by writing its velocity during the
 * physics step. BeginDash or BeginPull registers the mover in Active, keyed by its PlayerVelocity.
 * A Harmony prefix on PlayerVelocity.FixedUpdate finds the mover there and calls Tick before the
 * game's own update, and a second prefix skips Gravity while a move runs. A move ends when it runs
 * out of distance or time, reaches the pull anchor or can no longer move; Glide then trims the
 * speed left along the move direction. Update cancels a move that no tick reached within half a
 * second.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Sections.Ultrakill
{
    public class UkMover : MonoBehaviour
    {
        /// <summary>
        /// The registry that the FixedUpdate prefix reads: it maps each body's velocity component
        /// to the mover now driving it.
        /// </summary>
        internal static readonly Dictionary<PlayerVelocity, UkMover> Active = new Dictionary<PlayerVelocity, UkMover>();

        private Player player;
        private CharacterData data;
        private PlayerVelocity vel;

        private enum Mode { None, Dash, Pull }
        private Mode mode = Mode.None;
        private Vector2 dir;
        private Vector2 anchor;
        private Vector2 startPos;
        private float speed;
        private float left;
        private float timeLeft;
        private float stopDist;
        private float startedAt;
        private int ticks;
        private bool warned;
        private string label = "";

        internal static UkMover For(Player p)
        {
            return p.GetComponent<UkMover>() ?? p.gameObject.AddComponent<UkMover>();
        }

        internal bool Moving { get { return mode != Mode.None && vel != null; } }

        internal static bool IsMoving(Player p)
        {
            UkMover m = p != null ? p.GetComponent<UkMover>() : null;
            return m != null && m.Moving;
        }

        private void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
        }

        /// <summary>
        /// Tick falls back to Glide when this turns false in the middle of a move, and Start
        /// refuses a new move.
        /// </summary>
        private bool CanMove
        {
            get
            {
                return data != null && !data.dead && data.isPlaying && !data.isStunned && gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// Returns false when Start refuses. Distance is raised to at least 0.3 and speed to at
        /// least 5. The time limit is 1.6 times the ideal duration plus 0.05 s: distance 6 at speed
        /// 30 is 0.2 s ideal and 0.37 s allowed. The first velocity is written at once.
        /// </summary>
        internal bool BeginDash(Vector2 direction, float distance, float dashSpeed, string why)
        {
            if (!Start(why)) return false;
            mode = Mode.Dash;
            dir = direction.normalized;
            speed = Mathf.Max(5f, dashSpeed);
            left = Mathf.Max(0.3f, distance);
            timeLeft = left / speed * 1.6f + 0.05f;
            UkNet.VelocityField.SetValue(vel, dir * speed);
            return true;
        }

        /// <summary>
        /// Pulls toward a fixed point until within stopAt (at least 0.3) or until the time, clamped
        /// to 0.05–2 s, runs out. Unlike a dash, no velocity is set before the first Tick.
        /// </summary>
        internal bool BeginPull(Vector2 point, float pullSpeed, float stopAt, float seconds, string why)
        {
            if (!Start(why)) return false;
            mode = Mode.Pull;
            anchor = point;
            speed = Mathf.Max(5f, pullSpeed);
            stopDist = Mathf.Max(0.3f, stopAt);
            timeLeft = Mathf.Clamp(seconds, 0.05f, 2f);
            return true;
        }

        /// <summary>
        /// Ends any running move first, so a new move replaces the old one and rewrites this body's
        /// Active entry. Fails when the velocity field could not be reached or the player has no
        /// PlayerVelocity.
        /// </summary>
        private bool Start(string why)
        {
            if (!CanMove || data.playerVel == null || UkNet.VelocityField == null) return false;
            End();
            vel = data.playerVel;
            label = why ?? "";
            ticks = 0;
            startedAt = Time.time;
            startPos = transform.position;
            Active[vel] = this;
            return true;
        }

        /// <summary>
        /// Called once per physics step by the prefix. Being handed a PlayerVelocity other than the
        /// one captured at Start ends the move.
        /// </summary>
        internal void Tick(PlayerVelocity pv)
        {
            if (pv == null || pv != vel)
            {
                End();
                return;
            }
            // The step follows the game's time scale, so slow motion shrinks both the distance and
            // the time used per tick. A time scale of 0 leaves the move untouched.
            float step = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
            if (step <= 0f) return;
            if (!CanMove || timeLeft <= 0f)
            {
                Glide(pv);
                return;
            }
            timeLeft -= step;
            ticks++;

            if (mode == Mode.Dash)
            {
                if (left <= 0.001f) { Glide(pv); return; }
                // The last tick lowers the speed so the body stops on the remaining distance: with
                // 0.2 left, speed 30 and step 0.02, it moves at 10 instead of 30.
                float dashSpeed = (speed * step > left) ? (left / step) : speed;
                UkNet.VelocityField.SetValue(pv, dir * dashSpeed);
                left -= dashSpeed * step;
                return;
            }

            Vector2 delta = anchor - (Vector2)transform.position;
            float dist = delta.magnitude;
            if (dist <= stopDist) { Glide(pv); return; }
            dir = delta / dist;
            // Aims to close the gap to half the stop distance in one step, but never faster than
            // speed. Example: dist 1, stopDist 0.4 and step 0.02 give min(speed, 40).
            float pullSpeed = Mathf.Min(speed, (dist - stopDist * 0.5f) / step);
            UkNet.VelocityField.SetValue(pv, dir * pullSpeed);
        }

        /// <summary>
        /// Cuts the velocity component along dir down to 30% of the move speed, keeps sideways
        /// motion, then ends the move. With speed 30 and 25 along dir, that component drops to 9.
        /// </summary>
        private void Glide(PlayerVelocity pv)
        {
            Vector2 v = (Vector2)UkNet.VelocityField.GetValue(pv);
            float along = Vector2.Dot(v, dir);
            float keep = speed * 0.3f;
            if (along > keep)
            {
                UkNet.VelocityField.SetValue(pv, v - dir * (along - keep));
            }
            End();
        }

        /// <summary>
        /// With no move running it only resets mode. The distance moved is logged once per label,
        /// and only if a tick ran. The Active entry is removed only while it still points at this
        /// mover.
        /// </summary>
        internal void End()
        {
            if (vel != null && ticks > 0)
            {
                float moved = ((Vector2)transform.position - startPos).magnitude;
                UkLog.Once("mover_" + label, string.Format("{0} movement OK: moved {1:0.00} units in {2} physics ticks.", label, moved, ticks));
            }
            UkMover owner;
            if (vel != null && Active.TryGetValue(vel, out owner) && owner == this)
            {
                Active.Remove(vel);
            }
            vel = null;
            mode = Mode.None;
        }

        /// <summary>
        /// A move that no tick reached within 0.5 s means the FixedUpdate prefix is not running.
        /// The warning is logged once per mover, and the move is cancelled each time.
        /// </summary>
        private void Update()
        {
            if (vel != null && ticks == 0 && Time.time - startedAt >= 0.5f)
            {
                if (!warned)
                {
                    warned = true;
                    Plugin.Log?.LogWarning("[ULTRAKILL] a dash/pull started but PlayerVelocity.FixedUpdate never ticked it: UkMoverPatch is not running.");
                }
                End();
            }
        }

        /// <summary>
        /// The values are copied first because End removes entries from Active during the loop.
        /// </summary>
        internal static void StopAll()
        {
            foreach (UkMover m in new List<UkMover>(Active.Values))
            {
                if (m != null) m.End();
            }
            Active.Clear();
        }

        private void OnDisable() { End(); }
        private void OnDestroy() { End(); }
    }

    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class UkMoverPatch
    {
        /// <summary>
        /// The Count check keeps the no-move case cheap. A destroyed mover is dropped from the
        /// registry. An exception also drops the entry, so a failing mover is not retried every
        /// physics step.
        /// </summary>
        private static void Prefix(PlayerVelocity __instance)
        {
            if (UkMover.Active.Count == 0 || __instance == null) return;
            try
            {
                UkMover m;
                if (!UkMover.Active.TryGetValue(__instance, out m)) return;
                if (m == null) { UkMover.Active.Remove(__instance); return; }
                m.Tick(__instance);
            }
            catch (System.Exception e)
            {
                UkMover.Active.Remove(__instance);
                UkLog.Warn("Dash or pull tick", e);
            }
        }
    }

    // Gravity is skipped while a dash or pull drives the velocity, so it cannot fight the movement.
    [HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    internal static class UkMoverGravityPatch
    {
        /// <summary>
        /// Returning false skips Gravity.FixedUpdate for a body whose mover is running.
        /// </summary>
        private static bool Prefix(Gravity __instance)
        {
            if (UkMover.Active.Count == 0 || __instance == null) return true;
            UkMover m = __instance.GetComponent<UkMover>();
            return m == null || !m.Moving;
        }
    }
}
