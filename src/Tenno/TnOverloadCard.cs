/*
 * Adds Condition Overload bonus damage to hits. OnHit reads the status bit mask TnStatus reports
 * on the target and counts its bits. It multiplies the bullet's damage by that count and by
 * PerStatus for the shooter, then deals the result as an extra hit. The impact effect plays
 * locally through a direct call to TnOverloadRpc, and the same RPC goes to the other clients.
 * TnOverloadCard is the stackable card bound to TnOverload that shows the config-driven stats.
 */
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Tenno
{
    public class TnOverload : MonoBehaviour
    {
        /// <summary>
        /// Gives the bonus fraction per status for the shooter. The copy count is capped at
        /// CoMaxCopies, floored at 1. Example: CoPerStatus 0.1, CoPerExtraCopy 0.05 and 3 copies
        /// give 0.1 + 0.05 × 2 = 0.2. A negative total is raised to 0.
        /// </summary>
        internal static float PerStatus(Player p)
        {
            int n = Copies.Capped<TnOverload>(p, Mathf.Max(1, TnConfig.CoMaxCopies.Value));
            return Mathf.Max(0f, TnConfig.CoPerStatus.Value + Mathf.Max(0f, TnConfig.CoPerExtraCopy.Value) * (n - 1));
        }

        internal static void OnHit(Player shooter, Player target, ProjectileHit bullet, Vector2 hitPoint, Vector2 dir)
        {
            int mask = TnStatus.Mask(target);
            int count = TnStatus.Count(mask);
            // No status on the target means no bonus, and without a health handler there is
            // nothing to damage.
            if (count == 0 || target.data.healthHandler == null) return;

            // A multiplier of zero or below on the bullet counts as 1, so it cannot wipe out the
            // bonus. Example: damage 50, multiplier 1, PerStatus 0.2 and two statuses give 50 × 1
            // × 0.2 × 2 = 20.
            float dm = bullet.dealDamageMultiplierr > 0f ? bullet.dealDamageMultiplierr : 1f;
            float dmg = Mathf.Max(0f, bullet.damage) * dm * PerStatus(shooter) * count;
            // Bonuses under half a point are dropped, along with their effect and RPC.
            if (dmg < 0.5f) return;

            target.data.healthHandler.CallTakeDamage(dir * dmg, hitPoint, null, shooter, true);
            // The local call plays the effect here. The RPC goes only to others and only when
            // networked, so each client plays it once.
            TnOverloadRpc(hitPoint.x, hitPoint.y, mask);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(TnOverload), nameof(TnOverloadRpc), hitPoint.x, hitPoint.y, mask);

            TnLog.First("overload", $"Condition Overload added {dmg:0} damage for {count} status(es) for the first time.");
        }

        [UnboundRPC]
        public static void TnOverloadRpc(float x, float y, int mask)
        {
            Vector2 at = new Vector2(x, y);
            int n = 0;
            // Bit i of the mask selects the colour TnColors.Status[i]. Unset bits are skipped and
            // do not advance n.
            for (int i = 0; i < TnColors.Status.Length; i++)
            {
                if ((mask & (1 << i)) == 0) continue;
                // Places the n-th glow at 90 + 72 × n degrees on a circle of radius 0.9, starting
                // straight up. Five statuses fill the circle.
                float a = (n * 72f + 90f) * Mathf.Deg2Rad;
                Vector2 off = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 0.9f;
                Fx.Spawn(Visuals.GlowSprite, at + off, 0f, 0.30f, 0.9f, TnColors.A(TnColors.Status[i], 0.95f), 0.35f, 19);
                Fx.Sparks(at + off, off, 60f, 3, 4f, 8f, TnColors.Status[i], 0.30f, 0.1f);
                n++;
            }
            // The ring and sound grow with the status count. Three statuses give a ring argument
            // of 1.2 + 0.35 × 3 = 2.25 and sound arguments of 0.69 and 1.08.
            Fx.Ring(at, 0.3f, 1.2f + 0.35f * n, TnColors.A(TnColors.White, 0.7f), 0.30f);
            Sfx.Play("tn_overload", 0.45f + 0.08f * n, 0.9f + 0.06f * n, 0f);
        }
    }

    public class TnOverloadCard : ComponentCard<TnOverload>
    {
        protected override string Art => "tn_overload";
        protected override string Section => "TENNO";
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => "Condition Overload";
        protected override string GetDescription() => "Bullets hit harder for each status on the target: slow, stun, burn...";

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Per status", "+" + TnText.Pct01(Mathf.Max(0f, TnConfig.CoPerStatus.Value))),
                S.Good("Per copy", "+" + TnText.Pct01(Mathf.Max(0f, TnConfig.CoPerExtraCopy.Value))),
                S.Good("Statuses", "5")
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }
}
