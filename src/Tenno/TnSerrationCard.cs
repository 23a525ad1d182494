/*
 * Builds the stackable Common Serration card. Stats writes SerDamage, floored at 0.1, into
 * gun.damage, and GetStats shows the same floored number. How StatCard applies the written value
 * to the player is decided in StatCard.
 */
using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.Tenno
{
    public class TnSerrationCard : StatCard
    {
        protected override string Art => "tn_serration";
        protected override string Section => "TENNO";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;
        protected override bool AllowMultiple => true;

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // The 0.1 floor means a config value of zero or below never sets a zero or negative
            // damage value.
            gun.damage = Mathf.Max(0.1f, TnConfig.SerDamage.Value);
        }

        protected override string GetTitle() => "Serration";
        protected override string GetDescription() => "A maxed damage mod slotted into your gun. Stacks.";

        protected override CardInfoStat[] GetStats()
        {
            // Uses the same floor as Stats, so the shown percent matches the value written.
            return new[] { S.Good("Damage", S.Pct(Mathf.Max(0.1f, TnConfig.SerDamage.Value))) };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
