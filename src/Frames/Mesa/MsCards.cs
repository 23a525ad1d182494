/*
 * Defines Mesa's colour palette, binds all of Mesa's tunable values into the config file, and
 * declares the three Mesa cards that read those values. Bind must run before any card reads a
 * MsCfg entry, because every entry field stays null until then. Only the frame card turns config
 * into stat changes, as gun and health multipliers. The other two cards only build display lines
 * from the same entries, and their effects come from the component types they are bound to through
 * FrCard<T>.
 */
using BepInEx.Configuration;
using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.Frames.Mesa
{
    /// <summary>
    /// Shared colours for Mesa's visuals, each parsed once from a hex string by FrColors.Hex when
    /// the class first loads.
    /// </summary>
    internal static class MsColors
    {
        internal static readonly Color Teal = FrColors.Hex("#2ed8d8");
        internal static readonly Color Gold = FrColors.Hex("#ffcc4a");
        internal static readonly Color Rust = FrColors.Hex("#e04a2a");
        internal static readonly Color Sunset = FrColors.Hex("#ff8a3a");
        internal static readonly Color Ivory = FrColors.Hex("#fff4dc");
    }

    internal static class MsCfg
    {
        /// <summary>
        /// Each entry is assigned only in Bind; reading .Value before Bind has run throws a
        /// NullReferenceException.
        /// </summary>
        internal static ConfigEntry<float> FireRate, Reload, Health;
        internal static ConfigEntry<float> BbShare, BbMax, BbArm, BbCooldown;
        internal static ConfigEntry<float> GlRange, GlPull, GlJam, GlBuff, GlBuffSeconds, GlCooldown;
        internal static ConfigEntry<float> ShReduce, ShShare;
        internal static ConfigEntry<int> ShEvery;
        internal static ConfigEntry<float> PmSeconds, PmInterval, PmCone, PmRange, PmRoot, PmCooldown;

        /// <summary>
        /// The entries are split into three sections, each named by FrFmt.Cfg under the MESA
        /// prefix. Descriptions that begin or end with "..." read as one sentence across
        /// consecutive entries, so keep the entries in this order when adding or moving one. The
        /// defaults here are only what a fresh config file receives; an existing file keeps its own
        /// values.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            string mesa = FrFmt.Cfg("MESA", "Mesa");
            FireRate = c.Bind<float>(mesa, "FireRate", 0.15f, "Passive: your gun fires this much faster ...");
            Reload = c.Bind<float>(mesa, "ReloadSpeed", 0.25f, "... reloads this much faster ...");
            Health = c.Bind<float>(mesa, "Health", 0.2f, "... and you get this much more health (canon: dual sidearms, bonus health).");
            BbShare = c.Bind<float>(mesa, "BatteryShare", 0.35f, "Ballistic Battery: this share of your bullet damage is banked ...");
            BbMax = c.Bind<float>(mesa, "BatteryMax", 80f, "... up to this much.");
            BbArm = c.Bind<float>(mesa, "BatteryArmSeconds", 4f, "Block: your next bullet hit within this time unloads the bank.");
            BbCooldown = c.Bind<float>(mesa, "BatteryCooldown", 2f, "Seconds.");
            string gallery = FrFmt.Cfg("MESA", "Gallery & Shatter");
            GlRange = c.Bind<float>(gallery, "GalleryRange", 13f, "Double-tap block: Shooting Gallery lassos the nearest foe in your aim within this range ...");
            GlPull = c.Bind<float>(gallery, "GalleryPull", 14f, "... yanks them toward you ...");
            GlJam = c.Bind<float>(gallery, "GalleryJam", 2f, "... and jams their gun this long.");
            GlBuff = c.Bind<float>(gallery, "GalleryDamage", 0.25f, "You deal this much more damage ...");
            GlBuffSeconds = c.Bind<float>(gallery, "GalleryDamageSeconds", 4f, "... for this long.");
            GlCooldown = c.Bind<float>(gallery, "GalleryCooldown", 5f, "Seconds.");
            ShReduce = c.Bind<float>(gallery, "ShatterReduce", 0.3f, "Shatter Shield: enemy bullets deal this much less to you ...");
            // An integer count, not a share: at 3, one bullet in every three is sent back.
            ShEvery = c.Bind<int>(gallery, "ShatterReflectEvery", 3, "... and every this-many-th bullet is sent back ...");
            ShShare = c.Bind<float>(gallery, "ShatterReflectShare", 0.5f, "... dealing this share of it to the shooter.");
            string peacemaker = FrFmt.Cfg("MESA", "Mesa's Peacemaker");
            PmSeconds = c.Bind<float>(peacemaker, "Seconds", 3f, "Fire + block: Peacemaker lasts this long.");
            // At the defaults a 3 s draw holds about 27 intervals of 0.11 s.
            PmInterval = c.Bind<float>(peacemaker, "Interval", 0.11f, "Seconds between Regulator shots (no ammo used).");
            PmCone = c.Bind<float>(peacemaker, "Cone", 75f, "Shots lock onto the nearest foe inside this half angle of your aim ...");
            PmRange = c.Bind<float>(peacemaker, "Range", 30f, "... within this range.");
            PmRoot = c.Bind<float>(peacemaker, "Root", 0.7f, "You move this much slower while drawn.");
            PmCooldown = c.Bind<float>(peacemaker, "Cooldown", 5f, "Seconds after holstering.");
        }
    }

    /// <summary>Mesa's frame card — the passive gun and health stats.</summary>
    public class MsMesaCard : FrCard<MsMesa>
    {
        protected override string Art { get { return "fr_ms_frame"; } }
        protected override string Section { get { return "MESA"; } }
        protected override string GetTitle() { return "Mesa"; }
        protected override string GetDescription() { return "Hits charge Ballistic Battery. Block: next hit unloads it."; }
        /// <summary>
        /// Bonuses are turned into the multipliers these fields expect, and each one is clamped to
        /// 0–2 before use.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Faster firing means a smaller multiplier: 0.15 gives 1 / 1.15 ≈ 0.87. The clamp
            // keeps the multiplier between 1/3 and 1. Reload time is derived the same way, so 0.25
            // gives 0.8.
            gun.attackSpeed = 1f / (1f + Mathf.Clamp(MsCfg.FireRate.Value, 0f, 2f));
            gun.reloadTime = 1f / (1f + Mathf.Clamp(MsCfg.Reload.Value, 0f, 2f));
            // Health is a plain multiplier: 0.2 gives 1.2, and the clamp caps it at 3.
            stats.health = 1f + Mathf.Clamp(MsCfg.Health.Value, 0f, 2f);
        }
        /// <summary>
        /// The lines show the configured values as percentages, not the clamped values that Stats
        /// applies.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Fire Rate", FrFmt.Pct(MsCfg.FireRate.Value)),
                S.Good("Reload Speed", FrFmt.Pct(MsCfg.Reload.Value)),
                S.Good("Health", FrFmt.Pct(MsCfg.Health.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    /// <summary>
    /// Has no Stats override, so taking this card changes no gun, health or block values here; its
    /// lines only describe the Gallery and Shatter settings.
    /// </summary>
    public class MsGalleryShatterCard : FrCard<MsGalleryShatter>
    {
        protected override string Art { get { return "fr_ms_gallery"; } }
        protected override string Section { get { return "MESA"; } }
        protected override string GetTitle() { return "Gallery & Shatter"; }
        protected override string GetDescription() { return "Double-tap: lasso a foe, jam their gun. Shatter Shield blunts bullets."; }
        /// <summary>
        /// ShReduce is negated so that 0.3 reads as a 30% cut to bullets taken.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Gun Jam", FrFmt.Secs(MsCfg.GlJam.Value)),
                S.Good("Your Damage", FrFmt.Pct(MsCfg.GlBuff.Value)),
                S.Good("Bullets Taken", FrFmt.Pct(-MsCfg.ShReduce.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    public class MsPeacemakerCard : FrCard<MsPeacemaker>
    {
        protected override string Art { get { return "fr_ms_peacemaker"; } }
        protected override string Section { get { return "MESA"; } }
        protected override string GetTitle() { return "Mesa's Peacemaker"; }
        protected override string GetDescription() { return "Fire + block: draw the Regulators. Rooted, auto-aimed rapid fire."; }
        /// <summary>
        /// Shot Damage comes from a fixed literal formatted with "0.##", so it shows as x0.58 and
        /// does not follow any MsCfg entry. Move Speed negates PmRoot so that 0.7 reads as a 70%
        /// drop.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Duration", FrFmt.Secs(MsCfg.PmSeconds.Value)),
                S.Good("Shot Damage", "x" + 0.5805664f.ToString("0.##")),
                S.Bad("Move Speed", FrFmt.Pct(-MsCfg.PmRoot.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }
}
