/*
 * Holds the tunable numbers for the Blasphemous cards as BepInEx config entries, one static field
 * per setting, grouped by card. Bind must run once with the plugin's ConfigFile before anything
 * reads a field, because each field stays null until then; BlFervour.Max, for one, reads
 * FervourMax.Value on every call. Each Bind call registers a section, key, default and
 * description, and BepInEx returns the value already saved in the config file when there is one,
 * so these defaults only apply to a fresh file or a missing key. The readers shown read .Value at
 * use time, so an edited entry takes effect on the next read.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous
{
    /// <summary>
    /// Static, so there is one set of values per game instance, shared by every player's components
    /// rather than held per player.
    /// </summary>
    internal static class BlConfig
    {
        /// <summary>
        /// Fervour pool settings. No range is attached at Bind time; instead BlFervour.Max floors
        /// FervourMax at 1, ResetFor clamps FervourStart into 0..Max, and both damage patches floor
        /// their rate at 0, so a negative rate in the file adds nothing instead of draining the
        /// pool.
        /// </summary>
        internal static ConfigEntry<float> FervourMax;
        internal static ConfigEntry<float> FervourStart;
        internal static ConfigEntry<float> FervourPerDamage;
        internal static ConfigEntry<float> FervourPerDamageTaken;
        internal static ConfigEntry<bool> FervourBar;

        /// <summary>
        /// Mea Culpa heavy-swing settings. The arc is stored as a half angle around the aim, so the
        /// default 70 covers a 140-degree wedge.
        /// </summary>
        internal static ConfigEntry<float> MeaDamage;
        internal static ConfigEntry<float> MeaReach;
        internal static ConfigEntry<float> MeaArc;
        internal static ConfigEntry<float> MeaCooldown;
        internal static ConfigEntry<float> MeaKnockback;
        /// <summary>
        /// Seconds the sword stays primed after a heavy swing connects; while primed, MeaBloodShot
        /// multiplies a slash or throw, so a 60-damage hit at the default 1.5 becomes 90.
        /// </summary>
        internal static ConfigEntry<float> MeaPrimeSeconds;
        internal static ConfigEntry<float> MeaBloodShot;

        /// <summary>
        /// Three-cut combo on fire. Going by the descriptions, the default finisher reaches 3.2 ×
        /// 1.15 = 3.68, has a 50 + 20 = 70 degree half arc and deals 24 × 1.6 = 38.4 before the gun
        /// multiplier, while the first two cuts use the plain values and throw nothing.
        /// </summary>
        internal static ConfigEntry<float> ComboDamage;
        internal static ConfigEntry<float> ComboReach;
        internal static ConfigEntry<float> ComboArc;
        internal static ConfigEntry<float> ComboInterval;
        internal static ConfigEntry<float> ComboRecovery;
        /// <summary>
        /// ComboWindow (0.8 s) is longer than ComboInterval (0.3 s) by default, which leaves room
        /// to press again after each cut's gap.
        /// </summary>
        internal static ConfigEntry<float> ComboWindow;
        internal static ConfigEntry<float> ComboFinisher;
        internal static ConfigEntry<float> ComboKnockback;

        /// <summary>
        /// Lunge settings. At the defaults the 7-unit dash at 44 units per second lasts about 7 /
        /// 44 ≈ 0.16 s.
        /// </summary>
        internal static ConfigEntry<float> LungeDistance;
        internal static ConfigEntry<float> LungeSpeed;
        internal static ConfigEntry<float> LungeDamage;
        internal static ConfigEntry<float> LungeReach;

        /// <summary>
        /// Thrown-blade settings. Speed and knockback are multipliers on other values, while
        /// CutRadius is an absolute distance in world units.
        /// </summary>
        internal static ConfigEntry<float> ThrowSpeed;
        internal static ConfigEntry<float> ThrowKnockback;
        internal static ConfigEntry<float> ThrowCutRadius;

        /// <summary>
        /// Apodictic Heart cleave. ApoReach is relative to the swing, so with the default MeaReach
        /// of 4.4 the cleave reaches 4.4 × 1.8 = 7.92.
        /// </summary>
        internal static ConfigEntry<float> ApoCost;
        internal static ConfigEntry<float> ApoDamage;
        internal static ConfigEntry<float> ApoReach;
        internal static ConfigEntry<float> ApoDelay;
        internal static ConfigEntry<float> ApoKnockback;

        /// <summary>
        /// Bile Flask. Both health settings are shares of max health, so a player with 100 max
        /// health drinks on dropping under 40 and gets 40 back. Counting stops at MaxCopiesCounted,
        /// so the default flasks per point top out at 1 × 3 = 3.
        /// </summary>
        internal static ConfigEntry<float> FlaskBelow;
        internal static ConfigEntry<float> FlaskHeal;
        internal static ConfigEntry<float> FlaskCooldown;
        internal static ConfigEntry<int> FlaskPerCopy;
        internal static ConfigEntry<int> FlaskMaxCopies;

        /// <summary>
        /// Empty Bile Vessel uses the same per-copy rule and cap; with the defaults, three Bile
        /// Flask copies and three Vessel copies give 3 + 3 = 6 flasks per point.
        /// </summary>
        internal static ConfigEntry<int> VesselPerCopy;
        internal static ConfigEntry<int> VesselMaxCopies;
        internal static ConfigEntry<float> VesselFrenzySeconds;
        internal static ConfigEntry<float> VesselFireRate;

        /// <summary>
        /// Taranto settings. With the default 60 cost and 40 starting Fervour a player needs 20
        /// more, which is about 57 damage dealt at the 0.35 rate, slightly more than one 55-damage
        /// bullet. Bolts per cast run from 3 with one copy to 3 + 1 × 2 = 5 once three copies are
        /// counted.
        /// </summary>
        internal static ConfigEntry<float> TarCost;
        internal static ConfigEntry<float> TarInterval;
        internal static ConfigEntry<float> TarTelegraph;
        internal static ConfigEntry<float> TarDamage;
        internal static ConfigEntry<float> TarRadius;
        internal static ConfigEntry<float> TarSplash;
        internal static ConfigEntry<float> TarRange;
        internal static ConfigEntry<float> TarGap;
        internal static ConfigEntry<int> TarBolts;
        internal static ConfigEntry<int> TarBoltsPerCopy;
        internal static ConfigEntry<int> TarMaxCopies;

        /// <summary>
        /// Guardian's Aubade. BlFervourTakenPatch calls OnHurt on the owner's BlAubade when a
        /// player from another team hurts the owner, and these entries set the cost, timing, reach
        /// and size of that answer.
        /// </summary>
        internal static ConfigEntry<float> AubCost;
        internal static ConfigEntry<float> AubCooldown;
        internal static ConfigEntry<float> AubDamage;
        internal static ConfigEntry<float> AubRadius;
        internal static ConfigEntry<float> AubWindup;
        internal static ConfigEntry<float> AubRange;
        internal static ConfigEntry<float> AubKnockback;

        /// <summary>
        /// Debla lances are shots that spend Fervour. At the default cost of 12, a full pool of 100
        /// pays for 8 lances (96) before gains are counted.
        /// </summary>
        internal static ConfigEntry<float> DeblaCost;
        internal static ConfigEntry<float> DeblaInterval;
        internal static ConfigEntry<float> DeblaDamage;
        internal static ConfigEntry<float> DeblaSpeed;
        internal static ConfigEntry<bool> DeblaPierce;

        /// <summary>
        /// Saeta Dolorosa. By its description its cost replaces Debla's, so with the defaults each
        /// lance costs 15 and a full pool of 100 pays for 6.
        /// </summary>
        internal static ConfigEntry<float> SaetaCost;
        internal static ConfigEntry<float> SaetaBoltDamage;
        internal static ConfigEntry<float> SaetaDelay;

        /// <summary>
        /// Cante Jondo thorns. By default one copy gives 3 thorns and each extra copy adds one,
        /// with the cap at 3 copies giving 5; at 8 per launch, five launches cost 40.
        /// </summary>
        internal static ConfigEntry<float> CanteCost;
        internal static ConfigEntry<float> CanteRange;
        internal static ConfigEntry<float> CanteDamage;
        internal static ConfigEntry<float> CanteRegrow;
        internal static ConfigEntry<float> CanteSpeed;
        internal static ConfigEntry<int> CanteThorns;
        internal static ConfigEntry<int> CanteMaxCopies;

        /// <summary>
        /// Registers every entry on cfg and stores it in its field, so it must run before any
        /// reader. The section strings become headings in the .cfg file and the keys become names
        /// under them; renaming either makes a stored value go unused, and the default returns.
        /// </summary>
        internal static void Bind(ConfigFile cfg)
        {
            FervourMax = cfg.Bind("BLASPHEMOUS - Fervour", "Max", 100f, "Most Fervour a player can hold.");
            FervourStart = cfg.Bind("BLASPHEMOUS - Fervour", "StartOfPoint", 40f, "Fervour every player with a Fervour card starts each point with.");
            // BlFervourDealtPatch multiplies the damage vector's length by this rate, so one
            // 55-damage bullet earns 55 × 0.35 = 19.25, and filling an empty pool of 100 takes
            // about 286 damage.
            FervourPerDamage = cfg.Bind("BLASPHEMOUS - Fervour", "PerDamageDealt", 0.35f, "Fervour gained per point of damage dealt to an enemy (a vanilla bullet deals 55). Prayer damage gives none.");
            // Applied to the health actually lost during DoDamage, so taking 50 damage at 0.15
            // earns 7.5.
            FervourPerDamageTaken = cfg.Bind("BLASPHEMOUS - Fervour", "PerDamageTaken", 0.15f, "Fervour gained per point of damage taken (penance).");
            // Read only when a bar would be added, in BlFervour.EnsureBar.
            FervourBar = cfg.Bind("BLASPHEMOUS - Fervour", "ShowBar", true, "Draw a small gold Fervour bar under players who own a Fervour card.");

            // Gun-scaled damage values like this one are base numbers before that multiplier is
            // applied.
            MeaDamage = cfg.Bind("BLASPHEMOUS - Mea Culpa", "Damage", 60f, "Heavy swing (block) damage, scaled by your gun damage multiplier.");
            MeaReach = cfg.Bind("BLASPHEMOUS - Mea Culpa", "Reach", 4.4f, "Radius of the swing arc in world units (the player is about 1.3 wide).");
            MeaArc = cfg.Bind("BLASPHEMOUS - Mea Culpa", "HalfArcDegrees", 70f, "Half the angle of the swing arc, around your aim.");
            MeaCooldown = cfg.Bind("BLASPHEMOUS - Mea Culpa", "Cooldown", 1.1f, "Minimum seconds between swings (the block cooldown limits them too).");
            MeaKnockback = cfg.Bind("BLASPHEMOUS - Mea Culpa", "Knockback", 22f, "Speed an enemy is thrown at by the swing.");
            MeaPrimeSeconds = cfg.Bind("BLASPHEMOUS - Mea Culpa", "BloodShotWindow", 4f, "A heavy swing that connects primes the sword for this many seconds.");
            MeaBloodShot = cfg.Bind("BLASPHEMOUS - Mea Culpa", "BloodShotDamageMultiplier", 1.5f, "Damage multiplier of a primed (blood-forged) slash or thrown sword.");

            ComboDamage = cfg.Bind("BLASPHEMOUS - Mea Culpa", "ComboDamage", 24f, "Damage of one combo cut (fire), scaled by your gun damage multiplier.");
            ComboReach = cfg.Bind("BLASPHEMOUS - Mea Culpa", "ComboReach", 3.2f, "Reach of a combo cut (the finisher reaches 15% further).");
            ComboArc = cfg.Bind("BLASPHEMOUS - Mea Culpa", "ComboHalfArcDegrees", 50f, "Half the angle of a combo cut (the finisher is 20 degrees wider).");
            ComboInterval = cfg.Bind("BLASPHEMOUS - Mea Culpa", "ComboInterval", 0.3f, "Seconds between combo cuts at vanilla attack speed (attack speed cards change it).");
            ComboRecovery = cfg.Bind("BLASPHEMOUS - Mea Culpa", "ComboRecovery", 0.5f, "Seconds after the finisher before the next combo starts.");
            ComboWindow = cfg.Bind("BLASPHEMOUS - Mea Culpa", "ComboWindow", 0.8f, "Press fire again within this many seconds to continue the combo.");
            ComboFinisher = cfg.Bind("BLASPHEMOUS - Mea Culpa", "FinisherDamageMultiplier", 1.6f, "Damage multiplier of the third cut.");
            ComboKnockback = cfg.Bind("BLASPHEMOUS - Mea Culpa", "FinisherKnockback", 16f, "Speed the finisher throws an enemy at (the first two cuts don't throw).");

            LungeDistance = cfg.Bind("BLASPHEMOUS - Mea Culpa Lunge", "Distance", 7f, "How far the lunge carries you along your aim before the swing lands.");
            LungeSpeed = cfg.Bind("BLASPHEMOUS - Mea Culpa Lunge", "Speed", 44f, "Lunge speed (units per second).");
            LungeDamage = cfg.Bind("BLASPHEMOUS - Mea Culpa Lunge", "PathDamage", 28f, "Damage to each enemy the lunge passes through, scaled by your gun damage multiplier.");
            LungeReach = cfg.Bind("BLASPHEMOUS - Mea Culpa Lunge", "PathReach", 0.5f, "Extra cutting reach around your body during the lunge.");

            ThrowSpeed = cfg.Bind("BLASPHEMOUS - Mea Culpa Throw", "BladeSpeedMultiplier", 1.3f, "Speed multiplier of the thrown sword (a primed slash throws it).");
            ThrowKnockback = cfg.Bind("BLASPHEMOUS - Mea Culpa Throw", "BladeKnockbackMultiplier", 1.8f, "Knockback multiplier of the thrown blade.");
            ThrowCutRadius = cfg.Bind("BLASPHEMOUS - Mea Culpa Throw", "CutRadius", 1f, "Enemy bullets this close to the thrown blade are cut out of the air.");

            ApoCost = cfg.Bind("BLASPHEMOUS - Apodictic Heart", "FervourCost", 25f, "Fervour each guardian cleave costs (without it the swing is a plain Mea Culpa swing).");
            ApoDamage = cfg.Bind("BLASPHEMOUS - Apodictic Heart", "CleaveDamage", 50f, "Damage of the guardian's cleave, scaled by your gun damage multiplier.");
            ApoReach = cfg.Bind("BLASPHEMOUS - Apodictic Heart", "CleaveReachMultiplier", 1.8f, "Reach of the cleave relative to the swing.");
            ApoDelay = cfg.Bind("BLASPHEMOUS - Apodictic Heart", "CleaveDelay", 0.2f, "Seconds between your swing and the guardian's cleave.");
            ApoKnockback = cfg.Bind("BLASPHEMOUS - Apodictic Heart", "CleaveKnockback", 30f, "Speed an enemy is thrown at by the cleave.");

            // Share of max health, not an absolute amount, so the threshold grows with max-health
            // cards.
            FlaskBelow = cfg.Bind("BLASPHEMOUS - Bile Flask", "DrinkBelowHealth", 0.4f, "Dropping under this share of max health drinks a flask.");
            FlaskHeal = cfg.Bind("BLASPHEMOUS - Bile Flask", "Heal", 0.4f, "Share of max health one flask restores.");
            FlaskCooldown = cfg.Bind("BLASPHEMOUS - Bile Flask", "Cooldown", 1.5f, "Minimum seconds between two drinks.");
            FlaskPerCopy = cfg.Bind("BLASPHEMOUS - Bile Flask", "FlasksPerCopy", 1, "Flasks per point for each copy of the card.");
            FlaskMaxCopies = cfg.Bind("BLASPHEMOUS - Bile Flask", "MaxCopiesCounted", 3, "Copies past this add no more flasks.");

            VesselPerCopy = cfg.Bind("BLASPHEMOUS - Empty Bile Vessel", "ExtraFlasksPerCopy", 1, "Extra flasks per point for each copy.");
            VesselMaxCopies = cfg.Bind("BLASPHEMOUS - Empty Bile Vessel", "MaxCopiesCounted", 3, "Copies past this add no more flasks.");
            VesselFrenzySeconds = cfg.Bind("BLASPHEMOUS - Empty Bile Vessel", "FrenzySeconds", 2.5f, "After each drink your gun reloads and fires faster for this long.");
            VesselFireRate = cfg.Bind("BLASPHEMOUS - Empty Bile Vessel", "FrenzyFireRate", 0.5f, "Fire rate bonus during the frenzy (0.5 = +50%).");

            // Reaching this amount, not spending input, triggers the cast; the default 60 is above
            // the default start of 40.
            TarCost = cfg.Bind("BLASPHEMOUS - Taranto to My Sister", "FervourCost", 60f, "The prayer answers by itself once you hold this much Fervour.");
            TarBolts = cfg.Bind("BLASPHEMOUS - Taranto to My Sister", "Bolts", 3, "Lightning bolts per cast.");
            TarBoltsPerCopy = cfg.Bind("BLASPHEMOUS - Taranto to My Sister", "BoltsPerExtraCopy", 1, "Extra bolts per extra copy.");
            TarMaxCopies = cfg.Bind("BLASPHEMOUS - Taranto to My Sister", "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            TarInterval = cfg.Bind("BLASPHEMOUS - Taranto to My Sister", "BoltInterval", 0.3f, "Seconds between bolts.");
            TarTelegraph = cfg.Bind("BLASPHEMOUS - Taranto to My Sister", "Telegraph", 0.4f, "Seconds the golden rune warns before each bolt lands.");
            TarDamage = cfg.Bind("BLASPHEMOUS - Taranto to My Sister", "BoltDamage", 24f, "Damage per bolt, scaled by your gun damage multiplier.");
            TarRadius = cfg.Bind("BLASPHEMOUS - Taranto to My Sister", "BoltHalfWidth", 0.8f, "Half the width of the lightning column (drawn width = hit width).");
            TarSplash = cfg.Bind("BLASPHEMOUS - Taranto to My Sister", "SplashRadius", 1.8f, "Radius of the burst where the bolt lands.");
            TarRange = cfg.Bind("BLASPHEMOUS - Taranto to My Sister", "Range", 24f, "Only foes this close are targeted.");
            TarGap = cfg.Bind("BLASPHEMOUS - Taranto to My Sister", "MinSecondsBetweenCasts", 2.5f, "Shortest time between two casts.");

            AubCost = cfg.Bind("BLASPHEMOUS - Guardians Aubade", "FervourCost", 50f, "Fervour the guardian costs. It answers when an enemy hurts you.");
            AubCooldown = cfg.Bind("BLASPHEMOUS - Guardians Aubade", "Cooldown", 4f, "Seconds between two answers.");
            AubDamage = cfg.Bind("BLASPHEMOUS - Guardians Aubade", "Damage", 55f, "Damage of the guardian's cleave, scaled by your gun damage multiplier.");
            AubRadius = cfg.Bind("BLASPHEMOUS - Guardians Aubade", "Radius", 3.2f, "Radius of the cleave around the attacker's position.");
            AubWindup = cfg.Bind("BLASPHEMOUS - Guardians Aubade", "Windup", 0.35f, "Seconds between the guardian appearing and the blade falling (time to dodge).");
            AubRange = cfg.Bind("BLASPHEMOUS - Guardians Aubade", "Range", 16f, "Attackers farther than this are out of the guardian's reach.");
            AubKnockback = cfg.Bind("BLASPHEMOUS - Guardians Aubade", "Knockback", 26f, "Speed an enemy is thrown at by the cleave.");

            DeblaCost = cfg.Bind("BLASPHEMOUS - Debla of the Lights", "FervourPerLance", 12f, "Fervour each light lance costs (a shot fired while you hold this much).");
            DeblaInterval = cfg.Bind("BLASPHEMOUS - Debla of the Lights", "MinSecondsBetweenLances", 0.45f, "Shortest time between two lance shots.");
            DeblaDamage = cfg.Bind("BLASPHEMOUS - Debla of the Lights", "LanceDamageMultiplier", 1.375f, "Damage multiplier of a lance shot.");
            DeblaSpeed = cfg.Bind("BLASPHEMOUS - Debla of the Lights", "LanceSpeedMultiplier", 1.35f, "Speed multiplier of a lance shot.");
            DeblaPierce = cfg.Bind("BLASPHEMOUS - Debla of the Lights", "LancesPierceWalls", true, "Lance shots pass through walls.");

            // The description says this replaces DeblaCost, so a player with both cards pays this
            // amount rather than the two added together.
            SaetaCost = cfg.Bind("BLASPHEMOUS - Saeta Dolorosa", "FervourPerLance", 15f, "Fervour each thunder lance costs (replaces Debla's cost).");
            SaetaBoltDamage = cfg.Bind("BLASPHEMOUS - Saeta Dolorosa", "BoltDamage", 30f, "Damage of the bolt each lance calls where it lands, scaled by your gun damage multiplier.");
            SaetaDelay = cfg.Bind("BLASPHEMOUS - Saeta Dolorosa", "BoltDelay", 0.12f, "Seconds between the lance landing and the bolt.");

            // Base count with one copy; the cap on counted copies limits how many extra thorns can
            // be added.
            CanteThorns = cfg.Bind("BLASPHEMOUS - Cante Jondo", "Thorns", 3, "Thorns orbiting you (one more per extra copy).");
            CanteMaxCopies = cfg.Bind("BLASPHEMOUS - Cante Jondo", "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            CanteCost = cfg.Bind("BLASPHEMOUS - Cante Jondo", "FervourPerThorn", 8f, "Fervour each launched thorn costs.");
            CanteRange = cfg.Bind("BLASPHEMOUS - Cante Jondo", "Range", 7f, "A thorn launches at an enemy this close (with a clear line).");
            CanteDamage = cfg.Bind("BLASPHEMOUS - Cante Jondo", "Damage", 20f, "Damage per thorn, scaled by your gun damage multiplier.");
            CanteRegrow = cfg.Bind("BLASPHEMOUS - Cante Jondo", "RegrowSeconds", 2.5f, "Seconds a launched thorn takes to grow back.");
            CanteSpeed = cfg.Bind("BLASPHEMOUS - Cante Jondo", "Speed", 26f, "Thorn flight speed.");
        }
    }
}
