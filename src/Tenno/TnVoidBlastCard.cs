/*
 * Builds the stackable Void Blast card. Its description shows the VbCooldown interval, and its
 * stats show damage, jam time and the per-copy charge factor, all read from TnConfig. The
 * behaviour comes from the TnVoidBlast type given to ComponentCard.
 */
using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.Tenno
{
    public class TnVoidBlastCard : ComponentCard<TnVoidBlast>
    {
        protected override string Art => "tn_voidblast";
        protected override string Section => "TENNO";
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => "Void Blast";
        protected override string GetDescription() =>
            $"Every {TnText.Sec(TnConfig.VbCooldown.Value)} your next shot is void-charged: it throws and jams foes.";

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Damage", S.Pct(Mathf.Max(1f, TnConfig.VbDamage.Value))),
                S.Good("Jam", TnText.Sec(TnConfig.VbSilence.Value)),
                S.Good("Charge/copy", S.Pct(Mathf.Clamp(TnConfig.VbCooldownPerCopy.Value, 0.1f, 1f)))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }
}
