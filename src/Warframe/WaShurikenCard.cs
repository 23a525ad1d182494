/*
 * Defines the Seeking Shuriken card, an Uncommon WARFRAME card with destructive-red theming tied
 * to WaShurikenEffect. Like Fireball Frenzy, it allows multiple copies.
 */
using UnityEngine;
using C = ElnoTix;

namespace ElnoTix.Sections.Warframe {
    public class WaShurikenCard : ElnoTix.Cards.ComponentCard<WaShurikenEffect> {
        protected override string Art { get { return "wa_shuriken"; } }
        protected override string Section { get { return "WARFRAME"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        /// <summary>
        /// Returning true here permits stacking, and the "Shurikens" stat row shows the per-copy
        /// gain.
        /// </summary>
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Seeking Shuriken"; }
        /// <summary>
        /// The shot interval comes from WaCfg.SsEvery passed through WaFmt.Ordinal and is joined
        /// directly to the literal "shot".
        /// </summary>
        protected override string GetDescription() { return "Every " + WaFmt.Ordinal(WaCfg.SsEvery.Value) + "shot throws homing shurikens that leave Bladestorm marks."; }
        /// <summary>
        /// The Shurikens row joins the base count and the per-copy gain, so an SsCount of 3 and an
        /// SsPerCopy of 1 read "3 +1". The Marks row is fixed text.
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new CardInfoStat[] {
            C.Cards.S.Good("Shurikens", WaCfg.SsCount.Value + " +" + WaCfg.SsPerCopy.Value), C.Cards.S.Good("Damage", WaFmt.Num(WaCfg.SsDamage.Value)), C.Cards.S.Good("Marks", "+1") }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }
}
