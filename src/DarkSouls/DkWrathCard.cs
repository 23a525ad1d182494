/*
 * A card that attaches a DkWrath component through ComponentCard and only describes it. The
 * description and stat lines are built from DkConfig entries for the HP threshold, blast damage,
 * radius and cooldown, so the card text tracks the config.
 */
using UnityEngine;
using ElnoTix.Cards;
namespace ElnoTix.Sections.DarkSouls
{
    public class DkWrathCard : ComponentCard<DkWrath>
    {
        protected override string Art => "dk_wrath";
        protected override string Section => "DARK SOULS";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Wrath of the Gods";
        /// <summary>
        /// The threshold share is formatted by DkText.Share from the same WrathBelow value that the
        /// rest of the card reads.
        /// </summary>
        protected override string GetDescription() => "A hit that drops you under " + DkText.Share(DkConfig.WrathBelow.Value) + " HP unleashes a divine blast.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Blast dmg", DkText.Num(DkConfig.WrathDamage.Value)),
            S.Good("Radius", DkText.Num(DkConfig.WrathRadius.Value)),
            S.Good("Cooldown", DkText.Secs(DkConfig.WrathCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
