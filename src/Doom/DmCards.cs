/*
 * Patches the game's projectile and health code with Harmony so the Doom cards can react to hits.
 * A postfix on the networked hit routes enemy hits to the shooter's meat hook, flame belch and
 * blood punch effects. A high-priority prefix on Hit lets enemy bullets pass through a player
 * marked as evading. Another prefix scales incoming damage down for berserk players. Each patch
 * returns early on cheap checks, and each catches and logs its own exceptions so a failure never
 * aborts the game's method.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using ElnoTix.Cards;
using ElnoTix.Core;

namespace ElnoTix.Sections.Doom
{
    // ------------------------------------------------------------------
    // Bullet-hit patch: meat hook, flame belch and blood punch.
    // ------------------------------------------------------------------
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class DmBulletHitPatch
    {
        /// <summary>
        /// Runs after the game's hit RPC. The injected `___hasControl` limits the work to the
        /// client in control of the bullet, and blocked hits are skipped.
        /// </summary>
        private static void Postfix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint,
            Vector2 vel, int viewID, bool wasBlocked)
        {
            if (__instance == null || !___hasControl || wasBlocked)
                return;
            try
            {
                Player sh = __instance.ownPlayer;
                if (sh == null || sh.data == null)
                    return;
                DmShotMark mark = __instance.GetComponent<DmShotMark>();
                // Common case: no card this bullet cares about.
                if (mark == null
                    && sh.GetComponent<DmMeatHookEffect>() == null
                    && sh.GetComponent<DmFlameBelchEffect>() == null
                    && sh.GetComponent<DmBloodPunchEffect>() == null)
                    return;

                Player hitP = null;
                // A viewID of -1 leaves hitP null. A found view that is not a Player, or a Player
                // who is not an enemy of the shooter, is treated the same way.
                if (viewID != -1)
                {
                    PhotonView v = PhotonView.Find(viewID);
                    hitP = v != null ? v.GetComponent<Player>() : null;
                    if (hitP != null && !DmAim.IsEnemy(sh, hitP))
                        hitP = null;
                }

                // The blood shockwave fires before the null-player check, so a blood-marked bullet
                // erupts on walls and ground too, not only on enemies.
                if (mark != null && mark.IsBlood)
                    DmBloodPunchEffect.Shockwave(sh, hitPoint, vel);
                if (hitP == null)
                    return;

                DmMeatHookEffect mh = sh.GetComponent<DmMeatHookEffect>();
                if (mh != null) mh.OnHit(hitP);
                DmFlameBelchEffect fb = sh.GetComponent<DmFlameBelchEffect>();
                if (fb != null) fb.OnHit(hitP);
                DmBloodPunchEffect bp = sh.GetComponent<DmBloodPunchEffect>();
                // Blood-marked bullets are excluded here, so a blood punch's own shockwave shot
                // does not feed OnHit again.
                if (bp != null && (mark == null || !mark.IsBlood))
                    bp.OnHit();
            }
            catch (Exception e) { DmLog.Warn("Bullet hit", e); }
        }
    }

    // Returning false skips the original Hit() body, so a dashing player
    // dodges enemy bullets.
    [HarmonyPatch(typeof(ProjectileHit), "Hit", new Type[] { typeof(HitInfo), typeof(bool) })]
    internal static class DmEvadePatch
    {
        [HarmonyPriority(Priority.High)]
        private static bool Prefix(ProjectileHit __instance, HitInfo hit, bool forceCall, bool __runOriginal)
        {
            // Bullets marked as unstoppable are never evaded.
            if (Core.Unstoppable.Is(__instance)) return true;
            if (!__runOriginal || !DmState.AnyEvade || __instance == null || hit == null || hit.transform == null)
                return true;
            try
            {
                Player target = hit.transform.GetComponentInParent<Player>();
                if (target == null || !DmState.Evading(target))
                    return true;
                if (!DmAim.IsEnemy(__instance.ownPlayer, target))
                    return true;
                // Only forced hits or the owning client evaluate it; each
                // bullet flashes once.
                if (!(forceCall || (__instance.view != null && __instance.view.IsMine)))
                    return true;
                // Keyed by the bullet's instance ID, so a bullet that calls Hit more than once
                // flashes only the first time but is still skipped each time.
                int id = __instance.gameObject.GetInstanceID();
                if (!Flashed.ContainsKey(id))
                {
                    // The table is cleared rather than pruned. With Count > 32 checked before the
                    // insert, it grows to 33 entries, and the next new bullet empties it and
                    // starts again at 1.
                    if (Flashed.Count > 32) Flashed.Clear();
                    Flashed[id] = Time.time;
                    Fx.Flash(hit.point, 1.1f, DmColors.A(DmColors.ArgentPale, 0.6f), 0.12f);
                    DmLog.Once("evade", "Slayer Dash: an enemy bullet passed through a dashing player.");
                }
                return false;
            }
            catch (Exception e) { DmLog.Warn("Evade", e); return true; }
        }

        private static readonly Dictionary<int, float> Flashed = new Dictionary<int, float>();
    }

    // Damage a berserk player takes from others is scaled down before the
    // original method runs.
    [HarmonyPatch(typeof(HealthHandler), "CallTakeDamage")]
    internal static class DmBerserkArmorPatch
    {
        /// <summary>
        /// Scales the damage vector in place before the game applies it, so everything downstream
        /// sees the reduced hit.
        /// </summary>
        private static void Prefix(ref Vector2 damage, Player damagingPlayer, CharacterData ___data)
        {
            // The AnyBerserk check comes first, so the common case costs no player lookup.
            if (!DmState.AnyBerserk || ___data == null || damage == Vector2.zero)
                return;
            try
            {
                Player owner = ___data.player;
                // Self-inflicted damage (owner equals damagingPlayer) is not reduced.
                if (owner == null || owner == damagingPlayer || !DmState.Berserk(owner))
                    return;
                // Clamp01 keeps the factor in 0..1, so armour can only reduce damage:
                // BsDamageTaken 0.6 turns (50, 0) into (30, 0), and a config of 1.4 leaves the hit
                // unchanged.
                damage = damage * Mathf.Clamp01(DmCfg.BsDamageTaken.Value);
                DmLog.Once("berserkarmor", "Berserk reduced a hit for the first time.");
            }
            catch (Exception e) { DmLog.Warn("Berserk armour", e); }
        }
    }
}
