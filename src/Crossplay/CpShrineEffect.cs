/*
 * Handles the Shrine of Penitence swing and its shot cleave. On the owner's client, a swing fires
 * a symmetric fan of Dismantle bolts and opens a CpShots window. It then plays the shrine visuals
 * locally and on the other clients. Separately, OnShotHit turns a bullet hit from a shooter
 * carrying this component into extra damage scaled to the victim's maximum health. That cleave is
 * rate-limited per shooter and victim pair through the NextCleave table, which ClearAll empties.
 */
using System;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Crossplay
{
    /// <summary>
    /// OnShotHit checks for this component on the shooter to decide whether a hit cleaves.
    /// </summary>
    public class CpShrineEffect : MonoBehaviour
    {
        // A swing fires a fan of cutting bolts and opens a window in which the owner's shots cleave.
        internal static void OnSwing(Player owner, Vector2 aim)
        {
            if (owner == null || owner.data == null || !Players.IsLocal(owner.data) || !CpNet.Alive(owner)) return; // only the owner's client fires

            // A near-zero aim falls back to pointing right, so Normalize never works on a zero
            // vector.
            if (aim.sqrMagnitude < 0.0001f) aim = Vector2.right;
            aim.Normalize();

            // At most 9 cuts spread across at most 160 degrees. With zero cuts no bolt fires, but
            // the shot window still opens.
            int cuts = Mathf.Clamp(CpCfg.SpCuts.Value, 0, 9);
            float fan = Mathf.Clamp(CpCfg.SpCutFan.Value, 0f, 160f);
            float speed = Mathf.Max(5f, CpCfg.SpCutSpeed.Value);
            // Lifetime is range divided by speed, so each bolt travels about the configured range.
            // For example, range 12 at speed 24 gives a life of 0.5 s.
            float life = Mathf.Max(0.5f, CpCfg.SpCutRange.Value) / speed;
            float damage = Mathf.Max(0f, CpCfg.SpCutDamage.Value) * CpNet.Scale(owner);
            Vector2 root = (Vector2)owner.transform.position;

            for (int i = 0; i < cuts; i++)
            {
                // Cuts are spaced evenly from minus half the fan to plus half; 3 cuts over 60
                // degrees give -30, 0 and 30. A single cut goes straight along the aim, which also
                // avoids dividing by zero.
                float deg = (cuts == 1 ? 0f : ((float)i / (cuts - 1) - 0.5f) * fan) * Mathf.Deg2Rad;
                // This rotates the aim vector by that angle in 2D.
                Vector2 dir = new Vector2(aim.x * Mathf.Cos(deg) - aim.y * Mathf.Sin(deg), aim.x * Mathf.Sin(deg) + aim.y * Mathf.Cos(deg));

                Vector2 start = Technique.Ahead(root, dir, Players.Radius(owner) + 0.35f);
                // Each bolt's speed varies randomly by up to 8 percent either way.
                CpBolt.Fire(owner, CpBolt.Dismantle, start, dir * speed * UnityEngine.Random.Range(0.92f, 1.08f), damage, null, life);
            }

            CpShots.Open(owner, CpShots.Shrine, Mathf.Max(0f, CpCfg.SpShotSeconds.Value), false);
            CpRpcShrine(owner.playerID, aim.x, aim.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(CpShrineEffect), nameof(CpRpcShrine), owner.playerID, aim.x, aim.y);
            CpLog.First("shrine", string.Format("Shrine of Penitence: a Mea Culpa swing loosed {0} Dismantle cuts and opened the cleave window.", cuts));
        }

        [UnboundRPC]
        public static void CpRpcShrine(int playerID, float ax, float ay)
        {
            Player p = Players.ById(playerID);
            if (!CpNet.Alive(p)) return;
            try
            {
                Sfx.Play("cp_shrine", 0.8f, UnityEngine.Random.Range(0.95f, 1.06f), 0f);
                // The sound plays even when the body is hidden; only the arcs and flash are
                // skipped.
                if (!BodyVisibility.Visible(p)) return;
                Vector2 at = p.transform.position;
                // Both arcs are centred on the aim angle. The inner one spans 100 degrees, and the
                // outer one, at 1.35 times the radius, spans 70.
                float deg = Mathf.Atan2(ay, ax) * Mathf.Rad2Deg;
                float r = Players.Radius(p) + 1.6f;
                CpFx.Arc(at, r, deg - 50f, deg + 50f, CpColors.A(CpColors.Crimson, 0.85f), 0.28f, 0.22f, 8);
                CpFx.Arc(at, r * 1.35f, deg - 35f, deg + 35f, CpColors.A(CpColors.Bone, 0.7f), 0.16f, 0.2f, 8);
                Fx.Flash(at, r * 2.2f, CpColors.A(CpColors.Blood, 0.45f), 0.2f);
            }
            catch (Exception e) { CpLog.Warn("shrinefx", "Shrine visual: " + e.Message); }
        }

        /// <summary>
        /// Holds the earliest time each shooter and victim pair may cleave again, keyed by the
        /// packed pair built in OnShotHit.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<long, float> NextCleave = new System.Collections.Generic.Dictionary<long, float>();

        // A shot during the window cleaves the victim for a share of their maximum health,
        // at most once per shooter and victim within the cleave gap.
        internal static void OnShotHit(Player shooter, Player target, Vector2 point, Vector2 vel)
        {
            if (shooter.GetComponent<CpShrineEffect>() == null || target.data == null) return;
            // The shooter id fills the high 32 bits and the victim id the low 32. The uint cast
            // stops a negative victim id from sign-extending over the shooter's half.
            long key = ((long)shooter.playerID << 32) | (uint)target.playerID;
            if (NextCleave.TryGetValue(key, out float at) && UnityEngine.Time.time < at) return;
            // The cooldown is recorded before the damage attempt, so a hit whose damage fails
            // still uses up the gap. That gap is never shorter than 0.05 s.
            NextCleave[key] = UnityEngine.Time.time + Mathf.Max(0.05f, CpCfg.SpCleaveGap.Value);
            if (NextCleave.Count > 64) NextCleave.Clear(); // ids recycle

            // The cleave is the larger of a flat minimum and a clamped share of max health, where
            // max health counts as at least 1. For example, a share of 0.1 on 300 health gives 30,
            // but a minimum of 40 raises it to 40.
            float damage = Mathf.Max(Mathf.Max(0f, CpCfg.SpShotCleaveMin.Value), Mathf.Clamp01(CpCfg.SpShotCleave.Value) * Mathf.Max(1f, target.data.maxHealth));
            if (!CpNet.Damage(shooter, target, vel, damage)) return;
            Vector2 impact = target.transform.position;
            CpBolt.CpRpcBoltHit(target.playerID, impact.x, impact.y, CpBolt.Dismantle); // the kind-0 hit flare on the cleaved body
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(CpBolt), nameof(CpBolt.CpRpcBoltHit), target.playerID, impact.x, impact.y, 0);
            CpLog.First("cleave", string.Format("Shrine of Penitence: a bullet hit cleaved player {0} for {1:0}.", target.playerID, damage));
        }

        /// <summary>
        /// Empties the cleave cooldown table.
        /// </summary>
        internal static void ClearAll() => NextCleave.Clear();
    }
}
