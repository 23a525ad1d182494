/*
 * Declares every tunable of the THE FINALS cards as a static BepInEx ConfigEntry and creates them
 * all in Bind. Bind has to run once, with the plugin's ConfigFile, before any entry is read, since
 * until then every field is null. Each Bind call pairs a section (one per card), a key, a default
 * and a description. The default's type fixes the entry's type, so float defaults carry the f
 * suffix and count settings use ConfigEntry<int>; a default written as 4.5 would infer double and
 * no longer fit the field.
 */
using BepInEx.Configuration;

namespace ElnoTix.Sections.TheFinals
{
    // Every number of THE FINALS lives in the BepInEx config.
    internal static class TfConfig
    {
        /// <summary>
        /// Cns fields belong to Charge N Slam; each later prefix (Gh, Cl, Hb, Goo, Ms, Dm, Df, Rpg,
        /// Tb, Wc, Ds) matches the section it is bound under in Bind.
        /// </summary>
        internal static ConfigEntry<float> CnsCooldown, CnsDistance, CnsSpeed, CnsTunnel, CnsRamDamage, CnsRamLaunch,
            CnsSlamDamage, CnsSlamRadius, CnsSlamLaunch, CnsCrater, CnsHealth;
        internal static ConfigEntry<float> GhCooldown, GhMissDelay, GhRange, GhSpeed, GhExitKeep, GhHookSpeed;
        internal static ConfigEntry<float> ClDuration, ClPerCopy, ClCooldown, ClTrigger, ClDecloak, ClMoveSpeed;
        /// <summary>
        /// Copy caps and counts are whole numbers, so they are int entries declared apart from the
        /// float group of the same card.
        /// </summary>
        internal static ConfigEntry<int> ClMaxCopies;
        internal static ConfigEntry<float> HbThreshold, HbDuration, HbHps, HbPerCopy, HbCooldown;
        internal static ConfigEntry<int> HbMaxCopies;
        internal static ConfigEntry<float> GooChance, GooPerCopy, GooChanceMax, GooBlobRadius, GooLife, GooSlow;
        internal static ConfigEntry<int> GooMaxBlobs, GooAmmo;
        internal static ConfigEntry<float> MsCooldown, MsDuration, MsWidth, MsDistance, MsEnergize, MsHealth;
        internal static ConfigEntry<float> DmCooldown, DmMissCooldown, DmRange, DmRadius, DmMaxDepth;
        internal static ConfigEntry<float> DfRevive, DfInvulnerable, DfShockDamage, DfShockRadius, DfShockLaunch;
        internal static ConfigEntry<int> DfCharges;
        internal static ConfigEntry<float> RpgCooldown, RpgDamage, RpgPerCopy, RpgRadius, RpgEdge, RpgCrater,
            RpgSpeed, RpgLife, RpgLaunch, RpgSelfLaunch;
        internal static ConfigEntry<int> RpgMaxCopies;
        internal static ConfigEntry<float> TbChance, TbPerCopy, TbChanceMax, TbBlastRadius, TbBlastDamage,
            TbBlastLaunch, TbBulletSpeed, TbBlastInterval;
        internal static ConfigEntry<float> WcCooldown, WcMissCooldown, WcRange, WcClawDamage, WcPull, WcSlamDamage,
            WcSlamRadius, WcSlamLaunch, WcReel, WcBreachRadius, WcBreachDepth, WcCrater;
        internal static ConfigEntry<float> DsCooldown, DsDuration, DsRadius, DsHps, DsEnergize;

        /// <summary>
        /// The section and key strings are what the config file stores, so renaming one creates a
        /// fresh entry with its default and leaves a value saved under the old name unread.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            const string cns = "THE FINALS - Charge N Slam";
            CnsCooldown = c.Bind(cns, "Cooldown", 4.5f, "Seconds between charges (a block starts one when ready).");
            // At the default speed a 9-unit charge takes 9 / 55 ≈ 0.16 s.
            CnsDistance = c.Bind(cns, "Distance", 9f, "Length of the charge (player is ~1.3 wide).");
            CnsSpeed = c.Bind(cns, "Speed", 55f, "Charge speed in units per second.");
            CnsTunnel = c.Bind(cns, "TunnelRadius", 1f, "Radius of the tunnel the charge smashes through the map.");
            CnsRamDamage = c.Bind(cns, "RamDamage", 35f, "Damage to each enemy the charge runs over.");
            CnsRamLaunch = c.Bind(cns, "RamLaunch", 26f, "Speed enemies are thrown along the charge.");
            CnsSlamDamage = c.Bind(cns, "SlamDamage", 40f, "Damage of the slam shockwave at the end of the charge.");
            CnsSlamRadius = c.Bind(cns, "SlamRadius", 3.6f, "Radius of the slam shockwave.");
            CnsSlamLaunch = c.Bind(cns, "SlamLaunch", 24f, "Speed the slam throws enemies up and away.");
            CnsCrater = c.Bind(cns, "CraterRadius", 1.8f, "Radius of the crater the slam leaves (0 = no crater).");
            // With the default 1.25, a player at 100 max health goes to 125; Mesh Shield binds the
            // same key name under its own section, so the two stay separate.
            CnsHealth = c.Bind(cns, "HealthMultiplier", 1.25f, "Max health multiplier of the card (Heavy build).");
            const string gh = "THE FINALS - Grappling Hook";
            GhCooldown = c.Bind(gh, "Cooldown", 3f, "Seconds before the next hook, counted from the moment one catches a wall (hold block to stay on the rope).");
            // After a miss the wait is 0.25 s instead of the full 3 s cooldown.
            GhMissDelay = c.Bind(gh, "MissDelay", 0.25f, "Seconds before you can throw again after a miss or letting go before it catches (no cooldown).");
            GhRange = c.Bind(gh, "Range", 20f, "Farthest wall the hook can catch.");
            // At the defaults a hook to the farthest wall flies 20 / 110 ≈ 0.18 s before it
            // connects and the cooldown starts.
            GhHookSpeed = c.Bind(gh, "HookSpeed", 110f, "Speed the hook flies out; it connects (and the cooldown starts) when it reaches the wall.");
            // The field GhSpeed is stored under the key ReelSpeed, so the config file shows
            // ReelSpeed.
            GhSpeed = c.Bind(gh, "ReelSpeed", 52f, "Speed the winch reels you in; then you hang at the wall until you let go of block.");
            // Letting go mid-reel at the default reel speed keeps 0.55 × 52 = 28.6 units per
            // second.
            GhExitKeep = c.Bind(gh, "ExitMomentum", 0.55f, "Share of the reel speed you keep when you let go mid-reel (0..1).");
            const string clk = "THE FINALS - Cloaking Device";
            ClDuration = c.Bind(clk, "Duration", 2.5f, "Seconds the cloak lasts (shooting ends it early).");
            // Read with Duration and MaxCopiesCounted, three or more copies give 2.5 + 2 × 0.5 =
            // 3.5 s of cloak.
            ClPerCopy = c.Bind(clk, "ExtraSecondsPerCopy", 0.5f, "Seconds added for each extra copy.");
            ClMaxCopies = c.Bind(clk, "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            ClCooldown = c.Bind(clk, "Cooldown", 5f, "Seconds from one cloak to the next.");
            // Hits dealing less than 8 leave the cloak untriggered, so small chip damage does not
            // start the 5 s cooldown.
            ClTrigger = c.Bind(clk, "TriggerDamage", 8f, "A hit must deal at least this much to trigger the cloak.");
            ClDecloak = c.Bind(clk, "DecloakDamageMultiplier", 1.6f, "Damage multiplier of the shots that break the cloak.");
            ClMoveSpeed = c.Bind(clk, "MoveSpeedMultiplier", 1.25f, "Movement speed while cloaked.");
            const string hb = "THE FINALS - Healing Beam";
            // At 0.5 a player with 100 max health triggers the beam once they fall below 50
            // health.
            HbThreshold = c.Bind(hb, "HealthThreshold", 0.5f, "The beam kicks in when you drop below this share of max health.");
            HbDuration = c.Bind(hb, "Duration", 2.5f, "Seconds the beam heals.");
            HbHps = c.Bind(hb, "HealPerSecond", 30f, "Health healed per second.");
            // One copy heals 30 per second, 75 over the default 2.5 s; two copies heal 30 × 1.5 =
            // 45 per second.
            HbPerCopy = c.Bind(hb, "HealPerExtraCopy", 0.5f, "Each extra copy adds this share of the heal (0.5 = +50%).");
            HbMaxCopies = c.Bind(hb, "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            HbCooldown = c.Bind(hb, "Cooldown", 6f, "Seconds from one beam to the next.");
            const string goo = "THE FINALS - Goo Grenade";
            // The chance grows by 0.1 per extra copy and reaches the 0.6 cap at four copies (0.3 +
            // 3 × 0.1).
            GooChance = c.Bind(goo, "Chance", 0.3f, "Share of your bullets that are goo rounds (rolled from the synced bullet seed).");
            GooPerCopy = c.Bind(goo, "ChancePerExtraCopy", 0.1f, "Chance added for each extra copy.");
            GooChanceMax = c.Bind(goo, "ChanceMax", 0.6f, "Cap on the chance however many copies you own.");
            GooBlobRadius = c.Bind(goo, "BlobRadius", 0.6f, "Radius of each goo blob (solid, like the map).");
            GooLife = c.Bind(goo, "Lifetime", 4f, "Seconds the goo stays before it pops.");
            // A multiplier on speed: at 0.55 an enemy touching your goo moves at 55% of normal
            // speed.
            GooSlow = c.Bind(goo, "EnemySlow", 0.55f, "Movement speed of enemies touching your goo (1 = no slow).");
            GooMaxBlobs = c.Bind(goo, "MaxBlobs", 28, "Most goo blobs one player can have at once (oldest pop first).");
            GooAmmo = c.Bind(goo, "Ammo", 2, "Extra ammo of the card.");
            const string ms = "THE FINALS - Mesh Shield";
            MsCooldown = c.Bind(ms, "Cooldown", 5f, "Seconds between shields (a block raises one when ready).");
            MsDuration = c.Bind(ms, "Duration", 2.5f, "Seconds the shield stays up.");
            MsWidth = c.Bind(ms, "Width", 3.4f, "Width of the shield.");
            MsDistance = c.Bind(ms, "Distance", 1.4f, "How far in front of you the shield stands.");
            // A 20-damage bullet that crosses the shield deals 20 × 1.35 = 27.
            MsEnergize = c.Bind(ms, "EnergizeDamage", 1.35f, "Your bullets that pass through the shield deal this much more damage.");
            MsHealth = c.Bind(ms, "HealthMultiplier", 1.25f, "Max health multiplier of the card (Heavy build).");
            const string dms = "THE FINALS - Dematerializer";
            DmCooldown = c.Bind(dms, "Cooldown", 5f, "Seconds between uses (a block fires the shot when ready).");
            // A shot that finds no surface costs only 1 s against the full 5 s cooldown.
            DmMissCooldown = c.Bind(dms, "MissCooldown", 1f, "Seconds before you can fire again when the shot finds no surface in range.");
            DmRange = c.Bind(dms, "Range", 16f, "Farthest wall or platform the shot can stick to.");
            // With the player about 1.3 wide, two radii plus 0.25 is 1.55, so the default 1.7 sits
            // just above that floor.
            DmRadius = c.Bind(dms, "PassageRadius", 1.7f, "Radius of the hole it phases (player is ~1.3 wide; never less than 2 player radii + 0.25).");
            DmMaxDepth = c.Bind(dms, "MaxDepth", 5f, "The hole goes through the whole wall or platform, up to this deep.");
            const string dfb = "THE FINALS - Defibrillator";
            // A player with 100 max health comes back with 40.
            DfRevive = c.Bind(dfb, "ReviveHealthFraction", 0.4f, "Share of max health you come back with.");
            DfInvulnerable = c.Bind(dfb, "InvulnerableSeconds", 1f, "Seconds of invulnerability after the shock.");
            DfCharges = c.Bind(dfb, "SavesPerPoint", 1, "Lethal hits it cancels per point (refilled at every battle start).");
            DfShockDamage = c.Bind(dfb, "ShockDamage", 30f, "Damage of the revive shock to enemies around you.");
            DfShockRadius = c.Bind(dfb, "ShockRadius", 4.5f, "Radius of the revive shock.");
            DfShockLaunch = c.Bind(dfb, "ShockLaunch", 28f, "Speed the shock throws enemies away.");
            const string rpg = "THE FINALS - RPG-7";
            RpgCooldown = c.Bind(rpg, "Cooldown", 5f, "Seconds between rockets (the next shot after it is ready fires one).");
            // Counted copies scale this: two copies give 55 × 1.3 = 71.5 and three give 55 × 1.6 =
            // 88, all times gun damage.
            RpgDamage = c.Bind(rpg, "Damage", 55f, "Blast damage at the centre, x gun damage.");
            RpgPerCopy = c.Bind(rpg, "DamagePerExtraCopy", 0.3f, "Each extra copy adds this share of the blast damage.");
            RpgMaxCopies = c.Bind(rpg, "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            RpgRadius = c.Bind(rpg, "BlastRadius", 3.2f, "Blast radius.");
            // At the blast edge a single copy deals 55 × 0.4 = 22 times gun damage, against the
            // full 55 at the centre.
            RpgEdge = c.Bind(rpg, "EdgeDamage", 0.4f, "Share of the damage at the edge of the blast.");
            RpgCrater = c.Bind(rpg, "CraterRadius", 2.2f, "Radius of the crater (0 = no crater).");
            RpgSpeed = c.Bind(rpg, "Speed", 34f, "Top speed of the rocket.");
            RpgLife = c.Bind(rpg, "Lifetime", 2.5f, "Seconds before the rocket blows up on its own.");
            RpgLaunch = c.Bind(rpg, "Launch", 26f, "Speed the blast throws enemies.");
            RpgSelfLaunch = c.Bind(rpg, "RocketJump", 20f, "Speed a close blast throws YOU (no self damage; 0 = off).");
            const string tb = "THE FINALS - Thermal Bore";
            TbChance = c.Bind(tb, "Chance", 0.25f, "Share of your bullets that are thermal bores.");
            // Per copy the chance runs 0.25, 0.375, 0.5, then 0.625 capped to 0.6 from four copies
            // on.
            TbPerCopy = c.Bind(tb, "ChancePerExtraCopy", 0.125f, "Chance added for each extra copy.");
            TbChanceMax = c.Bind(tb, "ChanceMax", 0.6f, "Cap on the chance however many copies you own.");
            TbBlastRadius = c.Bind(tb, "BlastRadius", 1.5f, "Radius of the chunk a bore round blasts out of the wall it hits.");
            TbBlastDamage = c.Bind(tb, "BlastDamage", 10f, "Damage of the blast to enemies right next to it, x gun damage (0 = none).");
            TbBlastLaunch = c.Bind(tb, "BlastLaunch", 8f, "Speed the blast pushes those enemies (0 = none).");
            TbBulletSpeed = c.Bind(tb, "BulletSpeedMultiplier", 1.2f, "Bullet speed multiplier of the card.");
            // 0.25 s allows at most four blasts per second for one player, however fast they fire.
            TbBlastInterval = c.Bind(tb, "BlastInterval", 0.25f, "Fewest seconds between two blasts of one player (keeps minigun builds from levelling the map).");
            const string wc = "THE FINALS - Winch Claw";
            WcCooldown = c.Bind(wc, "Cooldown", 4f, "Seconds between claws (a block fires it when ready).");
            // A claw that catches nothing costs 1 s against the full 4 s cooldown.
            WcMissCooldown = c.Bind(wc, "MissCooldown", 1f, "Seconds before you can fire again after the claw catches nothing.");
            WcRange = c.Bind(wc, "Range", 18f, "Reach of the claw.");
            WcClawDamage = c.Bind(wc, "ClawDamage", 35f, "Damage to an enemy the claw catches.");
            WcPull = c.Bind(wc, "PullSpeed", 42f, "Speed a caught enemy is yanked toward you.");
            WcSlamDamage = c.Bind(wc, "SlamDamage", 45f, "Damage of the slam that follows the claw.");
            WcSlamRadius = c.Bind(wc, "SlamRadius", 3.8f, "Radius of the slam.");
            WcSlamLaunch = c.Bind(wc, "SlamLaunch", 24f, "Speed the slam throws enemies.");
            // At the defaults a wall at full claw reach is crossed in 18 / 62 ≈ 0.29 s.
            WcReel = c.Bind(wc, "ReelSpeed", 62f, "Speed the winch drags you into a wall the claw caught.");
            WcBreachRadius = c.Bind(wc, "BreachRadius", 1.2f, "Radius of the hole you smash through that wall.");
            WcBreachDepth = c.Bind(wc, "BreachDepth", 3.2f, "How deep the breach goes.");
            WcCrater = c.Bind(wc, "CraterRadius", 1.6f, "Radius of the crater at the breach (0 = none).");
            const string ds = "THE FINALS - Dome Shield";
            DsCooldown = c.Bind(ds, "Cooldown", 6f, "Seconds between domes (a block raises one when ready).");
            DsDuration = c.Bind(ds, "Duration", 3f, "Seconds the dome stays up.");
            DsRadius = c.Bind(ds, "Radius", 3f, "Radius of the dome around you.");
            // Over the default 3 s the dome can heal up to 22 × 3 = 66.
            DsHps = c.Bind(ds, "HealPerSecond", 22f, "Health per second the dome heals you.");
            DsEnergize = c.Bind(ds, "EnergizeDamage", 1.35f, "Your bullets leaving the dome deal this much more damage.");
        }
    }
}
