/*
 * A stackable common card whose Stats step writes three configured values onto the player's
 * health, movement speed and block cooldown multiplier. The card face in GetStats reads the same
 * three config entries and shows them as percentages, so the text follows whatever the config
 * holds.
 */
using UnityEngine;
using ElnoTix.Cards;
namespace ElnoTix.Sections.DarkSouls
{
    public class DkFavorCard : StatCard
    {
        protected override string Art => "dk_ring_favor";
        protected override string Section => "DARK SOULS";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;
        protected override bool AllowMultiple => true;

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // The values are assigned straight from config rather than multiplied in here, so
            // changing a config entry changes both this effect and the percentages shown on the
            // card.
            stats.health = DkConfig.FavorHealth.Value;
            stats.movementSpeed = DkConfig.FavorSpeed.Value;
            block.cdMultiplier = DkConfig.FavorBlock.Value;
        }

        protected override string GetTitle() => "Ring of Favor";
        protected override string GetDescription() => "A blessed ring: more life, lighter steps, a quicker guard. Stacks.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Health", S.Pct(DkConfig.FavorHealth.Value)),
            S.Good("Speed", S.Pct(DkConfig.FavorSpeed.Value)),
            S.Good("Block cooldown", S.Pct(DkConfig.FavorBlock.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    }
}
