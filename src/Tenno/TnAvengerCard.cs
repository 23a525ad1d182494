/*
 * A stackable card that attaches a TnAvenger component and shows its config. The displayed chance
 * is the base value clamped to 0–1, not the 0.9-capped, copy-scaled figure that Chance computes.
 * Crit damage is never shown below a multiplier of 1.
 */
using UnityEngine;
using ElnoTix.Cards;
namespace ElnoTix.Sections.Tenno
{
    public class TnAvengerCard : ComponentCard<TnAvenger>
    {
        protected override string Art => "tn_avenger";
        protected override string Section => "TENNO";
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => "Arcane Avenger";
        protected override string GetDescription() => "Getting hit can grant " + TnText.Sec(TnConfig.AvDuration.Value) + " of critical shots. Stacks.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Chance", TnText.Pct01(Mathf.Clamp01(TnConfig.AvChance.Value))),
            S.Good("Per copy", "+" + TnText.Pct01(Mathf.Clamp01(TnConfig.AvChancePerCopy.Value))),
            S.Good("Crit damage", S.Pct(Mathf.Max(1f, TnConfig.AvDamage.Value))),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    }
}
