/*
 * Declares both the effect component and its card for Riot Shield. The card is an Uncommon
 * WARFRAME card with tech-white theming whose generic argument names the WaRiotShieldEffect
 * declared just above it.
 */
using UnityEngine;
using C = ElnoTix;

namespace ElnoTix.Sections.Warframe {
    /// <summary>
    /// Carries no fields or methods. All it supplies is its type for the card to name and the
    /// IWaUser interface.
    /// </summary>
    public class WaRiotShieldEffect : UnityEngine.MonoBehaviour, IWaUser {
    }
    public class WaRiotShieldCard : ElnoTix.Cards.ComponentCard<WaRiotShieldEffect> {
        protected override string Art { get { return "wa_riot"; } }
        protected override string Section { get { return "WARFRAME"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Riot Shield"; }
        protected override string GetDescription() { return "Combo. Peacemaker carries an Electric Shield your shots surge through."; }
        /// <summary>
        /// The Peacemaker row prefixes "+" to the formatted extra seconds, and Charged Shots reads
        /// WaCfg.EsBonus. "Shield Follows" is fixed text rather than a config value.
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new CardInfoStat[] {
            C.Cards.S.Good("Peacemaker", "+" + WaFmt.Secs(WaCfg.RsExtraSeconds.Value)), C.Cards.S.Good("Charged Shots", C.Cards.S.Pct(WaCfg.EsBonus.Value)), C.Cards.S.Good("Shield Follows", "Aim") }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.TechWhite; }
    }
}
