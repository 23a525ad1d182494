/*
 * Holds the tunable numbers of the Arsenal cards as BepInEx config entries and binds all of them
 * from one ConfigFile. Bind has to run before anything reads a .Value, because every field stays
 * null until its group binder assigns it. Each entry sits under its own card section, with the
 * key, default and description given here. The cards read .Value at the moment they use it, and
 * several clamp it there, so the range that takes effect can be narrower than what a user enters.
 */
using BepInEx.Configuration;

namespace ElnoTix.Sections.Arsenal {
/// <summary>
/// All fields are static and are assigned only by the binders below. Nothing here checks ranges, so
/// a negative or zero entry reaches the cards unchanged unless their own code clamps it.
/// </summary>
internal static class ArCfg {
    internal static ConfigEntry<float> HpDamage, HpKnockback, HpSpeed;
    internal static ConfigEntry<float> HtSpeedBonus, HtDamage;
    internal static ConfigEntry<int> DmAmmo; internal static ConfigEntry<float> DmReload;
    internal static ConfigEntry<float> MsDamage, MsDrop, MsKnockback;
    internal static ConfigEntry<float> TcPercent, TcSpeed;
    internal static ConfigEntry<float> AnKnockback, AnDamage, AnSlower;
    internal static ConfigEntry<float> ShSpeedBonus, ShReload, ShMove;
    internal static ConfigEntry<float> PhDamage;
    internal static ConfigEntry<float> BfRegen; internal static ConfigEntry<int> BfAmmo;

    internal static ConfigEntry<float> SkDelay, SkTurn, SkTurnPerCopy, SkRange, SkCone, SkDamage;
    internal static ConfigEntry<int> SkMaxCopies;

    /// <summary>
    /// Copy scaling for these entries is described per extra copy and capped by the
    /// MaxCopiesCounted ints. The binder does not check those caps for zero or negative values.
    /// </summary>
    internal static ConfigEntry<float> StRange, StRangePerCopy, StShare, StSharePerCopy;
    internal static ConfigEntry<int> StMaxCopies;

    internal static ConfigEntry<float> LrDamage, LrDamagePerCopy, LrKnockback;
    internal static ConfigEntry<int> LrMaxCopies, LrMinMag;

    internal static ConfigEntry<int> RvShots, RvShotsPerCopy;
    internal static ConfigEntry<float> RvDamage, RvGap;

    internal static ConfigEntry<float> OsIdle, OsDamage, OsDamagePerCopy, OsSpeed;
    internal static ConfigEntry<int> OsMaxCopies;

    internal static ConfigEntry<float> PbRange, PbClose, PbClosePerCopy, PbFar;
    internal static ConfigEntry<int> PbMaxCopies;

    /// <summary>
    /// Bounce, refund and splinter counts are ints. The totals capped at 4 and 6 in the
    /// descriptions are not enforced by the binder.
    /// </summary>
    internal static ConfigEntry<int> CrBounces, CrRefunds, CrRefundsPerCopy;
    internal static ConfigEntry<int> SpBounces, SpCount, SpCountPerCopy;
    internal static ConfigEntry<float> SpShare, SpRange, SpCone;

    internal static ConfigEntry<float> HsCooldown;
    internal static ConfigEntry<float> SsRangeMult, SsZapGap;
    internal static ConfigEntry<int> SsZaps;

    /// <summary>
    /// Order does not matter for the values, because each binder writes only its own fields and
    /// sections. All three must finish before the first .Value read.
    /// </summary>
    internal static void Bind(ConfigFile c) {
        BindStats(c);
        BindShots(c);
        BindCombos(c);
    }

    private static void BindStats(ConfigFile c) {
        // BepInEx finds a saved entry by its section and key, so renaming either string starts a
        // fresh entry at its default and leaves the user's old value unread. Damage and knockback
        // entries here are multipliers where 1 means unchanged.
        HpDamage = c.Bind("ARSENAL - Hollow Point", "DamageMultiplier", 1.3f, "Gun damage multiplier per copy.");
        HpKnockback = c.Bind("ARSENAL - Hollow Point", "KnockbackMultiplier", 1.5f, "Bullet knockback multiplier per copy.");
        HpSpeed = c.Bind("ARSENAL - Hollow Point", "BulletSpeedMultiplier", 0.85f, "Bullet speed multiplier per copy.");

        // Attack speed bonuses are fractions added on top, so 0.3 means 30% faster. The cooldown
        // and reload entries in this binder are multipliers, where values above 1 mean slower.
        HtSpeedBonus = c.Bind("ARSENAL - Hair Trigger", "AttackSpeedBonus", 0.3f, "Attack speed bonus per copy (0.3 = 30% faster).");
        HtDamage = c.Bind("ARSENAL - Hair Trigger", "DamageMultiplier", 0.9f, "Gun damage multiplier per copy.");

        DmAmmo = c.Bind("ARSENAL - Drum Magazine", "ExtraAmmo", 4, "Magazine size added per copy.");
        DmReload = c.Bind("ARSENAL - Drum Magazine", "ReloadTimeMultiplier", 1.2f, "Reload time multiplier per copy.");

        MsDamage = c.Bind("ARSENAL - Mortar Shells", "DamageMultiplier", 1.5f, "Gun damage multiplier per copy.");
        MsDrop = c.Bind("ARSENAL - Mortar Shells", "BulletDropMultiplier", 2f, "Bullet gravity multiplier per copy (shots arc down hard).");
        MsKnockback = c.Bind("ARSENAL - Mortar Shells", "KnockbackMultiplier", 1.3f, "Bullet knockback multiplier per copy.");

        TcPercent = c.Bind("ARSENAL - Tungsten Core", "MaxHealthDamage", 0.03f, "Each bullet also deals this share of the target's max HP, per copy (0.03 = 3%).");
        TcSpeed = c.Bind("ARSENAL - Tungsten Core", "BulletSpeedMultiplier", 1.15f, "Bullet speed multiplier per copy.");

        AnKnockback = c.Bind("ARSENAL - Anvil Rounds", "KnockbackMultiplier", 2.2f, "Bullet knockback multiplier per copy.");
        AnDamage = c.Bind("ARSENAL - Anvil Rounds", "DamageMultiplier", 1.15f, "Gun damage multiplier per copy.");
        AnSlower = c.Bind("ARSENAL - Anvil Rounds", "AttackCooldownMultiplier", 1.15f, "Attack cooldown multiplier per copy (1.15 = 15% slower).");

        ShSpeedBonus = c.Bind("ARSENAL - Sling Holster", "AttackSpeedBonus", 0.15f, "Attack speed bonus per copy (0.15 = 15% faster).");
        ShReload = c.Bind("ARSENAL - Sling Holster", "ReloadTimeMultiplier", 0.9f, "Reload time multiplier per copy.");
        ShMove = c.Bind("ARSENAL - Sling Holster", "MoveSpeedMultiplier", 1.1f, "Movement speed multiplier per copy.");

        PhDamage = c.Bind("ARSENAL - Phase Rounds", "DamageMultiplier", 0.75f, "Gun damage multiplier (bullets pass through walls). Single copy.");

        // This is a share of the magazine, not a round count: 0.3 with a 10-round magazine comes
        // to 3 rounds each second.
        BfRegen = c.Bind("ARSENAL - Belt Feed", "AmmoRegenPerSecond", 0.3f, "Share of the magazine regained every second while not reloading, per copy (vanilla ammo regen).");
        BfAmmo = c.Bind("ARSENAL - Belt Feed", "ExtraAmmo", 1, "Magazine size added per copy.");
    }

    private static void BindShots(ConfigFile c) {
        SkDelay = c.Bind("ARSENAL - Seeker Rounds", "HomingDelay", 0.3f, "Seconds of straight flight before a bullet starts to steer.");
        SkTurn = c.Bind("ARSENAL - Seeker Rounds", "TurnDegreesPerSecond", 220f, "How hard bullets turn toward their target.");
        SkTurnPerCopy = c.Bind("ARSENAL - Seeker Rounds", "TurnPerExtraCopy", 0.5f, "Each extra copy turns this much harder (0.5 = +50%).");
        SkMaxCopies = c.Bind("ARSENAL - Seeker Rounds", "MaxCopiesCounted", 3, "Copies past this add nothing more.");
        SkRange = c.Bind("ARSENAL - Seeker Rounds", "Range", 30f, "Bullets seek the nearest enemy within this range.");
        SkCone = c.Bind("ARSENAL - Seeker Rounds", "ConeDegrees", 150f, "Only enemies inside this cone ahead of the bullet are sought.");
        SkDamage = c.Bind("ARSENAL - Seeker Rounds", "DamageMultiplier", 0.9f, "Gun damage multiplier per copy.");

        StRange = c.Bind("ARSENAL - Static Rounds", "ZapRange", 2.4f, "A bullet zaps an enemy whose body comes this close (once per bullet).");
        StRangePerCopy = c.Bind("ARSENAL - Static Rounds", "ZapRangePerExtraCopy", 0.4f, "Zap range added per extra copy.");
        StShare = c.Bind("ARSENAL - Static Rounds", "ZapDamageShare", 0.35f, "Zap damage as a share of the bullet's damage.");
        StSharePerCopy = c.Bind("ARSENAL - Static Rounds", "ZapSharePerExtraCopy", 0.15f, "Zap damage share added per extra copy.");
        StMaxCopies = c.Bind("ARSENAL - Static Rounds", "MaxCopiesCounted", 3, "Copies past this add nothing more.");

        LrDamage = c.Bind("ARSENAL - Last Round", "DamageMultiplier", 2f, "Damage multiplier of the last bullet in your magazine.");
        LrDamagePerCopy = c.Bind("ARSENAL - Last Round", "DamagePerExtraCopy", 0.5f, "Damage multiplier added per extra copy.");
        LrMaxCopies = c.Bind("ARSENAL - Last Round", "MaxCopiesCounted", 4, "Copies past this add nothing more.");
        // ArShots applies this as hit.force times Max(0, value). A negative setting therefore
        // removes the last bullet's knockback instead of reversing it, and 1.5 gives one and a
        // half times the normal force.
        LrKnockback = c.Bind("ARSENAL - Last Round", "KnockbackMultiplier", 1.5f, "Knockback multiplier of the last bullet.");
        // ArShots reads this through Mathf.Max(1, value), so 0 or below behaves as 1. A gun whose
        // maxAmmo is under this never gets the Last flag; otherwise the flag is set only when
        // exactly one round remains.
        LrMinMag = c.Bind("ARSENAL - Last Round", "MinMagazine", 2, "Only works with at least this many bullets per magazine (a 1-bullet mag would crit every shot).");

        RvShots = c.Bind("ARSENAL - Reload Volley", "FreeShots", 1, "Free shots fired when a reload finishes.");
        RvShotsPerCopy = c.Bind("ARSENAL - Reload Volley", "FreeShotsPerExtraCopy", 1, "Free shots added per extra copy (total capped at 4).");
        // ArShots multiplies volley damage by Max(0, value). If the owner also has Hot Swap, it is
        // multiplied again by the Last Round multiplier, so with that multiplier at 2 a volley
        // shot's damage is scaled by 0.85 × 2 = 1.7.
        RvDamage = c.Bind("ARSENAL - Reload Volley", "ShotDamageMultiplier", 0.85f, "Damage multiplier of the free shots.");
        // ArReloadVolley raises gaps below 0.02 s to 0.02 s, and the first free shot fires at once
        // with no gap before it.
        RvGap = c.Bind("ARSENAL - Reload Volley", "SecondsBetweenShots", 0.1f, "Gap between free shots.");

        // ArShots floors this at 0.1 s. A gun with no natural shot recorded yet counts as idle,
        // which makes the first trigger pull after the record is cleared an opener.
        OsIdle = c.Bind("ARSENAL - Opening Shot", "IdleSeconds", 1.2f, "Seconds without shooting that make your next shot an opener.");
        OsDamage = c.Bind("ARSENAL - Opening Shot", "DamageMultiplier", 1.6f, "Damage multiplier of an opener.");
        OsDamagePerCopy = c.Bind("ARSENAL - Opening Shot", "DamagePerExtraCopy", 0.3f, "Damage multiplier added per extra copy.");
        OsMaxCopies = c.Bind("ARSENAL - Opening Shot", "MaxCopiesCounted", 4, "Copies past this add nothing more.");
        // Every peer scales the opener's MoveTransform force by its own copy of this value,
        // floored at 0.1. Peers with different settings therefore see the bullet at different
        // speeds.
        OsSpeed = c.Bind("ARSENAL - Opening Shot", "BulletSpeedMultiplier", 1.4f, "Bullet speed multiplier of an opener. Every player should use the same value.");

        PbRange = c.Bind("ARSENAL - Point Blank Choke", "CloseRange", 7f, "Distance a bullet flies before its close-range bonus turns into the far penalty.");
        PbClose = c.Bind("ARSENAL - Point Blank Choke", "CloseDamageMultiplier", 1.5f, "Damage multiplier inside the close range.");
        PbClosePerCopy = c.Bind("ARSENAL - Point Blank Choke", "CloseBonusPerExtraCopy", 0.25f, "Close-range multiplier added per extra copy.");
        PbMaxCopies = c.Bind("ARSENAL - Point Blank Choke", "MaxCopiesCounted", 4, "Copies past this add nothing more.");
        PbFar = c.Bind("ARSENAL - Point Blank Choke", "FarDamageMultiplier", 0.85f, "Damage multiplier past the close range.");

        CrBounces = c.Bind("ARSENAL - Carom Rounds", "Bounces", 1, "Bounces added per copy.");
        CrRefunds = c.Bind("ARSENAL - Carom Rounds", "RefundsPerBullet", 1, "Most bullets one bullet can put back into your magazine by bouncing.");
        CrRefundsPerCopy = c.Bind("ARSENAL - Carom Rounds", "RefundsPerExtraCopy", 1, "Refunds per bullet added per extra copy (total capped at 4).");

        SpBounces = c.Bind("ARSENAL - Splinter Rounds", "Bounces", 1, "Bounces added per copy.");
        SpCount = c.Bind("ARSENAL - Splinter Rounds", "Splinters", 2, "Splinters sprayed by every bounce.");
        SpCountPerCopy = c.Bind("ARSENAL - Splinter Rounds", "SplintersPerExtraCopy", 1, "Splinters added per extra copy (total capped at 6).");
        SpShare = c.Bind("ARSENAL - Splinter Rounds", "SplinterDamageShare", 0.3f, "Splinter damage as a share of the bullet's damage.");
        SpRange = c.Bind("ARSENAL - Splinter Rounds", "SplinterRange", 6f, "How far splinters fly (they stop at walls).");
        SpCone = c.Bind("ARSENAL - Splinter Rounds", "ConeDegrees", 70f, "Splinters fan out over this angle around the bounce direction.");
    }

    private static void BindCombos(ConfigFile c) {
        // ArHotSwap raises values below 0.5 s to 0.5 s. The cooldown starts when a swap is
        // scheduled, not when the reload completes.
        HsCooldown = c.Bind("ARSENAL - Hot Swap", "Cooldown", 4f, "Seconds between instant reloads (firing your last bullet reloads at once).");
        SsRangeMult = c.Bind("ARSENAL - Storm Seeker", "ZapRangeMultiplier", 1.6f, "Static Rounds zap range multiplier.");
        SsZaps = c.Bind("ARSENAL - Storm Seeker", "ZapsPerBullet", 2, "Zaps one bullet can throw.");
        SsZapGap = c.Bind("ARSENAL - Storm Seeker", "SecondsBetweenZaps", 0.25f, "Gap between two zaps of the same bullet.");
    }
}
}
