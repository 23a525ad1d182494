/*
 * Holds every tunable value of the Dark Souls cards as BepInEx config entries. The entries are
 * grouped by card into sections of the config file. Bind creates or loads all of them from one
 * ConfigFile. When the file already holds a key, the value saved there replaces the default
 * written here.
 */
using BepInEx.Configuration;

namespace ElnoTix.Sections.DarkSouls
{
    // Every knob of the section.
    internal static class DkConfig
    {
        /// <summary>
        /// Fields are grouped the way Bind fills them: each line holds the entries of one section,
        /// split by value type where a section mixes floats, ints or bools.
        /// </summary>
        internal static ConfigEntry<float> EstusHeal, EstusStill, EstusBelow;
        /// <summary>
        /// Bound as ints, so the charge counts and their cap can only be whole numbers.
        /// </summary>
        internal static ConfigEntry<int> EstusCharges, EstusChargesPerCopy, EstusMaxCharges;

        /// <summary>
        /// These belong to the Parry Riposte section. The Chaos Blade section has its own parry
        /// window and riposte multiplier entries (CbParryWindow, CbRiposte) under the same key
        /// names.
        /// </summary>
        internal static ConfigEntry<float> ParryWindow, ParryStun;
        internal static ConfigEntry<float> RiposteDamage, RiposteSeconds, RiposteSpeed;

        /// <summary>
        /// Power Within holds burn length, cooldown, damage and fire-rate multipliers, health drain
        /// per second and the drain floor. The drain and the floor are both given as shares of max
        /// health.
        /// </summary>
        internal static ConfigEntry<float> PwSeconds, PwCooldown, PwDamage, PwFireRate, PwDrain, PwFloor;

        internal static ConfigEntry<float> SaSpeed, SaDamage, SaTurn, SaRange;
        internal static ConfigEntry<int> SaMaxCopies;

        internal static ConfigEntry<float> SunDamage, SunCooldown;

        /// <summary>
        /// Havel's Ring holds the health and speed multipliers, a per-copy knockback reduction and
        /// the cap on that reduction.
        /// </summary>
        internal static ConfigEntry<float> HavelHealth, HavelSpeed, HavelKnockback, HavelKnockbackMax;

        internal static ConfigEntry<float> CsCooldown, CsRadius, CsDamage, CsLaunch, CsLavaSeconds, CsLavaDamage;
        internal static ConfigEntry<int> CsPillars;

        internal static ConfigEntry<int> SpearEvery;
        internal static ConfigEntry<float> SpearDamage, SpearSpeed;
        /// <summary>
        /// The only bool setting in the section: whether Crystal Soul Spear shots fly through
        /// walls.
        /// </summary>
        internal static ConfigEntry<bool> SpearPierce;

        internal static ConfigEntry<int> MoonEvery;
        internal static ConfigEntry<float> MoonBullet, MoonDamage, MoonSmite, MoonSpeed, MoonRange, MoonWidth;

        /// <summary>
        /// Chaos Blade entries. Two of them share key names with Parry Riposte entries but live in
        /// another section.
        /// </summary>
        internal static ConfigEntry<float> CbRiposte, CbBlast, CbRadius, CbLaunch, CbParryWindow;

        /// <summary>
        /// Must run with the plugin's ConfigFile before any entry is used. Until then every field
        /// is null, and reading Value on one throws a NullReferenceException.
        /// </summary>
        internal static void Bind(ConfigFile cfg)
        {
            // Each section string is the header in the .cfg file and, together with the key, names
            // a setting. Renaming either leaves the saved value unread, and the default applies
            // again.
            const string es = "DARK SOULS - Estus Flask";
            // Shares are fractions of max health: 0.30 means 30%, and 0.9 on the next lines but
            // one means 90%.
            EstusHeal = cfg.Bind(es, "Heal", 0.30f, "Share of max health one swig restores.");
            EstusStill = cfg.Bind(es, "StandStillSeconds", 0.5f, "Stand still on the ground this long (not shooting) to drink.");
            EstusBelow = cfg.Bind(es, "DrinkBelowHealth", 0.9f, "Only drinks while under this share of max health.");
            // Three int entries that together govern the swig count: a base, a per-extra-copy step
            // and a cap.
            EstusCharges = cfg.Bind(es, "Charges", 2, "Swigs per point with one copy.");
            EstusChargesPerCopy = cfg.Bind(es, "ChargesPerExtraCopy", 1, "Extra swigs per point for each extra copy.");
            EstusMaxCharges = cfg.Bind(es, "MaxCharges", 5, "Cap on swigs per point however many copies you own.");

            const string ps = "DARK SOULS - Parry Riposte";
            // All times in this section are in seconds; the defaults are a 0.25 s parry window,
            // 0.8 s of stun and a 3 s riposte window.
            ParryWindow = cfg.Bind(ps, "ParryWindow", 0.25f, "A bullet you block within this many seconds of pressing block is parried.");
            ParryStun = cfg.Bind(ps, "StunSeconds", 0.8f, "Seconds the parried shooter is stunned.");
            RiposteDamage = cfg.Bind(ps, "RiposteDamageMultiplier", 2.5f, "Damage multiplier of the riposte (your next shot after a parry).");
            RiposteSeconds = cfg.Bind(ps, "RiposteWindow", 3.0f, "Seconds the riposte stays ready after a parry.");
            RiposteSpeed = cfg.Bind(ps, "RiposteSpeedMultiplier", 1.4f, "Bullet speed multiplier of the riposte.");

            const string po = "DARK SOULS - Power Within";
            PwSeconds = cfg.Bind(po, "Seconds", 3.0f, "How long Power Within burns after a mid-air jump.");
            PwCooldown = cfg.Bind(po, "Cooldown", 6.0f, "Seconds from one ignition to the next (never shorter than the burn).");
            PwDamage = cfg.Bind(po, "DamageMultiplier", 1.4f, "Multiplier on all damage you deal while it burns.");
            PwFireRate = cfg.Bind(po, "FireRateMultiplier", 1.3f, "Fire rate multiplier while it burns (gun cooldown is divided by this).");
            PwDrain = cfg.Bind(po, "HealthDrainPerSecond", 0.04f, "Share of max health it burns away each second.");
            PwFloor = cfg.Bind(po, "DrainFloor", 0.15f, "It stops burning health at this share of max health (it never kills you).");

            const string sa = "DARK SOULS - Soul Arrow";
            SaSpeed = cfg.Bind(sa, "BulletSpeedMultiplier", 1.3f, "Bullet speed multiplier per copy (vanilla stacking).");
            SaDamage = cfg.Bind(sa, "DamageMultiplier", 1.1f, "Gun damage multiplier per copy (vanilla stacking).");
            SaTurn = cfg.Bind(sa, "HomingDegreesPerSecond", 70f, "How fast your bullets turn toward a foe, per copy.");
            SaRange = cfg.Bind(sa, "HomingRange", 12f, "Bullets only seek foes within this distance.");
            SaMaxCopies = cfg.Bind(sa, "MaxCopiesCounted", 3, "Homing copies past this add nothing more.");

            const string su = "DARK SOULS - Sunlight Spear";
            // The 0.5x-3x range named in these descriptions matches the clamp in DkUtil.Scale.
            // Keep the wording in step if that clamp changes.
            SunDamage = cfg.Bind(su, "SmiteDamage", 20f, "Damage of the spear of sunlight that strikes a foe you hit, scaled by gun damage (0.5x to 3x).");
            SunCooldown = cfg.Bind(su, "PerTargetCooldown", 1.2f, "Seconds before the same foe can be smitten again.");

            const string ha = "DARK SOULS - Havels Ring";
            HavelHealth = cfg.Bind(ha, "HealthMultiplier", 1.45f, "Max health multiplier.");
            HavelSpeed = cfg.Bind(ha, "SpeedMultiplier", 0.92f, "Movement speed multiplier.");
            HavelKnockback = cfg.Bind(ha, "KnockbackReductionPerCopy", 0.35f, "Share of incoming knockback each copy shrugs off.");
            HavelKnockbackMax = cfg.Bind(ha, "KnockbackReductionMax", 0.8f, "Cap on the knockback reduction.");

            const string cs = "DARK SOULS - Chaos Storm";
            // Chaos Storm holds its cooldown, reach, pillar count, pillar damage and launch speed,
            // then the lava duration and per-tick damage.
            CsCooldown = cfg.Bind(cs, "Cooldown", 5.0f, "Seconds between storms (a storm erupts when you start a reload).");
            CsRadius = cfg.Bind(cs, "Radius", 7f, "Pillars erupt within this distance either side of you.");
            CsPillars = cfg.Bind(cs, "PillarsPerWave", 4, "Pillars in each of the three waves.");
            CsDamage = cfg.Bind(cs, "PillarDamage", 20f, "Damage of a pillar, scaled by gun damage (0.5x to 3x). One hit per foe per wave.");
            CsLaunch = cfg.Bind(cs, "PillarLaunch", 20f, "Upward speed a pillar throws a foe at.");
            CsLavaSeconds = cfg.Bind(cs, "LavaSeconds", 2f, "Seconds the lava left by each pillar burns.");
            CsLavaDamage = cfg.Bind(cs, "LavaDamagePerTick", 5f, "Damage per 0.25 s to a foe standing in lava.");

            const string sp = "DARK SOULS - Crystal Soul Spear";
            // This EveryNthShot and the Darkmoon Greatsword one below are separate settings,
            // because their sections differ.
            SpearEvery = cfg.Bind(sp, "EveryNthShot", 4, "Every this many shots is a crystal soul spear.");
            SpearDamage = cfg.Bind(sp, "DamageMultiplier", 2.2f, "Damage multiplier of the spear.");
            SpearSpeed = cfg.Bind(sp, "SpeedMultiplier", 1.6f, "Bullet speed multiplier of the spear.");
            SpearPierce = cfg.Bind(sp, "PierceWalls", true, "Spears fly through walls.");

            const string dm = "DARK SOULS - Darkmoon Greatsword";
            MoonEvery = cfg.Bind(dm, "EveryNthShot", 3, "Every this many shots looses a moonlight crescent.");
            MoonBullet = cfg.Bind(dm, "BulletDamageMultiplier", 1.5f, "Damage multiplier of the bullets of that shot.");
            MoonDamage = cfg.Bind(dm, "CrescentDamage", 35f, "Crescent damage, scaled by gun damage (0.5x to 3x). Hits each foe once.");
            MoonSmite = cfg.Bind(dm, "SmiteDamage", 15f, "Extra sunlight smite on a foe the crescent cuts (scaled the same way).");
            MoonSpeed = cfg.Bind(dm, "CrescentSpeed", 32f, "Crescent speed (units per second).");
            MoonRange = cfg.Bind(dm, "CrescentRange", 20f, "How far the crescent flies (it passes walls).");
            MoonWidth = cfg.Bind(dm, "CrescentWidth", 2.6f, "Height of the crescent (its cutting width).");

            const string cb = "DARK SOULS - Chaos Blade";
            // Same key names as in Parry Riposte, but the separate section makes them independent
            // settings. Their defaults are 3.0 and 0.30, against 2.5 and 0.25 there.
            CbRiposte = cfg.Bind(cb, "RiposteDamageMultiplier", 3.0f, "Riposte damage multiplier with the combo (replaces Parry Riposte's).");
            CbBlast = cfg.Bind(cb, "BlastDamage", 30f, "Chaos fire blast where the riposte lands, scaled by gun damage (0.5x to 3x).");
            CbRadius = cfg.Bind(cb, "BlastRadius", 3.5f, "Blast radius.");
            CbLaunch = cfg.Bind(cb, "BlastLaunch", 22f, "Speed the blast throws foes at.");
            CbParryWindow = cfg.Bind(cb, "ParryWindow", 0.30f, "Parry window with the combo (replaces Parry Riposte's).");
        }
    }
}
