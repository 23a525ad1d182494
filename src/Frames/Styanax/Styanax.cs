/*
 * Defines the Styanax frame's colour palette, its configuration entries and its card. Bind
 * registers every setting under three sections built by FrFmt.Cfg, and the card's GetStats reads
 * three of them. The ConfigEntry fields stay null until Bind runs, so Bind must run before any
 * stat text is requested.
 */
using BepInEx.Configuration;
using ElnoTix.Cards;
using ElnoTix.Sections.Frames;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.Frames.Styanax
{
    internal static class SxColors
    {
        /// <summary>
        /// Parsed once from hex strings when the class is first used.
        /// </summary>
        internal static readonly Color Bronze = FrColors.Hex("#e09a44");
        internal static readonly Color Gold = FrColors.Hex("#ffd04a");
        internal static readonly Color Crimson = FrColors.Hex("#e0283a");
        internal static readonly Color Spectral = FrColors.Hex("#6ad8ff");
        internal static readonly Color White = FrColors.Hex("#f4fbff");
    }

    internal static class SxCfg
    {
        /// <summary>
        /// Prefixes group the entries: Crit, Jv javelin, Vx vortex, Th Tharros, Rp Rally Point, Fs
        /// Final Stand.
        /// </summary>
        internal static ConfigEntry<float> CritChance, CritMult;
        internal static ConfigEntry<float> JvDamage, JvSpeed, JvPin;
        internal static ConfigEntry<float> VxRadius, VxSeconds, VxPull, VxBurst;
        internal static ConfigEntry<float> JvCooldown;
        internal static ConfigEntry<float> ThDistance, ThSeconds, ThHeight, ThDamage, ThLaunch, ThStrip, ThStripSeconds, ThHeal, ThCooldown;
        internal static ConfigEntry<float> RpCooldownMult, RpOver, RpOverMax;
        internal static ConfigEntry<float> FsRise, FsHover, FsDamage, FsBlast, FsRadius, FsCooldown;
        internal static ConfigEntry<int> FsJavelins;

        /// <summary>
        /// Descriptions that start or end with "..." continue across consecutive entries and read
        /// as one sentence in the config file.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            string secCore = FrFmt.Cfg("STYANAX", "Styanax");
            // A fraction: the default 0.30 means a 30% chance.
            CritChance = c.Bind(secCore, "CritChanceAtFullHealth", 0.30f,
                "Passive: bullet crit chance at full health; it scales with your health (canon: crit grows with his shields).");
            CritMult = c.Bind(secCore, "CritMultiplier", 1.6f, "A crit hits this much harder.");

            // Per the descriptions, damage entries are multipliers on gun damage rather than flat
            // amounts.
            JvDamage = c.Bind(secCore, "JavelinDamage", 26f, "Block: Axios Javelin damage (x gun damage).");
            JvSpeed = c.Bind(secCore, "JavelinSpeed", 42f, "Javelin speed.");
            JvPin = c.Bind(secCore, "PinSeconds", 0.6f, "A struck foe is pinned in place this long.");

            VxRadius = c.Bind(secCore, "VortexRadius", 4.5f, "Where it strikes (foe or wall) a vortex pulls foes in from this far ...");
            VxSeconds = c.Bind(secCore, "VortexSeconds", 0.8f, "... for this long ...");
            VxPull = c.Bind(secCore, "VortexPull", 16f, "... at this speed ...");
            VxBurst = c.Bind(secCore, "VortexBurst", 10f, "... then bursts (x gun damage).");
            JvCooldown = c.Bind(secCore, "JavelinCooldown", 3.5f, "Seconds.");

            string secAbilities = FrFmt.Cfg("STYANAX", "Tharros & Rally");
            ThDistance = c.Bind(secAbilities, "TharrosDistance", 9f, "Double-tap block: Tharros Strike sends a shield wall this far ...");
            ThSeconds = c.Bind(secAbilities, "TharrosSeconds", 0.45f, "... in this many seconds.");
            ThHeight = c.Bind(secAbilities, "TharrosHeight", 3.5f, "Wall height.");
            ThDamage = c.Bind(secAbilities, "TharrosDamage", 24f, "Damage to each foe it crosses (x gun damage); it also erases enemy bullets.");
            ThLaunch = c.Bind(secAbilities, "TharrosLaunch", 12f, "Knockback speed.");
            ThStrip = c.Bind(secAbilities, "ArmourStrip", 0.25f, "Struck foes take this much more damage ...");
            ThStripSeconds = c.Bind(secAbilities, "ArmourStripSeconds", 4f, "... for this long.");
            ThHeal = c.Bind(secAbilities, "TharrosHeal", 0.4f, "You heal this share of the damage it deals.");
            ThCooldown = c.Bind(secAbilities, "TharrosCooldown", 4f, "Seconds.");
            // A multiplier on cooldowns, so the default 0.7 shortens them by 30%.
            RpCooldownMult = c.Bind(secAbilities, "RallyCooldownMult", 0.7f, "Rally Point: every Styanax cooldown is times this.");
            RpOver = c.Bind(secAbilities, "RallyOvershield", 6f, "Each ability hit adds this much overshield ...");
            RpOverMax = c.Bind(secAbilities, "RallyOvershieldMax", 30f, "... up to this.");

            string secFs = FrFmt.Cfg("STYANAX", "Final Stand");
            FsRise = c.Bind(secFs, "Rise", 5f, "Fire + block: Final Stand lifts you this high ...");
            FsHover = c.Bind(secFs, "HoverSeconds", 1.4f, "... and holds you there this long while spectral spartans throw.");
            // The only integer entry, a count of javelins.
            FsJavelins = c.Bind(secFs, "Javelins", 8, "Javelins in the barrage.");
            FsDamage = c.Bind(secFs, "JavelinDamage", 13f, "Per javelin (x gun damage) ...");
            FsBlast = c.Bind(secFs, "BlastDamage", 6f, "... plus a blast where it lands (x gun damage) ...");
            FsRadius = c.Bind(secFs, "BlastRadius", 2.2f, "... this wide.");
            FsCooldown = c.Bind(secFs, "Cooldown", 5f, "Seconds after you land.");
        }
    }

    /// <summary>
    /// The card that grants the SxStyanax component, filed under the STYANAX section.
    /// </summary>
    public class SxStyanaxCard : FrCard<SxStyanax>
    {
        protected override string Art { get { return "fr_sx_frame"; } }
        protected override string Section { get { return "STYANAX"; } }
        protected override string GetTitle() { return "Styanax"; }
        protected override string GetDescription()
        {
            return "Block: Axios Javelin pins a foe in a vortex. High HP: your shots crit.";
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Javelin", FrFmt.Num(SxCfg.JvDamage.Value)),
                S.Good("Crit Chance", FrFmt.Pct0(SxCfg.CritChance.Value)),
                S.Good("Crit Damage", "x" + SxCfg.CritMult.Value.ToString("0.#")),
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            // Picks the card's colour theme from the game's built-in set.
            return CardThemeColor.CardThemeColorType.FirepowerYellow;
        }
    }
}
