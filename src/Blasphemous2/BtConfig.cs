/*
 * Holds one static ConfigEntry per tunable of each card and fills them all in Bind from a BepInEx
 * ConfigFile. Every field stays null until Bind has run, so Bind must be called before any code
 * reads a Value here. Each card gets its own section, named after the card with a shared prefix.
 * Each Bind call supplies a key, a default and the description written into the .cfg. When the
 * file already holds a value for a section and key, BepInEx loads that value instead, so the
 * numbers below are only fallbacks.
 */
using System;
using BepInEx.Configuration;

namespace ElnoTix.Sections.Blasphemous2
{
    /// <summary>
    /// This section's own .cfg values.
    /// </summary>
    internal static class BtConfig
    {
        // --- Ruego al Alba ---
        internal static ConfigEntry<float> RuDamage, RuReach, RuArc, RuCooldown,
            RuKnockback, RuRiposteMult, RuRiposteWindow;
        /// <summary>
        /// Kept apart from the floats above because a ConfigEntry's value type is fixed by its
        /// declaration. This entry turns bullet cutting on or off rather than scaling anything.
        /// </summary>
        internal static ConfigEntry<bool> RuCutBullets;

        // --- Veredicto ---
        internal static ConfigEntry<float> VeDamage, VeRadius, VeCooldown, VeKnockback,
            VeBurn, VeBurnSeconds;

        // --- Sarmiento y Centella ---
        internal static ConfigEntry<float> ScPerStack, ScStackSeconds, ScLungeDamage,
            ScLungePerStack, ScLungeDistance, ScLungeSpeed, ScCooldown, ScLungeKnockback;
        internal static ConfigEntry<int> ScMaxStacks, ScLosePerHit;

        // --- Altarpiece of Favours ---
        internal static ConfigEntry<float> AlDamage, AlReload;
        internal static ConfigEntry<int> AlAmmo;

        // --- Living Briar ---
        internal static ConfigEntry<float> BrDamage, BrCooldown, BrCooldownPerCopy, BrCooldownMin;
        internal static ConfigEntry<int> BrMaxCopies;

        // --- Marks of Martyrdom ---
        internal static ConfigEntry<float> MaDamagePerMark, MaFireRatePerMark, MaMinGap;
        internal static ConfigEntry<int> MaMaxMarks, MaMarksPerCopy, MaMaxCopies;

        // --- Polluted Heart ---
        internal static ConfigEntry<float> MiDps, MiRadius, MiDpsPerCopy,
            MiRadiusPerCopy, MiTick;
        internal static ConfigEntry<int> MiMaxCopies;

        // --- The Unwavering One ---
        internal static ConfigEntry<float> UnChance, UnChanceMax, UnMult, UnDamage;

        // --- The Sisters ---
        internal static ConfigEntry<float> SiAirDamage, SiBulletSpeed;
        internal static ConfigEntry<int> SiMaxCopies;

        // --- Crimson Glaive ---
        internal static ConfigEntry<float> GlDamage, GlRange, GlSpeed, GlRadius, GlKnockback;

        // --- Silver Storm ---
        internal static ConfigEntry<float> SsDamage, SsRadius, SsSeconds;
        internal static ConfigEntry<int> SsThrusts, SsExtraStacks;

        // --- Forge and Thunder ---
        internal static ConfigEntry<float> FtDamage, FtRadius, FtSpeed, FtGravity,
            FtBoltRange, FtWindow, FtBoltGap, FtCooldown;

        // --- Blood Pact ---
        internal static ConfigEntry<float> BpCost, BpFloor, BpRipostePerMark;
        internal static ConfigEntry<int> BpExtraMarks;

        /// <summary>
        /// Binds every field declared above once. A field left out here would still be null when
        /// read.
        /// </summary>
        internal static void Bind(ConfigFile cfg)
        {
            // The section string groups these keys in the .cfg. Renaming it, or any key, makes
            // BepInEx treat the entry as new, so a player's saved value is no longer picked up.
            const string ru = "BLASPHEMOUS II - Ruego al Alba";
            // The description sets the default 42 against the 55 of a plain bullet, so a slash is
            // about three quarters of a shot before multipliers.
            RuDamage = cfg.Bind(ru, "SlashDamage", 42f,
                "Slash damage, scaled by your gun damage multiplier " +
                "(a vanilla bullet deals 55).");
            RuReach = cfg.Bind(ru, "Reach", 4.2f,
                "Radius of the slash arc in world units (the player is about 1.3 wide).");
            // A half angle: the default 70 degrees covers 140 degrees in total, centred on the
            // aim.
            RuArc = cfg.Bind(ru, "HalfArcDegrees", 70f,
                "Half the angle of the slash arc, around your aim.");
            RuCooldown = cfg.Bind(ru, "Cooldown", 2f,
                "Minimum seconds between slashes (the block cooldown limits them too).");
            RuKnockback = cfg.Bind(ru, "Knockback", 16f,
                "Speed an enemy is thrown at by a slash (units per second).");
            RuCutBullets = cfg.Bind(ru, "CutBullets", true,
                "Slashes cut enemy bullets out of the air.");
            // Blood Pact's RiposteBonusPerMark describes an extra 0.15 on this multiplier for each
            // mark, so with 3 marks the default 2 would become 2.45.
            RuRiposteMult = cfg.Bind(ru, "RiposteDamageMultiplier", 2f,
                "Damage multiplier of the riposte shot armed by a parry.");
            RuRiposteWindow = cfg.Bind(ru, "RiposteWindow", 4f,
                "Seconds an armed riposte waits for your next shot.");

            const string ve = "BLASPHEMOUS II - Veredicto";
            VeDamage = cfg.Bind(ve, "SmashDamage", 36f,
                "Censer smash damage, scaled by your gun damage multiplier.");
            VeRadius = cfg.Bind(ve, "Radius", 4.2f,
                "Radius of the censer's swing around you.");
            VeCooldown = cfg.Bind(ve, "Cooldown", 2.5f,
                "Minimum seconds between smashes (the block cooldown limits them too).");
            VeKnockback = cfg.Bind(ve, "Knockback", 18f,
                "Speed an enemy is thrown at (up and away).");
            // A total, not a rate: the default 18 over the default 2 seconds comes to 9 damage per
            // second.
            VeBurn = cfg.Bind(ve, "BurnDamage", 18f,
                "Fire damage dealt over the burn (total).");
            VeBurnSeconds = cfg.Bind(ve, "BurnSeconds", 2f,
                "How long the burn lasts.");

            const string sc = "BLASPHEMOUS II - Sarmiento and Centella";
            ScPerStack = cfg.Bind(sc, "DamagePerStack", 0.08f,
                "Bullet damage bonus per Verdadera Destreza stack.");
            // Silver Storm's ExtraMaxDestreza describes 2 more stacks on top of this cap, which
            // makes 7 with defaults. At 0.08 per stack, that is up to 56% extra bullet damage.
            ScMaxStacks = cfg.Bind(sc, "MaxStacks", 5, "Most Destreza stacks.");
            // Stacks are lost in whole numbers per hit taken: with the defaults, a full 5 stacks
            // become 3 after one hit.
            ScLosePerHit = cfg.Bind(sc, "StacksLostWhenHit", 2,
                "Stacks lost each time you take damage.");
            ScStackSeconds = cfg.Bind(sc, "StackSeconds", 5f,
                "All stacks fade this long after your last bullet hit.");
            ScLungeDamage = cfg.Bind(sc, "LungeDamage", 26f,
                "Sacred Lunge damage, scaled by your gun damage multiplier.");
            // Added per stack on top of LungeDamage: with 5 stacks the defaults describe 26 + 5 ×
            // 7 = 61 before the gun multiplier.
            ScLungePerStack = cfg.Bind(sc, "LungeDamagePerStack", 7f,
                "Extra lunge damage per Destreza stack.");
            // At the default speed of 50, the default 7.5 units of travel take 0.15 seconds.
            ScLungeDistance = cfg.Bind(sc, "LungeDistance", 7.5f, "Distance of the lunge.");
            ScLungeSpeed = cfg.Bind(sc, "LungeSpeed", 50f,
                "Speed of the lunge (units per second).");
            ScLungeKnockback = cfg.Bind(sc, "LungeKnockback", 12f,
                "Speed an enemy is pushed along the lunge.");
            ScCooldown = cfg.Bind(sc, "Cooldown", 2f,
                "Minimum seconds between lunges (the block cooldown limits them too).");

            const string al = "BLASPHEMOUS II - Altarpiece of Favours";
            AlDamage = cfg.Bind(al, "DamageMultiplier", 1.15f,
                "Gun damage multiplier per copy.");
            AlAmmo = cfg.Bind(al, "ExtraAmmo", 2, "Extra ammo per copy.");
            // Values below 1 make reloads faster: one copy at the default 0.85 turns a 2-second
            // reload into 1.7 seconds.
            AlReload = cfg.Bind(al, "ReloadTimeMultiplier", 0.85f,
                "Reload time multiplier per copy (lower is faster).");

            const string br = "BLASPHEMOUS II - Living Briar";
            BrDamage = cfg.Bind(br, "BoltDamage", 28f,
                "Briar-lightning bolt damage, scaled by your gun damage multiplier.");
            // With the defaults, the descriptions give 2.5 s for one copy and 2.5 − 2 × 0.5 = 1.5
            // s at the 3 counted copies, still above the 1.25 s floor. The floor only matters if
            // CooldownPerExtraCopy or MaxCopiesCounted are raised.
            BrCooldown = cfg.Bind(br, "Cooldown", 2.5f,
                "Seconds before the verse can call another bolt.");
            BrCooldownPerCopy = cfg.Bind(br, "CooldownPerExtraCopy", 0.5f,
                "Each extra copy shortens the cooldown by this much.");
            BrCooldownMin = cfg.Bind(br, "CooldownMin", 1.25f,
                "Shortest cooldown however many copies you own.");
            BrMaxCopies = cfg.Bind(br, "MaxCopiesCounted", 3,
                "Copies past this add nothing more.");

            const string ma = "BLASPHEMOUS II - Marks of Martyrdom";
            MaDamagePerMark = cfg.Bind(ma, "DamagePerMark", 0.1f,
                "Bullet damage bonus per mark.");
            MaFireRatePerMark = cfg.Bind(ma, "FireRatePerMark", 0.08f,
                "Fire rate bonus per mark.");
            // The cap with one copy. Each further copy adds MaxMarksPerExtraCopy, up to
            // MaxCopiesCounted, so defaults reach 3 + 2 × 1 = 5 marks, and Blood Pact's
            // ExtraMaxMarks describes 2 more.
            MaMaxMarks = cfg.Bind(ma, "MaxMarks", 3,
                "Most marks with one copy.");
            MaMarksPerCopy = cfg.Bind(ma, "MaxMarksPerExtraCopy", 1,
                "Each extra copy raises the cap by this many marks.");
            MaMaxCopies = cfg.Bind(ma, "MaxCopiesCounted", 3,
                "Copies past this add nothing more.");
            // A minimum gap between marks, so hits landing within the same 0.35 seconds, such as a
            // shotgun's pellets, carve only one mark.
            MaMinGap = cfg.Bind(ma, "SecondsBetweenMarks", 0.35f,
                "Hits closer together than this carve only one mark (shotguns, burns).");

            const string mi = "BLASPHEMOUS II - Polluted Heart";
            // With 3 counted copies, the defaults describe 14 + 2 × 5 = 24 damage per second in a
            // radius of 3.5 + 2 × 0.6 = 4.7.
            MiDps = cfg.Bind(mi, "DamagePerSecond", 14f,
                "Miasma damage per second to each foe inside the aura.");
            MiRadius = cfg.Bind(mi, "Radius", 3.5f, "Aura radius in world units.");
            MiDpsPerCopy = cfg.Bind(mi, "DamagePerSecondPerExtraCopy", 5f,
                "Extra damage per second for each extra copy.");
            MiRadiusPerCopy = cfg.Bind(mi, "RadiusPerExtraCopy", 0.6f,
                "Extra radius for each extra copy.");
            MiMaxCopies = cfg.Bind(mi, "MaxCopiesCounted", 3,
                "Copies past this add nothing more.");
            // Damage arrives in steps of rate times tick: one copy at the defaults deals 14 × 0.5
            // = 7 every half second.
            MiTick = cfg.Bind(mi, "TickSeconds", 0.5f,
                "Seconds between miasma damage ticks.");

            const string un = "BLASPHEMOUS II - The Unwavering One";
            // The chance adds up per copy until it reaches CritChanceMax: 4 copies at 0.12 would
            // give 0.48, and the 0.6 from 5 copies is cut to 0.5.
            UnChance = cfg.Bind(un, "CritChancePerCopy", 0.12f,
                "Crit chance per copy (rolled from the bullet's synced seed).");
            UnChanceMax = cfg.Bind(un, "CritChanceMax", 0.5f,
                "Highest crit chance however many copies you own.");
            UnMult = cfg.Bind(un, "CritDamageMultiplier", 1.9f,
                "Damage multiplier of a crit bullet.");
            UnDamage = cfg.Bind(un, "DamageMultiplier", 1.1f,
                "Gun damage multiplier per copy.");

            const string si = "BLASPHEMOUS II - The Sisters";
            // According to the descriptions, only this mid-air bonus is limited by
            // MaxCopiesCounted; the bullet speed multiplier below is not.
            SiAirDamage = cfg.Bind(si, "AirDamagePerCopy", 0.3f,
                "Bullet damage bonus per copy for shots fired in mid-air.");
            SiBulletSpeed = cfg.Bind(si, "BulletSpeedMultiplier", 1.15f,
                "Bullet speed multiplier per copy.");
            SiMaxCopies = cfg.Bind(si, "MaxCopiesCounted", 3,
                "Copies past this add nothing more to the mid-air bonus.");

            const string gl = "BLASPHEMOUS II - Crimson Glaive";
            GlDamage = cfg.Bind(gl, "Damage", 24f,
                "Glaive damage per foe, scaled by your gun damage multiplier.");
            // With the default speed of 30, a full 12-unit flight takes 0.4 seconds when no wall
            // stops it.
            GlRange = cfg.Bind(gl, "Range", 12f,
                "How far the glaive flies (it stops at walls).");
            GlSpeed = cfg.Bind(gl, "Speed", 30f, "Glaive speed.");
            GlRadius = cfg.Bind(gl, "HitRadius", 1f, "Cutting radius of the glaive.");
            GlKnockback = cfg.Bind(gl, "Knockback", 10f,
                "Speed an enemy is thrown at by the glaive.");

            const string ss = "BLASPHEMOUS II - Silver Storm";
            SsThrusts = cfg.Bind(ss, "Thrusts", 5,
                "Silver thrusts at the end of each Sacred Lunge.");
            SsDamage = cfg.Bind(ss, "ThrustDamage", 9f,
                "Damage of each thrust, scaled by your gun damage multiplier.");
            SsRadius = cfg.Bind(ss, "Radius", 3.2f, "Reach of the storm around you.");
            SsSeconds = cfg.Bind(ss, "Seconds", 0.4f,
                "How long the storm of thrusts lasts.");
            SsExtraStacks = cfg.Bind(ss, "ExtraMaxDestreza", 2,
                "Extra Verdadera Destreza stacks.");

            const string ft = "BLASPHEMOUS II - Forge and Thunder";
            FtDamage = cfg.Bind(ft, "BlastDamage", 50f,
                "Thunder-censer blast damage, scaled by your gun damage multiplier.");
            FtRadius = cfg.Bind(ft, "BlastRadius", 4.5f,
                "Blast radius where the censer lands.");
            FtSpeed = cfg.Bind(ft, "ThrowSpeed", 28f, "Throw speed of the censer.");
            // Measured in units per second squared: thrown straight up at the default speed of 28
            // against the default gravity of 30, the censer would rise for about 0.93 seconds.
            FtGravity = cfg.Bind(ft, "ThrowGravity", 30f,
                "Downward pull on the thrown censer (units per second squared).");
            FtBoltRange = cfg.Bind(ft, "BoltRange", 9f,
                "Every foe this close to the blast is struck by a briar bolt too.");
            // The window opens again on each throw, while SecondsBetweenBolts limits the bolts it
            // can call. If hits keep landing, a default 3-second window with 0.35-second gaps
            // allows up to 9 bolts.
            FtWindow = cfg.Bind(ft, "ChargedSeconds", 3f,
                "After each throw, every bullet hit calls a bolt for this long.");
            FtBoltGap = cfg.Bind(ft, "SecondsBetweenBolts", 0.35f,
                "Shortest gap between bolts called by bullet hits.");
            FtCooldown = cfg.Bind(ft, "Cooldown", 2.5f,
                "Minimum seconds between throws.");

            const string bp = "BLASPHEMOUS II - Blood Pact";
            // Both are shares of max health: at 100 max health, each slash costs 6, and BloodFloor
            // stops the toll at 25.
            BpCost = cfg.Bind(bp, "BloodPrice", 0.06f,
                "Share of your max health each slash costs.");
            BpFloor = cfg.Bind(bp, "BloodFloor", 0.25f,
                "The pact never takes you below this share of max health.");
            BpRipostePerMark = cfg.Bind(bp, "RiposteBonusPerMark", 0.15f,
                "Extra riposte damage multiplier per mark.");
            BpExtraMarks = cfg.Bind(bp, "ExtraMaxMarks", 2,
                "Extra Marks of Martyrdom cap.");
        }
    }
}
