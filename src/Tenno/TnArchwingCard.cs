/*
 * Builds the Archwing card for the TENNO section. The title and description are fixed text. The
 * stat lines read TnConfig each time GetStats runs. The card holds no gameplay code of its own:
 * the behaviour comes from the TnArchwing type given to ComponentCard.
 */
using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.Tenno
{
    public class TnArchwingCard : ComponentCard<TnArchwing>
    {
        protected override string Art => "tn_archwing";
        protected override string Section => "TENNO";

        protected override string GetTitle() => "Archwing";
        protected override string GetDescription() =>
            "Hold jump in mid-air to fly on void wings. Your gun fires faster.";

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Flight", TnText.Sec(TnConfig.WingFuel.Value)),
                S.Good("Air fire rate", S.Pct(Mathf.Max(1f, TnConfig.WingFireRate.Value))),
                S.Good("Speed", TnText.Num(TnConfig.WingSpeed.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }
}
