/*
 * Builds the Archwing Launcher card at Uncommon rarity. Its three stat lines come from the La*
 * config values, read on each GetStats call. The card holds no launch code; that comes from the
 * TnLauncher type given to ComponentCard.
 */
using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.Tenno
{
    public class TnLauncherCard : ComponentCard<TnLauncher>
    {
        protected override string Art => "tn_launcher";
        protected override string Section => "TENNO";
        /// <summary>
        /// Overrides the base card's rarity.
        /// </summary>
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Archwing Launcher";
        protected override string GetDescription() =>
            "Combo. Block: void-launch into Archwing flight. Faster archgun.";

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Flight", TnText.Sec(TnConfig.LaFlight.Value)),
                S.Good("Air fire rate", S.Pct(Mathf.Max(1f, TnConfig.LaFireRate.Value))),
                S.Good("Cooldown", TnText.Sec(TnConfig.LaCooldown.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }
}
