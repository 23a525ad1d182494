/*
 * Defines the Iron Shrapnel card, an Uncommon WARFRAME card with defensive-blue theming, bound to
 * WaIronShrapnelEffect through its generic argument.
 */
using UnityEngine;
using C = ElnoTix;

namespace ElnoTix.Sections.Warframe {
    public class WaShrapnelCard : ElnoTix.Cards.ComponentCard<WaIronShrapnelEffect> {
        protected override string Art { get { return "wa_shrapnel"; } }
        protected override string Section { get { return "WARFRAME"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Iron Shrapnel"; }
        protected override string GetDescription() { return "When Iron Skin breaks or fades, it bursts into iron shrapnel."; }
        /// <summary>
        /// The absorbed fraction is scaled and rounded, so 0.5 shows as "50%". Radius goes through
        /// WaFmt.Num rather than the "0.#" format the Antimatter card uses.
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new CardInfoStat[] {
            C.Cards.S.Good("Burst Damage", WaFmt.Num(WaCfg.ShDamage.Value)), C.Cards.S.Good("Absorbed Back", Mathf.RoundToInt(WaCfg.ShAbsorbed.Value * 100f) + "%"), C.Cards.S.Good("Radius", WaFmt.Num(WaCfg.ShRadius.Value)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DefensiveBlue; }
    }
}
