/*
 * Builds the stackable Uncommon Transference card. Its description and stats read TnConfig each
 * time they are built. The card holds no gameplay code of its own: the behaviour comes from the
 * TnTransference type given to ComponentCard.
 */
using ElnoTix.Cards;

namespace ElnoTix.Sections.Tenno
{
    public class TnTransferenceCard : ComponentCard<TnTransference>
    {
        protected override string Art => "tn_transference";
        protected override string Section => "TENNO";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => "Transference";
        /// <summary>
        /// Mathf is fully qualified because this file does not import UnityEngine. The threshold is
        /// clamped to 0..1 before it is formatted.
        /// </summary>
        protected override string GetDescription() =>
            $"Under {TnText.Pct01(UnityEngine.Mathf.Clamp01(TnConfig.TrThreshold.Value))} HP your Operator steps out: bullets pass through you.";

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Spirit form", TnText.Sec(TnConfig.TrSpirit.Value)),
                S.Good("Heal", TnText.Pct01(UnityEngine.Mathf.Clamp01(TnConfig.TrHeal.Value))),
                S.Good("Uses per copy", "1/pt")
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    }
}
