/*
 * Declares static handles for the DOOM card tuning values and binds each one to a BepInEx
 * ConfigFile, under one section per card such as "DOOM - BFG 9000". Every field stays null until
 * Bind runs, so Bind has to be called before any reader touches a field, or the read throws. An
 * entry takes its default only when the file holds no stored value for that section and key.
 * Renaming a section or key therefore drops the value a player had already set. Nothing here
 * clamps or validates input: ranges and units live only in the description strings, so zero or
 * negative values are stored exactly as typed.
 */
using BepInEx.Configuration;

namespace ElnoTix.Sections.Doom
{
    internal static class DmCfg
    {
        /// <summary>
        /// BFG orb values. The cooldowns, OrbLife and ZapInterval are seconds, OrbSpeed and the
        /// ranges are world units, and the zap and burst damages are base numbers that the
        /// descriptions scale by gun damage. DamagePerExtraCopy is a fraction rather than a flat
        /// amount.
        /// </summary>
        internal static ConfigEntry<float> BfgCooldown, BfgCooldownPerCopy, BfgSpeed, BfgLife,
            BfgZapRange, BfgZapDamage, BfgZapInterval, BfgBurstDamage, BfgBurstRadius,
            BfgBurstLaunch, BfgDamagePerCopy;
        /// <summary>
        /// Integer count. Copies beyond this cap add nothing according to its description.
        /// </summary>
        internal static ConfigEntry<int> BfgMaxCopies;

        /// <summary>
        /// HookSpeed is a speed in units per second, but HookBulletSpeed is a unitless multiplier
        /// on bullet speed, so the two must not be confused when retuning.
        /// </summary>
        internal static ConfigEntry<float> HookCooldown, HookRange, HookSpeed, HookBlastDamage, HookBulletSpeed;
        internal static ConfigEntry<bool> HookForcedShot;

        /// <summary>
        /// CrArc is measured in degrees while CrReach is in world units. CrDamage applies once to
        /// each enemy inside the swing, not once per swing.
        /// </summary>
        internal static ConfigEntry<float> CrDamage, CrReach, CrArc, CrLaunch;
        internal static ConfigEntry<bool> CrCutsBullets;

        /// <summary>
        /// GkThreshold and GkThresholdPerCopy are shares of the enemy's max HP on a 0 to 1 scale.
        /// GkHeal is an absolute HP amount, not a share.
        /// </summary>
        internal static ConfigEntry<float> GkThreshold, GkThresholdPerCopy, GkRange, GkCooldown, GkHeal;
        internal static ConfigEntry<int> GkMaxCopies;

        /// <summary>
        /// BsHealthBelow is a share of your own max HP. BsDamageTaken multiplies incoming damage,
        /// so lower values protect more: the default 0.6 lets 60% through.
        /// </summary>
        internal static ConfigEntry<float> BsHealthBelow, BsDuration, BsDurationPerCopy, BsCooldown,
            BsPunchDamage, BsDamagePerCopy, BsPunchInterval, BsReach, BsLaunch, BsLungeRange,
            BsDamageTaken;
        internal static ConfigEntry<int> BsMaxCopies;

        /// <summary>
        /// ChAmmo and ChTicks are whole counts. At the defaults, three ticks of 14 add up to 42
        /// base damage per rev before the gun multiplier.
        /// </summary>
        internal static ConfigEntry<int> ChAmmo, ChTicks;
        internal static ConfigEntry<float> ChRange, ChCooldown, ChTickDamage;

        /// <summary>
        /// FbBurn is the total dealt across FbBurnSeconds, not a per-second rate: the defaults
        /// spread 20 damage over 3 s, about 6.7 per second. FbBurnPerCopy is a fraction of that
        /// burn.
        /// </summary>
        internal static ConfigEntry<float> FbBurn, FbBurnSeconds, FbBurnPerCopy, FbIgniteCooldown,
            FbArmorHeal, FbArmorCooldown;
        internal static ConfigEntry<int> FbMaxCopies;

        /// <summary>
        /// QdMultiplier scales bullet damage, while the other floats are seconds. At the defaults
        /// Quad Damage starts 2 s into a point and then every 6 s, at 2, 8, 14 and so on.
        /// </summary>
        internal static ConfigEntry<float> QdMultiplier, QdDuration, QdDurationPerCopy, QdEvery, QdFirst;
        internal static ConfigEntry<int> QdMaxCopies;

        /// <summary>
        /// BpHits is an integer hit count. BpMultiplier scales the punch shot itself, while
        /// BpShockDamage is a separate base amount for the area around the impact.
        /// </summary>
        internal static ConfigEntry<int> BpHits;
        internal static ConfigEntry<float> BpMultiplier, BpShockDamage, BpShockRadius, BpLaunch;

        /// <summary>
        /// SsBlockCd is a multiplier on block cooldown, so values under 1 shorten it. SsSpeed and
        /// SsLaunch are speeds.
        /// </summary>
        internal static ConfigEntry<float> SsDamage, SsCooldown, SsSpeed, SsBlockCd, SsLaunch;

        /// <summary>
        /// SdCharges is a whole count of stored dashes. At the defaults, 8 units at speed 60 makes
        /// a dash last roughly 0.13 s.
        /// </summary>
        internal static ConfigEntry<int> SdCharges;
        internal static ConfigEntry<float> SdRecharge, SdDistance, SdSpeed, SdTapWindow, SdEvadeGrace;

        /// <summary>
        /// FhCooldownMult multiplies the Meat Hook cooldown: with both defaults, 4 s × 0.6 gives
        /// 2.4 s.
        /// </summary>
        internal static ConfigEntry<float> FhCooldownMult, FhBurstDamage, FhBurstRadius, FhArmorHeal;

        /// <summary>
        /// Declared on its own line but bound in the same "DOOM - Flaming Hook" section as the
        /// fields above. FhBurnMult counts Flame Belch burns, not seconds.
        /// </summary>
        internal static ConfigEntry<float> FhBurnMult;

        /// <summary>
        /// ScDistanceMult is unitless. ScRamDamage and ScLaunch are base damage and a knockback
        /// speed.
        /// </summary>
        internal static ConfigEntry<float> ScRamDamage, ScDistanceMult, ScLaunch;

        /// <summary>
        /// Populates every field above from the given ConfigFile. Defaults written here appear in
        /// the file the first time it is generated, and later runs read back whatever the player
        /// saved.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            // All entries of one card repeat the identical section string so they sit under a
            // single header; a one-character difference would create a separate section.
            BfgCooldown = c.Bind("DOOM - BFG 9000", "Cooldown", 6f, "Seconds between BFG orbs (the first shot after it recharges launches one).");
            BfgCooldownPerCopy = c.Bind("DOOM - BFG 9000", "CooldownPerExtraCopy", 0.75f, "Seconds cut from the cooldown per extra copy (never below 2.5 s).");
            BfgMaxCopies = c.Bind("DOOM - BFG 9000", "MaxCopies", 4, "Copies that still add power.");
            BfgSpeed = c.Bind("DOOM - BFG 9000", "OrbSpeed", 9f, "Orb speed (units per second). It is slow on purpose.");
            BfgLife = c.Bind("DOOM - BFG 9000", "OrbLife", 2.6f, "Seconds before the orb bursts on its own.");
            BfgZapRange = c.Bind("DOOM - BFG 9000", "ZapRange", 7f, "Enemies this close to the orb get zapped by its tendrils.");
            BfgZapDamage = c.Bind("DOOM - BFG 9000", "ZapDamage", 5f, "Damage per tendril zap, times your gun damage multiplier.");
            BfgZapInterval = c.Bind("DOOM - BFG 9000", "ZapInterval", 0.3f, "Seconds between zaps.");
            BfgBurstDamage = c.Bind("DOOM - BFG 9000", "BurstDamage", 50f, "Burst damage to every enemy in the radius, times your gun damage multiplier.");
            BfgBurstRadius = c.Bind("DOOM - BFG 9000", "BurstRadius", 5.5f, "Burst radius.");
            BfgBurstLaunch = c.Bind("DOOM - BFG 9000", "BurstLaunch", 20f, "Burst knockback speed.");
            BfgDamagePerCopy = c.Bind("DOOM - BFG 9000", "DamagePerExtraCopy", 0.25f, "Extra zap and burst damage per extra copy (0.25 = +25%).");

            // The Meat Hook section name is separate from "DOOM - Flaming Hook" further down, even
            // though the Flaming Hook entries tune this hook.
            HookCooldown = c.Bind("DOOM - Meat Hook", "Cooldown", 4f, "Seconds between hooks.");
            HookRange = c.Bind("DOOM - Meat Hook", "Range", 18f, "Furthest enemy a hit can hook you to.");
            HookSpeed = c.Bind("DOOM - Meat Hook", "PullSpeed", 50f, "Pull speed (units per second).");
            HookBlastDamage = c.Bind("DOOM - Meat Hook", "BlastDamage", 25f, "Point-blank blast damage on arrival, times your gun damage multiplier.");
            HookForcedShot = c.Bind("DOOM - Meat Hook", "ArrivalFiresGun", true, "On arrival your gun also fires one free volley at the foe.");
            HookBulletSpeed = c.Bind("DOOM - Meat Hook", "BulletSpeed", 1.25f, "Bullet speed multiplier (card stat).");

            CrDamage = c.Bind("DOOM - Crucible", "Damage", 55f, "Blade damage to each enemy in the arc, times your gun damage multiplier.");
            CrReach = c.Bind("DOOM - Crucible", "Reach", 4.2f, "Blade reach from your body.");
            CrArc = c.Bind("DOOM - Crucible", "ArcDegrees", 150f, "Width of the swing.");
            CrLaunch = c.Bind("DOOM - Crucible", "Launch", 16f, "Knockback speed.");
            CrCutsBullets = c.Bind("DOOM - Crucible", "CutsBullets", true, "The swing destroys enemy bullets in the arc.");

            // StaggerBelow is compared as "at or below" per its description, so a value of 0 still
            // covers enemies at exactly zero share.
            GkThreshold = c.Bind("DOOM - Glory Kill", "StaggerBelow", 0.25f, "Enemies at or below this share of max HP are staggered (0.25 = 25%).");
            GkThresholdPerCopy = c.Bind("DOOM - Glory Kill", "StaggerPerExtraCopy", 0.05f, "Extra stagger threshold per extra copy.");
            GkMaxCopies = c.Bind("DOOM - Glory Kill", "MaxCopies", 3, "Copies that still add threshold.");
            GkRange = c.Bind("DOOM - Glory Kill", "Range", 4f, "A staggered enemy this close (with a clear line) gets glory-killed.");
            GkCooldown = c.Bind("DOOM - Glory Kill", "Cooldown", 4f, "Seconds between glory kills.");
            GkHeal = c.Bind("DOOM - Glory Kill", "Heal", 30f, "HP you heal on a glory kill.");

            BsHealthBelow = c.Bind("DOOM - Berserk", "TriggerBelow", 0.5f, "Berserk starts when you drop below this share of max HP.");
            BsDuration = c.Bind("DOOM - Berserk", "Duration", 3f, "Seconds of Berserk.");
            BsDurationPerCopy = c.Bind("DOOM - Berserk", "DurationPerExtraCopy", 0.5f, "Extra seconds per extra copy.");
            BsMaxCopies = c.Bind("DOOM - Berserk", "MaxCopies", 3, "Copies that still add power.");
            BsCooldown = c.Bind("DOOM - Berserk", "Cooldown", 6f, "Seconds from one Berserk start to the next.");
            BsPunchDamage = c.Bind("DOOM - Berserk", "PunchDamage", 28f, "Punch damage, times your gun damage multiplier.");
            BsDamagePerCopy = c.Bind("DOOM - Berserk", "PunchDamagePerExtraCopy", 0.25f, "Extra punch damage per extra copy (0.25 = +25%).");
            BsPunchInterval = c.Bind("DOOM - Berserk", "PunchInterval", 0.3f, "Seconds between punches.");
            BsReach = c.Bind("DOOM - Berserk", "Reach", 1.3f, "Punch reach beyond touching.");
            BsLaunch = c.Bind("DOOM - Berserk", "Launch", 22f, "Punch knockback speed.");
            BsLungeRange = c.Bind("DOOM - Berserk", "LungeRange", 7f, "While Berserk you lunge at enemies this close.");
            BsDamageTaken = c.Bind("DOOM - Berserk", "DamageTaken", 0.6f, "Damage you take while Berserk (0.6 = 40% less).");

            // Ammo and Ticks are bound as int, so the file must hold whole numbers for these keys.
            ChAmmo = c.Bind("DOOM - Slayer Chainsaw", "Ammo", 2, "Extra ammo (card stat).");
            ChRange = c.Bind("DOOM - Slayer Chainsaw", "Range", 5f, "Emptying your magazine with an enemy this close revs the chainsaw.");
            ChCooldown = c.Bind("DOOM - Slayer Chainsaw", "Cooldown", 5f, "Seconds between chainsaws (fuel).");
            ChTicks = c.Bind("DOOM - Slayer Chainsaw", "Ticks", 3, "Saw hits per rev.");
            ChTickDamage = c.Bind("DOOM - Slayer Chainsaw", "TickDamage", 14f, "Damage per saw hit, times your gun damage multiplier.");

            FbBurn = c.Bind("DOOM - Flame Belch", "BurnDamage", 20f, "Burn damage dealt over the burn.");
            FbBurnSeconds = c.Bind("DOOM - Flame Belch", "BurnSeconds", 3f, "Burn duration.");
            FbBurnPerCopy = c.Bind("DOOM - Flame Belch", "BurnPerExtraCopy", 0.5f, "Extra burn per extra copy (0.5 = +50%).");
            FbMaxCopies = c.Bind("DOOM - Flame Belch", "MaxCopies", 4, "Copies that still add burn.");
            FbIgniteCooldown = c.Bind("DOOM - Flame Belch", "IgniteCooldown", 1f, "Seconds before the same enemy can be ignited again.");
            FbArmorHeal = c.Bind("DOOM - Flame Belch", "ArmorHeal", 6f, "HP you heal when a shot hits a burning enemy.");
            FbArmorCooldown = c.Bind("DOOM - Flame Belch", "ArmorCooldown", 0.4f, "Seconds between armor heals.");

            QdMultiplier = c.Bind("DOOM - Quad Damage", "DamageMultiplier", 2f, "Bullet damage multiplier while Quad Damage is up.");
            QdDuration = c.Bind("DOOM - Quad Damage", "Duration", 2.5f, "Seconds of Quad Damage.");
            QdDurationPerCopy = c.Bind("DOOM - Quad Damage", "DurationPerExtraCopy", 0.5f, "Extra seconds per extra copy.");
            QdMaxCopies = c.Bind("DOOM - Quad Damage", "MaxCopies", 3, "Copies that still add duration.");
            QdEvery = c.Bind("DOOM - Quad Damage", "Every", 6f, "Seconds from one Quad Damage to the next.");
            QdFirst = c.Bind("DOOM - Quad Damage", "FirstAfter", 2f, "Seconds into a point before the first Quad Damage.");

            BpHits = c.Bind("DOOM - Blood Punch", "HitsNeeded", 3, "Bullet hits that charge a Blood Punch.");
            BpMultiplier = c.Bind("DOOM - Blood Punch", "ShotDamage", 1.75f, "Damage multiplier of the punch shot.");
            BpShockDamage = c.Bind("DOOM - Blood Punch", "ShockwaveDamage", 30f, "Shockwave damage around the impact, times your gun damage multiplier.");
            BpShockRadius = c.Bind("DOOM - Blood Punch", "ShockwaveRadius", 3.5f, "Shockwave radius.");
            BpLaunch = c.Bind("DOOM - Blood Punch", "Launch", 24f, "Shockwave knockback speed.");

            SsDamage = c.Bind("DOOM - Shield Saw", "Damage", 45f, "Saw damage, times your gun damage multiplier.");
            SsCooldown = c.Bind("DOOM - Shield Saw", "Cooldown", 2.5f, "Seconds between throws.");
            SsSpeed = c.Bind("DOOM - Shield Saw", "Speed", 32f, "Saw speed.");
            SsLaunch = c.Bind("DOOM - Shield Saw", "Launch", 14f, "Saw knockback speed.");
            SsBlockCd = c.Bind("DOOM - Shield Saw", "BlockCooldown", 0.85f, "Block cooldown multiplier (card stat).");

            SdCharges = c.Bind("DOOM - Slayer Dash", "Charges", 2, "Dash charges.");
            SdRecharge = c.Bind("DOOM - Slayer Dash", "Recharge", 3f, "Seconds to recharge one dash.");
            SdDistance = c.Bind("DOOM - Slayer Dash", "Distance", 8f, "Dash distance.");
            SdSpeed = c.Bind("DOOM - Slayer Dash", "Speed", 60f, "Dash speed.");
            SdTapWindow = c.Bind("DOOM - Slayer Dash", "DoubleTapWindow", 0.25f, "Seconds allowed between the two taps of left or right.");
            SdEvadeGrace = c.Bind("DOOM - Slayer Dash", "EvadeGrace", 0.1f, "Enemy bullets keep passing through you this long after a dash.");

            // These five entries, including BurnMultiplier bound out of field-declaration order,
            // form the Flaming Hook section.
            FhCooldownMult = c.Bind("DOOM - Flaming Hook", "HookCooldownMultiplier", 0.6f, "Meat Hook cooldown multiplier.");
            FhBurnMult = c.Bind("DOOM - Flaming Hook", "BurnMultiplier", 2f, "The hook ignites the foe with this many Flame Belch burns.");
            FhBurstDamage = c.Bind("DOOM - Flaming Hook", "FlameBurstDamage", 35f, "Flame burst damage around you on arrival, times your gun damage multiplier.");
            FhBurstRadius = c.Bind("DOOM - Flaming Hook", "FlameBurstRadius", 3.5f, "Flame burst radius.");
            FhArmorHeal = c.Bind("DOOM - Flaming Hook", "ArmorHeal", 15f, "HP you heal on each hook arrival.");

            ScRamDamage = c.Bind("DOOM - Shield Rush", "RamDamage", 40f, "Damage to each enemy your dash rams, times your gun damage multiplier.");
            ScDistanceMult = c.Bind("DOOM - Shield Rush", "DistanceMultiplier", 1.4f, "Dash distance multiplier.");
            ScLaunch = c.Bind("DOOM - Shield Rush", "Launch", 28f, "Ram knockback speed.");
        }
    }
}
