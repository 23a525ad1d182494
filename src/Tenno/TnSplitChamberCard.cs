/*
 * Builds the stackable Common Split Chamber card. Stats writes the bullet count and spread from
 * config into the given Gun. GetStats shows the same clamped values: the count as a bonus and the
 * spread as a drawback.
 */
using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.Tenno
{
    public class TnSplitChamberCard : StatCard
    {
        protected override string Art => "tn_splitchamber";
        protected override string Section => "TENNO";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;
        protected override bool AllowMultiple => true;

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // The bullet count is clamped to 1..5 and the spread is floored at 0, so a bad config
            // value cannot write a zero count or a negative spread.
            gun.numberOfProjectiles = Mathf.Clamp(TnConfig.SplitBullets.Value, 1, 5);
            gun.spread = Mathf.Max(0f, TnConfig.SplitSpread.Value);
        }

        protected override string GetTitle() => "Split Chamber";
        protected override string GetDescription() => "Multishot mod: every shot fires an extra bullet. Stacks.";

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Bullets", "+" + Mathf.Clamp(TnConfig.SplitBullets.Value, 1, 5)),
                S.Bad("Spread", "+" + (Mathf.Max(0f, TnConfig.SplitSpread.Value) * 100f).ToString("0"))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
