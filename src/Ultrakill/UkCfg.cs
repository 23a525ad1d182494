/*
 * Holds every tunable number for the ULTRAKILL cards as static BepInEx ConfigEntry handles and
 * registers them all in one pass. Bind takes the plugin's ConfigFile and assigns each field with a
 * section per card, a key, a default and the text shown beside that key in the config file. Every
 * field stays null until Bind has run, so it must be called before any card code reads a Value.
 * Keys already saved in the file keep their saved values; only missing keys start from the
 * defaults given here.
 */
using System;
using BepInEx;
using BepInEx.Configuration;

namespace ElnoTix.Sections.Ultrakill
{
    // Normal BepInEx config, sections "ULTRAKILL - <card>".
    internal static class UkCfg
    {
        /// <summary>
        /// Each field's prefix matches the section it is bound under in Bind, and each generic type
        /// must match the type of the default passed to c.Bind, which is why floats, ints and bools
        /// are declared on separate lines.
        /// </summary>
        internal static ConfigEntry<float> CoinCooldown, CoinLife, CoinGravity, CoinUp, CoinForward, CoinRadius,
            CoinArm, CoinMult, CoinChain, CoinRange;
        /// <summary>
        /// No AcceptableValue range is attached to any entry in this class, so zero or negative
        /// counts saved in the file reach the card code unchanged.
        /// </summary>
        internal static ConfigEntry<int> CoinPerCopy, CoinMax;
        internal static ConfigEntry<bool> CoinSight;
        internal static ConfigEntry<float> FbWindow, FbMult, FbMin, FbSpeed, FbHeal, FbTurn;
        internal static ConfigEntry<float> KbCooldown, KbDamage, KbRadius, KbReach, KbLaunch;
        internal static ConfigEntry<bool> KbClear;
        internal static ConfigEntry<float> WhCooldown, WhRange, WhSpeed, WhDamage, WhPullSpeed, WhPullTime,
            WhSelfSpeed, WhSelfTime;
        internal static ConfigEntry<float> RcCooldown, RcDamage, RcWidth, RcLength, RcLaunch, RcCdPerCopy, RcDmgPerCopy;
        internal static ConfigEntry<int> RcMaxCopies;
        internal static ConfigEntry<float> CeCooldown, CeFuse, CeSpeed, CeGravity, CeDamage, CeRadius, CeEdge,
            CeLaunch, CeShotMult, CeShotRadius, CeSelfLaunch, CeReload, CeDmgPerCopy;
        internal static ConfigEntry<int> CeMaxCopies;
        /// <summary>
        /// Like every other entry, the charge count has no lower bound here, so a 0 written in the
        /// file is accepted as it is.
        /// </summary>
        internal static ConfigEntry<int> SdCharges;
        internal static ConfigEntry<float> SdRegen, SdDistance, SdSpeed, SdIFrames;
        internal static ConfigEntry<float> BfClose, BfFar, BfRange, BfPerCopy;
        internal static ConfigEntry<int> BfMaxCopies;
        internal static ConfigEntry<float> StPerRank, StBonus, StDecay, StGrace, StHitPenalty;
        internal static ConfigEntry<float> RiMult, RiDelay;
        internal static ConfigEntry<int> RiCoins;
        internal static ConfigEntry<float> FdDamage, FdLife;

        /// <summary>
        /// Each c.Bind call registers the key and returns the live entry in one step, so every
        /// field declared above must be assigned in this method or it stays null for the rest of
        /// the session.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            // A section string and a key string together identify a setting in the saved file;
            // renaming either makes BepInEx treat it as a new setting at its default, and the
            // player's earlier value under the old name is no longer read.
            const string coin = "ULTRAKILL - Marksman Coin";
            // Description texts are only written into the config file next to each key; editing
            // them changes no behaviour.
            CoinCooldown = c.Bind(coin, "Cooldown", 2.5f, "Seconds between coin tosses. The first shot after it recharges flips the coins.");
            CoinPerCopy = c.Bind(coin, "CoinsPerExtraCopy", 1, "Extra coins per toss for each extra copy.");
            CoinMax = c.Bind(coin, "MaxCoinsPerToss", 3, "Most coins one toss can flip.");
            CoinLife = c.Bind(coin, "CoinSeconds", 2.6f, "How long a coin stays in the air before it is gone.");
            CoinGravity = c.Bind(coin, "CoinGravity", 24f, "How fast coins fall (units per second squared).");
            CoinUp = c.Bind(coin, "TossUpSpeed", 15f, "Upward speed of a tossed coin.");
            CoinForward = c.Bind(coin, "TossForwardSpeed", 5f, "Speed of a tossed coin along your aim.");
            CoinRadius = c.Bind(coin, "HitRadius", 1.4f, "Your bullet ricochets if it passes this close to a coin.");
            CoinArm = c.Bind(coin, "ArmSeconds", 0.12f, "A coin can't be hit for this long after the toss (so the tossing shot doesn't hit it).");
            CoinMult = c.Bind(coin, "RicochetDamageMultiplier", 1.6f, "Ricochet damage = the bullet's damage times this.");
            CoinChain = c.Bind(coin, "ChainMultiplier", 1.35f, "Each further coin the ricochet passes through multiplies the damage by this.");
            CoinRange = c.Bind(coin, "RicochetRange", 40f, "A ricochet seeks coins and foes within this range.");
            CoinSight = c.Bind(coin, "NeedsLineOfSight", true, "Ricochets need a clear line (no walls) to the next coin or foe.");

            // The parry settings are plain floats with no clamping here, so a ParrySeconds or
            // ParryHeal of 0 in the file is passed through unchanged.
            const string fb = "ULTRAKILL - Feedbacker";
            FbWindow = c.Bind(fb, "ParrySeconds", 0.4f, "Seconds after a block during which enemy bullets that hit you are parried.");
            FbMult = c.Bind(fb, "ParryDamageMultiplier", 1.75f, "A parried bullet flies back with its damage times this.");
            FbMin = c.Bind(fb, "MinParryDamage", 25f, "A parried bullet deals at least this much.");
            FbSpeed = c.Bind(fb, "ParrySpeed", 75f, "Speed of a parried bullet.");
            FbHeal = c.Bind(fb, "ParryHeal", 20f, "Health every parry restores.");
            FbTurn = c.Bind(fb, "ParryHomingDegreesPerSecond", 360f, "How hard a parried bullet turns toward the shooter.");

            const string kb = "ULTRAKILL - Knuckleblaster";
            KbCooldown = c.Bind(kb, "Cooldown", 1.5f, "Minimum seconds between blast punches (every block punches once this is up).");
            KbDamage = c.Bind(kb, "Damage", 38f, "Blast damage, times your gun damage multiplier.");
            KbRadius = c.Bind(kb, "Radius", 3.4f, "Blast radius around the fist.");
            KbReach = c.Bind(kb, "Reach", 1.5f, "How far in front of you (along your aim) the fist lands.");
            KbLaunch = c.Bind(kb, "LaunchSpeed", 42f, "Speed foes in the blast are thrown at.");
            KbClear = c.Bind(kb, "ClearBullets", true, "The blast erases enemy bullets inside it.");

            const string wh = "ULTRAKILL - Whiplash";
            WhCooldown = c.Bind(wh, "Cooldown", 2.5f, "Seconds between hooks.");
            WhRange = c.Bind(wh, "Range", 22f, "How far the hook flies.");
            WhSpeed = c.Bind(wh, "HookSpeed", 90f, "Hook flight speed.");
            WhDamage = c.Bind(wh, "Damage", 12f, "Damage to a hooked foe, times your gun damage multiplier.");
            WhPullSpeed = c.Bind(wh, "PullSpeed", 55f, "Speed a hooked foe is dragged toward you.");
            WhPullTime = c.Bind(wh, "PullSeconds", 0.45f, "Longest a hooked foe is dragged.");
            WhSelfSpeed = c.Bind(wh, "SelfPullSpeed", 50f, "Speed you are pulled toward a hooked wall.");
            WhSelfTime = c.Bind(wh, "SelfPullSeconds", 0.6f, "Longest you are pulled toward a hooked wall.");

            const string rc = "ULTRAKILL - Electric Railcannon";
            RcCooldown = c.Bind(rc, "Cooldown", 5f, "Seconds between rails. The first shot after it recharges fires one.");
            RcDamage = c.Bind(rc, "Damage", 62f, "Rail damage to every foe it pierces, times your gun damage multiplier.");
            RcWidth = c.Bind(rc, "Width", 0.7f, "Rail thickness (drawn core and hit width alike).");
            RcLength = c.Bind(rc, "Length", 60f, "Rail length. It goes through walls.");
            RcLaunch = c.Bind(rc, "LaunchSpeed", 14f, "Speed a pierced foe is pushed along the rail.");
            RcCdPerCopy = c.Bind(rc, "CooldownMultiplierPerExtraCopy", 0.8f, "Each extra copy multiplies the cooldown by this.");
            RcDmgPerCopy = c.Bind(rc, "DamagePerExtraCopy", 0.2f, "Each extra copy adds this share of rail damage.");
            // UkStack.Copies clamps a held-card count to between 1 and Mathf.Max(1, cap), so if
            // one of these MaxCopiesCounted values is passed to it as the cap, a saved cap of 0 or
            // below acts as 1 and a cap of 3 stops counting at the third copy.
            RcMaxCopies = c.Bind(rc, "MaxCopiesCounted", 3, "Copies past this add nothing more.");

            const string ce = "ULTRAKILL - Core Eject";
            CeCooldown = c.Bind(ce, "Cooldown", 1.2f, "Minimum seconds between ejected cores.");
            CeFuse = c.Bind(ce, "FuseSeconds", 1.1f, "A core explodes this long after it leaves the gun (or when it touches a foe).");
            CeSpeed = c.Bind(ce, "ThrowSpeed", 24f, "Launch speed of the core along your aim.");
            CeGravity = c.Bind(ce, "Gravity", 30f, "How fast the core falls.");
            CeDamage = c.Bind(ce, "Damage", 45f, "Blast damage at the centre, times your gun damage multiplier.");
            CeRadius = c.Bind(ce, "Radius", 4.2f, "Blast radius.");
            CeEdge = c.Bind(ce, "EdgeFraction", 0.45f, "Share of damage and launch left at the edge of the blast.");
            CeLaunch = c.Bind(ce, "LaunchSpeed", 34f, "Speed foes are thrown out of the blast (centre).");
            CeShotMult = c.Bind(ce, "ShotDamageMultiplier", 1.5f, "Shooting the core detonates it with this much more damage.");
            CeShotRadius = c.Bind(ce, "ShotRadiusMultiplier", 1.35f, "Shooting the core detonates it with this much more radius.");
            // The description documents 0 as off, but Bind adds no bound, so a negative value is
            // stored exactly as written.
            CeSelfLaunch = c.Bind(ce, "SelfLaunchSpeed", 26f, "Core boost: you are thrown this fast by your own blast (no self damage). 0 = off.");
            CeReload = c.Bind(ce, "ReloadTimeMultiplier", 0.8f, "Reload time multiplier (card stat).");
            CeDmgPerCopy = c.Bind(ce, "DamagePerExtraCopy", 0.3f, "Each extra copy adds this share of blast damage.");
            CeMaxCopies = c.Bind(ce, "MaxCopiesCounted", 3, "Copies past this add nothing more.");

            const string sd = "ULTRAKILL - Stamina Dash";
            SdCharges = c.Bind(sd, "Charges", 2, "Dash charges (stamina bars).");
            SdRegen = c.Bind(sd, "SecondsPerCharge", 1.6f, "Seconds to refill one charge.");
            SdDistance = c.Bind(sd, "Distance", 7.5f, "Dash length.");
            SdSpeed = c.Bind(sd, "Speed", 60f, "Dash speed.");
            SdIFrames = c.Bind(sd, "UntouchableSeconds", 0.3f, "Enemy bullets pass through you for this long from the start of a dash.");

            const string bf = "ULTRAKILL - Blood Is Fuel";
            // The close and far shares are separate keys with no ordering enforced between them,
            // so the far share may be set higher than the close one.
            BfClose = c.Bind(bf, "CloseHealFraction", 0.3f, "Share of bullet damage healed when the foe is within CloseRange.");
            BfFar = c.Bind(bf, "FarHealFraction", 0.08f, "Share of bullet damage healed from farther away.");
            BfRange = c.Bind(bf, "CloseRange", 8f, "Distance that counts as up close.");
            BfPerCopy = c.Bind(bf, "HealPerExtraCopy", 0.5f, "Each extra copy adds this share of the heal (0.5 = +50%).");
            BfMaxCopies = c.Bind(bf, "MaxCopiesCounted", 3, "Copies past this add nothing more.");

            const string st = "ULTRAKILL - Style Meter";
            // UkSprites.Rank clamps its index to 1 through 7, matching the seven rank letters
            // listed in this description.
            StPerRank = c.Bind(st, "StylePerRank", 40f, "Damage you must deal to climb one rank (D, C, B, A, S, SS, SSS).");
            StBonus = c.Bind(st, "DamagePerRank", 0.06f, "Bullet damage bonus per rank (0.06 = +6%).");
            StDecay = c.Bind(st, "DecayPerSecond", 14f, "Style lost per second once you stop dealing damage.");
            StGrace = c.Bind(st, "GraceSeconds", 1.5f, "Seconds after your last hit before style starts to drain.");
            StHitPenalty = c.Bind(st, "HitPenalty", 1.5f, "Style lost per point of damage you take.");

            const string ri = "ULTRAKILL - Ricoshot";
            // The Ricoshot section has its own ExtraCoinsPerToss key, separate from the coin
            // counts in the Marksman Coin section, so both exist side by side in the file.
            RiMult = c.Bind(ri, "DamagePerCoin", 1.5f, "Rail damage multiplier for every coin the rail ricochets off.");
            RiCoins = c.Bind(ri, "ExtraCoinsPerToss", 1, "Extra coins per toss.");
            RiDelay = c.Bind(ri, "RailDelaySeconds", 0.3f, "The rail fires this long after its shot, so coins that shot flipped are armed. It snaps to your nearest coin when it doesn't cross one.");

            // The section title is a literal string and is not derived from any card name, so the
            // file keeps this name even if the card's title is changed elsewhere.
            const string fd = "ULTRAKILL - Fistful of Dollar";
            FdDamage = c.Bind(fd, "PunchDamage", 45f, "Ricochet damage of a punched coin, times your gun damage multiplier.");
            FdLife = c.Bind(fd, "FlippedCoinSeconds", 3.2f, "How long a coin flipped by a block (with no coin out) stays up.");
        }
    }
}
