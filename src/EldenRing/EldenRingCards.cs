/*
 * Holds the tuning values, colour palette, text helpers, one-time logger and card definitions for
 * one themed card section. ElConfig.Bind registers each setting with a BepInEx ConfigFile and
 * keeps the returned entries in static fields. The card classes read those entries' .Value
 * whenever they build their title, description and stat lines, so the text follows the current
 * config. Bind must therefore run before any card text is built or Stats is applied. ElText turns
 * the numbers into short strings, and ElLog lets repeated code report a condition once per key.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.EldenRing
{
    // ---------------------------------------------------------------- Config

    internal static class ElConfig
    {
        // Bloodhound Step
        internal static ConfigEntry<float> StepCooldown;
        internal static ConfigEntry<float> StepDistance;
        internal static ConfigEntry<float> StepSpeed;
        internal static ConfigEntry<float> StepEvade;

        // Comet Azur
        internal static ConfigEntry<float> CometCooldown;
        internal static ConfigEntry<float> CometDuration;
        internal static ConfigEntry<float> CometDps;
        internal static ConfigEntry<float> CometWidth;
        internal static ConfigEntry<float> CometRange;
        internal static ConfigEntry<float> CometKnock;

        // Moonveil
        internal static ConfigEntry<int> MoonEvery;
        internal static ConfigEntry<float> MoonDamage;
        internal static ConfigEntry<float> MoonSpeed;
        internal static ConfigEntry<float> MoonRange;
        internal static ConfigEntry<float> MoonRadius;
        internal static ConfigEntry<float> MoonBulletSpeed;

        // Black Flame
        internal static ConfigEntry<float> FlamePctPerSec;
        internal static ConfigEntry<float> FlameFlatPerSec;
        internal static ConfigEntry<float> FlameSeconds;
        internal static ConfigEntry<float> FlameReignite;

        // Rivers of Blood
        internal static ConfigEntry<float> BloodFireRate;
        internal static ConfigEntry<float> BloodPerHit;
        internal static ConfigEntry<float> BloodPct;
        internal static ConfigEntry<float> BloodFlat;
        internal static ConfigEntry<float> BloodDecayDelay;
        internal static ConfigEntry<float> BloodDecay;
        internal static ConfigEntry<float> BloodLockout;

        // Glintblade Phalanx
        internal static ConfigEntry<int> GlintMax;
        internal static ConfigEntry<int> GlintPerCopy;
        internal static ConfigEntry<int> GlintCap;
        internal static ConfigEntry<float> GlintRegen;
        internal static ConfigEntry<float> GlintDamage;
        internal static ConfigEntry<float> GlintSpeed;
        internal static ConfigEntry<float> GlintTurn;
        internal static ConfigEntry<float> GlintLife;

        // Lion's Claw
        internal static ConfigEntry<float> LionCooldown;
        internal static ConfigEntry<float> LionDiveSpeed;
        internal static ConfigEntry<float> LionDiveMax;
        internal static ConfigEntry<float> LionDamage;
        internal static ConfigEntry<float> LionRadius;
        internal static ConfigEntry<float> LionLaunch;
        internal static ConfigEntry<float> LionDiveDamage;

        // Golden Vow
        internal static ConfigEntry<float> VowCooldown;
        internal static ConfigEntry<float> VowSeconds;
        internal static ConfigEntry<float> VowDamage;
        internal static ConfigEntry<float> VowDamagePerCopy;
        internal static ConfigEntry<float> VowTaken;
        internal static ConfigEntry<float> VowTakenPerCopy;
        internal static ConfigEntry<float> VowTakenFloor;
        internal static ConfigEntry<int> VowMaxCopies;

        // Mimic Tear
        internal static ConfigEntry<float> MimicShare;
        internal static ConfigEntry<float> MimicDelay;
        internal static ConfigEntry<float> MimicInterval;
        internal static ConfigEntry<float> MimicSpeed;
        internal static ConfigEntry<float> MimicProcShare;

        // Rock Sling
        internal static ConfigEntry<int> RockCount;
        internal static ConfigEntry<int> RockPerCopy;
        internal static ConfigEntry<int> RockCap;
        internal static ConfigEntry<float> RockCooldown;
        internal static ConfigEntry<float> RockDamage;
        internal static ConfigEntry<float> RockSpeed;
        internal static ConfigEntry<float> RockGravity;
        internal static ConfigEntry<float> RockLaunch;
        internal static ConfigEntry<float> RockFan;

        // Night Comet
        internal static ConfigEntry<float> NightTurn;
        internal static ConfigEntry<float> NightRange;
        internal static ConfigEntry<float> NightCone;
        internal static ConfigEntry<float> NightDamage;
        internal static ConfigEntry<float> NightEnemyAlpha;

        // Mohg's Great Rune
        internal static ConfigEntry<float> MohgHealth;
        internal static ConfigEntry<float> MohgDamage;
        internal static ConfigEntry<float> MohgSeconds;
        internal static ConfigEntry<float> MohgHeal;

        // Bloodflame Blade
        internal static ConfigEntry<float> BfBleedMult;
        internal static ConfigEntry<float> BfBurnMult;
        internal static ConfigEntry<float> BfBlastRadius;
        internal static ConfigEntry<float> BfHemoMult;

        // Transient Moonlight
        internal static ConfigEntry<float> TmWaveDamage;
        internal static ConfigEntry<float> TmWaveRadius;
        internal static ConfigEntry<float> TmPathDamage;

        /// <summary>
        /// Registers each setting under a section and key and keeps the returned entry. BepInEx
        /// loads a value already saved in the config file for that pair, and otherwise writes the
        /// default given here. Every field above stays null until this runs, so a card that reads
        /// .Value before Bind is called throws NullReferenceException.
        /// </summary>
        internal static void Bind(ConfigFile cfg)
        {
            // Every section starts with the same prefix, so the entries sit together in the config
            // file. Keys such as Cooldown repeat across sections and are told apart only by their
            // section name.
            StepCooldown = cfg.Bind("ELDEN RING - Bloodhound Step", "Cooldown", 2.2f, "Seconds between steps (a block steps when it's ready).");
            // The f suffix makes the generic Bind infer ConfigEntry<float> to match the field. A
            // bare 7 would infer ConfigEntry<int>, which cannot be assigned to a float field.
            StepDistance = cfg.Bind("ELDEN RING - Bloodhound Step", "Distance", 7f, "Length of the step (player is ~1.3 wide).");
            StepSpeed = cfg.Bind("ELDEN RING - Bloodhound Step", "Speed", 80f, "Step speed in units per second.");
            StepEvade = cfg.Bind("ELDEN RING - Bloodhound Step", "EvadeSeconds", 0.4f, "Seconds enemy bullets pass straight through you, from the start of the step.");

            CometCooldown = cfg.Bind("ELDEN RING - Comet Azur", "Cooldown", 6f, "Seconds from one Comet Azur to the next block that primes it.");
            CometDuration = cfg.Bind("ELDEN RING - Comet Azur", "Duration", 1.1f, "Seconds the beam pours out.");
            CometDps = cfg.Bind("ELDEN RING - Comet Azur", "DamagePerSecond", 90f, "Beam damage per second to each enemy in it (scaled by your gun damage).");
            CometWidth = cfg.Bind("ELDEN RING - Comet Azur", "Width", 1.1f, "Beam width (drawn width = hit width).");
            CometRange = cfg.Bind("ELDEN RING - Comet Azur", "Range", 40f, "Longest the beam reaches (it stops at walls).");
            CometKnock = cfg.Bind("ELDEN RING - Comet Azur", "PushSpeed", 14f, "Speed an enemy is pushed along the beam the first time it touches them.");

            // An integer default makes this a ConfigEntry<int>, as MoonEvery is declared. Changing
            // the literal to a float would change the entry type and stop the assignment
            // compiling.
            MoonEvery = cfg.Bind("ELDEN RING - Moonveil", "EveryNthShot", 3, "Every Nth shot also looses a moonlight wave (2 or more).");
            MoonDamage = cfg.Bind("ELDEN RING - Moonveil", "WaveDamage", 40f, "Damage of the wave to each enemy it cuts (scaled by your gun damage).");
            MoonSpeed = cfg.Bind("ELDEN RING - Moonveil", "WaveSpeed", 42f, "Wave speed.");
            MoonRange = cfg.Bind("ELDEN RING - Moonveil", "WaveRange", 20f, "Distance the wave travels before it fades.");
            MoonRadius = cfg.Bind("ELDEN RING - Moonveil", "WaveRadius", 0.9f, "Half-height of the wave's cutting edge.");
            MoonBulletSpeed = cfg.Bind("ELDEN RING - Moonveil", "BulletSpeedMultiplier", 1.2f, "Bullet speed multiplier of the card.");

            // Stored as a fraction of max health, not a percentage: 0.035 means 3.5% per second.
            FlamePctPerSec = cfg.Bind("ELDEN RING - Black Flame", "MaxHealthPerSecond", 0.035f, "Burn per second as a share of the target's max health (0.035 = 3.5%).");
            FlameFlatPerSec = cfg.Bind("ELDEN RING - Black Flame", "FlatPerSecond", 4f, "Flat burn damage per second on top.");
            FlameSeconds = cfg.Bind("ELDEN RING - Black Flame", "BurnSeconds", 2.5f, "Seconds each ignition burns.");
            FlameReignite = cfg.Bind("ELDEN RING - Black Flame", "ReigniteCooldown", 1.2f, "Seconds before your hits can ignite the same enemy again.");

            // A cooldown multiplier, not a rate. At 0.85 shots come 1 / 0.85 ≈ 1.18 times as
            // often, the ~18% that the description rounds to.
            BloodFireRate = cfg.Bind("ELDEN RING - Rivers of Blood", "AttackCooldownMultiplier", 0.85f, "Gun cooldown multiplier of the card (0.85 = fire ~18% faster).");
            BloodPerHit = cfg.Bind("ELDEN RING - Rivers of Blood", "BleedPerHit", 0.34f, "Bleed buildup per hit of a vanilla-damage bullet (1 = full bar). Weaker bullets build less.");
            BloodPct = cfg.Bind("ELDEN RING - Rivers of Blood", "HemorrhageMaxHealth", 0.14f, "A full bar hemorrhages for this share of the target's max health...");
            BloodFlat = cfg.Bind("ELDEN RING - Rivers of Blood", "HemorrhageFlat", 18f, "...plus this flat damage.");
            BloodDecayDelay = cfg.Bind("ELDEN RING - Rivers of Blood", "DecayDelay", 1.5f, "Seconds without a hit before buildup starts draining.");
            BloodDecay = cfg.Bind("ELDEN RING - Rivers of Blood", "DecayPerSecond", 0.25f, "Buildup drained per second after the delay.");
            BloodLockout = cfg.Bind("ELDEN RING - Rivers of Blood", "LockoutSeconds", 1f, "After a hemorrhage, seconds before the bar can fill again.");

            // Glint and Rock settings bind a base count, a per-extra-copy count and a cap as three
            // separate int entries. This file does not combine them.
            GlintMax = cfg.Bind("ELDEN RING - Glintblade Phalanx", "MaxBlades", 3, "Glintblades you can hold with one copy.");
            GlintPerCopy = cfg.Bind("ELDEN RING - Glintblade Phalanx", "MaxBladesPerExtraCopy", 1, "Extra blades held per extra copy.");
            GlintCap = cfg.Bind("ELDEN RING - Glintblade Phalanx", "MaxBladesCap", 6, "Most blades however many copies you own.");
            GlintRegen = cfg.Bind("ELDEN RING - Glintblade Phalanx", "SecondsPerBlade", 1.2f, "Seconds to conjure each blade.");
            GlintDamage = cfg.Bind("ELDEN RING - Glintblade Phalanx", "Damage", 16f, "Damage of each blade (scaled by your gun damage).");
            GlintSpeed = cfg.Bind("ELDEN RING - Glintblade Phalanx", "Speed", 38f, "Blade speed.");
            GlintTurn = cfg.Bind("ELDEN RING - Glintblade Phalanx", "TurnDegreesPerSecond", 540f, "How hard the blades home in.");
            GlintLife = cfg.Bind("ELDEN RING - Glintblade Phalanx", "Lifetime", 1.4f, "Seconds before a blade shatters on its own.");

            // Section names are the lookup key in the saved file. Editing one, for example adding
            // an apostrophe to "Lions Claw" or "Mohgs Great Rune", starts a fresh section with
            // defaults and leaves the old saved values behind.
            LionCooldown = cfg.Bind("ELDEN RING - Lions Claw", "Cooldown", 3f, "Seconds between slams.");
            LionDiveSpeed = cfg.Bind("ELDEN RING - Lions Claw", "DiveSpeed", 70f, "Speed of the flipping dive.");
            LionDiveMax = cfg.Bind("ELDEN RING - Lions Claw", "MaxDiveDistance", 30f, "The dive ends after this distance even if it never lands.");
            LionDamage = cfg.Bind("ELDEN RING - Lions Claw", "SlamDamage", 40f, "Damage to each enemy in the landing shockwave (scaled by your gun damage).");
            LionRadius = cfg.Bind("ELDEN RING - Lions Claw", "SlamRadius", 4.5f, "Radius of the landing shockwave.");
            LionLaunch = cfg.Bind("ELDEN RING - Lions Claw", "LaunchSpeed", 26f, "Speed the shockwave throws enemies at (set on their own client).");
            LionDiveDamage = cfg.Bind("ELDEN RING - Lions Claw", "DiveDamage", 15f, "Damage to enemies the dive passes through (once each).");

            // ElVowCard reads these entries only through clamps. Its clamps are Max(0) on the
            // per-copy values, Max(1) on the damage multiplier and Clamp01 on the damage taken
            // multiplier.
            VowCooldown = cfg.Bind("ELDEN RING - Golden Vow", "Cooldown", 6f, "Seconds between vows (taking damage swears one when it's ready).");
            VowSeconds = cfg.Bind("ELDEN RING - Golden Vow", "Duration", 3f, "Seconds the vow lasts.");
            VowDamage = cfg.Bind("ELDEN RING - Golden Vow", "DamageMultiplier", 1.25f, "Damage multiplier of your bullets and abilities while it lasts.");
            VowDamagePerCopy = cfg.Bind("ELDEN RING - Golden Vow", "DamagePerExtraCopy", 0.1f, "Each extra copy adds this to the damage multiplier.");
            VowTaken = cfg.Bind("ELDEN RING - Golden Vow", "DamageTakenMultiplier", 0.8f, "Damage you take while it lasts (0.8 = 20% less).");
            VowTakenPerCopy = cfg.Bind("ELDEN RING - Golden Vow", "TakenPerExtraCopy", 0.05f, "Each extra copy takes this off the damage taken multiplier.");
            VowTakenFloor = cfg.Bind("ELDEN RING - Golden Vow", "TakenFloor", 0.6f, "Damage taken never goes below this multiplier.");
            VowMaxCopies = cfg.Bind("ELDEN RING - Golden Vow", "MaxCopiesCounted", 3, "Copies past this add nothing more.");

            MimicShare = cfg.Bind("ELDEN RING - Mimic Tear", "DamageShare", 0.5f, "The mirrored shot deals this share of your bullet's damage.");
            MimicDelay = cfg.Bind("ELDEN RING - Mimic Tear", "FollowDelay", 0.45f, "Seconds behind you the reflection walks (it stands where you were).");
            MimicInterval = cfg.Bind("ELDEN RING - Mimic Tear", "MinInterval", 0.12f, "The reflection fires at most once per this many seconds.");
            MimicSpeed = cfg.Bind("ELDEN RING - Mimic Tear", "BoltSpeed", 60f, "Speed of the mirrored shot.");
            MimicProcShare = cfg.Bind("ELDEN RING - Mimic Tear", "OnHitShare", 0.5f, "Mirrored shots carry this share of your on-hit effects (bleed buildup, ignition).");

            // Cooldown is bound before Rocks although the fields are declared the other way round.
            // Only the order of these Bind calls sets the order in which entries are registered.
            RockCooldown = cfg.Bind("ELDEN RING - Rock Sling", "Cooldown", 2.5f, "Seconds between slings (a finished reload slings when it's ready).");
            RockCount = cfg.Bind("ELDEN RING - Rock Sling", "Rocks", 3, "Rocks per sling.");
            RockPerCopy = cfg.Bind("ELDEN RING - Rock Sling", "RocksPerExtraCopy", 1, "Extra rocks per extra copy.");
            RockCap = cfg.Bind("ELDEN RING - Rock Sling", "MaxRocks", 6, "Most rocks per sling.");
            RockDamage = cfg.Bind("ELDEN RING - Rock Sling", "Damage", 24f, "Damage of each rock (scaled by your gun damage).");
            RockSpeed = cfg.Bind("ELDEN RING - Rock Sling", "Speed", 30f, "Launch speed of the rocks.");
            RockGravity = cfg.Bind("ELDEN RING - Rock Sling", "Gravity", 28f, "Downward pull on the rocks (they arc).");
            RockLaunch = cfg.Bind("ELDEN RING - Rock Sling", "LaunchSpeed", 14f, "Speed a rock throws an enemy at.");
            RockFan = cfg.Bind("ELDEN RING - Rock Sling", "FanDegrees", 12f, "Angle between neighbouring rocks.");

            NightTurn = cfg.Bind("ELDEN RING - Night Comet", "TurnRate", 110f, "Degrees per second a bullet can turn toward its target.");
            NightRange = cfg.Bind("ELDEN RING - Night Comet", "SeekRange", 14f, "Farthest an enemy can be for a bullet to seek it.");
            NightCone = cfg.Bind("ELDEN RING - Night Comet", "SeekConeDegrees", 70f, "Enemies must be within this angle of the bullet's heading.");
            NightDamage = cfg.Bind("ELDEN RING - Night Comet", "DamageMultiplier", 1.1f, "Gun damage multiplier of the card.");
            // A 0..1 visibility value; the Night Comet card clamps it to that range before showing
            // it.
            NightEnemyAlpha = cfg.Bind("ELDEN RING - Night Comet", "EnemyVisibility", 0.3f, "How visible your bullets are on your opponents' screens (1 = normal).");

            MohgHealth = cfg.Bind("ELDEN RING - Mohgs Great Rune", "HealthMultiplier", 1.25f, "Max health multiplier of the card.");
            MohgDamage = cfg.Bind("ELDEN RING - Mohgs Great Rune", "BlessingDamage", 1.3f, "Damage multiplier for a while after each hemorrhage you cause.");
            MohgSeconds = cfg.Bind("ELDEN RING - Mohgs Great Rune", "BlessingSeconds", 3f, "Seconds the blessing lasts.");
            MohgHeal = cfg.Bind("ELDEN RING - Mohgs Great Rune", "HealFraction", 0.08f, "Share of your max health healed by each hemorrhage you cause.");

            BfBleedMult = cfg.Bind("ELDEN RING - Bloodflame Blade", "BleedMultiplier", 1.5f, "Bleed buildup multiplier.");
            BfBurnMult = cfg.Bind("ELDEN RING - Bloodflame Blade", "BurnMultiplier", 1.5f, "Burn damage multiplier (the flames turn to bloodflame).");
            BfBlastRadius = cfg.Bind("ELDEN RING - Bloodflame Blade", "BlastRadius", 3.5f, "Each hemorrhage erupts in a bloodflame blast this wide that ignites every enemy in it.");
            BfHemoMult = cfg.Bind("ELDEN RING - Bloodflame Blade", "HemorrhageMultiplier", 1.25f, "Hemorrhage damage multiplier.");

            // A multiplier on the Moonveil wave damage, shown on the card as "x1.5" at its
            // default.
            TmWaveDamage = cfg.Bind("ELDEN RING - Transient Moonlight", "WaveDamageMultiplier", 1.5f, "The quick-draw wave that ends each step deals this times a Moonveil wave.");
            TmWaveRadius = cfg.Bind("ELDEN RING - Transient Moonlight", "WaveSizeMultiplier", 1.4f, "Size multiplier of that wave.");
            TmPathDamage = cfg.Bind("ELDEN RING - Transient Moonlight", "PathDamage", 25f, "Damage to enemies the step passes through (once each, scaled by your gun damage).");
        }
    }

    /// <summary>
    /// Shared palette. Every colour has alpha 1 and channels as 0..1 floats, as Unity's Color takes
    /// them. Call A to get a translucent copy.
    /// </summary>
    internal static class ElColors
    {
        internal static readonly Color Gold = new Color(1f, 0.8f, 0.32f, 1f);
        internal static readonly Color Grace = new Color(1f, 0.93f, 0.64f, 1f);
        internal static readonly Color Amber = new Color(1f, 0.6f, 0.16f, 1f);
        internal static readonly Color Glint = new Color(0.45f, 0.72f, 1f, 1f);
        internal static readonly Color GlintCore = new Color(0.86f, 0.95f, 1f, 1f);
        internal static readonly Color Moon = new Color(0.62f, 0.8f, 1f, 1f);
        internal static readonly Color Blood = new Color(0.9f, 0.06f, 0.12f, 1f);
        internal static readonly Color BloodDark = new Color(0.42f, 0.02f, 0.05f, 1f);
        internal static readonly Color Black = new Color(0.07f, 0.05f, 0.07f, 1f);
        internal static readonly Color Night = new Color(0.36f, 0.26f, 0.8f, 1f);
        internal static readonly Color Gravity = new Color(0.66f, 0.36f, 1f, 1f);
        internal static readonly Color Silver = new Color(0.86f, 0.9f, 0.97f, 1f);
        internal static readonly Color Mist = new Color(0.7f, 0.16f, 0.2f, 1f);

        /// <summary>
        /// Builds a new Color with c's red, green and blue and the given alpha. Color is a struct,
        /// so the palette entry is unchanged. Example: A(Blood, 0.5f) gives (0.9, 0.06, 0.12, 0.5).
        /// </summary>
        internal static Color A(Color c, float a) => new Color(c.r, c.g, c.b, a);
    }

    // ---------------------------------------------------------------- Cards

    public class ElVowCard : ComponentCard<ElVow>
    {
        /// <summary>
        /// Supplies only the art key, section, rarity, multiple-copy flag and text for its
        /// component. It applies no stats, unlike ElNightCometCard and ElMohgCard, which override
        /// Stats.
        /// </summary>
        protected override string Art => "el_golden_vow";
        protected override string Section => "ELDEN RING";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;
        protected override bool AllowMultiple => true;
        protected override string GetTitle() => "Golden Vow";
        /// <summary>
        /// With the defaults this reads "When hit, vow for 3s: hit harder, take less. Per copy:
        /// +10%/-5%." The Max(0f, …) guards make a negative per-copy setting read as +0% instead of
        /// showing a minus sign after the plus.
        /// </summary>
        protected override string GetDescription() => $"When hit, vow for {ElText.Sec(ElConfig.VowSeconds.Value)}: hit harder, take less. Per copy: +{ElText.Pct01(Mathf.Max(0f, ElConfig.VowDamagePerCopy.Value))}/-{ElText.Pct01(Mathf.Max(0f, ElConfig.VowTakenPerCopy.Value))}.";
        /// <summary>
        /// The clamps affect only what is displayed and leave the config values unchanged. A
        /// DamageMultiplier of 0.9 is shown as 1, and a Taken of 1.3 as 1. The Cooldown default of
        /// 6 renders as "6s" because the "0.#" format drops a zero decimal.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Damage", S.Pct(Mathf.Max(1f, ElConfig.VowDamage.Value))),
            S.Good("Taken", S.Pct(Mathf.Clamp01(ElConfig.VowTaken.Value))),
            S.Good("Cooldown", ElText.Sec(ElConfig.VowCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    public class ElMimicCard : ComponentCard<ElMimic>
    {
        protected override string Art => "el_mimic_tear";
        protected override string Section => "ELDEN RING";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Mimic Tear";
        protected override string GetDescription() => "A silver reflection walks your path and mirrors every shot you fire.";
        /// <summary>
        /// Mirror dmg is only floored at 0, while On-hit share is clamped to 0..1, so only the
        /// on-hit share is capped at 100%. Follows formats with "0.##", which keeps two decimals,
        /// so the default 0.45 prints as "0.45s".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Mirror dmg", ElText.Pct01(Mathf.Max(0f, ElConfig.MimicShare.Value))),
            S.Good("On-hit share", ElText.Pct01(Mathf.Clamp01(ElConfig.MimicProcShare.Value))),
            S.Good("Follows", ElConfig.MimicDelay.Value.ToString("0.##") + "s"),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    }

    public class ElRockCard : ComponentCard<ElRockSling>
    {
        protected override string Art => "el_rock_sling";
        protected override string Section => "ELDEN RING";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;
        protected override bool AllowMultiple => true;
        protected override string GetTitle() => "Rock Sling";
        protected override string GetDescription() => "Finishing a reload flings a fan of crushing gravity rocks.";
        /// <summary>
        /// Rock dmg and Cooldown go through ElText, so the defaults 24 and 2.5 print as "24" and
        /// "2.5s".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Rocks", ElCardText.WithPerCopy(ElConfig.RockCount.Value, ElConfig.RockPerCopy.Value)),
            S.Good("Rock dmg", ElText.Num(ElConfig.RockDamage.Value)),
            S.Good("Cooldown", ElText.Sec(ElConfig.RockCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    public class ElNightCometCard : ComponentCard<ElNightComet>
    {
        protected override string Art => "el_night_comet";
        protected override string Section => "ELDEN RING";
        /// <summary>
        /// Assigns the card's gun damage value from config. The floor of 0.1 means a setting of
        /// zero or below still yields 0.1.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.damage = Mathf.Max(0.1f, ElConfig.NightDamage.Value);
        }

        protected override string GetTitle() => "Night Comet";
        protected override string GetDescription() => "Your bullets become dark comets: they seek foes and are hard to see.";
        /// <summary>
        /// Homing is a fixed label. The turn rate, seek range and cone are not shown on the card,
        /// and Enemy sight is clamped to 0..1 before display.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Damage", S.Pct(ElConfig.NightDamage.Value)),
            S.Good("Homing", "Light"),
            S.Good("Enemy sight", S.Pct(Mathf.Clamp01(ElConfig.NightEnemyAlpha.Value))),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    public class ElMohgCard : ComponentCard<ElMohg>
    {
        protected override string Art => "el_mohgs_great_rune";
        protected override string Section => "ELDEN RING";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Assigns the card's health value from config, floored at 0.1 in the same way as Night
        /// Comet's damage.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            stats.health = Mathf.Max(0.1f, ElConfig.MohgHealth.Value);
        }

        protected override string GetTitle() => "Mohg's Great Rune";
        protected override string GetDescription() => "Each hemorrhage you cause blesses you: more damage and a quick heal.";
        /// <summary>
        /// Blessing is floored at 1 for display. Heal goes through Pct01, so the 0.08 default
        /// prints as "8%".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Health", S.Pct(ElConfig.MohgHealth.Value)),
            S.Good("Blessing", S.Pct(Mathf.Max(1f, ElConfig.MohgDamage.Value))),
            S.Good("Heal", ElText.Pct01(Mathf.Max(0f, ElConfig.MohgHeal.Value))),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    public class ElBloodflameCard : ComponentCard<ElBloodflame>
    {
        protected override string Art => "el_bloodflame_blade";
        protected override string Section => "ELDEN RING";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Bloodflame Blade";
        protected override string GetDescription() => "Bleed and black flame merge: faster bleed, bloodflame burns, blasts.";
        /// <summary>
        /// Bleed and Burn are passed to S.Pct unclamped. Blast radius prints through ElText.Num, so
        /// 3.5 shows as "3.5". The HemorrhageMultiplier setting is not shown on this card.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Bleed", S.Pct(ElConfig.BfBleedMult.Value)),
            S.Good("Burn", S.Pct(ElConfig.BfBurnMult.Value)),
            S.Good("Blast radius", ElText.Num(ElConfig.BfBlastRadius.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    public class ElMoonlightCard : ComponentCard<ElMoonlight>
    {
        protected override string Art => "el_transient_moonlight";
        protected override string Section => "ELDEN RING";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Transient Moonlight";
        protected override string GetDescription() => "Bloodhound Step cuts through foes and ends in a moonlight quick-draw.";
        /// <summary>
        /// Step cut prints the flat 25 as "25". Wave dmg is built as "x" plus the multiplier in
        /// "0.##" format, giving "x1.5" at the default.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Step cut", ElText.Num(ElConfig.TmPathDamage.Value)),
            S.Good("Wave dmg", "x" + ElConfig.TmWaveDamage.Value.ToString("0.##")),
            S.Good("Wave size", S.Pct(ElConfig.TmWaveRadius.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }

    /// <summary>
    /// Number formatting for card text. "0.#" keeps at most one decimal and drops it when it is
    /// zero. The calls use the current culture, so some locales show a comma as the decimal
    /// separator.
    /// </summary>
    internal static class ElText
    {
        /// <summary>
        /// Sec(2.2f) gives "2.2s" and Sec(3f) gives "3s".
        /// </summary>
        internal static string Sec(float s) => s.ToString("0.#") + "s";
        internal static string Num(float v) => v.ToString("0.#");
        /// <summary>
        /// Takes a fraction, not a percentage: Pct01(0.5f) gives "50%" and Pct01(0.25f) gives
        /// "25%". Passing 25 would print "2500%".
        /// </summary>
        internal static string Pct01(float f) => (f * 100f).ToString("0.#") + "%";
    }

    /// <summary>
    /// Writes each message at most once per key for the life of the process. Code that runs every
    /// frame can use it to report a condition without repeating the line.
    /// </summary>
    internal static class ElLog
    {
        /// <summary>
        /// Shared by First and Warn, and never cleared, so a key stays used until the process ends.
        /// </summary>
        private static readonly HashSet<string> Seen = new HashSet<string>();

        internal static void First(string key, string message)
        {
            // HashSet.Add returns false when the key is already present, which is the once-only
            // test. The key is recorded even when Plugin.Log is null and nothing is written, so
            // that message will not appear on a later call.
            if (Seen.Add(key))
            {
                Plugin.Log?.LogInfo("[ELDEN RING] " + message);
            }
        }

        internal static void Warn(string key, string message)
        {
            // The "warn:" prefix keeps warning keys apart from First's keys, so First("x", …) and
            // Warn("x", …) can each log once.
            if (Seen.Add("warn:" + key))
            {
                Plugin.Log?.LogWarning("[ELDEN RING] " + message);
            }
        }
    }
}
