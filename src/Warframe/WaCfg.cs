/*
 * Declares every WARFRAME tuning value as a static BepInEx config entry and binds them all in one
 * pass, with one config section per ability. Each field stays null until Bind has run on a
 * ConfigFile, so Bind must be called before any code reads a .Value. When a key already exists in
 * the config file, its stored value is used instead of the default given here. The description
 * strings are the text shown beside each key.
 */
using BepInEx.Configuration;

namespace ElnoTix.Sections.Warframe
{
    /// <summary>WARFRAME tuning.</summary>
    internal static class WaCfg
    {
        // ---- Energy (shared) ----
        internal static ConfigEntry<float> EnMax, EnStart, EnRegen, EnPerDamage;
        /// <summary>
        /// The four energy floats form one budget: EnStart fills the pool each point, EnRegen and
        /// EnPerDamage refill it, and EnMax caps it. Each EnergyCost in the other sections spends
        /// from this pool.
        /// </summary>
        internal static ConfigEntry<bool> EnShowBar;

        // ---- Exalted Blade ----
        internal static ConfigEntry<float> EbCost, EbCooldown;
        /// <summary>
        /// Heavy-swing close slash: flat damage within SlashRadius, kept separate from the
        /// travelling wave below.
        /// </summary>
        internal static ConfigEntry<float> EbSlashDamage, EbSlashRadius;
        /// <summary>
        /// Wave lifetime follows from two values: at the defaults a wave covers WaveRange 24 at
        /// WaveSpeed 40, so it flies for 24 / 40 = 0.6 seconds.
        /// </summary>
        internal static ConfigEntry<float> EbWaveDamage, EbWaveSpeed, EbWaveRange, EbWaveHeight, EbLaunch;
        // fire slash
        internal static ConfigEntry<float> EbFireInterval, EbFireSlashDamage, EbFireSlashRadius, EbWaveEnergy;
        /// <summary>
        /// Unlike the flat Eb values above, these three are multipliers on the gun's own bullet
        /// stats, per their descriptions, so a fire-slash wave scales with damage and speed cards.
        /// A 55-damage bullet gives 0.6 × 55 = 33 wave damage.
        /// </summary>
        internal static ConfigEntry<float> EbWaveShotDamage, EbWaveShotSpeed, EbWaveShotRadius;

        // ---- Iron Skin ----
        internal static ConfigEntry<float> IsThreshold, IsCost, IsCooldown;
        /// <summary>
        /// IsThreshold is a fraction of max health, not an amount, while IsPool is absolute damage.
        /// </summary>
        internal static ConfigEntry<float> IsPool, IsPoolPerCopy, IsSeconds;
        /// <summary>
        /// Copy scaling pattern used by several sections: each copy after the first adds a PerCopy
        /// share, and only MaxCopies copies count. With the defaults, 4 or more copies give 60 × (1
        /// + 3 × 0.5) = 150 absorb.
        /// </summary>
        internal static ConfigEntry<int> IsMaxCopies;

        // ---- Snow Globe ----
        internal static ConfigEntry<float> SgCost, SgCooldown, SgSeconds, SgRadius, SgStill, SgBulletSpeed;
        /// <summary>
        /// SgStill is the cast condition rather than a key press. SgBulletSpeed is a speed cap, not
        /// a multiplier.
        /// </summary>
        internal static ConfigEntry<float> SgSlow, SgRadiusPerCopy;
        /// <summary>
        /// At the defaults, 3 or more copies give a radius of 4.5 × (1 + 2 × 0.15) = 5.85.
        /// </summary>
        internal static ConfigEntry<int> SgMaxCopies;

        // ---- Molecular Prime ----
        internal static ConfigEntry<float> MpCost, MpSeconds, MpSlow, MpTaken, MpTakenPerCopy, MpBoom, MpBoomPerCopy, MpRadius;
        /// <summary>
        /// MpTaken and MpBoom each have their own per-copy share but count copies against the same
        /// MpMaxCopies. At 4 copies damage taken is 0.25 + 3 × 0.1 = 0.55 and the burst is 30 × (1
        /// + 3 × 0.3) = 57.
        /// </summary>
        internal static ConfigEntry<int> MpMaxCopies;

        // ---- Bladestorm ----
        internal static ConfigEntry<float> BsCost, BsCooldown, BsDamage, BsMarkSeconds, BsRange, BsGap;
        /// <summary>
        /// Marks are whole counts. With the default 3 marks plus the one base strike, one enemy
        /// takes at most 4 strikes, or 4 × 26 = 104 damage.
        /// </summary>
        internal static ConfigEntry<int> BsMaxMarks;

        // ---- Switch Teleport ----
        internal static ConfigEntry<float> StCost, StCooldown, StRange, StWindow, StEmpowerSeconds, StEmpowerDamage;

        // ---- Peacemaker ----
        internal static ConfigEntry<float> PmThreshold, PmCost, PmSeconds, PmFireRate, PmDamage, PmTurn, PmCone, PmRange;

        // ---- World on Fire ----
        internal static ConfigEntry<float> WfCost, WfInterval, WfRadius, WfDamage, WfDamagePerCopy, WfBlast, WfFall;
        /// <summary>
        /// At 4 or more copies a fireball deals 14 × (1 + 3 × 0.3) = 26.6.
        /// </summary>
        internal static ConfigEntry<int> WfMaxCopies;

        // ---- Electric Shield ----
        internal static ConfigEntry<float> EsCost, EsCooldown, EsSeconds, EsHalfHeight, EsDistance, EsBonus;

        // ---- Seeking Shuriken ----
        internal static ConfigEntry<int> SsEvery, SsCount, SsPerCopy, SsMaxCount;
        /// <summary>
        /// The int entries count shots and shurikens. At the defaults, 2 copies throw 2 + 1 = 3
        /// shurikens, and the cap of 4 is reached from 3 copies on.
        /// </summary>
        internal static ConfigEntry<float> SsDamage, SsSpeed, SsTurn, SsRange;

        // ---- Antimatter Drop ----
        internal static ConfigEntry<float> AdCooldown, AdDamage, AdSpeed, AdAbsorb, AdAbsorbMax, AdRadius, AdSplash;

        // ---- Fireball Frenzy ----
        internal static ConfigEntry<float> FfShare, FfSeconds, FfPerCopy, FfGap;
        /// <summary>
        /// Fireball Frenzy mixes shares and seconds: with one copy, a 55-damage hit burns for 0.35
        /// × 55 = 19.25 spread over 3 seconds.
        /// </summary>
        internal static ConfigEntry<int> FfMaxCopies;

        // ---- Iron Shrapnel ----
        internal static ConfigEntry<float> ShDamage, ShAbsorbed, ShRadius, ShLaunch;

        // ---- Chilling Globe ----
        internal static ConfigEntry<float> CgFreeze, CgRadius;

        // ---- Fatal Teleport ----
        internal static ConfigEntry<float> FtCost, FtCooldown, FtDamage, FtRange;

        // ---- Chromatic Blade ----
        internal static ConfigEntry<float> CbWave, CbBurnShare, CbBurnSeconds;
        /// <summary>
        /// CbFireballs counts fireballs per swing, so it is an int, unlike the other Chromatic
        /// Blade values.
        /// </summary>
        internal static ConfigEntry<int> CbFireballs;

        // ---- Riot Shield ----
        internal static ConfigEntry<float> RsExtraSeconds, RsDistance;

        /// <summary>
        /// Registers each entry under a section and key string, and those strings are what the
        /// config file stores. Renaming one leaves a player's saved value behind under the old
        /// name, and the new key starts from the default given here.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            // Section names are local constants so all entries of one ability land under the same
            // header. The shared prefix keeps the WARFRAME sections grouped in the file.
            const string e = "WARFRAME - Energy";
            EnMax = c.Bind(e, "MaxEnergy", 100f, "Energy cap shared by every WARFRAME ability.");
            EnStart = c.Bind(e, "StartEnergy", 50f, "Energy at the start of every point.");
            EnRegen = c.Bind(e, "RegenPerSecond", 8f, "Energy regained per second.");
            EnPerDamage = c.Bind(e, "PerDamageDealt", 0.3f, "Energy gained per point of damage you deal (vanilla bullet 55 = +16.5).");
            EnShowBar = c.Bind(e, "ShowBar", true, "Draw the gold energy bar over WARFRAME players.");

            const string eb = "WARFRAME - Exalted Blade";
            // Cost is checked per heavy swing. Since a block without enough energy stays a plain
            // block, a cost above EnMax would make the heavy swing unreachable.
            EbCost = c.Bind(eb, "EnergyCost", 20f, "Energy per heavy swing (block). Without enough energy the block is a normal block.");
            EbCooldown = c.Bind(eb, "Cooldown", 1.5f, "Seconds between heavy swings.");
            EbSlashDamage = c.Bind(eb, "SlashDamage", 30f, "Damage of the close slash in front of you.");
            EbSlashRadius = c.Bind(eb, "SlashRadius", 3.4f, "Reach of the close slash.");
            EbWaveDamage = c.Bind(eb, "WaveDamage", 32f, "Damage of the energy wave (it flies through walls, hits each enemy once).");
            EbWaveSpeed = c.Bind(eb, "WaveSpeed", 40f, "Wave speed (units per second).");
            EbWaveRange = c.Bind(eb, "WaveRange", 24f, "Wave travel distance.");
            EbWaveHeight = c.Bind(eb, "WaveHeight", 2.6f, "Wave height (the drawn crescent is this tall).");
            EbLaunch = c.Bind(eb, "Launch", 14f, "Speed enemies are thrown along the heavy slash.");
            // At the default 0.42 s, about 1 / 0.42 ≈ 2.4 fire slashes come per second before
            // attack speed cards.
            EbFireInterval = c.Bind(eb, "FireInterval", 0.42f, "Seconds between fire slashes at vanilla attack speed (attack speed cards change it).");
            EbFireSlashDamage = c.Bind(eb, "FireSlashDamage", 16f, "Damage of a fire slash's close cut, scaled by your gun damage multiplier.");
            EbFireSlashRadius = c.Bind(eb, "FireSlashRadius", 2.4f, "Reach of a fire slash's close cut.");
            // At one slash every 0.42 s, waves cost 5 / 0.42 ≈ 11.9 energy per second. That
            // outspends the default regen of 8 by about 3.9 per second when no damage is being
            // dealt.
            EbWaveEnergy = c.Bind(eb, "WaveEnergyCost", 5f, "Energy each fire slash spends on its wave (without it the slash fires no wave).");
            EbWaveShotDamage = c.Bind(eb, "WaveShotDamage", 0.6f, "Damage of a fire slash wave, times your gun's bullet damage (it is a bullet: on-hit cards apply).");
            EbWaveShotSpeed = c.Bind(eb, "WaveShotSpeed", 1.2f, "Speed of a fire slash wave, times your bullet speed (it flies straight where you aim and passes walls).");
            EbWaveShotRadius = c.Bind(eb, "WaveShotRadius", 0.6f, "Hit radius of a fire slash wave (the crescent is drawn this size).");

            const string i = "WARFRAME - Iron Skin";
            // A share of max health: at 0.5, a 100-health player triggers below 50 health.
            IsThreshold = c.Bind(i, "HealthThreshold", 0.5f, "Iron Skin casts itself when your health drops under this share of max health.");
            IsCost = c.Bind(i, "EnergyCost", 35f, "Energy per cast.");
            IsCooldown = c.Bind(i, "Cooldown", 6f, "Seconds between casts.");
            IsPool = c.Bind(i, "Absorb", 60f, "Damage the armour absorbs before it breaks.");
            IsPoolPerCopy = c.Bind(i, "AbsorbPerExtraCopy", 0.5f, "Each extra copy adds this share of the absorb (0.5 = +50%).");
            IsMaxCopies = c.Bind(i, "MaxCopiesCounted", 4, "Copies past this add nothing more.");
            IsSeconds = c.Bind(i, "Seconds", 4f, "The armour fades after this long.");

            const string g = "WARFRAME - Snow Globe";
            SgCost = c.Bind(g, "EnergyCost", 35f, "Energy per globe.");
            SgCooldown = c.Bind(g, "Cooldown", 5.5f, "Seconds between globes.");
            SgSeconds = c.Bind(g, "Seconds", 4f, "How long the globe stands.");
            SgRadius = c.Bind(g, "Radius", 4.5f, "Globe radius.");
            SgStill = c.Bind(g, "StandStillSeconds", 0.45f, "Stand still on the ground this long (no move input) to raise a globe.");
            SgBulletSpeed = c.Bind(g, "EnemyBulletSpeed", 3f, "Enemy bullets inside the globe crawl at most this fast.");
            // A share of speed, so 0.45 leaves enemies at 55% of their speed.
            SgSlow = c.Bind(g, "EnemySlow", 0.45f, "Enemies inside move this much slower (0.45 = 45% slower).");
            SgRadiusPerCopy = c.Bind(g, "RadiusPerExtraCopy", 0.15f, "Each extra copy grows the globe by this share.");
            SgMaxCopies = c.Bind(g, "MaxCopiesCounted", 3, "Copies past this add nothing more.");

            const string m = "WARFRAME - Molecular Prime";
            MpCost = c.Bind(m, "EnergyCost", 15f, "Energy per prime (spent by the bullet hit that primes).");
            MpSeconds = c.Bind(m, "Seconds", 3f, "Prime length. A primed enemy can't be primed again until it detonates.");
            MpSlow = c.Bind(m, "Slow", 0.35f, "Primed enemies move this much slower.");
            MpTaken = c.Bind(m, "DamageTaken", 0.25f, "Primed enemies take this much more damage from you.");
            MpTakenPerCopy = c.Bind(m, "DamageTakenPerExtraCopy", 0.1f, "Extra damage taken per extra copy.");
            MpBoom = c.Bind(m, "Detonation", 30f, "Antimatter burst when the prime ends (not on death).");
            MpBoomPerCopy = c.Bind(m, "DetonationPerExtraCopy", 0.3f, "Each extra copy adds this share of the burst.");
            MpRadius = c.Bind(m, "DetonationRadius", 3.5f, "Burst radius.");
            MpMaxCopies = c.Bind(m, "MaxCopiesCounted", 4, "Copies past this add nothing more.");

            const string bs = "WARFRAME - Bladestorm";
            BsCost = c.Bind(bs, "EnergyCost", 25f, "Energy per Bladestorm.");
            BsCooldown = c.Bind(bs, "Cooldown", 4f, "Seconds between Bladestorms.");
            BsDamage = c.Bind(bs, "StrikeDamage", 26f, "Damage per teleport strike (one strike plus one per mark).");
            BsMarkSeconds = c.Bind(bs, "MarkSeconds", 6f, "Marks fade after this long without a new one.");
            BsMaxMarks = c.Bind(bs, "MaxMarks", 3, "Most marks one enemy can carry.");
            BsRange = c.Bind(bs, "Range", 30f, "Furthest marked enemy Bladestorm reaches.");
            BsGap = c.Bind(bs, "SecondsBetweenStrikes", 0.12f, "Pause between strikes.");

            const string st = "WARFRAME - Switch Teleport";
            StCost = c.Bind(st, "EnergyCost", 25f, "Energy per switch.");
            StCooldown = c.Bind(st, "Cooldown", 3.5f, "Seconds between switches.");
            StRange = c.Bind(st, "Range", 28f, "Furthest enemy you can switch with.");
            StWindow = c.Bind(st, "DoubleTapWindow", 0.3f, "Two block presses within this many seconds = switch.");
            StEmpowerSeconds = c.Bind(st, "EmpoweredShotSeconds", 2.5f, "After a switch your next shot within this time is empowered.");
            StEmpowerDamage = c.Bind(st, "EmpoweredShotDamage", 1.5f, "Damage multiplier of the empowered shot.");

            const string p = "WARFRAME - Peacemaker";
            // Trigger and cost differ: at the defaults, drawing needs 80 energy but spends only
            // 50, leaving at least 30.
            PmThreshold = c.Bind(p, "EnergyToTrigger", 80f, "Shooting with at least this much energy draws the Peacemakers.");
            PmCost = c.Bind(p, "EnergyCost", 50f, "Energy spent when they are drawn.");
            PmSeconds = c.Bind(p, "Seconds", 3f, "Window length.");
            // Added as a share of fire rate: a gun firing 2 shots per second fires 2 × 1.7 = 3.4
            // during the window.
            PmFireRate = c.Bind(p, "FireRateBonus", 0.7f, "Extra fire rate during the window (0.7 = 70% faster).");
            PmDamage = c.Bind(p, "DamageMultiplier", 1.2f, "Bullet damage multiplier during the window.");
            PmTurn = c.Bind(p, "HomingTurnRate", 330f, "Degrees per second the bullets turn toward an enemy.");
            PmCone = c.Bind(p, "HomingCone", 70f, "Bullets only home onto enemies within this angle of their flight.");
            PmRange = c.Bind(p, "HomingRange", 32f, "Bullets only home onto enemies this close.");

            const string f = "WARFRAME - World on Fire";
            WfCost = c.Bind(f, "EnergyPerFireball", 4f, "Energy per fireball.");
            // At the defaults, one fireball per 0.8 s costs 4 / 0.8 = 5 energy per second, which
            // is below the regen of 8.
            WfInterval = c.Bind(f, "SecondsBetweenFireballs", 0.8f, "One fireball per this many seconds while an enemy is near.");
            WfRadius = c.Bind(f, "Radius", 10f, "Enemies this close get fireballs.");
            WfDamage = c.Bind(f, "Damage", 14f, "Damage per fireball blast.");
            WfDamagePerCopy = c.Bind(f, "DamagePerExtraCopy", 0.3f, "Each extra copy adds this share of fireball damage.");
            WfMaxCopies = c.Bind(f, "MaxCopiesCounted", 4, "Copies past this add nothing more.");
            WfBlast = c.Bind(f, "BlastRadius", 1.8f, "Fireball blast radius where it lands.");
            WfFall = c.Bind(f, "FallSeconds", 0.35f, "Time from the fireball appearing to it landing (dodge window).");

            const string es = "WARFRAME - Electric Shield";
            EsCost = c.Bind(es, "EnergyCost", 20f, "Energy per shield.");
            EsCooldown = c.Bind(es, "Cooldown", 3f, "Seconds between shields.");
            EsSeconds = c.Bind(es, "Seconds", 4f, "How long a shield stands.");
            EsHalfHeight = c.Bind(es, "HalfHeight", 1.7f, "Half the shield's height.");
            EsDistance = c.Bind(es, "Distance", 1.8f, "How far in front of you the shield stands.");
            // A multiplier: 1.4 turns a 55-damage bullet into 77.
            EsBonus = c.Bind(es, "BulletDamageMultiplier", 1.4f, "Your bullets passing through the shield deal this much more.");

            const string ss = "WARFRAME - Seeking Shuriken";
            // At 3, one shot in three throws shurikens.
            SsEvery = c.Bind(ss, "EveryNthShot", 3, "Every this many shots throws shurikens.");
            SsCount = c.Bind(ss, "Shurikens", 2, "Shurikens per throw.");
            SsPerCopy = c.Bind(ss, "ShurikensPerExtraCopy", 1, "Extra shurikens per extra copy.");
            SsMaxCount = c.Bind(ss, "MaxShurikens", 4, "Most shurikens per throw.");
            SsDamage = c.Bind(ss, "Damage", 16f, "Damage per shuriken (each also leaves a Bladestorm mark).");
            SsSpeed = c.Bind(ss, "Speed", 30f, "Shuriken speed.");
            SsTurn = c.Bind(ss, "TurnRate", 420f, "Degrees per second a shuriken turns toward its target.");
            SsRange = c.Bind(ss, "Range", 25f, "Shurikens seek enemies this close.");

            const string ad = "WARFRAME - Antimatter Drop";
            AdCooldown = c.Bind(ad, "Cooldown", 4f, "Seconds until the next shot becomes an Antimatter Drop again.");
            // Split across the bullets of a shot: with 3 bullets, each orb carries 45 / 3 = 15.
            AdDamage = c.Bind(ad, "Damage", 45f, "Orb damage (split between the bullets of a multi-bullet shot).");
            AdSpeed = c.Bind(ad, "SpeedFactor", 0.35f, "Orb speed compared to a normal bullet.");
            AdAbsorb = c.Bind(ad, "AbsorbBonus", 0.35f, "Each of your bullets the orb swallows adds this share of its damage.");
            // With AbsorbBonus 0.35, the fifth swallowed bullet reaches the cap (5 × 0.35 = 1.75),
            // so a full orb deals 45 × 2.75 = 123.75.
            AdAbsorbMax = c.Bind(ad, "AbsorbMax", 1.75f, "Most bonus the orb can soak up (1.75 = +175%).");
            AdRadius = c.Bind(ad, "BlastRadius", 3.5f, "Blast radius when it hits.");
            // The enemy hit directly takes the full amount, and others in the blast take the
            // share: 22.5 from a base 45 orb.
            AdSplash = c.Bind(ad, "SplashShare", 0.5f, "Share of the orb's damage dealt to enemies in the blast it didn't hit directly.");

            const string ff = "WARFRAME - Fireball Frenzy";
            FfShare = c.Bind(ff, "BurnShare", 0.35f, "Bullet hits burn for this share of their damage over the burn time.");
            FfSeconds = c.Bind(ff, "BurnSeconds", 3f, "Burn length.");
            FfPerCopy = c.Bind(ff, "BurnPerExtraCopy", 0.5f, "Each extra copy adds this share of burn damage.");
            FfMaxCopies = c.Bind(ff, "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            FfGap = c.Bind(ff, "SecondsBetweenBurns", 0.5f, "At most one new burn per enemy per this many seconds.");

            const string sh = "WARFRAME - Iron Shrapnel";
            ShDamage = c.Bind(sh, "Damage", 30f, "Shrapnel burst damage when Iron Skin breaks or fades.");
            // Burst = 30 + 0.5 × absorbed. Armour that soaked its full 60 bursts for 30 + 30 = 60
            // at the centre and half that, 30, at the edge.
            ShAbsorbed = c.Bind(sh, "AbsorbedShare", 0.5f, "Plus this share of the damage the armour absorbed.");
            ShRadius = c.Bind(sh, "Radius", 7f, "Burst radius (damage falls off to half at the edge).");
            ShLaunch = c.Bind(sh, "Launch", 16f, "Speed enemies are thrown outward.");

            const string cg = "WARFRAME - Chilling Globe";
            CgFreeze = c.Bind(cg, "FreezeSeconds", 1.1f, "Enemies inside the globe freeze solid this long (once per globe).");
            // A share of radius: a 4.5 globe grows to 4.5 × 1.25 = 5.625.
            CgRadius = c.Bind(cg, "RadiusBonus", 0.25f, "Globes grow by this share.");

            const string ft = "WARFRAME - Fatal Teleport";
            FtCost = c.Bind(ft, "EnergyCost", 30f, "Energy per Fatal Teleport.");
            FtCooldown = c.Bind(ft, "Cooldown", 4f, "Seconds between Fatal Teleports.");
            // Multiplies BsDamage, so one strike deals 26 × 1.5 = 39 at the defaults.
            FtDamage = c.Bind(ft, "StrikeDamageMultiplier", 1.5f, "Strike damage compared to Bladestorm.");
            FtRange = c.Bind(ft, "Range", 30f, "Furthest enemy you can reach.");

            const string cb = "WARFRAME - Chromatic Blade";
            // Multiplies EbWaveDamage: 32 × 1.3 = 41.6.
            CbWave = c.Bind(cb, "WaveDamageMultiplier", 1.3f, "Fire wave damage compared to the Exalted Blade wave.");
            CbFireballs = c.Bind(cb, "FireballsPerSwing", 3, "World on Fire fireballs hurled with every swing.");
            // A 41.6 wave hit burns for 0.4 × 41.6 = 16.64 over the 2.5-second burn.
            CbBurnShare = c.Bind(cb, "BurnShare", 0.4f, "Fire wave hits burn for this share of their damage.");
            CbBurnSeconds = c.Bind(cb, "BurnSeconds", 2.5f, "Burn length.");

            const string r = "WARFRAME - Riot Shield";
            // Added to PmSeconds: 3 + 1 = 4 seconds of Peacemaker at the defaults.
            RsExtraSeconds = c.Bind(r, "ExtraPeacemakerSeconds", 1f, "Peacemaker lasts this much longer.");
            RsDistance = c.Bind(r, "Distance", 1.6f, "How far in front of you the carried shield floats.");
        }
    }
}
