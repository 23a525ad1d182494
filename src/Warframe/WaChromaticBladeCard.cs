/*
 * Defines the Chromatic Blade card, an Uncommon WARFRAME card bound to WaChromaticBladeEffect.
 * UnityEngine is imported only for the Mathf rounding in its stats.
 */
using UnityEngine;
using C = ElnoTix;

namespace ElnoTix.Sections.Warframe {
    public class WaChromaticBladeCard : ElnoTix.Cards.ComponentCard<WaChromaticBladeEffect> {
        protected override string Art { get { return "wa_chromatic"; } }
        protected override string Section { get { return "WARFRAME"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Chromatic Blade"; }
        protected override string GetDescription() { return "Combo. Exalted Blade swings fire: burning wave plus World on Fire."; }
        /// <summary>
        /// Each row formats its value differently. Wave damage goes through C.Cards.S.Pct, the
        /// fireball count is printed with ToString, and the burn share is scaled by hand, so a
        /// share of 0.35 becomes 35 and then "35%".
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new CardInfoStat[] {
            C.Cards.S.Good("Wave Damage", C.Cards.S.Pct(WaCfg.CbWave.Value)), C.Cards.S.Good("Fireballs", WaCfg.CbFireballs.Value.ToString()), C.Cards.S.Good("Burn", Mathf.RoundToInt(WaCfg.CbBurnShare.Value * 100f) + "%") }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }
}
