/*
 * Harmony hooks that connect bullets to the Ultrakill features. A high-priority prefix on
 * ProjectileHit.Hit cancels the normal hit and hands the bullet to dash or parry handling. A
 * postfix on RPCA_DoHit passes landed hits to Blood Is Fuel on the client that controls the
 * bullet. A postfix on Gun.ApplyProjectileStats scales new bullets by the owner's Style Meter rank
 * and adds a glow from rank 5 up. Each hook catches and logs its own exceptions and then lets the
 * game's code continue.
 */
using HarmonyLib;
using UnityEngine;
using ElnoTix.Core;

namespace ElnoTix.Sections.Ultrakill
{
    // Parry and dash: a bullet that hits a dashing or parrying enemy is handled here instead of by the original hit.
    [HarmonyPatch(typeof(ProjectileHit), "Hit", new System.Type[] { typeof(HitInfo), typeof(bool) })]
    internal static class UkHitPatch
    {
        // Any early true lets the original hit run. That happens for unstoppable bullets, when no
        // dash or parry state exists, when an earlier prefix already skipped the original, or when
        // the target is missing.
        [HarmonyPriority(Priority.High)]
        private static bool Prefix(ProjectileHit __instance, HitInfo hit, bool __runOriginal, bool ___hasControl)
        {
            if (Unstoppable.Is(__instance)) return true;
            if ((UkDash.Until.Count == 0 && UkFeedbacker.LastBlock.Count == 0) || !__runOriginal || __instance == null || hit == null || hit.transform == null) return true;
            try
            {
                Player hitPlayer = hit.transform.GetComponentInParent<Player>();
                if (hitPlayer == null || hitPlayer.data == null || hitPlayer.data.dead) return true;
                Player own = __instance.ownPlayer;
                if (own != null)
                {
                    // A player's own bullets and a teammate's bullets are never intercepted; a
                    // bullet with no owning player skips this check.
                    if (own == hitPlayer) return true;
                    if (own.teamID == hitPlayer.teamID) return true;
                }
                // Dash is checked before parry, so a player who is both untouchable and parrying
                // lets the bullet pass instead of parrying it.
                if (UkDash.Untouchable(hitPlayer))
                {
                    UkDash.OnPass(hitPlayer, __instance);
                    return false;
                }
                // Unblockable bullets cannot be parried, but a dash still lets them pass.
                if (!__instance.unblockable && UkFeedbacker.Parrying(hitPlayer))
                {
                    UkFeedbacker.OnParry(hitPlayer, __instance, ___hasControl);
                    return false;
                }
                return true;
            }
            catch (System.Exception e)
            {
                UkLog.Warn("Parry or dash hit check", e);
                return true;
            }
        }
    }

    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class UkBulletHitPatch
    {
        private static void Postfix(ProjectileHit __instance, bool ___hasControl, int viewID, bool wasBlocked)
        {
            // Only the client that controls the bullet reports. A viewID of -1 and a blocked hit
            // are both skipped.
            if (!___hasControl || __instance == null || viewID == -1 || wasBlocked)
            {
                return;
            }
            try
            {
                Player thrower = __instance.ownPlayer;
                if (thrower == null || thrower.GetComponent<UkBloodFuel>() == null) return;
                Photon.Pun.PhotonView v = Photon.Pun.PhotonView.Find(viewID);
                Player struck = v != null ? v.GetComponent<Player>() : null;
                // The struck object must be an enemy player who was not blocking.
                if (!UkAim.IsEnemy(thrower, struck) || UkAim.Blocking(struck)) return;
                UkBloodFuel.OnHit(thrower, struck, UkAim.BulletDamage(__instance));
            }
            catch (System.Exception e)
            {
                UkLog.Warn("Blood Is Fuel hit", e);
            }
        }
    }

    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class UkBulletSetupPatch
    {
        /// <summary>
        /// Runs after the game sets the bullet's stats, so the Style multiplier applies on top of
        /// them.
        /// </summary>
        private static void Postfix(Gun __instance, GameObject obj)
        {
            if (obj == null || __instance == null || __instance.player == null) return;
            try
            {
                UkStyle style = __instance.player.GetComponent<UkStyle>();
                if (style == null || style.Rank <= 0) return;
                ProjectileHit hit = obj.GetComponent<ProjectileHit>();
                if (hit != null)
                {
                    // Rank 3 with a bonus setting of 0.1 multiplies the damage by 1.3.
                    hit.damage *= UkStyle.DamageMult(__instance.player);
                }
                if (style.Rank >= 5 && obj.GetComponent<UkStyleBullet>() == null)
                {
                    obj.AddComponent<UkStyleBullet>().Init(UkColors.Red);
                }
                UkLog.Once("style_bullet", string.Format("Style Meter boosted a bullet for the first time (rank {0}).", style.Rank));
            }
            catch (System.Exception e)
            {
                UkLog.Warn("Style Meter bullet", e);
            }
        }
    }
}
