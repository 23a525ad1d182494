/*
 * Calls down an orbital strike on the nearest enemy. OnRail runs only on the owning client: it
 * picks the nearest enemy within 200 units, sets a busy window, and broadcasts a lock so every
 * client spawns a CpRailLock reticle. It then schedules two callbacks. The first, at 62% of the
 * delay, refreshes the aim mark from the target's position. The second, at the full delay, calls
 * Strike. Strike applies damage and knockback on the owner side to every enemy near a vertical
 * segment, then broadcasts the beam visuals. CpRailLock tracks its target for the same 62% of its
 * life, so the reticle freezes where the column lands.
 */
using System;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Crossplay
{
    /// <summary>Orbital Railcannon: paints the nearest enemy with a visible lock, then drops a full-height column that hits every enemy in its path and knocks them up and away from its center.</summary>
    public class CpOrbitalRailEffect : MonoBehaviour
    {
        /// <summary>
        /// Time.time before which new rolls are ignored. It covers the delay plus 0.1 s, so a
        /// second lock cannot start before the strike lands.
        /// </summary>
        private float busyUntil;

        internal static void ResetAll()
        {
            foreach (CpOrbitalRailEffect e in UnityEngine.Object.FindObjectsOfType<CpOrbitalRailEffect>())
            {
                e.busyUntil = 0f;
            }
        }

        /// <summary>Owner-side rail roll: a telegraphed lock, then the column.</summary>
        internal static void OnRail(int playerID)
        {
            Player p = Players.ById(playerID);
            CpOrbitalRailEffect fx = p != null ? p.GetComponent<CpOrbitalRailEffect>() : null;
            // Ignores the call unless the player has the component, is local and alive, and is not
            // already busy.
            if (fx == null || !Players.IsLocal(p.data) || !CpNet.Alive(p) || Time.time < fx.busyUntil)
            {
                return;
            }
            Player target = CpNet.Nearest(p, p.transform.position, 200f, false);
            if (target == null)
            {
                return;
            }
            // Clamped to 0.3–3 s. The same value is sent to every client, so the reticle's life
            // matches the strike time.
            float delay = Mathf.Clamp(CpCfg.OrDelay.Value, 0.3f, 3f);
            fx.busyUntil = Time.time + delay + 0.1f;
            CpRpcLock(playerID, target.playerID, delay);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(CpOrbitalRailEffect), nameof(CpRpcLock), new object[] { playerID, target.playerID, delay });
            }
            // With a 1 s delay the mark freezes at 0.62 s, leaving 0.38 s of warning at the final
            // spot. The 0.62 factor matches CpRailLock.Update.
            float track = delay * 0.62f;
            // Both lambdas capture this same variable. The tracking callback reassigns it, and
            // Strike reads the updated value when it runs. If the target is dead at the tracking
            // time, the first position stays.
            Vector2 mark = target.transform.position;
            CpLater.After(track, "raillock", () =>
            {
                if (CpNet.Alive(target))
                {
                    mark = target.transform.position;
                }
            });
            CpLater.After(delay, "railstrike", () => Strike(p, target, mark));
            CpLog.First("raillock", $"Orbital Railcannon painted player {target.playerID} for the first time.");
        }

        /// <summary>
        /// Runs later on the owner's client. A dead owner cancels the strike.
        /// </summary>
        private static void Strike(Player owner, Player target, Vector2 mark)
        {
            if (!CpNet.Alive(owner))
            {
                return;
            }
            float width = Mathf.Clamp(CpCfg.OrWidth.Value, 0.3f, 4f);
            // The column runs from 2 units above the map top to 4 units below the mark.
            float top = MapBounds.Top + 2f;
            float bottomY = mark.y - 4f;
            Vector2 a = new Vector2(mark.x, top);
            Vector2 b = new Vector2(mark.x, bottomY);
            float dmg = Mathf.Max(0f, CpCfg.OrDamage.Value) * CpNet.Scale(owner);
            int n = 0;
            foreach (Player q in CpNet.Enemies(owner))
            {
                // A player is hit when within half the width plus their own radius of the segment.
                // For example, width 1 and radius 0.5 reach 1.0 unit.
                if (Bullets.DistanceToSegment(q.transform.position, a, b) > width * 0.5f + Players.Radius(q))
                {
                    continue;
                }
                // Only hits that Damage reports as landed are counted and knocked back.
                if (CpNet.Damage(owner, q, Vector2.down, dmg))
                {
                    n++;
                    // Pushes away from the column's center, with exactly on center counting as
                    // right. (±0.5, 1) normalized is about (±0.447, 0.894), roughly 27° from
                    // vertical.
                    float sgn = q.transform.position.x >= mark.x ? 1f : -1f;
                    CpNet.Knock(q, new Vector2(sgn * 0.5f, 1f).normalized * Mathf.Max(0f, CpCfg.OrLaunch.Value), 0.4f);
                }
            }
            // Visuals are sent after damage, with everything each client needs to redraw the same
            // column.
            CpRpcStrike(mark.x, top, bottomY, width, mark.y);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(CpOrbitalRailEffect), nameof(CpRpcStrike), new object[] { mark.x, top, bottomY, width, mark.y });
            }
            CpLog.First("railstrike", $"Orbital Railcannon: the orbital rail landed for the first time ({n} hit, {dmg:0} damage).");
        }

        [UnboundRPC]
        public static void CpRpcLock(int ownerID, int targetID, float seconds)
        {
            Player t = Players.ById(targetID);
            if (!CpNet.Alive(t))
            {
                return;
            }
            new GameObject("GV_CpRailLock").AddComponent<CpRailLock>().Init(t, seconds);
            Sfx.Play("cp_lock", 0.75f, 1f, 0f);
        }

        [UnboundRPC]
        public static void CpRpcStrike(float x, float top, float bottom, float width, float markY)
        {
            // Visual failures are logged as warnings and do not escape the RPC handler.
            try
            {
                Vector2 a = new Vector2(x, top);
                Vector2 b = new Vector2(x, bottom);
                Fx.Beam(a, b, width, CpColors.A(CpColors.Red, 0.85f), 0.35f);
                Fx.Beam(a, b, width * 0.35f, CpColors.A(Color.white, 1f), 0.25f);
                Vector2 ground = new Vector2(x, markY);
                // Flash and ring sit at the mark's height and are sized at four times the column
                // width.
                Fx.Flash(ground, width * 4f, CpColors.A(CpColors.Red, 0.9f), 0.25f);
                Fx.Ring(ground, 0.3f, width * 4f, CpColors.A(CpColors.Pale, 0.9f), 0.3f);
                Fx.Sparks(ground, Vector2.up, 160f, 18, 6f, 18f, CpColors.Red, 0.35f, 0.14f);
                Sfx.Play("cp_rail", 1f, UnityEngine.Random.Range(0.95f, 1.04f), 0f);
                Fx.Shake(Vector2.down * 2f);
            }
            catch (Exception e)
            {
                CpLog.Warn("strikefx", "Orbital strike visual: " + e.Message);
            }
        }
    }

    /// <summary>The in-play uplink lock: a red pulsing reticle over the marked target with a beam to the top, readable play-wide.</summary>
    public class CpRailLock : MonoBehaviour
    {
        private Player target;
        /// <summary>
        /// Both in seconds. age counts up to life, and the object destroys itself when it gets
        /// there.
        /// </summary>
        private float life;
        private float age;
        private Vector2 pos;
        private SpriteRenderer reticle;
        private SpriteRenderer beam;

        internal void Init(Player t, float seconds)
        {
            target = t;
            // Life is floored at 0.2 s.
            life = Mathf.Max(0.2f, seconds);
            pos = t.transform.position;
            reticle = CpFx.Make("Reticle", CpFx.Sprite("cp_reticle", Fx.RingSprite, 0.5f, 0.5f), CpColors.A(CpColors.Red, 0.95f), 26, null);
            beam = CpFx.Make("LockBeam", Fx.BeamSprite, CpColors.A(CpColors.Red, 0.25f), 12, null);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Also ends as soon as the target reference becomes null under Unity's check.
            if (age >= life || target == null)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            // Follows the target only for the first 62% of life and while it is active, matching
            // when the strike mark freezes.
            if (age < life * 0.62f && target.gameObject.activeInHierarchy)
            {
                pos = target.transform.position;
            }
            // Progress f from 0 to 1 drives the blink rate (12→40), the reticle shrinking
            // (3.2→1.6), beam width (0.08→0.28) and beam alpha (0.15→0.45).
            float f = age / life;
            // Square-wave blink between full and 45% alpha.
            float blink = Mathf.Sin(age * Mathf.Lerp(12f, 40f, f)) > 0f ? 1f : 0.45f;
            reticle.transform.position = pos;
            reticle.transform.rotation = Quaternion.Euler(0f, 0f, age * 160f);
            float sc = Mathf.Lerp(3.2f, 1.6f, f);
            reticle.transform.localScale = new Vector3(sc, sc, 1f);
            reticle.color = CpColors.A(CpColors.Red, 0.95f * blink);
            Fx.Stretch(beam, new Vector2(pos.x, MapBounds.Top + 2f), new Vector2(pos.x, pos.y), 0.08f + 0.2f * f);
            beam.color = CpColors.A(CpColors.Red, 0.15f + 0.3f * f);
        }

        /// <summary>
        /// The reticle and beam sprites are destroyed together with the lock.
        /// </summary>
        private void OnDestroy()
        {
            if (reticle != null)
            {
                UnityEngine.Object.Destroy(reticle.gameObject);
            }
            if (beam != null)
            {
                UnityEngine.Object.Destroy(beam.gameObject);
            }
        }
    }
}
