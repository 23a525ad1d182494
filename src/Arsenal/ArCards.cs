/*
 * Defines the Arsenal section's stat-only cards. Each is a StatCard subclass with an art key,
 * section name, rarity and theme, and each allows multiple copies. For each card, Stats writes
 * config values onto the gun, the character stats or both. GetStats turns the same config entries
 * into the card's stat lines, so one config value drives both the applied stat and its label.
 * Values are read from config each time these methods run; the cards store none of them.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using ElnoTix.Cards;
using ElnoTix.Util;

namespace ElnoTix.Sections.Arsenal
{
    public class ArHollowPointCard : StatCard
    {
        protected override string Art { get { return "ar_hollowpoint"; } }
        protected override string Section { get { return "ARSENAL"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        /// <summary>
        /// Returning true lets a player hold this card more than once, as every card here does.
        /// </summary>
        protected override bool AllowMultiple { get { return true; } }

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // The three config values are written as they are, with no clamping, unlike the Ammo,
            // Max HP and Anvil attack speed fields further down.
            gun.damage = ArCfg.HpDamage.Value;
            gun.knockback = ArCfg.HpKnockback.Value;
            gun.projectileSpeed = ArCfg.HpSpeed.Value;
        }

        protected override string GetTitle() { return "Hollow Point"; }
        protected override string GetDescription() { return "Bullets mushroom on impact: harder hits, slower flight."; }
        /// <summary>
        /// Bullet Speed is listed with S.Bad as this card's cost, while the damage and knockback
        /// lines are shown with S.Good.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Damage", S.Pct(ArCfg.HpDamage.Value)),
                S.Good("Knockback", S.Pct(ArCfg.HpKnockback.Value)),
                S.Bad("Bullet Speed", S.Pct(ArCfg.HpSpeed.Value)),
            };
        }
        /// <summary>
        /// The theme only selects the card's colour set; Hollow Point and Hair Trigger share
        /// FirepowerYellow.
        /// </summary>
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    public class ArHairTriggerCard : StatCard
    {
        protected override string Art { get { return "ar_hairtrigger"; } }
        protected override string Section { get { return "ARSENAL"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected override bool AllowMultiple { get { return true; } }

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // The applied attack speed is ArFmt.Cooldown of the bonus, while the label passes the
            // same bonus to ArFmt.Bonus. If the meaning of HtSpeedBonus changes, both conversions
            // have to change together.
            gun.attackSpeed = ArFmt.Cooldown(ArCfg.HtSpeedBonus.Value);
            gun.damage = ArCfg.HtDamage.Value;
        }

        protected override string GetTitle() { return "Hair Trigger"; }
        protected override string GetDescription() { return "A feather-light trigger. Shoot faster."; }
        /// <summary>
        /// The drawback line shows the damage config through S.Pct, matching the value Stats writes
        /// to gun.damage.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Attack Speed", ArFmt.Bonus(ArCfg.HtSpeedBonus.Value)),
                S.Bad("Damage", S.Pct(ArCfg.HtDamage.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    public class ArDrumMagazineCard : StatCard
    {
        protected override string Art { get { return "ar_drummag"; } }
        protected override string Section { get { return "ARSENAL"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected override bool AllowMultiple { get { return true; } }

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Ammo is floored at 0 before being written. The label still passes the raw config
            // value to ArFmt.Plus.
            gun.ammo = Mathf.Max(0, ArCfg.DmAmmo.Value);
            // Reload time is written unclamped from config.
            gun.reloadTime = ArCfg.DmReload.Value;
        }

        protected override string GetTitle() { return "Drum Magazine"; }
        protected override string GetDescription() { return "A fat drum magazine: more rounds, slower swaps."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Ammo", ArFmt.Plus(ArCfg.DmAmmo.Value)),
                S.Bad("Reload Time", S.Pct(ArCfg.DmReload.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.TechWhite; }
    }

    public class ArMortarShellsCard : StatCard
    {
        protected override string Art { get { return "ar_mortar"; } }
        protected override string Section { get { return "ARSENAL"; } }
        /// <summary>
        /// Uncommon, while the Arsenal stat cards before it are Common.
        /// </summary>
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override bool AllowMultiple { get { return true; } }

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.damage = ArCfg.MsDamage.Value;
            // The drop config goes into gun.gravity, the field the Bullet Drop label describes.
            gun.gravity = ArCfg.MsDrop.Value;
            gun.knockback = ArCfg.MsKnockback.Value;
        }

        protected override string GetTitle() { return "Mortar Shells"; }
        protected override string GetDescription() { return "Heavy lobbed shells that drop hard and hit harder."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Damage", S.Pct(ArCfg.MsDamage.Value)),
                S.Good("Knockback", S.Pct(ArCfg.MsKnockback.Value)),
                S.Bad("Bullet Drop", S.Pct(ArCfg.MsDrop.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    public class ArTungstenCoreCard : StatCard
    {
        protected override string Art { get { return "ar_tungsten"; } }
        protected override string Section { get { return "ARSENAL"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override bool AllowMultiple { get { return true; } }

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Max-HP damage is floored at zero; bullet speed is written as configured.
            gun.percentageDamage = Mathf.Max(0f, ArCfg.TcPercent.Value);
            gun.projectileSpeed = ArCfg.TcSpeed.Value;
        }

        protected override string GetTitle() { return "Tungsten Core"; }
        protected override string GetDescription() { return "Bullets also deal a share of the target's max HP."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Max HP Damage", ArFmt.Bonus(ArCfg.TcPercent.Value)),
                S.Good("Bullet Speed", S.Pct(ArCfg.TcSpeed.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.TechWhite; }
    }

    public class ArAnvilRoundsCard : StatCard
    {
        protected override string Art { get { return "ar_anvil"; } }
        protected override string Section { get { return "ARSENAL"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected override bool AllowMultiple { get { return true; } }

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.knockback = ArCfg.AnKnockback.Value;
            gun.damage = ArCfg.AnDamage.Value;
            // Attack speed is written directly from AnSlower, floored at 0.05. It is not passed
            // through ArFmt.Cooldown as on Hair Trigger and Sling Holster.
            gun.attackSpeed = Mathf.Max(0.05f, ArCfg.AnSlower.Value);
        }

        protected override string GetTitle() { return "Anvil Rounds"; }
        protected override string GetDescription() { return "Heavy rounds that slam targets backwards."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Knockback", S.Pct(ArCfg.AnKnockback.Value)),
                S.Good("Damage", S.Pct(ArCfg.AnDamage.Value)),
                S.Bad("Attack Speed", ArFmt.AtkSpd(ArCfg.AnSlower.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.NatureBrown; }
    }

    public class ArSlingHolsterCard : StatCard
    {
        protected override string Art { get { return "ar_holster"; } }
        protected override string Section { get { return "ARSENAL"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected override bool AllowMultiple { get { return true; } }

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Same bonus-to-cooldown conversion as Hair Trigger, keyed to ShSpeedBonus.
            gun.attackSpeed = ArFmt.Cooldown(ArCfg.ShSpeedBonus.Value);
            gun.reloadTime = ArCfg.ShReload.Value;
            // The only card in this set that also changes character stats, through movementSpeed.
            stats.movementSpeed = ArCfg.ShMove.Value;
        }

        protected override string GetTitle() { return "Sling Holster"; }
        protected override string GetDescription() { return "Run and gun: quicker shots, reloads and feet."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Attack Speed", ArFmt.Bonus(ArCfg.ShSpeedBonus.Value)),
                S.Good("Reload Time", S.Pct(ArCfg.ShReload.Value)),
                S.Good("Move Speed", S.Pct(ArCfg.ShMove.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.NatureBrown; }
    }
}
