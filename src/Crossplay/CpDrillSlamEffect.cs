/*
 * Detects a fast dash made by the local carrier shortly after a block, rams enemies along it, and
 * may end it in a slam. OnBlock only opens a short watch window. LateUpdate samples the transform
 * each frame and measures speed over a short span. It starts a dash on high speed, rams along each
 * frame's segment, and ends the dash when speed drops or time runs out. A dash long enough ends in
 * Slam, which sets the cooldown in readyAt. The static RPC methods draw the hit and slam visuals
 * locally and on the other clients.
 */
using System;
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Sections.TheFinals;
using ElnoTix.Util;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Crossplay
{
    /// <summary>Drill N Slam: a fast dash right after a block rams enemies along its path and, if long enough,
    ///  ends in a crater slam that opens a volley, once per cooldown. The dash is read from the local carrier's
    ///  own position.</summary>
    public class CpDrillSlamEffect : BlockTechnique
    {
        /// <summary>
        /// The speeds are in world units per second, a dash may start only within WatchSeconds of a
        /// block, and MinDistance is the straight-line length a dash needs before it slams.
        /// </summary>
        private const float StartSpeed = 26f, EndSpeed = 12f, WatchSeconds = 0.5f, MinDistance = 2.5f;
        /// <summary>
        /// Holds about the last 0.6 s of position samples so speed is measured over several frames
        /// rather than one jittery frame.
        /// </summary>
        private readonly List<Sample> buf = new List<Sample>();
        /// <summary>
        /// Player IDs already hit in the current dash; OnBlock clears it, so each enemy is rammed
        /// at most once per dash.
        /// </summary>
        private readonly HashSet<int> rammed = new HashSet<int>();
        /// <summary>
        /// Only Slam sets readyAt, so a dash that ends too short costs no cooldown; rearming zeroes
        /// it.
        /// </summary>
        private float readyAt, watchUntil, dashStartT;
        private bool dashing;
        private Vector2 dashStart, last;
        private struct Sample { public float T; public Vector2 P; }

        /// <summary>Drops any pending dash on every active instance and clears its cooldown.</summary>
        internal static void RearmAll()
        {
            foreach (CpDrillSlamEffect e in UnityEngine.Object.FindObjectsOfType<CpDrillSlamEffect>()) e.Cancel(rearm: true);
        }

        /// <summary>
        /// Stops any dash and closes the watch window; readyAt is cleared only when rearm is true.
        /// </summary>
        private void Cancel(bool rearm)
        {
            dashing = false;
            watchUntil = 0f;
            buf.Clear();
            if (rearm) readyAt = 0f;
        }

        /// <summary>
        /// Only arms the watch; last is seeded here so the jump check on the next frame compares
        /// against the block position.
        /// </summary>
        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Time.time < readyAt) return;
            watchUntil = Time.time + WatchSeconds;
            dashing = false;
            rammed.Clear();
            buf.Clear();
            last = transform.position;
        }

        private void LateUpdate()
        {
            try
            {
                if (!IsLocal) return;
                if (!Alive) { Cancel(false); return; }
                // Past this point either a dash is running or the post-block window is still open.
                if (!dashing && Time.time > watchUntil) return;
                float now = Time.time;
                Vector2 p = transform.position;
                if ((p - last).magnitude > 7.0) { Cancel(false); return; } // a teleport/launch, not a dash
                buf.Add(new Sample { T = now, P = p });
                while (buf.Count > 0 && now - buf[0].T > 0.6f) buf.RemoveAt(0);
                // Falls back to the oldest sample when none is old enough, for example samples at
                // 0.95 to 1.00 with now = 1.00 give prev at 0.95 and dt 0.05.
                Vector2 prev = buf[0].P;
                float prevT = buf[0].T;
                for (int i = buf.Count - 1; i >= 0; i--)
                {
                    // Walking newest to oldest picks the most recent sample at least 0.06 s old as
                    // the speed baseline.
                    if (buf[i].T <= now - 0.06f) { prev = buf[i].P; prevT = buf[i].T; break; }
                }
                float dt = now - prevT;
                // Spans of 0.015 s or less read as zero speed; for example 1.8 units over 0.066 s
                // gives about 27.3, enough to start a dash.
                float speed = dt > 0.015f ? (p - prev).magnitude / dt : 0f;
                if (!dashing)
                {
                    // The dash start is the baseline sample, so the ground covered during the
                    // measuring span counts toward length and is rammed at once.
                    if (speed >= StartSpeed) { dashing = true; dashStart = prev; dashStartT = now; Ram(prev, p); }
                }
                else
                {
                    // Each frame rams only the segment since the previous frame, so consecutive
                    // calls cover the whole path.
                    Ram(last, p);
                    // The 1 s cap ends even a dash that never slows.
                    if (speed < EndSpeed || now - dashStartT > 1.0f)
                    {
                        dashing = false;
                        watchUntil = 0f;
                        // For example, a start at (0,0) and an end at (3,0) give 3 ≥ 2.5, so it
                        // slams; a shorter dash ends with no slam and no cooldown.
                        if (Vector2.Distance(dashStart, p) >= MinDistance) Slam(p, p - dashStart);
                    }
                }
                last = p;
            }
            catch (Exception e) { CpLog.Warn("drillwatch", "Drill N Slam watch: " + e.Message); Cancel(false); }
        }

        /// <summary>The dash line ran over enemies this frame: each enemy near it (once per dash) takes damage
        ///  and an upward knock.</summary>
        private void Ram(Vector2 a, Vector2 b)
        {
            Vector2 dir = b - a;
            if (dir.sqrMagnitude < 0.0001f) return; // stationary sample-to-sample; nothing to ram along
            dir.Normalize();
            // An enemy counts as hit when its centre lies within both radii plus 0.4 of the
            // segment.
            float mr = Players.Radius(player);
            float dmg = Mathf.Max(0f, CpCfg.DsRamDamage.Value) * CpNet.Scale(player);
            foreach (Player e in CpNet.Enemies(player))
            {
                // The ID is recorded before damage, so an enemy whose Damage call fails is still
                // skipped for the rest of the dash.
                if (rammed.Contains(e.playerID)) continue;
                Vector2 q = e.transform.position;
                if (Bullets.DistanceToSegment(q, a, b) > mr + Players.Radius(e) + 0.4f) continue;
                rammed.Add(e.playerID);
                if (!CpNet.Damage(player, e, dir, dmg)) continue;
                // The knock follows the dash direction tilted slightly upward, renormalised and
                // then scaled by the launch setting.
                CpNet.Knock(e, (dir + Vector2.up * 0.35f).normalized * Mathf.Max(0f, CpCfg.DsRamLaunch.Value), 0.5f);
                // The position is re-read after the knock so the sparks appear where the enemy now
                // is.
                q = e.transform.position;
                CpRpcRam(q.x, q.y, dir.x, dir.y);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(CpDrillSlamEffect), nameof(CpRpcRam), q.x, q.y, dir.x, dir.y);
                CpLog.First("drillram", "Drill N Slam rammed player " + e.playerID + " for " + dmg.ToString("0") + ".");
            }
        }

        /// <summary>End of a long enough dash: crater slam and shockwave, the drill visuals, an optional refill,
        ///  then a volley opens.</summary>
        private void Slam(Vector2 at, Vector2 travel)
        {
            // The cooldown is at least 0.5 s and starts at the slam.
            readyAt = Time.time + Mathf.Max(0.5f, CpCfg.DsCooldown.Value);
            // A near-zero travel vector would normalise badly, so the slam faces down instead.
            Vector2 norm = travel.sqrMagnitude > 0.01f ? travel.normalized : Vector2.down;
            float radius = Mathf.Max(0.5f, CpCfg.DsSlamRadius.Value);
            TfSlam.Send(player, at, norm, Mathf.Max(0f, CpCfg.DsCrater.Value), radius, "Drill N Slam");
            TfNet.Shockwave(player, at, radius, Mathf.Max(0f, CpCfg.DsSlamDamage.Value) * CpNet.Scale(player),
                Mathf.Max(0f, CpCfg.DsSlamLaunch.Value));
            CpRpcDrillFx(at.x, at.y, norm.x, norm.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(CpDrillSlamEffect), nameof(CpRpcDrillFx), at.x, at.y, norm.x, norm.y);
            // Because && short-circuits, Reload runs only when the refill option is on.
            bool refilled = CpCfg.DsRefill.Value && CpNet.Reload(player);
            CpShots.Open(player, CpShots.DrillVolley, Mathf.Max(0f, CpCfg.DsVolleySeconds.Value), true);
            CpLog.First("drillslam", "Drill N Slam: a block dash ended in a slam for the first time (dash " +
                                     travel.magnitude.ToString("0.0") + " units, refilled " + refilled + ").");
        }

        [UnboundRPC]
        public static void CpRpcRam(float x, float y, float dx, float dy)
        {
            Vector2 p = new Vector2(x, y);
            // Visual and sound only; the damage was already dealt by the caller.
            Fx.Flash(p, 2f, CpColors.A(CpColors.Orange, 0.85f), 0.14f);
            Fx.Sparks(p, new Vector2(dx, dy), 90f, 12, 6f, 16f, CpColors.Orange, 0.30f, 0.13f);
            CpFx.Throttled("cp_drill", 0.7f, 1.25f, 0.08f);
        }

        /// <summary>Everyone: a drill-bit spark burst (no shockwave, no knockback, no damage) marks a volley
        ///  being armed by a block dash.</summary>
        [UnboundRPC]
        public static void CpRpcDrillFx(float x, float y, float dx, float dy)
        {
            Vector2 at = new Vector2(x, y);
            Sprite bit = CpFx.Sprite("cp_drillbit", null);
            // The spinner is drawn only when the sprite loads; the sparks and sound play either
            // way.
            if (bit != null) Fx.Spinner(bit, at, 2.4f, Color.white, 0.40f, 900f, 18);
            for (int i = 0; i < 8; i++)
            {
                // Eight sparks spaced 45 degrees apart form a full ring, alternating orange and
                // pale.
                float a = i * 45f * Mathf.Deg2Rad;
                Fx.Spark(at, new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 12f, 0.18f,
                    i % 2 == 0 ? CpColors.Orange : CpColors.Pale, 0.35f, 17);
            }
            Sfx.Play("cp_drill", 0.9f, UnityEngine.Random.Range(0.92f, 1.04f));
        }

        /// <summary>Disabling drops any pending dash.</summary>
        private void OnDisable() { Cancel(false); }
    }
}
