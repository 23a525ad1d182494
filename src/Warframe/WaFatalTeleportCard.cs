/*
 * Defines the Fatal Teleport card, an Uncommon WARFRAME card with evil-purple theming, tied to
 * WaFatalTeleportEffect through its generic argument.
 */
using C = ElnoTix;

namespace ElnoTix.Sections.Warframe {
    public class WaFatalTeleportCard : ElnoTix.Cards.ComponentCard<WaFatalTeleportEffect> {
        protected override string Art { get { return "wa_fatal"; } }
        protected override string Section { get { return "WARFRAME"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Fatal Teleport"; }
        protected override string GetDescription() { return "Combo. Double-tap: Bladestorm the nearest foe; next shot empowered."; }
        /// <summary>
        /// Strike damage goes through C.Cards.S.Pct and energy cost through WaFmt.Num. The "Marks
        /// Needed" row is fixed text and reads no config value.
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new CardInfoStat[] {
            C.Cards.S.Good("Strike Damage", C.Cards.S.Pct(WaCfg.FtDamage.Value)), C.Cards.S.Good("Marks Needed", "None"), C.Cards.S.Good("Energy", WaFmt.Num(WaCfg.FtCost.Value)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
    }
}
