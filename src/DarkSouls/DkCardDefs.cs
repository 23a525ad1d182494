/*
 * Builds the DARK SOULS card catalogue and a small set of text formatters that turn config values
 * into card labels. Each card class declares art, section, rarity, stacking, title, description,
 * stat lines and theme colour, and is linked through its generic base to an effect type. Most
 * descriptions and stat lines read the live `DkConfig` values when called, so the shown text
 * follows whatever the config holds. Only Havel's Ring and Soul Arrow also override `Stats` to
 * write gun or character modifiers from the same config entries they display.
 */
using UnityEngine;
using UnboundLib.Cards;
using ElnoTix.Cards;
using ElnoTix.Core;

namespace ElnoTix.Sections.DarkSouls
{
    /// <summary>
    /// Formatting helpers shared by every card below, so the same kind of number always renders the
    /// same way across descriptions and stat lines.
    /// </summary>
    internal static class DkText
    {
        /// <summary>
        /// Format "0.#" keeps at most one decimal and drops a trailing zero: 12.34 gives "12.3", 5
        /// gives "5".
        /// </summary>
        internal static string Num(float v) => v.ToString("0.#");
        /// <summary>
        /// Takes a fraction, not a percentage: 0.35 becomes "35%", and 1.5 becomes "150%".
        /// </summary>
        internal static string Share(float share) => (share * 100f).ToString("0") + "%";
        /// <summary>
        /// Prefixes a multiplier with "x": 1.5 gives "x1.5", 2 gives "x2".
        /// </summary>
        internal static string Times(float v) => "x" + v.ToString("0.#");
        /// <summary>
        /// Allows two decimals before the "s" suffix, so short windows such as 0.25 keep full
        /// precision as "0.25s".
        /// </summary>
        internal static string Secs(float v) => v.ToString("0.##") + "s";

        /// <summary>
        /// English ordinal suffix for a whole number: 1 gives "1st", 22 gives "22nd", 13 gives
        /// "13th". Callers clamp their input to at least 1 first, so zero and negatives are not
        /// shown on a card.
        /// </summary>
        internal static string Ordinal(int n)
        {
            // The last two digits are checked first because 11, 12 and 13 take "th" despite ending
            // in 1, 2 or 3: 112 gives lastTwo 12 and so "112th", while 121 falls through to n % 10
            // == 1 and gives "121st".
            int lastTwo = n % 100;
            string suffix = lastTwo >= 11 && lastTwo <= 13 ? "th"
                : n % 10 == 1 ? "st" : n % 10 == 2 ? "nd" : n % 10 == 3 ? "rd" : "th";
            return n + suffix;
        }
    }

    // ------------------------------------------------------------------
    // DARK SOULS catalogue, 10 cards.
    // ------------------------------------------------------------------

    public class DkEstusCard : ComponentCard<DkEstus>
    {
        protected override string Art => "dk_estus";
        protected override string Section => "DARK SOULS";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => "Estus Flask";
        protected override string GetDescription() => "Stand still while hurt to drink and heal. Swigs refill each point.";

        /// <summary>
        /// The swigs line shows base charges and the extra per copy, each clamped to zero or more
        /// for display, so base 3 and per-copy 1 read "Swigs 3 +1".
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Heal", DkText.Share(DkConfig.EstusHeal.Value)),
                S.Good("Swigs", Mathf.Max(0, DkConfig.EstusCharges.Value)
                    + " +" + Mathf.Max(0, DkConfig.EstusChargesPerCopy.Value)),
                S.Good("Drink time", DkText.Secs(DkConfig.EstusStill.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    public class DkHavelCard : ComponentCard<DkHavel>
    {
        protected override string Art => "dk_havel_ring";
        protected override string Section => "DARK SOULS";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;
        protected override bool AllowMultiple => true;

        /// <summary>
        /// Writes the configured health and movement-speed values straight into the stat modifiers,
        /// and GetStats formats those same two entries with S.Pct, so the applied modifier and the
        /// card text come from one value.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            stats.health = DkConfig.HavelHealth.Value;
            stats.movementSpeed = DkConfig.HavelSpeed.Value;
        }

        protected override string GetTitle() => "Havel's Ring";
        protected override string GetDescription() => "Poise like a boulder: hits barely move you. Stacks.";

        /// <summary>
        /// The knockback line formats HavelKnockback as a share with a leading minus, so 0.5 reads
        /// "-50%"; the Stats override above sets only health and movement speed.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Health", S.Pct(DkConfig.HavelHealth.Value)),
                S.Good("Knockback", "-" + DkText.Share(DkConfig.HavelKnockback.Value)),
                S.Bad("Speed", S.Pct(DkConfig.HavelSpeed.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
    }

    public class DkParryCard : ComponentCard<DkParry>
    {
        protected override string Art => "dk_parry";
        protected override string Section => "DARK SOULS";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Parry Riposte";
        protected override string GetDescription() => "Block a shot as it lands: stun the shooter, your next shot ripostes.";

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Parry window", DkText.Secs(DkConfig.ParryWindow.Value)),
                S.Good("Stun", DkText.Secs(DkConfig.ParryStun.Value)),
                S.Good("Riposte dmg", DkText.Times(DkConfig.RiposteDamage.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    public class DkPowerWithinCard : ComponentCard<DkPowerWithin>
    {
        protected override string Art => "dk_power_within";
        protected override string Section => "DARK SOULS";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Power Within";
        /// <summary>
        /// Duration and cooldown are built into the description text when it is requested: 8 and 20
        /// read "ignite 8s (20s cd)".
        /// </summary>
        protected override string GetDescription()
        {
            return "Mid-air jump: ignite " + DkText.Secs(DkConfig.PwSeconds.Value)
                + " (" + DkText.Secs(DkConfig.PwCooldown.Value) + " cd). Hit harder, fire faster, burn HP.";
        }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Damage", S.Pct(DkConfig.PwDamage.Value)),
                S.Good("Fire rate", S.Pct(DkConfig.PwFireRate.Value)),
                S.Bad("HP burn", DkText.Share(DkConfig.PwDrain.Value) + "/s")
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    public class DkChaosStormCard : ComponentCard<DkChaosStorm>
    {
        protected override string Art => "dk_chaos_storm";
        protected override string Section => "DARK SOULS";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Chaos Storm";
        protected override string GetDescription() => "Start a reload: chaos fire pillars erupt around you, leaving lava.";

        /// <summary>
        /// The pillars line clamps CsPillars to 1..10 before display and always prefixes "3x", so a
        /// config of 15 reads "3x10" and 0 reads "3x1".
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Pillar dmg", DkText.Num(DkConfig.CsDamage.Value)),
                S.Good("Pillars", "3x" + Mathf.Clamp(DkConfig.CsPillars.Value, 1, 10)),
                S.Good("Cooldown", DkText.Secs(DkConfig.CsCooldown.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    public class DkSoulArrowCard : ComponentCard<DkSoulArrow>
    {
        protected override string Art => "dk_soul_arrow";
        protected override string Section => "DARK SOULS";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;
        protected override bool AllowMultiple => true;

        /// <summary>
        /// Sets projectile speed and damage from config; the stat lines below format these same two
        /// values with S.Pct.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.projectileSpeed = DkConfig.SaSpeed.Value;
            gun.damage = DkConfig.SaDamage.Value;
        }

        protected override string GetTitle() => "Soul Arrow";
        protected override string GetDescription() => "Your bullets become soul arrows that seek the nearest foe. Stacks.";

        /// <summary>
        /// Turn rate is shown rounded to whole degrees per second with a leading plus: 90.6 reads
        /// "+91°/s".
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Bullet speed", S.Pct(DkConfig.SaSpeed.Value)),
                S.Good("Damage", S.Pct(DkConfig.SaDamage.Value)),
                S.Good("Homing", "+" + DkConfig.SaTurn.Value.ToString("0") + "°/s")
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    public class DkCrystalSpearCard : ComponentCard<DkCrystalSpear>
    {
        protected override string Art => "dk_crystal_spear";
        protected override string Section => "DARK SOULS";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Crystal Soul Spear";

        protected override string GetDescription()
        {
            // Clamping to 1 keeps the ordinal meaningful when the config holds 0 or a negative
            // number: either reads "Every 1st shot".
            string every = DkText.Ordinal(Mathf.Max(1, DkConfig.SpearEvery.Value));
            // The description switches on SpearPierce, adding "through walls" only when that
            // setting is true, so the card text follows the toggle.
            return DkConfig.SpearPierce.Value
                ? "Every " + every + " shot is a crystal spear: harder, faster, through walls."
                : "Every " + every + " shot is a crystal spear: harder and faster.";
        }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Spear every", DkText.Ordinal(Mathf.Max(1, DkConfig.SpearEvery.Value))),
                S.Good("Spear dmg", DkText.Times(DkConfig.SpearDamage.Value)),
                S.Good("Spear speed", S.Pct(DkConfig.SpearSpeed.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    public class DkSunlightCard : ComponentCard<DkSunlight>
    {
        protected override string Art => "dk_sunlight_spear";
        protected override string Section => "DARK SOULS";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Sunlight Spear";
        protected override string GetDescription() => "Bullet hits call a spear of sunlight down on the foe.";

        /// <summary>
        /// The per-foe line reads as one smite per cooldown: SunCooldown 2.5 renders "1/2.5s".
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Smite dmg", DkText.Num(DkConfig.SunDamage.Value)),
                S.Good("Per foe", "1/" + DkText.Secs(DkConfig.SunCooldown.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    public class DkDarkmoonCard : ComponentCard<DkDarkmoon>
    {
        protected override string Art => "dk_darkmoon";
        protected override string Section => "DARK SOULS";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Darkmoon Greatsword";

        protected override string GetDescription()
        {
            // Same clamp-to-1 ordinal as the Crystal Soul Spear card: MoonEvery 4 reads "Every 4th
            // shot", and 0 reads "Every 1st shot".
            return "Every " + DkText.Ordinal(Mathf.Max(1, DkConfig.MoonEvery.Value))
                + " shot looses a moonlight crescent: through walls, smites.";
        }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Crescent dmg", DkText.Num(DkConfig.MoonDamage.Value)),
                S.Good("Smite dmg", DkText.Num(DkConfig.MoonSmite.Value)),
                S.Good("Shot dmg", DkText.Times(DkConfig.MoonBullet.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    public class DkChaosBladeCard : ComponentCard<DkChaosBlade>
    {
        protected override string Art => "dk_chaos_blade";
        protected override string Section => "DARK SOULS";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Chaos Blade";
        protected override string GetDescription() => "Parries ignite Power Within for free; ripostes erupt in chaos fire.";

        /// <summary>
        /// Shows the riposte multiplier, blast damage and parry window from this card's own config
        /// entries (the Cb settings), not the ones shown on the Parry Riposte card.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Riposte dmg", DkText.Times(DkConfig.CbRiposte.Value)),
                S.Good("Blast dmg", DkText.Num(DkConfig.CbBlast.Value)),
                S.Good("Parry window", DkText.Secs(DkConfig.CbParryWindow.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }
}
