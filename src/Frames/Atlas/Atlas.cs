/*
 * Defines the Atlas frame's colour palette, its BepInEx settings and three cards: the base Atlas
 * card, Petrify & Tectonics, and Rumblers. AtCfg.Bind must run before any card's GetStats, because
 * the stat lines read the ConfigEntry fields directly and those fields stay null until bound. Each
 * card is parameterised with its own ability type, and all three share the "ATLAS" section key and
 * the NatureBrown theme.
 */
using System;
using BepInEx.Configuration;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Frames.Atlas
{
    /// <summary>
    /// Palette parsed once from hex strings by FrColors.Hex when the class is first touched.
    /// </summary>
    internal static class AtColors
    {
        internal static readonly Color Sand = FrColors.Hex("#f0bd70");
        internal static readonly Color Amber = FrColors.Hex("#ffb340");
        internal static readonly Color Rust = FrColors.Hex("#ff6a2a");
        internal static readonly Color Granite = FrColors.Hex("#7a4e2a");
        internal static readonly Color Gold = FrColors.Hex("#ffd34a");
        internal static readonly Color Stone = FrColors.Hex("#d8a868");
    }

    internal static class AtCfg
    {
        /// <summary>
        /// Static fields start as null, so reading .Value on any of them before Bind throws a
        /// NullReferenceException.
        /// </summary>
        internal static ConfigEntry<float> KbGround, KbAir, PunchDamage, Combo2, Combo3, ComboWindow,
            PunchInterval, RushRange, RushCone, RushSpeed, PunchReach, PunchKnock, FinisherKnock,
            StoneBonus, RubbleHeal, PtRange, PtCone, PtSeconds, PtCooldown, WlSeconds, WlHeight,
            WlDistance, BdDamage, BdSpeed, BdLaunch, TcCooldown, RmSeconds, RmEvery, RmRadius,
            RmDamage, RmHeal, RmCooldown;
        /// <summary>
        /// The only integer setting: a whole number of leaps for each Rumbler.
        /// </summary>
        internal static ConfigEntry<int> RmLeaps;

        /// <summary>
        /// BepInEx keys each entry by section plus key name; the defaults apply only when the
        /// config file has no saved value yet, so renaming a key or section string drops a player's
        /// saved setting.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            const string S = "ATLAS";
            // All three section names are built from the same S prefix, which groups the Atlas
            // settings together.
            string atlas = FrFmt.Cfg(S, "Atlas");
            // Multipliers on incoming knockback, e.g. a knockback of 10 becomes 1.5 on the ground
            // and 6 in the air with the defaults.
            KbGround = c.Bind(atlas, "KnockbackOnGround", 0.15f, "Passive: knockback you take on the ground is times this (canon: immune to knockdown on the ground).");
            KbAir = c.Bind(atlas, "KnockbackInAir", 0.6f, "Knockback you take in the air is times this.");

            PunchDamage = c.Bind(atlas, "PunchDamage", 30f, "Fire: Landslide punch damage (x gun damage). Your gun is replaced by the fists.");
            // With the defaults, and if these multiply PunchDamage as the descriptions say, a full
            // combo reads 30, 42 and 60 before gun scaling.
            Combo2 = c.Bind(atlas, "SecondHitMult", 1.4f, "Combo: the second punch in a row hits this much harder ...");
            Combo3 = c.Bind(atlas, "ThirdHitMult", 2f, "... and the third (a launcher).");
            ComboWindow = c.Bind(atlas, "ComboWindow", 1.6f, "Seconds a combo stays alive between punches.");
            PunchInterval = c.Bind(atlas, "PunchInterval", 0.42f, "Seconds between punches (scaled by your gun's attack speed).");
            RushRange = c.Bind(atlas, "RushRange", 6f, "A punch rushes to a foe this close in your aim ...");
            RushCone = c.Bind(atlas, "RushCone", 40f, "... inside this half angle (degrees).");
            RushSpeed = c.Bind(atlas, "RushSpeed", 40f, "Rush speed.");
            PunchReach = c.Bind(atlas, "PunchReach", 1.9f, "Punch hit radius in front of you.");
            PunchKnock = c.Bind(atlas, "PunchKnockback", 8f, "Knockback of the first two punches.");
            FinisherKnock = c.Bind(atlas, "ThirdHitKnockback", 22f, "Knockback of the third punch.");
            StoneBonus = c.Bind(atlas, "StoneBonus", 0.5f, "Petrified foes take this much more from Landslide ...");
            RubbleHeal = c.Bind(atlas, "RubbleHeal", 8f, "... and shed rubble that heals you.");

            // Second section: the block ability and its double-tap wall and boulder follow-ups.
            string petrify = FrFmt.Cfg(S, "Petrify & Tectonics");
            PtRange = c.Bind(petrify, "PetrifyRange", 9f, "Block: Petrify foes in a cone in front of you up to this range ...");
            PtCone = c.Bind(petrify, "PetrifyCone", 35f, "... inside this half angle (degrees).");
            PtSeconds = c.Bind(petrify, "PetrifySeconds", 1.3f, "Turned to stone (held still, no input) this long.");
            PtCooldown = c.Bind(petrify, "PetrifyCooldown", 5f, "Seconds.");
            WlSeconds = c.Bind(petrify, "WallSeconds", 4f, "Double-tap block: a Tectonics wall stands this long, stopping enemy bullets.");
            WlHeight = c.Bind(petrify, "WallHeight", 4f, "Wall height.");
            WlDistance = c.Bind(petrify, "WallDistance", 2.2f, "Wall distance in front of you.");
            // Boulder damage scales with gun damage like the punch; BdLaunch is a speed, not a
            // multiplier.
            BdDamage = c.Bind(petrify, "BoulderDamage", 32f, "Double-tap again: the wall rolls out as a boulder (x gun damage).");
            BdSpeed = c.Bind(petrify, "BoulderSpeed", 17f, "Boulder speed.");
            BdLaunch = c.Bind(petrify, "BoulderLaunch", 20f, "Boulder knockback speed.");
            TcCooldown = c.Bind(petrify, "TectonicsCooldown", 5f, "Seconds (from the boulder, or the wall crumbling).");

            // Third section; with the defaults, three leaps 1.15 s apart (3.45 s) fit inside the 4
            // s lifetime.
            string rumblers = FrFmt.Cfg(S, "Rumblers");
            RmSeconds = c.Bind(rumblers, "Seconds", 4f, "Fire + block: two Rumblers fight this long.");
            RmLeaps = c.Bind(rumblers, "Leaps", 3, "Leaps per Rumbler.");
            RmEvery = c.Bind(rumblers, "LeapEvery", 1.15f, "Seconds between leaps.");
            RmRadius = c.Bind(rumblers, "QuakeRadius", 2.2f, "Landing quake radius.");
            RmDamage = c.Bind(rumblers, "QuakeDamage", 14f, "Landing quake damage (x gun damage).");
            RmHeal = c.Bind(rumblers, "RubbleHeal", 6f, "Each Rumbler crumbles into rubble that heals you.");
            RmCooldown = c.Bind(rumblers, "Cooldown", 5f, "Seconds after they crumble.");
        }
    }

    // ===== the card =======================================================================
    public class AtAtlasCard : FrCard<AtAtlas>
    {
        /// <summary>
        /// Section returns the same "ATLAS" string that Bind uses as its prefix S.
        /// </summary>
        protected override string Art { get { return "fr_at_frame"; } }
        protected override string Section { get { return "ATLAS"; } }
        protected override string GetTitle() { return "Atlas"; }
        protected override string GetDescription()
        {
            return "No gun, only fists: Landslide punches in a 3-hit combo. Stands firm.";
        }
        protected override CardInfoStat[] GetStats()
        {
            // Reads config values at the moment the card text is built, so edits show up on the
            // next build; "0.#" renders 2 as "x2" and 1.4 as "x1.4".
            return new CardInfoStat[] { S.Good("Punch", FrFmt.Num(AtCfg.PunchDamage.Value)), S.Good("Third Hit", "x" + AtCfg.Combo3.Value.ToString("0.#")), S.Bad("Your gun", "Fists") };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.NatureBrown; }
    }

    public class AtPetrifyTectonicsCard : FrCard<AtPetrify>
    {
        protected override string Art { get { return "fr_at_petrify"; } }
        protected override string Section { get { return "ATLAS"; } }
        protected override string GetTitle() { return "Petrify & Tectonics"; }
        protected override string GetDescription()
        {
            return "Block: Petrify foes in your gaze. Double-tap: a wall, again: boulder.";
        }
        protected override CardInfoStat[] GetStats()
        {
            // Stone and wall durations go through FrFmt.Secs, and boulder damage through
            // FrFmt.Num.
            return new CardInfoStat[] { S.Good("Stone", FrFmt.Secs(AtCfg.PtSeconds.Value)), S.Good("Boulder", FrFmt.Num(AtCfg.BdDamage.Value)), S.Good("Wall", FrFmt.Secs(AtCfg.WlSeconds.Value)) };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.NatureBrown; }
    }

    public class AtRumblersCard : FrCard<AtRumblers>
    {
        protected override string Art { get { return "fr_at_rumblers"; } }
        protected override string Section { get { return "ATLAS"; } }
        protected override string GetTitle() { return "Rumblers"; }
        protected override string GetDescription()
        {
            return "Fire + block: two stone Rumblers leap at foes and quake on landing.";
        }
        protected override CardInfoStat[] GetStats()
        {
            // The Duration line shows RmSeconds only and does not include the per-leap timing.
            return new CardInfoStat[] { S.Good("Quake", FrFmt.Num(AtCfg.RmDamage.Value)), S.Good("Duration", FrFmt.Secs(AtCfg.RmSeconds.Value)), S.Good("Cooldown", FrFmt.Secs(AtCfg.RmCooldown.Value)) };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.NatureBrown; }
    }
}
