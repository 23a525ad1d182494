/*
 * Hooks the game's bullet setup and reload so that the owner's powers act on each spawned bullet
 * and on each finished reload. After the gun applies its stats to a new bullet, the postfix
 * decodes a shot id from the damage multiplier and applies it if one is present, then
 * ArBulletHooks adds one component for each power the owner holds. The reload patch passes whether
 * a reload was in progress from prefix to postfix through Harmony state. Exceptions are caught and
 * logged, so a failing hook does not break the game's own method.
 */
using System;
using HarmonyLib;
using UnboundLib;
using UnityEngine;
using ElnoTix.Util;

namespace ElnoTix.Sections.Arsenal;

[HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
internal static class ArBulletSetupPatch
{
    private static void Postfix(Gun __instance, GameObject obj, float damageM)
    {
        if (obj == null || __instance == null)
            return;
        Player owner = __instance.player;
        if (owner == null)
            return;
        try
        {
            ProjectileHit hit = obj.GetComponent<ProjectileHit>();
            if (hit == null)
                return;
            // A decoded value of zero means no shot, so Apply is skipped, but the power hooks
            // below still attach.
            int shot = ArShots.Decode(damageM);
            if (shot != 0)
                ArShots.Apply(__instance, owner, obj, hit, shot, damageM);
            ArBulletHooks.Attach(__instance, owner, obj, hit);
        }
        catch (Exception ex)
        {
            ArLog.Warn("Bullet setup", ex);
        }
    }
}

[HarmonyPatch(typeof(GunAmmo), "ReloadAmmo")]
internal static class ArReloadPatch
{
    // Captured before the reload runs: only a reload that was actually in
    // progress counts.
    private static void Prefix(Gun ___gun, out bool __state)
    {
        __state = ___gun != null && ___gun.isReloading;
    }

    private static void Postfix(Gun ___gun, bool __state)
    {
        // The postfix also runs when ReloadAmmo is called with no reload in progress; a false
        // __state skips those calls.
        if (!__state || ___gun == null)
            return;
        try
        {
            Player owner = ___gun.player;
            if (owner == null || owner.data == null || !Players.IsLocal(owner.data))
                return; // volleys run for the local player only
            var volley = owner.GetComponent<ArReloadVolley>();
            if (volley != null)
                volley.OnReloaded(___gun);
        }
        catch (Exception ex)
        {
            ArLog.Warn("Reload Volley", ex);
        }
    }
}

// All bullet-scoped components, attached when the gun applies its stats
// to a freshly spawned bullet.
internal static class ArBulletHooks
{
    internal static void Attach(Gun gun, Player owner, GameObject obj, ProjectileHit hit)
    {
        // Storm-Seeker does not add a component of its own here; it only changes the seeker delay
        // and the zap range and count below.
        bool storm = owner.GetComponent<ArStormSeeker>() != null;

        // Seeker Rounds / Storm-Seeker: per-bullet homing.
        if (owner.GetComponent<ArSeeker>() != null)
        {
            // With Storm-Seeker, homing starts at once; otherwise the configured delay applies,
            // floored at zero.
            float delay = storm ? 0f : Mathf.Max(0f, ArCfg.SkDelay.Value);
            var bullet = obj.AddComponent<ArSeekerBullet>();
            bullet.Init(owner, delay, ArPower.SeekTurn(owner));
            ArLog.First("seeker", "Seeker Rounds homing attached to a bullet for the first time.");
        }

        // Static Discharge: per-bullet zaps; Storm-Seeker widens their
        // range and raises their count.
        if (owner.GetComponent<ArStatic>() != null)
        {
            // The multiplier is floored at 1, so Storm-Seeker can only widen the range, never
            // narrow it.
            float range = ArPower.ZapRange(owner) * (storm ? Mathf.Max(1f, ArCfg.SsRangeMult.Value) : 1f);
            // For example, a configured SsZaps of 6 gives 4 zaps with Storm-Seeker, and a bullet
            // without Storm-Seeker always zaps once.
            int zaps = storm ? Mathf.Clamp(ArCfg.SsZaps.Value, 1, 4) : 1;
            var zap = obj.AddComponent<ArStaticBullet>();
            zap.Init(owner, hit, range, ArPower.ZapShare(owner), zaps,
                     Mathf.Max(0.05f, ArCfg.SsZapGap.Value));
        }

        // Point Blank Choke: close-range damage ramp.
        if (owner.GetComponent<ArPointBlank>() != null)
        {
            var pb = obj.AddComponent<ArPointBlankBullet>();
            pb.Init(hit, Mathf.Max(0.5f, ArCfg.PbRange.Value),
                    ArPower.CloseMult(owner), Mathf.Max(0f, ArCfg.PbFar.Value));
            ArLog.First("pointblank", "Point Blank Choke attached to a bullet for the first time.");
        }

        // Splinter / Carom: bounce behaviour.
        bool splinter = owner.GetComponent<ArSplinter>() != null;
        bool carom = owner.GetComponent<ArCarom>() != null;
        // Both powers share one ArBounceBullet, and a power the owner lacks passes 0 as its count.
        if (splinter || carom)
        {
            var bounce = obj.AddComponent<ArBounceBullet>();
            bounce.Init(owner, gun, hit,
                        splinter ? ArPower.Splinters(owner) : 0,
                        carom ? ArPower.CaromRefunds(owner) : 0);
        }
    }
}
