/*
 * Defines two stat-only ARSENAL cards. Each subclasses StatCard and overrides Stats to write
 * configured values onto the Gun, then builds its card text from the same ArCfg entries. Titles
 * come from ArNames, and number text comes from S and ArFmt.
 */
using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.Arsenal
{
    // ---------------------------------------------------------------- phase rounds

    /// <summary>The bullet ignores world geometry outright, at a damage cost.</summary>
    public class ArPhaseRoundsCard : StatCard
    {
        protected override string Art => "ar_phase";
        protected override string Section => "ARSENAL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Both fields are assigned, not scaled, so the configured PhDamage value replaces
            // whatever damage value the gun held at this point.
            gun.ignoreWalls = true;
            gun.damage = ArCfg.PhDamage.Value;
        }

        protected override string GetTitle() => ArNames.Phase;
        protected override string GetDescription() => "Bullets phase straight through walls.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Through Walls", "Yes"),
            S.Bad("Damage", S.Pct(ArCfg.PhDamage.Value))
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    // ---------------------------------------------------------------- belt feed

    /// <summary>Ammo that comes back: ammo regeneration plus extra magazine size.</summary>
    public class ArBeltFeedCard : StatCard
    {
        protected override string Art => "ar_beltfeed";
        protected override string Section => "ARSENAL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override bool AllowMultiple => true;

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Negative config values are floored at zero, so a bad BfRegen or BfAmmo entry cannot
            // write a negative regeneration or ammo value; e.g. BfAmmo -2 writes 0.
            gun.ammoReg = Mathf.Max(0f, ArCfg.BfRegen.Value);
            gun.ammo = Mathf.Max(0, ArCfg.BfAmmo.Value);
        }

        protected override string GetTitle() => ArNames.BeltFeed;
        protected override string GetDescription() => "Your magazine refills itself while you fight.";
        /// <summary>
        /// Regen is shown as a percent through Share with a per-second suffix, so BfRegen 0.5 reads
        /// "50%/s". Unlike Stats, the card text is not floored at zero.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Ammo Regen", ArFmt.Share(ArCfg.BfRegen.Value) + "/s"),
            S.Good("Ammo", ArFmt.Plus(ArCfg.BfAmmo.Value))
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    }
}
