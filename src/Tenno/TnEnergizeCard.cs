/*
 * Builds the stackable Arcane Energize card. Its description and stat lines read TnConfig each
 * time they are built, so a changed value shows on the next build without touching this class. The
 * behaviour comes from the TnEnergize type given to ComponentCard.
 */
using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.Tenno
{
    public class TnEnergizeCard : ComponentCard<TnEnergize>
    {
        protected override string Art => "tn_energize";
        protected override string Section => "TENNO";
        /// <summary>
        /// Allows the card to be taken more than once, which is what gives the "Per copy" stat line
        /// a meaning.
        /// </summary>
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => "Arcane Energize";
        protected override string GetDescription() =>
            "Empty mag: chance it refills at once and you fire faster for " + TnText.Sec(TnConfig.EnDuration.Value) + ".";

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Chance", TnText.Pct01(Mathf.Clamp01(TnConfig.EnChance.Value))),
                S.Good("Per copy", "+" + TnText.Pct01(Mathf.Clamp01(TnConfig.EnChancePerCopy.Value))),
                S.Good("Fire rate", S.Pct(Mathf.Max(1f, TnConfig.EnFireRate.Value)))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }
}
