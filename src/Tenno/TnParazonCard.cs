/*
 * A card that attaches a TnParazon component. Its description and stat lines show the clamped
 * Threshold rather than the raw config, along with the execution cooldown.
 */
using UnityEngine;
using ElnoTix.Cards;
namespace ElnoTix.Sections.Tenno
{
    public class TnParazonCard : ComponentCard<TnParazon>
    {
        protected override string Art => "tn_parazon";
        protected override string Section => "TENNO";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Parazon";
        protected override string GetDescription() => "Shoot a foe under " + TnText.Pct01(TnParazon.Threshold) + " HP and the Parazon flies: Mercy execution.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Mercy at", TnText.Pct01(TnParazon.Threshold)),
            S.Good("Cooldown", TnText.Sec(TnConfig.ParaCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }
}
