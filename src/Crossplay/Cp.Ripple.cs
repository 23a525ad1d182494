/*
 * Deals a sun smite when a shooter strikes an enemy, throttled per shooter–victim pair. Smite
 * checks a static table of next-allowed times, then builds damage from the sun damage setting and
 * applies it through DkShots.Smite. It then broadcasts the ripple visual to all clients. Only when
 * the victim was not blocking does it heal the shooter and lift the victim. CpRpcRipple draws the
 * rings, an optional spear spinner and an extra sunburst for Stone Mask holders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElnoTix.Core;
using ElnoTix.Sections.DarkSouls;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Crossplay
{
    /// <summary>Sunlight Ripple: a Ripple spear smites the enemy it strikes with a sun smite, once per shooter and victim per cooldown. Victims holding Stone Mask take more. An unblocked smite heals the shooter by a share and lifts the victim; every client sees the ripple.</summary>
    public class CpRippleEffect : MonoBehaviour
    {
        /// <summary>
        /// The key packs the shooter id into the high 32 bits and the target id into the low 32
        /// bits, so shooter 1 and target 2 give 0x1_00000002. The uint cast stops sign extension
        /// from overwriting the high half.
        /// </summary>
        private static readonly Dictionary<long, float> NextSmite = new Dictionary<long, float>();

        internal static void ClearAll()
        {
            NextSmite.Clear();
        }

        /// <summary>One ripple per shooter–victim pair per cooldown.</summary>
        internal static void Smite(Player shooter, Player target)
        {
            if (!CpNet.IsEnemy(shooter, target))
            {
                return;
            }
            long key = ((long)shooter.playerID << 32) | (uint)target.playerID;
            float until;
            if (NextSmite.TryGetValue(key, out until) && Time.time < until)
            {
                return;
            }
            // Cooldown is floored at 0.1 s.
            NextSmite[key] = Time.time + Mathf.Max(0.1f, CpCfg.SrCooldown.Value);
            // Past 64 pairs the whole table is cleared, which resets every pair's cooldown at
            // once.
            if (NextSmite.Count > 64)
            {
                NextSmite.Clear();
            }
            bool vampire = CardGate.Has(target, "Stone Mask");
            // Damage is sun damage × shooter scale × the ripple multiplier, with each setting
            // floored at 0.
            float dmg = Mathf.Max(0f, DkConfig.SunDamage.Value) * DkUtil.Scale(shooter) * Mathf.Max(0f, CpCfg.SrDamageMult.Value);
            if (vampire)
            {
                // The multiplier is floored at 1, so a Stone Mask never lowers damage.
                dmg *= Mathf.Max(1f, CpCfg.SrVampireMult.Value);
            }
            // Block state is read before the smite, so the heal and lift depend on the state at
            // impact.
            bool blocked = CpNet.Blocking(target);
            DkShots.Smite(shooter, target, dmg);
            Vector2 tp = target.transform.position;
            CpRpcRipple(target.playerID, tp.x, tp.y, vampire);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(CpRippleEffect), nameof(CpRpcRipple), new object[] { target.playerID, tp.x, tp.y, vampire });
            }
            if (blocked)
            {
                return;
            }
            // Share is clamped to 0..1. For example, 40 damage with share 0.25 heals 10.
            CpNet.Heal(shooter, dmg * Mathf.Clamp01(CpCfg.SrHealShare.Value));
            float lift = Mathf.Max(0f, CpCfg.SrLift.Value);
            if (lift > 0f)
            {
                CpNet.Knock(target, Vector2.up * lift, 0.2f);
            }
            CpLog.First(vampire ? "ripple_vampire" : "ripple", $"Sunlight Ripple: a Ripple spear struck player {target.playerID} for {dmg:0}{(vampire ? " (vampire, doubled)" : "")}.");
        }

        [UnboundRPC]
        public static void CpRpcRipple(int targetID, float x, float y, bool vampire)
        {
            Player t = Players.ById(targetID);
            // Uses the live position when the player is active, otherwise the coordinates that
            // were sent.
            Vector2 at = t != null && t.gameObject.activeInHierarchy ? (Vector2)t.transform.position : new Vector2(x, y);
            // Three rings of growing size and duration with fading alpha. The middle one is
            // sun-colored.
            for (int i = 0; i < 3; i++)
            {
                Fx.Spawn(Fx.RingSprite, at, 0f, 0.3f + i * 0.4f, 2.4f + i * 0.9f,
                    CpColors.A(i == 1 ? CpColors.Sun : CpColors.Ripple, 0.85f - i * 0.2f), 0.3f + i * 0.08f, 14);
            }
            Sprite spear = CpFx.Sprite("cp_ripple", null, 0.5f, 0.5f);
            // The spinner is skipped when the sprite cannot be loaded.
            if (spear != null)
            {
                Fx.Spinner(spear, at, 2.6f, CpColors.A(Color.white, 0.9f), 0.45f, 240f, 16);
            }
            if (vampire)
            {
                Fx.Flash(at, 3.4f, CpColors.A(CpColors.Sun, 0.95f), 0.25f);
                Fx.Sparks(at, Vector2.up, 360f, 16, 5f, 14f, CpColors.Sun, 0.35f, 0.14f);
            }
            CpFx.Throttled("cp_ripple", 0.6f, UnityEngine.Random.Range(0.95f, 1.08f), 0.08f);
        }
    }
}
