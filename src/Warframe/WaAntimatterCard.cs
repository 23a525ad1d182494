/*
 * Defines the Antimatter Drop card for the WARFRAME section at Uncommon rarity. Its generic
 * argument ties it to WaAntimatterEffect. The title and theme are fixed, while the description and
 * stat rows read WaCfg values each time they are built.
 */
using C = ElnoTix;

namespace ElnoTix.Sections.Warframe {
    public class WaAntimatterCard : ElnoTix.Cards.ComponentCard<WaAntimatterEffect> {
        protected override string Art { get { return "wa_antimatter"; } }
        protected override string Section { get { return "WARFRAME"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Antimatter Drop"; }
        /// <summary>
        /// The cooldown is read from WaCfg.AdCooldown whenever the text is built, so it follows the
        /// current config value.
        /// </summary>
        protected override string GetDescription() { return "Every " + WaFmt.Secs(WaCfg.AdCooldown.Value) + " a shot becomes a slow orb that eats your bullets and bursts."; }
        /// <summary>
        /// All three rows are marked Good. Blast radius uses the "0.#" format, so 2.5 shows as
        /// "2.5" and 3.0 shows as "3".
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new CardInfoStat[] {
            C.Cards.S.Good("Orb Damage", WaFmt.Num(WaCfg.AdDamage.Value)), C.Cards.S.Good("Per Bullet", WaFmt.Pct(WaCfg.AdAbsorb.Value)), C.Cards.S.Good("Blast Radius", WaCfg.AdRadius.Value.ToString("0.#")) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.MagicPink; }
    }
}
