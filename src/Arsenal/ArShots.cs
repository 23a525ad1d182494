using System.Collections.Generic;
using UnityEngine;
using HarmonyLib;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Arsenal {
// Encodes shot flags into gun.Attack's damageM, tiny offsets the weapon's own
// damage multipliers (stats, Inky Well) never produce. Rounds to the same int on
// every peer; unknown values decode to 0.
internal static class ArShots {
    /// <summary>
    /// Bit flags; values 1 to 7 cover every mix of the three.
    /// </summary>
    internal const int Last = 1;    // Last Round
    internal const int Opener = 2;  // Opening Shot
    internal const int Volley = 4;  // Reload Volley (dispatched from ArReloadVolley)
    private const float Base = 1.00683594f;
    private const float Step = 1.5258789e-05f;

    /// <summary>
    /// Example: Last|Opener = 3 encodes as Base + 3 × Step. Flags outside 0 to 7 are clamped.
    /// </summary>
    internal static float Encode(int flags) {
        return Base + Mathf.Clamp(flags, 0, 7) * Step;
    }

    internal static int Decode(float damageM) {
        // The upper bound sits just above Base + 7 × Step.
        if (damageM < Base || damageM > 1.006958f) return 0;
        int f = Mathf.RoundToInt((damageM - Base) / Step);
        if (f <= 0 || f > 7) return 0;
        // Only an exact match with the encoded float counts, so a nearby multiplier decodes to 0.
        return Encode(f) != damageM ? 0 : f;   // ordinary multipliers can't imitate this
    }

    // ---- owner side --------------------------------------------------------

    internal static int Compute(Gun gun, Player p) {
        int f = 0;
        if (p.GetComponent<ArLastRound>() != null && IsLastBullet(gun)) f |= Last;
        if (p.GetComponent<ArOpening>() != null && Idle(gun)) f |= Opener;
        return f;
    }

    private static bool IsLastBullet(Gun gun) {
        GunAmmo ga = ArAmmo.Of(gun);
        if (ga == null || ga.maxAmmo < Mathf.Max(1, ArCfg.LrMinMag.Value)) return false;
        // Checks the count before this shot fires, so 1 means this is the last bullet.
        return ArAmmo.Current(ga) == 1;
    }

    private static bool Idle(Gun gun) {
        float t;
        // A gun that has never fired counts as idle, so its first shot is an opener.
        return !LastNatural.TryGetValue(gun.GetInstanceID(), out t)
            || Time.time - t >= Mathf.Max(0.1f, ArCfg.OsIdle.Value);
    }

    internal static void Fired(Gun gun, Player p, int flags) {
        // Every natural shot is recorded, flagged or not, so firing keeps the idle timer from
        // running out.
        LastNatural[gun.GetInstanceID()] = Time.time;
        if ((flags & Opener) != 0) ArLog.First("opener", "Opening Shot fired its first opener.");
        if ((flags & Last) == 0) return;
        ArLog.First("lastround", "Last Round fired its first empowered last bullet.");
        ArHotSwap h = p.GetComponent<ArHotSwap>();
        if (h != null) h.OnLastBullet(gun);
    }

    // ---- every peer --------------------------------------------------------

    internal static void Apply(Gun gun, Player owner, GameObject obj, ProjectileHit hit, int flags, float damageM) {
        float m = 1f;
        if ((flags & Last) != 0) { m *= ArPower.LastRoundMult(owner); hit.force *= Mathf.Max(0f, ArCfg.LrKnockback.Value); }
        if ((flags & Opener) != 0) {
            m *= ArPower.OpenerMult(owner);
            MoveTransform mt = obj.GetComponent<MoveTransform>();
            if (mt != null) mt.localForce *= Mathf.Max(0.1f, ArCfg.OsSpeed.Value);
        }
        if ((flags & Volley) != 0) {
            m *= Mathf.Max(0f, ArCfg.RvDamage.Value);
            // With Hot Swap, volley shots also get the Last Round multiplier.
            if (owner.GetComponent<ArHotSwap>() != null) m *= ArPower.LastRoundMult(owner);
        }
        // Round-trip guard: never move a hit the weapon didn't ask for.
        hit.damage *= m / damageM;
        // Exactly one glow per bullet; Last wins over Opener.
        if ((flags & Last) != 0) ArBulletGlow.Attach(obj, ArColors.Ember, 1.25f, 0.035f);
        else if ((flags & Opener) != 0) ArBulletGlow.Attach(obj, ArColors.Hot, 1.05f, 0.05f);
        else ArBulletGlow.Attach(obj, ArColors.Brass, 0.85f, 0.07f);
        PlaySound(gun, flags);
    }

    private static void PlaySound(Gun gun, int flags) {
        int id = gun.GetInstanceID();
        float t;
        // For each gun, at most one sound and flash every 0.06 s, so burst rounds don't stack
        // effects.
        if (LastSound.TryGetValue(id, out t) && Time.time - t < 0.06f) return;
        LastSound[id] = Time.time;
        Vector2 p = gun.transform.position;
        if ((flags & Last) != 0) {
            Sfx.Play("ar_lastround", 0.8f, Random.Range(0.95f, 1.05f));
            Fx.Flash(p, 2.2f, ArColors.A(ArColors.Ember, 0.9f), 0.16f);
            Fx.Shake(Vector2.up * 0.6f);
        } else if ((flags & Opener) != 0) {
            Sfx.Play("ar_opener", 0.7f, Random.Range(0.95f, 1.08f));
            Fx.Flash(p, 1.6f, ArColors.A(ArColors.Hot, 0.85f), 0.14f);
        } else {
            Sfx.Play("ar_volley", 0.6f, Random.Range(0.95f, 1.1f));
            Fx.Ring(p, 0.3f, 1.6f, ArColors.A(ArColors.Brass, 0.9f), 0.2f);
        }
    }

    private static readonly Dictionary<int, float> LastNatural = new Dictionary<int, float>();
    private static readonly Dictionary<int, float> LastSound = new Dictionary<int, float>();

    /// <summary>
    /// Instance ids are used as keys, so clearing these drops entries for guns that are gone.
    /// </summary>
    internal static void ClearAll() {
        LastNatural.Clear();
        LastSound.Clear();
    }
}

// Reads the flags off our own trigger pulls. Skipped when something else (a Reload
// Volley shot) forced the attack, and never on remote guns.
[HarmonyPatch(typeof(Gun), "Attack")]
internal static class ArGunAttackPatch {
    /// <summary>
    /// Low priority lets other prefixes set damageM first; the damageM != 1f check below then leaves their
    /// value alone.
    /// </summary>
    [HarmonyPriority(Priority.Low)]
    private static void Prefix(Gun __instance, bool forceAttack, ref float damageM, out int __state) {
        __state = -1;   // -1 not local, 0 not a shot, >0 flags
        if (forceAttack || __instance == null) return;
        try {
            Player p = __instance.player;
            if (p == null || p.data == null || !Players.IsLocal(p.data)) return;
            // Only shots that will actually fire get flags, so the ammo and idle checks match the
            // shot.
            if (__instance.isReloading || !__instance.IsReady(0f)) return;
            if (p.GetComponent<ArLastRound>() == null && p.GetComponent<ArOpening>() == null) return;
            // 0 still lets Postfix record the shot time without adding any flags.
            __state = 0;
            if (damageM != 1f) return;   // something else rode the multiplier already
            int flags = ArShots.Compute(__instance, p);
            if (flags == 0) return;
            damageM = ArShots.Encode(flags);
            __state = flags;
        } catch (System.Exception e) { ArLog.Warn("Shot flags", e); }
    }

    /// <summary>
    /// Runs only when Attack returned true, so a failed trigger pull never counts as a shot.
    /// </summary>
    private static void Postfix(Gun __instance, bool __result, int __state) {
        if (__state < 0 || !__result || __instance == null) return;
        try {
            ArShots.Fired(__instance, __instance.player, __state);
        } catch (System.Exception e) { ArLog.Warn("Shot fired", e); }
    }
}
}
