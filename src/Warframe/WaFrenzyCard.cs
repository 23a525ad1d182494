/*
 * Defines the Fireball Frenzy card, an Uncommon WARFRAME card tied to WaFrenzyEffect. It is one of
 * the two cards in these files that override AllowMultiple to true.
 */
using UnityEngine;
using C = ElnoTix;

namespace ElnoTix.Sections.Warframe {
    public class WaFrenzyCard : ElnoTix.Cards.ComponentCard<WaFrenzyEffect> {
        protected override string Art { get { return "wa_frenzy"; } }
        protected override string Section { get { return "WARFRAME"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        /// <summary>
        /// Returning true here permits more than one copy, which is why the stats show a "Per Copy"
        /// row.
        /// </summary>
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Fireball Frenzy"; }
        protected override string GetDescription() { return "Your bullets and World on Fire blasts set foes ablaze. Stacks."; }
        /// <summary>
        /// The burn share is a fraction scaled by 100 and rounded, so 0.25 displays as "25%". Burn
        /// time and the per-copy value go through the WaFmt helpers.
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new CardInfoStat[] {
            C.Cards.S.Good("Burn", Mathf.RoundToInt(WaCfg.FfShare.Value * 100f) + "%"),
            C.Cards.S.Good("Burn Time", WaFmt.Secs(WaCfg.FfSeconds.Value)),
            C.Cards.S.Good("Per Copy", WaFmt.Pct(WaCfg.FfPerCopy.Value)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }
}
