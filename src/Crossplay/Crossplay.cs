/*
 * Reads the tunable numbers for a set of fusion cards from a BepInEx config file and shows them on
 * those cards. CpCfg.Bind registers one config entry per tunable, with one config section per
 * fusion, and stores each entry in a static field. The card classes read those fields' Value when
 * they build their description and stat lines, and the Smartlink card also writes one of them into
 * the gun. Bind must run before any card asks for its text or stats, because every field stays
 * null until then.
 */
using System;
using System.Linq;
using BepInEx.Configuration;
using ElnoTix;
using ElnoTix.Cards;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnityEngine;

namespace ElnoTix.Sections.Crossplay
{
    #region Config

    /// <summary>
    /// Static store with no instance state. Each field is assigned only in Bind and then read
    /// through its Value, so edits to the config file that BepInEx loads reach the cards in this
    /// file.
    /// </summary>
    internal static class CpCfg
    {
        #region Shrine of Penitence

        /// <summary>
        /// The Shrine of Penitence entries go under the section "CROSSPLAY - Shrine of Penitence".
        /// By their descriptions, the shares are fractions of the target's max health: with the
        /// default CutCleave of 0.03, a foe with 200 max health loses 6 extra per cut.
        /// </summary>
        internal static ConfigEntry<int> SpCuts;
        internal static ConfigEntry<float> SpCutDamage;
        internal static ConfigEntry<float> SpCutRange;
        internal static ConfigEntry<float> SpCutSpeed;
        internal static ConfigEntry<float> SpCutFan;
        internal static ConfigEntry<float> SpCutCleave;
        /// <summary>
        /// ShotCleave (0.05) and ShotCleaveMin (5) combine in the description as a share with a
        /// floor: 0.05 of a 60-health foe is 3, so the floor of 5 applies. CleaveGap limits bullet
        /// cleaves to one per foe per 0.3 seconds.
        /// </summary>
        internal static ConfigEntry<float> SpShotSeconds;
        internal static ConfigEntry<float> SpShotCleave;
        internal static ConfigEntry<float> SpShotCleaveMin;
        internal static ConfigEntry<float> SpCleaveGap;

        #endregion

        #region Ashen Bile Flask

        /// <summary>
        /// The Ashen Bile Flask entries. BonusSwigs adds to the Bile Flask and Estus Flask charges,
        /// and MaxSwigs (8) is the ceiling per point, according to their descriptions.
        /// </summary>
        internal static ConfigEntry<int> AfBonusSwigs;
        internal static ConfigEntry<int> AfMaxSwigs;
        internal static ConfigEntry<float> AfHeal;
        /// <summary>
        /// Two separate health thresholds as shares of max health. For a player with 100 max
        /// health, AutoDrinkBelow 0.35 means drinking on its own under 35. StillDrinkBelow 0.85
        /// means drinking under 85 after standing still for StandStillSeconds.
        /// </summary>
        internal static ConfigEntry<float> AfAutoBelow;
        internal static ConfigEntry<float> AfStillBelow;
        internal static ConfigEntry<float> AfStillSeconds;
        internal static ConfigEntry<float> AfGap;
        /// <summary>
        /// FrenzyFireRate is a multiplier, so the default 1.5 means half again as many shots during
        /// the 2.5 seconds of FrenzySeconds.
        /// </summary>
        internal static ConfigEntry<float> AfFireRate;
        internal static ConfigEntry<float> AfFrenzySeconds;

        #endregion

        #region Stormbriar Galera

        /// <summary>
        /// The Stormbriar Galera entries. Going by the descriptions, with the defaults a foe
        /// carrying a full set of 3 thorns takes a bolt of 26 + 3 × 12 = 62 times gun damage. Each
        /// arc to a nearby foe carries ArcShare 0.5 of that, which is 31.
        /// </summary>
        internal static ConfigEntry<int> SgMaxThorns;
        internal static ConfigEntry<float> SgCooldown;
        internal static ConfigEntry<float> SgBoltDamage;
        internal static ConfigEntry<float> SgPerThorn;
        internal static ConfigEntry<float> SgThornDecay;
        internal static ConfigEntry<float> SgSilence;
        internal static ConfigEntry<float> SgArcRange;
        internal static ConfigEntry<float> SgArcShare;

        #endregion

        #region Drill N Slam

        /// <summary>
        /// The key "Cooldown" also appears under the Stormbriar Galera section. The two stay
        /// separate entries because BepInEx identifies an entry by section and key together.
        /// </summary>
        internal static ConfigEntry<float> DsCooldown;
        internal static ConfigEntry<float> DsRamDamage;
        internal static ConfigEntry<float> DsRamLaunch;
        internal static ConfigEntry<float> DsSlamDamage;
        internal static ConfigEntry<float> DsSlamRadius;
        internal static ConfigEntry<float> DsSlamLaunch;
        /// <summary>
        /// The key "Crater" is also used under Devil Warhead. Its description says 0 turns the
        /// crater off.
        /// </summary>
        internal static ConfigEntry<float> DsCrater;
        internal static ConfigEntry<float> DsVolleyDamage;
        internal static ConfigEntry<float> DsVolleySeconds;
        /// <summary>
        /// The only bool tunable in the class. It decides whether the slam refills the magazine.
        /// </summary>
        internal static ConfigEntry<bool> DsRefill;

        #endregion

        #region Devil Warhead

        /// <summary>
        /// The Devil Warhead entries. By the descriptions, each RPG-7 blast throws 4 bomblets, and
        /// each bomblet deals 20 times gun damage.
        /// </summary>
        internal static ConfigEntry<int> DwBomblets;
        internal static ConfigEntry<float> DwBombDamage;
        internal static ConfigEntry<float> DwCrater;
        /// <summary>
        /// A multiplier on RPG-7 reload time while the fusion is owned. With the default 0.7, a
        /// 2-second reload would take 1.4 seconds.
        /// </summary>
        internal static ConfigEntry<float> DwRpgCooldown;
        internal static ConfigEntry<float> DwScatter;

        #endregion

        #region Exalted Excalibur

        /// <summary>
        /// The Exalted Excalibur entries. The beam is 16 long and 1.2 wide, and its description
        /// says the drawn width equals the hit width.
        /// </summary>
        internal static ConfigEntry<float> ExBeamDamage;
        internal static ConfigEntry<float> ExBeamLength;
        internal static ConfigEntry<float> ExBeamWidth;
        internal static ConfigEntry<float> ExBeamLaunch;
        /// <summary>
        /// During ShotSeconds after a heavy swing, waves take both multipliers below. With the
        /// defaults they deal 1.25 times damage and move 1.3 times faster.
        /// </summary>
        internal static ConfigEntry<float> ExShotSeconds;
        internal static ConfigEntry<float> ExShotDamage;
        internal static ConfigEntry<float> ExShotSpeed;

        #endregion

        #region Archwing Dogfight

        /// <summary>
        /// The Archwing Dogfight entries. TracersPerShot and StrafeTracers are ints, so they only
        /// hold whole tracer counts.
        /// </summary>
        internal static ConfigEntry<int> AdTracersPerShot;
        internal static ConfigEntry<int> AdStrafeTracers;
        internal static ConfigEntry<float> AdTracerDamage;
        internal static ConfigEntry<float> AdTracerSpeed;
        internal static ConfigEntry<float> AdStrafeCooldown;
        /// <summary>
        /// By the description, foes farther than 18 are ignored, and the plane then fires along the
        /// player's aim.
        /// </summary>
        internal static ConfigEntry<float> AdRange;

        #endregion

        #region Crescent Moonveil

        /// <summary>
        /// The Crescent Moonveil entries. With Every at 3, the description points at the 3rd, 6th
        /// and 9th shots. Each of the two crescents carries 0.5 of the wave, so the pair together
        /// matches one wave.
        /// </summary>
        internal static ConfigEntry<int> CmEvery;
        internal static ConfigEntry<float> CmWaveMult;
        internal static ConfigEntry<float> CmCrescentShare;
        internal static ConfigEntry<float> CmSpread;

        #endregion

        #region Glintblade Works

        /// <summary>
        /// The Glintblade Works entries. GwRegenMult is bound to the key "TraceSpeed", a name that
        /// differs from the field's.
        /// </summary>
        internal static ConfigEntry<int> GwExtraBlades;
        internal static ConfigEntry<float> GwRegenMult;
        /// <summary>
        /// By the description, each traced sword in the rain deals 0.6 of one blade's damage, and
        /// it only targets a foe within 22.
        /// </summary>
        internal static ConfigEntry<float> GwRainShare;
        internal static ConfigEntry<float> GwRainRange;

        #endregion

        #region Sunlight Ripple

        /// <summary>
        /// The Sunlight Ripple entries. SrCooldown is bound to the key "CooldownPerFoe", and
        /// SrHealShare and SrLift are bound to "RippleHeal" and "RippleLift".
        /// </summary>
        internal static ConfigEntry<float> SrDamageMult;
        internal static ConfigEntry<float> SrCooldown;
        /// <summary>
        /// A share of spear damage: a 40-damage spear heals 0.2 × 40 = 8 with the default.
        /// </summary>
        internal static ConfigEntry<float> SrHealShare;
        internal static ConfigEntry<float> SrVampireMult;
        internal static ConfigEntry<float> SrLift;

        #endregion

        #region Pistols Payday

        /// <summary>
        /// The Pistols Payday entries. Several keys differ from the field names: PpMagnetRange is
        /// "KickRange", PpMagnetTurn is "KickTurn", PpKickShare is "FollowUpShare" and PpKickDelay
        /// is "FollowUpDelay".
        /// </summary>
        internal static ConfigEntry<int> PpExtraCoins;
        internal static ConfigEntry<float> PpMagnetRange;
        /// <summary>
        /// In degrees per second. The default 1080 is three full turns every second.
        /// </summary>
        internal static ConfigEntry<float> PpMagnetTurn;
        internal static ConfigEntry<float> PpKickShare;
        internal static ConfigEntry<float> PpKickDelay;

        #endregion

        #region Orbital Railcannon

        /// <summary>
        /// The Orbital Railcannon entries. OrDelay is bound to the key "LockSeconds", and OrDamage,
        /// OrWidth and OrLaunch are bound to keys that start with "Strike".
        /// </summary>
        internal static ConfigEntry<float> OrDelay;
        internal static ConfigEntry<float> OrDamage;
        internal static ConfigEntry<float> OrWidth;
        internal static ConfigEntry<float> OrLaunch;
        /// <summary>
        /// The card clamps this multiplier to the range 0.3 to 1 before it shows the cooldown cut.
        /// </summary>
        internal static ConfigEntry<float> OrRailCooldown;

        #endregion

        #region Unlimited BFG

        /// <summary>
        /// The Unlimited BFG entries. UbRadius is bound to the key "VoidRadius", and UbFreeze and
        /// UbDamage are bound to "FreezeSeconds" and "VoidDamage".
        /// </summary>
        internal static ConfigEntry<float> UbRadius;
        internal static ConfigEntry<float> UbFreeze;
        internal static ConfigEntry<float> UbDamage;
        /// <summary>
        /// A flat number of seconds, not a multiplier, unlike the cooldown entries of the other
        /// fusions.
        /// </summary>
        internal static ConfigEntry<float> UbCooldownCut;

        #endregion

        #region Vibranium Saw

        /// <summary>
        /// The Vibranium Saw entries. The card clamps VsShotEvery to at least 1 before it shows the
        /// value.
        /// </summary>
        internal static ConfigEntry<int> VsShotEvery;
        internal static ConfigEntry<float> VsSawDamage;
        internal static ConfigEntry<float> VsSawSpeed;
        /// <summary>
        /// VsCooldown is bound to the key "BlockSawCooldown". VsShotDamage and VsShotSpeed are
        /// bound to keys that start with "ShotSaw".
        /// </summary>
        internal static ConfigEntry<float> VsCooldown;
        internal static ConfigEntry<float> VsShotDamage;
        internal static ConfigEntry<float> VsShotSpeed;

        #endregion

        #region Smartlink Seekers

        /// <summary>
        /// The Smartlink Seekers entries. This section's description claims no lock-on delay along
        /// with the turn multiplier.
        /// </summary>
        internal static ConfigEntry<float> SlTurnMult;
        internal static ConfigEntry<float> SlFuseRange;
        internal static ConfigEntry<float> SlFuseShare;
        /// <summary>
        /// The only entry in the class that is a card stat. The Smartlink card clamps it to 0.5 to
        /// 2, both where it writes it into the gun and where it shows it.
        /// </summary>
        internal static ConfigEntry<float> SlDamage;

        #endregion

        /// <summary>
        /// Registers every entry under a section named after its fusion. Each entry gets a key, a
        /// default and a description, and the field keeps the returned entry. Entries are bound one
        /// region at a time; within a region the order sometimes differs from the field order. Keys
        /// may repeat across regions but not within one section.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            // Default 5. Being an int, this entry only holds whole cut counts.
            SpCuts = c.Bind("CROSSPLAY - Shrine of Penitence", "Cuts", 5, "Dismantle cuts loosed by every Mea Culpa swing.");
            SpCutDamage = c.Bind("CROSSPLAY - Shrine of Penitence", "CutDamage", 11f, "Damage of each cut (x gun damage).");
            SpCutRange = c.Bind("CROSSPLAY - Shrine of Penitence", "CutRange", 11f, "How far the cuts fly (they stop at walls).");
            SpCutSpeed = c.Bind("CROSSPLAY - Shrine of Penitence", "CutSpeed", 48f, "Cut speed (units/second).");
            SpCutFan = c.Bind("CROSSPLAY - Shrine of Penitence", "CutFan", 60f, "Total angle of the fan of cuts (degrees).");
            SpCutCleave = c.Bind("CROSSPLAY - Shrine of Penitence", "CutCleave", 0.03f, "Each cut also cleaves this share of the target's max health.");
            SpShotSeconds = c.Bind("CROSSPLAY - Shrine of Penitence", "ShotWindow", 3f, "After a swing, your combo cuts and thrown sword cleave for this long.");
            SpShotCleave = c.Bind("CROSSPLAY - Shrine of Penitence", "ShotCleave", 0.05f, "Share of the target's max health a cleaving hit adds.");
            SpShotCleaveMin = c.Bind("CROSSPLAY - Shrine of Penitence", "ShotCleaveMin", 5f, "Smallest cleave a bullet hit adds.");
            SpCleaveGap = c.Bind("CROSSPLAY - Shrine of Penitence", "CleaveGap", 0.3f, "One bullet cleave per foe per this many seconds (shotguns).");

            // Its description says these swigs come on top of the Bile Flask and Estus Flask
            // charges.
            AfBonusSwigs = c.Bind("CROSSPLAY - Ashen Bile Flask", "BonusSwigs", 1, "Extra swigs per point on top of your Bile Flask and Estus Flask charges.");
            AfMaxSwigs = c.Bind("CROSSPLAY - Ashen Bile Flask", "MaxSwigs", 8, "Most swigs per point.");
            AfHeal = c.Bind("CROSSPLAY - Ashen Bile Flask", "Heal", 0.35f, "Share of max health one swig restores.");
            AfAutoBelow = c.Bind("CROSSPLAY - Ashen Bile Flask", "AutoDrinkBelow", 0.35f, "Under this share of max health you drink on your own.");
            AfStillBelow = c.Bind("CROSSPLAY - Ashen Bile Flask", "StillDrinkBelow", 0.85f, "Standing still on the ground drinks while under this share.");
            AfStillSeconds = c.Bind("CROSSPLAY - Ashen Bile Flask", "StandStillSeconds", 0.35f, "Stand still (no walking, jumping or shooting) this long to drink.");
            AfGap = c.Bind("CROSSPLAY - Ashen Bile Flask", "DrinkGap", 1f, "Seconds between two swigs.");
            AfFireRate = c.Bind("CROSSPLAY - Ashen Bile Flask", "FrenzyFireRate", 1.5f, "Fire rate multiplier during the frenzy after a swig.");
            AfFrenzySeconds = c.Bind("CROSSPLAY - Ashen Bile Flask", "FrenzySeconds", 2.5f, "How long the frenzy after a swig lasts (it also reloads your gun).");

            // In this region and the ones after it, the first entry bound is not always the first
            // field declared.
            SgCooldown = c.Bind("CROSSPLAY - Stormbriar Galera", "Cooldown", 1.6f, "Seconds between two storm bolts.");
            SgBoltDamage = c.Bind("CROSSPLAY - Stormbriar Galera", "BoltDamage", 26f, "Bolt damage with no thorns (x gun damage).");
            SgPerThorn = c.Bind("CROSSPLAY - Stormbriar Galera", "DamagePerThorn", 12f, "Extra bolt damage per storm thorn on the foe (x gun damage).");
            SgMaxThorns = c.Bind("CROSSPLAY - Stormbriar Galera", "MaxThorns", 3, "Storm thorns a foe can carry; a full set also silences.");
            SgThornDecay = c.Bind("CROSSPLAY - Stormbriar Galera", "ThornSeconds", 4f, "Thorns fall off after this long without a hit.");
            SgSilence = c.Bind("CROSSPLAY - Stormbriar Galera", "SilenceSeconds", 0.6f, "Silence when a bolt consumes a full set of thorns.");
            SgArcRange = c.Bind("CROSSPLAY - Stormbriar Galera", "ArcRange", 7f, "The bolt arcs to other foes this close to the target.");
            SgArcShare = c.Bind("CROSSPLAY - Stormbriar Galera", "ArcShare", 0.5f, "Arc damage as a share of the bolt.");

            DsCooldown = c.Bind("CROSSPLAY - Drill N Slam", "Cooldown", 3f, "Seconds between two slams.");
            DsRamDamage = c.Bind("CROSSPLAY - Drill N Slam", "RamDamage", 30f, "Damage to each foe your block dash drills through (x gun damage).");
            DsRamLaunch = c.Bind("CROSSPLAY - Drill N Slam", "RamLaunch", 16f, "Launch speed given to rammed foes.");
            DsSlamDamage = c.Bind("CROSSPLAY - Drill N Slam", "SlamDamage", 45f, "Slam shockwave damage where the dash ends (x gun damage).");
            DsSlamRadius = c.Bind("CROSSPLAY - Drill N Slam", "SlamRadius", 4.2f, "Slam shockwave radius.");
            DsSlamLaunch = c.Bind("CROSSPLAY - Drill N Slam", "SlamLaunch", 22f, "Slam launch speed.");
            DsCrater = c.Bind("CROSSPLAY - Drill N Slam", "Crater", 2.4f, "Crater radius the slam carves (0 = none).");
            // Defaults to true, so the slam refills the magazine unless the config file sets the
            // entry to false.
            DsRefill = c.Bind("CROSSPLAY - Drill N Slam", "RefillAmmo", true, "The slam refills your magazine.");
            DsVolleyDamage = c.Bind("CROSSPLAY - Drill N Slam", "VolleyDamage", 1.3f, "Damage multiplier of the drill volley (your next volley, it also pierces walls).");
            DsVolleySeconds = c.Bind("CROSSPLAY - Drill N Slam", "VolleySeconds", 2.5f, "The drill volley waits this long for you to shoot.");

            DwBomblets = c.Bind("CROSSPLAY - Devil Warhead", "Bomblets", 4, "Bomblets each RPG-7 blast scatters.");
            DwBombDamage = c.Bind("CROSSPLAY - Devil Warhead", "BombDamage", 20f, "Damage of each bomblet blast (x gun damage).");
            DwScatter = c.Bind("CROSSPLAY - Devil Warhead", "ScatterSpeed", 10f, "How hard the bomblets are thrown out.");
            DwCrater = c.Bind("CROSSPLAY - Devil Warhead", "Crater", 0.9f, "Crater radius of each bomblet (0 = none).");
            DwRpgCooldown = c.Bind("CROSSPLAY - Devil Warhead", "RpgCooldownMultiplier", 0.7f, "RPG-7 reload time multiplier while you own the fusion.");

            ExBeamDamage = c.Bind("CROSSPLAY - Exalted Excalibur", "BeamDamage", 30f, "Damage of the golden beam every Exalted swing fires (x gun damage).");
            ExBeamLength = c.Bind("CROSSPLAY - Exalted Excalibur", "BeamLength", 16f, "Beam length (it passes through walls).");
            ExBeamWidth = c.Bind("CROSSPLAY - Exalted Excalibur", "BeamWidth", 1.2f, "Beam width (drawn width = hit width).");
            ExBeamLaunch = c.Bind("CROSSPLAY - Exalted Excalibur", "BeamLaunch", 14f, "Launch speed of the beam hit.");
            ExShotSeconds = c.Bind("CROSSPLAY - Exalted Excalibur", "ShotSeconds", 2.5f, "After a heavy swing your waves are Excalibur waves for this long.");
            ExShotDamage = c.Bind("CROSSPLAY - Exalted Excalibur", "ShotDamage", 1.25f, "Damage multiplier of Excalibur waves.");
            ExShotSpeed = c.Bind("CROSSPLAY - Exalted Excalibur", "ShotSpeed", 1.3f, "Speed multiplier of Excalibur waves.");

            AdTracersPerShot = c.Bind("CROSSPLAY - Archwing Dogfight", "TracersPerShot", 2, "Tracers the escort plane fires with every shot while you fly.");
            AdTracerDamage = c.Bind("CROSSPLAY - Archwing Dogfight", "TracerDamage", 9f, "Damage of each tracer (x gun damage).");
            AdTracerSpeed = c.Bind("CROSSPLAY - Archwing Dogfight", "TracerSpeed", 55f, "Tracer speed.");
            AdStrafeTracers = c.Bind("CROSSPLAY - Archwing Dogfight", "StrafeTracers", 6, "Tracers of the strafing run that opens a flight.");
            AdStrafeCooldown = c.Bind("CROSSPLAY - Archwing Dogfight", "StrafeCooldown", 3f, "Seconds between two strafing runs.");
            AdRange = c.Bind("CROSSPLAY - Archwing Dogfight", "Range", 18f, "The plane only shoots foes this close (else it fires along your aim).");

            CmEvery = c.Bind("CROSSPLAY - Crescent Moonveil", "Every", 3, "Every Nth shot looses the moonlight wave.");
            CmWaveMult = c.Bind("CROSSPLAY - Crescent Moonveil", "WaveMultiplier", 1.3f, "Damage and size of the wave compared with Moonveil's own.");
            CmCrescentShare = c.Bind("CROSSPLAY - Crescent Moonveil", "CrescentShare", 0.5f, "Damage of each of the two crescents as a share of the wave.");
            CmSpread = c.Bind("CROSSPLAY - Crescent Moonveil", "CrescentSpread", 14f, "Angle between the wave and each crescent (degrees).");

            GwRegenMult = c.Bind("CROSSPLAY - Glintblade Works", "TraceSpeed", 2f, "Glintblades form this many times faster.");
            GwExtraBlades = c.Bind("CROSSPLAY - Glintblade Works", "ExtraBlades", 2, "Extra glintblades you can hold.");
            GwRainShare = c.Bind("CROSSPLAY - Glintblade Works", "RainShare", 0.6f, "Each launch also rains one traced sword per blade on the nearest foe, at this share of a blade's damage.");
            GwRainRange = c.Bind("CROSSPLAY - Glintblade Works", "RainRange", 22f, "The sword rain only targets foes this close.");

            SrDamageMult = c.Bind("CROSSPLAY - Sunlight Ripple", "DamageMultiplier", 1.25f, "Sunlight Spear damage multiplier.");
            SrCooldown = c.Bind("CROSSPLAY - Sunlight Ripple", "CooldownPerFoe", 1f, "Seconds between two spears on the same foe.");
            SrHealShare = c.Bind("CROSSPLAY - Sunlight Ripple", "RippleHeal", 0.2f, "You heal this share of each spear's damage.");
            SrVampireMult = c.Bind("CROSSPLAY - Sunlight Ripple", "VampireMultiplier", 2f, "Spear damage against a foe who owns Stone Mask.");
            SrLift = c.Bind("CROSSPLAY - Sunlight Ripple", "RippleLift", 7f, "Upward pop the ripple gives the foe (0 = none).");

            PpMagnetRange = c.Bind("CROSSPLAY - Pistols Payday", "KickRange", 2.6f, "Your bullets this close to one of your coins get kicked into it.");
            PpMagnetTurn = c.Bind("CROSSPLAY - Pistols Payday", "KickTurn", 1080f, "How hard a kicked bullet turns (degrees/second).");
            PpKickShare = c.Bind("CROSSPLAY - Pistols Payday", "FollowUpShare", 0.4f, "Every coin ricochet is kicked again for this share of its damage.");
            PpKickDelay = c.Bind("CROSSPLAY - Pistols Payday", "FollowUpDelay", 0.18f, "Delay of the follow-up kick.");
            PpExtraCoins = c.Bind("CROSSPLAY - Pistols Payday", "ExtraCoins", 1, "Extra coins per toss.");

            OrDelay = c.Bind("CROSSPLAY - Orbital Railcannon", "LockSeconds", 0.9f, "Time between the lock-on and the orbital strike.");
            OrDamage = c.Bind("CROSSPLAY - Orbital Railcannon", "StrikeDamage", 45f, "Orbital rail damage (x gun damage, blockable).");
            OrWidth = c.Bind("CROSSPLAY - Orbital Railcannon", "StrikeWidth", 1.2f, "Width of the orbital rail (drawn width = hit width).");
            OrLaunch = c.Bind("CROSSPLAY - Orbital Railcannon", "StrikeLaunch", 14f, "Launch speed of the strike.");
            OrRailCooldown = c.Bind("CROSSPLAY - Orbital Railcannon", "RailCooldownMultiplier", 0.8f, "Electric Railcannon cooldown multiplier while you own the fusion.");

            // The description gives 2.5 seconds as the floor for the BFG cooldown once this cut
            // applies.
            UbRadius = c.Bind("CROSSPLAY - Unlimited BFG", "VoidRadius", 5.5f, "Radius of the void every BFG burst opens.");
            UbFreeze = c.Bind("CROSSPLAY - Unlimited BFG", "FreezeSeconds", 1f, "Foes caught in the void can't act for this long (input lock).");
            UbDamage = c.Bind("CROSSPLAY - Unlimited BFG", "VoidDamage", 15f, "Extra damage the void deals (x gun damage).");
            UbCooldownCut = c.Bind("CROSSPLAY - Unlimited BFG", "CooldownCut", 1f, "Seconds taken off the BFG cooldown (never below 2.5s).");

            VsSawDamage = c.Bind("CROSSPLAY - Vibranium Saw", "SawDamage", 34f, "Damage of the block saw per hit (x gun damage). It hits twice at most.");
            VsSawSpeed = c.Bind("CROSSPLAY - Vibranium Saw", "SawSpeed", 26f, "Block saw speed.");
            VsCooldown = c.Bind("CROSSPLAY - Vibranium Saw", "BlockSawCooldown", 1.5f, "Seconds between two block saws.");
            VsShotEvery = c.Bind("CROSSPLAY - Vibranium Saw", "ShotEvery", 4, "Every Nth shot also flings a small saw along your aim.");
            VsShotDamage = c.Bind("CROSSPLAY - Vibranium Saw", "ShotSawDamage", 18f, "Damage of the shot saw (x gun damage).");
            VsShotSpeed = c.Bind("CROSSPLAY - Vibranium Saw", "ShotSawSpeed", 30f, "Shot saw speed.");

            SlTurnMult = c.Bind("CROSSPLAY - Smartlink Seekers", "TurnMultiplier", 2.5f, "Seeker Rounds turn this many times harder (and lock on with no delay).");
            SlFuseRange = c.Bind("CROSSPLAY - Smartlink Seekers", "FuseRange", 1.8f, "A seeker passing this close to its target without hitting bursts.");
            SlFuseShare = c.Bind("CROSSPLAY - Smartlink Seekers", "FuseShare", 0.45f, "Near-miss burst damage as a share of the bullet's damage.");
            // The description labels this a card stat, unlike the effect tunables above.
            SlDamage = c.Bind("CROSSPLAY - Smartlink Seekers", "Damage", 1.15f, "Card stat: bullet damage multiplier.");
        }
    }

    #endregion

    #region Cards

    /// <summary>
    /// The card for the Sunlight Ripple fusion. It pairs with CpRippleEffect through the generic
    /// argument and takes its title from CpFusions.Ripple.
    /// </summary>
    public class CpRippleCard : CpCard<CpRippleEffect>
    {
        protected override string Art => "cp_ripple";
        protected override string GetTitle() => CpFusions.Ripple.Title;
        protected override string GetDescription() =>
            "Sunlight spears carry the Ripple: harder, more often, they heal you.";

        /// <summary>
        /// Reads the config values each time it is called. A vampire multiplier of 2 formats with
        /// "0.#" as "x2", and a value of 1.5 formats as "x1.5".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Spear Damage", CpText.Bonus(CpCfg.SrDamageMult.Value)),
            S.Good("Ripple Heal", CpText.Share(CpCfg.SrHealShare.Value)),
            S.Good("Vs Vampires", "x" + CpCfg.SrVampireMult.Value.ToString("0.#")),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    /// <summary>
    /// The card for the Pistols Payday fusion, paired with CpPaydayEffect.
    /// </summary>
    public class CpPaydayCard : CpCard<CpPaydayEffect>
    {
        protected override string Art => "cp_payday";
        protected override string GetTitle() => CpFusions.Payday.Title;
        protected override string GetDescription() =>
            "The Pistols kick your shots into your coins, then kick the ricochet.";

        /// <summary>
        /// Mathf.Max keeps a negative ExtraCoins from showing as "+-1". A configured -1 shows as
        /// "+0".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Coins/Toss", "+" + Mathf.Max(0, CpCfg.PpExtraCoins.Value)),
            S.Good("Kick Range", CpText.Num(CpCfg.PpMagnetRange.Value)),
            S.Good("Follow-up", CpText.Share(CpCfg.PpKickShare.Value)),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    /// <summary>
    /// The card for the Orbital Railcannon fusion, paired with CpOrbitalRailEffect.
    /// </summary>
    public class CpOrbitalRailCard : CpCard<CpOrbitalRailEffect>
    {
        protected override string Art => "cp_orbitalrail";
        protected override string GetTitle() => CpFusions.OrbitalRail.Title;
        protected override string GetDescription() =>
            "Every rail shot paints the foe: an orbital rail drops on the mark.";

        /// <summary>
        /// The cooldown line shows one minus the clamped multiplier. The default 0.8 gives 0.2. A
        /// configured 0.1 is raised to 0.3 and gives 0.7, and anything above 1 gives 0.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Strike Damage", CpText.Num(CpCfg.OrDamage.Value)),
            S.Good("Lock-on", CpText.Sec(CpCfg.OrDelay.Value)),
            S.Good("Rail Cooldown", "-" + CpText.Share(1f - Mathf.Clamp(CpCfg.OrRailCooldown.Value, 0.3f, 1f))),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    /// <summary>
    /// The card for the Unlimited BFG fusion, paired with CpVoidBfgEffect. Its cooldown line shows
    /// UbCooldownCut as seconds, with a leading minus sign.
    /// </summary>
    public class CpVoidBfgCard : CpCard<CpVoidBfgEffect>
    {
        protected override string Art => "cp_voidbfg";
        protected override string GetTitle() => CpFusions.VoidBfg.Title;
        protected override string GetDescription() =>
            "BFG bursts open an Unlimited Void: foes caught inside freeze up.";

        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Void Radius", CpText.Num(CpCfg.UbRadius.Value)),
            S.Good("Freeze", CpText.Sec(CpCfg.UbFreeze.Value)),
            S.Good("BFG Cooldown", "-" + CpText.Sec(CpCfg.UbCooldownCut.Value)),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    /// <summary>
    /// The card for the Vibranium Saw fusion, paired with CpVibSawEffect.
    /// </summary>
    public class CpVibSawCard : CpCard<CpVibSawEffect>
    {
        protected override string Art => "cp_vibsaw";
        protected override string GetTitle() => CpFusions.VibSaw.Title;
        /// <summary>
        /// Mathf.Max turns a ShotEvery of 0 or below into 1 before CpText.Ordinal gets it, so the
        /// text always names a shot of 1 or higher.
        /// </summary>
        protected override string GetDescription() =>
            "Blocked shots and every " + CpText.Ordinal(Mathf.Max(1, CpCfg.VsShotEvery.Value)) + " shot hurl a ricocheting saw.";

        /// <summary>
        /// The "Ricochets" value is the fixed string "3". Unlike the other lines, it is not read
        /// from config.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Saw Damage", CpText.Num(CpCfg.VsSawDamage.Value)),
            S.Good("Shot Saw", CpText.Num(CpCfg.VsShotDamage.Value)),
            S.Good("Ricochets", "3"),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }

    /// <summary>
    /// The card for the Smartlink Seekers fusion, paired with CpSmartlinkEffect. It is the only
    /// card here that overrides Stats.
    /// </summary>
    public class CpSmartlinkCard : CpCard<CpSmartlinkEffect>
    {
        protected override string Art => "cp_smartlink";
        protected override string GetTitle() => CpFusions.Smartlink.Title;
        protected override string GetDescription() =>
            "Seekers lock on at once, turn harder and burst when they'd miss.";

        /// <summary>
        /// Writes the clamped SlDamage into gun.damage. The default 1.15 stays 1.15, a configured 3
        /// becomes 2, and 0.2 becomes 0.5.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.damage = Mathf.Clamp(CpCfg.SlDamage.Value, 0.5f, 2f);
        }

        /// <summary>
        /// Uses the same 0.5 to 2 clamp as Stats, so the damage shown matches the value written
        /// into the gun.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Damage", S.Pct(Mathf.Clamp(CpCfg.SlDamage.Value, 0.5f, 2f))),
            S.Good("Turn Rate", "x" + CpCfg.SlTurnMult.Value.ToString("0.#")),
            S.Good("Near Miss", CpText.Share(CpCfg.SlFuseShare.Value)),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    }

    #endregion
}
