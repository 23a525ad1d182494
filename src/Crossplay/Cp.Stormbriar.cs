/*
 * Builds thorn stacks on enemies and spends them in lightning bolts. OnHit runs on the owner's
 * client and keeps a thorn count per owner–target pair in a static table. While the per-instance
 * readyAt cooldown is running, each hit adds a thorn and broadcasts its display. When ready, the
 * hit adds its thorn and then spends the whole stack on a bolt. The bolt damages the target,
 * silences it on a full stack and arcs to nearby enemies. Each visual is sent to all clients
 * through its own RPC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElnoTix.Core;
using ElnoTix.Sections.Blasphemous2;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Crossplay
{
    /// <summary>Stormbriar Galera: each hit on an enemy adds a thorn to them (thorns fade after a pause). When the effect is ready, the hit instead calls a lightning bolt that spends the thorns for extra damage, arcs to nearby enemies, and silences the target on a full stack.</summary>
    public class CpStormbriarEffect : MonoBehaviour
    {
        /// <summary>
        /// Count is the current stack. Last is the time of the latest hit, used for decay.
        /// </summary>
        private sealed class Thorns
        {
            public int Count;
            public float Last;
        }

        private static readonly Dictionary<long, Thorns> Live = new Dictionary<long, Thorns>();
        private float readyAt;

        internal static void ClearAll()
        {
            Live.Clear();
            foreach (CpStormbriarEffect e in UnityEngine.Object.FindObjectsOfType<CpStormbriarEffect>())
            {
                e.readyAt = 0f;
            }
        }

        /// <summary>Owner-side hook: each hit is a thorn; a ready hit turns the thorns into a storm bolt.</summary>
        internal static void OnHit(Player owner, Player target)
        {
            CpStormbriarEffect fx = owner != null ? owner.GetComponent<CpStormbriarEffect>() : null;
            if (fx == null || !CpNet.IsEnemy(owner, target) || !Players.IsLocal(owner.data))
            {
                return;
            }
            // Packs owner and target ids into one key, with the uint cast keeping the target's
            // sign out of the high half.
            long key = ((long)owner.playerID << 32) | (uint)target.playerID;
            Thorns th;
            if (!Live.TryGetValue(key, out th))
            {
                Live[key] = th = new Thorns();
            }
            // A pause longer than the decay (floored at 0.5 s) restarts the stack. With a 2 s
            // decay and a hit 3 s after the last, the stack restarts at 1.
            if (Time.time - th.Last > Mathf.Max(0.5f, CpCfg.SgThornDecay.Value))
            {
                th.Count = 0;
            }
            th.Last = Time.time;
            // The stack cap is clamped to 1..6.
            int max = Mathf.Clamp(CpCfg.SgMaxThorns.Value, 1, 6);
            th.Count = Mathf.Min(max, th.Count + 1);
            Vector2 tp = target.transform.position;
            // On cooldown the hit only grows and shows the stack.
            if (Time.time < fx.readyAt)
            {
                CpRpcThorn(target.playerID, th.Count);
                if (Players.Networked)
                {
                    NetworkingManager.RPC_Others(typeof(CpStormbriarEffect), nameof(CpRpcThorn), new object[] { target.playerID, th.Count });
                }
                return;
            }
            // Cooldown is floored at 0.3 s and set before damage is applied.
            fx.readyAt = Time.time + Mathf.Max(0.3f, CpCfg.SgCooldown.Value);
            // n already includes this hit's thorn, so it is at least 1. With base 10, 5 per thorn
            // and n = 3, damage is (10 + 15) × scale.
            int n = th.Count;
            th.Count = 0;
            float dmg = (Mathf.Max(0f, CpCfg.SgBoltDamage.Value) + Mathf.Max(0f, CpCfg.SgPerThorn.Value) * n) * CpNet.Scale(owner);
            // The silence is tied to the stack reaching the cap.
            bool full = n >= max;
            CpRpcStormBolt(target.playerID, tp.x, tp.y, n, full);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(CpStormbriarEffect), nameof(CpRpcStormBolt), new object[] { target.playerID, tp.x, tp.y, n, full });
            }
            // Silence applies only when the damage lands and the stack was full.
            if (CpNet.Damage(owner, target, Vector2.down, dmg) && full)
            {
                CpNet.Silence(target, Mathf.Max(0f, CpCfg.SgSilence.Value));
            }
            float arc = Mathf.Max(0f, CpCfg.SgArcRange.Value);
            foreach (Player q in CpNet.Enemies(owner))
            {
                // Skips the main target and any enemy farther than the arc range from the target's
                // position at the hit.
                if (q == target || ((Vector2)q.transform.position - tp).magnitude > arc)
                {
                    continue;
                }
                Vector2 qp = q.transform.position;
                CpRpcArc(tp.x, tp.y, qp.x, qp.y);
                if (Players.Networked)
                {
                    NetworkingManager.RPC_Others(typeof(CpStormbriarEffect), nameof(CpRpcArc), new object[] { tp.x, tp.y, qp.x, qp.y });
                }
                // Arc damage is a share of the bolt damage, pushing away from the main target.
                CpNet.Damage(owner, q, qp - tp, dmg * Mathf.Max(0f, CpCfg.SgArcShare.Value));
            }
            CpLog.First("stormbriar", $"Stormbriar Galera: a storm bolt ate {n} thorn(s) for {dmg:0}{(full ? " and silenced" : "")}.");
        }

        [UnboundRPC]
        public static void CpRpcThorn(int targetID, int count)
        {
            Player t = Players.ById(targetID);
            if (!CpNet.Alive(t) || !BodyVisibility.Visible(t))
            {
                return;
            }
            Vector2 c = t.transform.position;
            float r = Players.Radius(t);
            for (int i = 0; i < count; i++)
            {
                // Stars fan 40° apart around straight up. For 3 thorns they sit at 50°, 90° and
                // 130°, placed at radius + 0.45.
                float ang = (90f + (i - (count - 1) * 0.5f) * 40f) * Mathf.Deg2Rad;
                Fx.Star(c + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * (r + 0.45f), 0.55f, CpColors.A(CpColors.Thorn, 0.95f), 0.4f);
            }
            CpFx.Throttled("bl_thorn", 0.35f, 1.3f, 0.08f);
        }

        [UnboundRPC]
        public static void CpRpcStormBolt(int targetID, float x, float y, int thorns, bool full)
        {
            Player t = Players.ById(targetID);
            // Falls back to the sent coordinates when the target is missing or inactive.
            Vector2 at = t != null && t.gameObject.activeInHierarchy ? (Vector2)t.transform.position : new Vector2(x, y);
            try
            {
                BtFx.SkyBolt(at, CpColors.Thunder, CpColors.Thorn, true);
                if (thorns > 0)
                {
                    // Ring size grows with the thorns spent, so 3 thorns give 3.4.
                    Fx.Ring(at, 0.3f, 1.6f + 0.6f * thorns, CpColors.A(CpColors.Thorn, 0.9f), 0.3f);
                }
                if (full)
                {
                    Fx.Ring(at, 0.4f, 4.5f, CpColors.A(CpColors.Thunder, 0.95f), 0.35f);
                }
                Sfx.Play("cp_storm", full ? 1f : 0.8f, UnityEngine.Random.Range(0.92f, 1.06f), 0f);
                Fx.Shake(Vector2.down * (full ? 1.2f : 0.7f));
            }
            catch (Exception e)
            {
                CpLog.Warn("stormfx", "Storm bolt visual: " + e.Message);
            }
        }

        [UnboundRPC]
        public static void CpRpcArc(float ax, float ay, float bx, float by)
        {
            CpFx.Zap(new Vector2(ax, ay), new Vector2(bx, by), CpColors.A(CpColors.Thunder, 0.9f), 0.12f, 0.2f, 6, 0.45f);
            CpFx.Zap(new Vector2(ax, ay), new Vector2(bx, by), CpColors.A(CpColors.Thorn, 0.8f), 0.06f, 0.24f, 6, 0.45f);
        }
    }
}
