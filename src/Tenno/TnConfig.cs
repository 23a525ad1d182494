/*
 * Declares every TENNO tunable as a static BepInEx ConfigEntry and creates them in Bind, one
 * section per ability so the config file groups them. The fields are null until Bind has run, so
 * it must be called before any code reads a Value. On first run each Bind call writes the default
 * and description to the file; afterwards the saved value is loaded instead, so changing a default
 * in code does not change an existing file.
 */
using BepInEx.Configuration;

namespace ElnoTix.Sections.Tenno
{
    // Every TENNO number in one place: void dash, transference, archwing,
    // riven, arcane, serration, split chamber, condition overload, void blast,
    // void sling, archwing launcher.
    internal static class TnConfig
    {
        /// <summary>
        /// Dash length and speed together set the dash time: at the defaults, 7 units at 65 units
        /// per second takes about 0.11 s.
        /// </summary>
        internal static ConfigEntry<float> DashCooldown, DashDistance, DashSpeed, DashDamage;
        internal static ConfigEntry<float> DashKnockback, DashHitRadius, DashWakeRadius;
        /// <summary>
        /// TrThreshold and TrHeal are shares of max health, not absolute health; TrMaxCopies is an
        /// int because it caps a count of copies.
        /// </summary>
        internal static ConfigEntry<float> TrThreshold, TrSpirit, TrHeal;
        internal static ConfigEntry<int> TrMaxCopies;
        internal static ConfigEntry<float> WingFuel, WingRefill, WingHoldDelay;
        internal static ConfigEntry<float> WingSpeed, WingAccel, WingFireRate;
        /// <summary>
        /// Int counts are declared apart from the float entries because a ConfigEntry's type comes
        /// from its default value.
        /// </summary>
        internal static ConfigEntry<int> RivenBuffs;
        internal static ConfigEntry<float> RivenCurseChance, RivenStrength;
        internal static ConfigEntry<float> EnChance, EnChancePerCopy, EnFireRate, EnDuration;
        internal static ConfigEntry<float> SerDamage;
        internal static ConfigEntry<int> SplitBullets;
        internal static ConfigEntry<float> SplitSpread;
        /// <summary>
        /// By the descriptions, three copies of Condition Overload give 0.25 + 2 × 0.1 = 0.45 extra
        /// damage per status, and a fourth adds nothing while MaxCopiesCounted is 3.
        /// </summary>
        internal static ConfigEntry<float> CoPerStatus, CoPerExtraCopy;
        internal static ConfigEntry<int> CoMaxCopies;
        /// <summary>
        /// By the descriptions, charge time shrinks geometrically: three copies give 4 × 0.8 × 0.8
        /// = 2.56 s.
        /// </summary>
        internal static ConfigEntry<float> VbCooldown, VbCooldownPerCopy, VbDamage, VbKnockback, VbSilence;
        internal static ConfigEntry<int> VbMaxCopies;
        /// <summary>
        /// Sling and launcher follow the same distance-plus-speed pattern as the dash: a 12-unit
        /// sling at 80 units per second lasts 0.15 s.
        /// </summary>
        internal static ConfigEntry<float> SlCooldown, SlDistance, SlSpeed, SlGrace, SlRadius, SlDamage;
        internal static ConfigEntry<float> SlKnockback, SlSilence, SlHeal;
        internal static ConfigEntry<float> LaCooldown, LaDistance, LaSpeed, LaFlight, LaFireRate, LaDamage;

        /// <summary>
        /// Takes the plugin's ConfigFile; every field above is assigned only here.
        /// </summary>
        internal static void Bind(ConfigFile cfg)
        {
            // Section and key together name the stored entry, so renaming either binds a new entry
            // at its default and leaves the old saved value unread.
            DashCooldown = cfg.Bind("TENNO - Void Dash", "Cooldown", 3f,
                "Seconds between dashes (a block dashes when it is ready).");
            DashDistance = cfg.Bind("TENNO - Void Dash", "Distance", 7f,
                "Length of the dash (player is ~1.3 wide).");
            DashSpeed = cfg.Bind("TENNO - Void Dash", "Speed", 65f,
                "Dash speed in units per second.");
            DashDamage = cfg.Bind("TENNO - Void Dash", "Damage", 30f,
                "Damage to each enemy the dash passes through (flat; vanilla bullet = 55).");
            DashKnockback = cfg.Bind("TENNO - Void Dash", "Knockback", 18f,
                "Speed an enemy is thrown along the dash.");
            DashHitRadius = cfg.Bind("TENNO - Void Dash", "HitRadius", 0.6f,
                "Extra reach past your body for the dash hit.");
            // The field is called DashWakeRadius but the key written to the file is
            // BulletEraseRadius.
            DashWakeRadius = cfg.Bind("TENNO - Void Dash", "BulletEraseRadius", 1.1f,
                "Enemy bullets this close to the dash path are erased.");

            // By the description, with 100 max health a hit leaving 34 health is under 0.35 and
            // triggers, while one leaving exactly 35 does not.
            TrThreshold = cfg.Bind("TENNO - Transference", "HealthThreshold", 0.35f,
                "A hit that leaves you under this share of max health triggers the spirit form.");
            TrSpirit = cfg.Bind("TENNO - Transference", "SpiritSeconds", 1.6f,
                "Seconds enemy bullets pass through you.");
            TrHeal = cfg.Bind("TENNO - Transference", "HealFraction", 0.2f,
                "Share of max health restored when you transfer.");
            TrMaxCopies = cfg.Bind("TENNO - Transference", "MaxCopiesCounted", 3,
                "Each copy adds one transfer per point, up to this many.");

            WingFuel = cfg.Bind("TENNO - Archwing", "FlightSeconds", 2.5f,
                "Seconds of flight on a full charge.");
            WingRefill = cfg.Bind("TENNO - Archwing", "RefillPerSecond", 1.6f,
                "Flight seconds regained per second on the ground (slowly in the air after a pause).");
            // Raising it delays the wings; by the description, too low a value lets ordinary jumps
            // deploy them.
            WingHoldDelay = cfg.Bind("TENNO - Archwing", "HoldDelay", 0.15f,
                "Seconds jump must be held in mid-air before the wings deploy (so normal jumps don't trigger it).");
            WingSpeed = cfg.Bind("TENNO - Archwing", "Speed", 17f,
                "Flight speed in the steered direction.");
            // The description's rule at the default speed: 8 × 17 = 136, which the default 220
            // clears.
            WingAccel = cfg.Bind("TENNO - Archwing", "Acceleration", 220f,
                "How fast the flight reaches its speed (units per second squared; keep it above ~8x Speed or ground drag wins).");
            WingFireRate = cfg.Bind("TENNO - Archwing", "FireRateMultiplier", 1.35f,
                "Fire rate while flying (archgun mode).");

            // No AcceptableValueRange is attached to any entry here, so the 1-to-4 and 0..1 ranges
            // in the descriptions are not enforced by the config file itself.
            RivenBuffs = cfg.Bind("TENNO - Riven Mod", "Buffs", 3,
                "Random gun buffs each copy rolls (1 to 4).");
            RivenCurseChance = cfg.Bind("TENNO - Riven Mod", "CurseChance", 0.5f,
                "Chance each copy also rolls one curse (0..1).");
            RivenStrength = cfg.Bind("TENNO - Riven Mod", "Strength", 1f,
                "Scales every rolled buff and curse (1 = default ranges).");

            EnChance = cfg.Bind("TENNO - Arcane Energize", "Chance", 0.5f,
                "Chance an empty magazine refills instantly (0..1).");
            // By the description, three copies reach 0.5 + 2 × 0.25 = 1, the cap, so copies past
            // the third add nothing.
            EnChancePerCopy = cfg.Bind("TENNO - Arcane Energize", "ChancePerExtraCopy", 0.25f,
                "Chance added by each extra copy (capped at 1).");
            EnFireRate = cfg.Bind("TENNO - Arcane Energize", "FireRateMultiplier", 1.35f,
                "Fire rate during the energized window.");
            EnDuration = cfg.Bind("TENNO - Arcane Energize", "Duration", 3f,
                "Seconds the energized fire rate lasts.");

            SerDamage = cfg.Bind("TENNO - Serration", "DamageMultiplier", 1.3f,
                "Gun damage multiplier per copy (vanilla stat stacking).");

            // Bullets and spread both scale with copies: by the descriptions, two copies add 2
            // bullets and 0.1 spread.
            SplitBullets = cfg.Bind("TENNO - Split Chamber", "ExtraBullets", 1,
                "Bullets added to every shot per copy.");
            SplitSpread = cfg.Bind("TENNO - Split Chamber", "Spread", 0.05f,
                "Spread added per copy (vanilla units).");

            // The five statuses listed here are the five bits TnStatus.Mask sets.
            CoPerStatus = cfg.Bind("TENNO - Condition Overload", "BonusPerStatus", 0.25f,
                "Extra bullet damage per status on the target (slowed, stunned, silenced, burning or poisoned, knocked flying).");
            CoPerExtraCopy = cfg.Bind("TENNO - Condition Overload", "BonusPerExtraCopy", 0.1f,
                "Added to the per-status bonus by each extra copy.");
            CoMaxCopies = cfg.Bind("TENNO - Condition Overload", "MaxCopiesCounted", 3,
                "Copies past this add nothing more.");

            VbCooldown = cfg.Bind("TENNO - Void Blast", "Cooldown", 4f,
                "Seconds for the next shot to charge with void.");
            VbCooldownPerCopy = cfg.Bind("TENNO - Void Blast", "CooldownMultiplierPerExtraCopy", 0.8f,
                "Each extra copy multiplies the charge time by this.");
            VbMaxCopies = cfg.Bind("TENNO - Void Blast", "MaxCopiesCounted", 3,
                "Copies past this add nothing more.");
            VbDamage = cfg.Bind("TENNO - Void Blast", "DamageMultiplier", 1.6f,
                "Damage multiplier of the charged shot.");
            VbKnockback = cfg.Bind("TENNO - Void Blast", "Knockback", 22f,
                "Speed the charged shot throws an enemy at.");
            VbSilence = cfg.Bind("TENNO - Void Blast", "JamSeconds", 0.8f,
                "Seconds the struck enemy cannot use abilities or shoot (vanilla silence).");

            SlCooldown = cfg.Bind("TENNO - Void Sling", "Cooldown", 3.5f,
                "Seconds between slings.");
            SlDistance = cfg.Bind("TENNO - Void Sling", "Distance", 12f,
                "Length of the sling.");
            SlSpeed = cfg.Bind("TENNO - Void Sling", "Speed", 80f,
                "Sling speed in units per second.");
            SlGrace = cfg.Bind("TENNO - Void Sling", "SpiritAfterSeconds", 0.5f,
                "Seconds you stay untargetable after the sling lands.");
            SlRadius = cfg.Bind("TENNO - Void Sling", "BurstRadius", 3.5f,
                "Radius of the void burst where you land.");
            SlDamage = cfg.Bind("TENNO - Void Sling", "BurstDamage", 40f,
                "Damage of the landing burst (flat).");
            SlKnockback = cfg.Bind("TENNO - Void Sling", "BurstKnockback", 26f,
                "Speed the burst throws enemies at.");
            SlSilence = cfg.Bind("TENNO - Void Sling", "BurstJamSeconds", 0.6f,
                "Seconds the burst silences enemies.");
            // This heal reuses TrThreshold from the Transference section rather than having its
            // own threshold, per its description.
            SlHeal = cfg.Bind("TENNO - Void Sling", "LowHealthHeal", 0.15f,
                "Below the Transference threshold the sling recharges at once and heals this share of max health (Transference charges per point).");

            LaCooldown = cfg.Bind("TENNO - Archwing Launcher", "Cooldown", 4f,
                "Seconds between launches.");
            LaDistance = cfg.Bind("TENNO - Archwing Launcher", "LaunchDistance", 5f,
                "Length of the void launch before the wings open.");
            LaSpeed = cfg.Bind("TENNO - Archwing Launcher", "LaunchSpeed", 60f,
                "Launch speed in units per second.");
            // Separate from FlightSeconds under TENNO - Archwing, so launcher flight and held-jump
            // flight can be tuned apart.
            LaFlight = cfg.Bind("TENNO - Archwing Launcher", "FlightSeconds", 2.5f,
                "Seconds of Archwing flight after each launch (steer with movement, no jump needed).");
            LaFireRate = cfg.Bind("TENNO - Archwing Launcher", "FireRateMultiplier", 1.5f,
                "Fire rate during that flight.");
            LaDamage = cfg.Bind("TENNO - Archwing Launcher", "LaunchDamage", 25f,
                "Damage to each enemy the launch passes through.");
        }
    }
}
