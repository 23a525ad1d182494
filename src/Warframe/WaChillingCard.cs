/*
 * Defines the Chilling Globe card, an Uncommon WARFRAME card bound through its generic argument to
 * WaChillingGlobeEffect, with cold-blue theming.
 */
using C = ElnoTix;

namespace ElnoTix.Sections.Warframe {
    public class WaChillingCard : ElnoTix.Cards.ComponentCard<WaChillingGlobeEffect> {
        protected override string Art { get { return "wa_chilling"; } }
        protected override string Section { get { return "WARFRAME"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Chilling Globe"; }
        /// <summary>
        /// This description is a fixed string with no config values in it. Only the stat rows below
        /// follow WaCfg.
        /// </summary>
        protected override string GetDescription() { return "Snow Globes grow and freeze enemies inside solid, once per globe."; }
        /// <summary>
        /// Freeze duration goes through WaFmt.Secs and globe size through WaFmt.Pct, both read from
        /// WaCfg at build time.
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new CardInfoStat[] {
            C.Cards.S.Good("Freeze", WaFmt.Secs(WaCfg.CgFreeze.Value)), C.Cards.S.Good("Globe Size", WaFmt.Pct(WaCfg.CgRadius.Value)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.ColdBlue; }
    }
}
