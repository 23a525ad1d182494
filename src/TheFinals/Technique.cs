/*
 * Marks projectiles for THE FINALS effects when a gun sets them up, and triggers those effects
 * when a marked projectile hits. The setup patch runs after Gun.ApplyProjectileStats. It rolls
 * TfRoll on the shot's randomSeed to attach TfGooBullet or TfBoreBullet, and it also notifies the
 * owner's cloak and RPG components. The hit patch runs after ProjectileHit.RPCA_DoHit and acts
 * only where the projectile has control, consuming each marker once.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Sections.TheFinals
{
    // Deterministic chance roll keyed by the shot's own randomSeed, so the bullet
    // and the shot effect (which reads the same randomSeed) agree across peers.
    internal static class TfRoll
    {
        /// <summary>
        /// Reinterprets the float's bits as an int and mixes them with the salt through xor-shift
        /// and multiply rounds. It then keeps the low 24 bits and divides by 2^24, so the result is
        /// in [0, 1) and is always the same for the same seed and salt. Different salts give goo
        /// and bore separate rolls from one seed.
        /// </summary>
        internal static float Of(float seed, uint salt)
        {
            // unchecked makes the multiplications wrap on overflow even when overflow checking is
            // enabled.
            unchecked
            {
                int h = BitConverter.ToInt32(BitConverter.GetBytes(seed), 0) ^ (int)(salt * 0x9E3779B9u);
                h = (h ^ (int)((uint)h >> 16)) * 0x7FEB352D;
                h = (h ^ (int)((uint)h >> 15)) * unchecked((int)0x846CA68B);
                h = h ^ (int)((uint)h >> 16);
                return (uint)(h & 0x00FFFFFF) / 16777216f;
            }
        }
    }

    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class TfBulletSetupPatch
    {
        private static void Postfix(Gun __instance, GameObject obj, float randomSeed)
        {
            if (obj == null || __instance == null) return;
            var owner = __instance.player;
            if (owner == null) return;
            try
            {
                var cloak = owner.GetComponent<TfCloak>();
                if (cloak != null) cloak.OnShot(obj);

                // The check for an existing component keeps a bullet from getting a second marker
                // if setup runs again on the same object.
                if (owner.GetComponent<TfGooRounds>() != null && obj.GetComponent<TfGooBullet>() == null
                    && TfRoll.Of(randomSeed, 0x600Du) < TfGooRounds.Chance(owner))
                {
                    obj.AddComponent<TfGooBullet>().Init();
                    TfLog.First("gooround", "Goo Grenade marked a goo round for the first time.");
                }

                if (owner.GetComponent<TfThermalBore>() != null && obj.GetComponent<TfBoreBullet>() == null
                    && TfRoll.Of(randomSeed, 0xB0BEu) < TfThermalBore.Chance(owner))
                {
                    obj.AddComponent<TfBoreBullet>().Init();
                    TfLog.First("boreround", "Thermal Bore marked a bore round for the first time.");
                }

                var rpg = owner.GetComponent<TfRpg>();
                // Only the local owner advances the rocket state, so remote copies of the same
                // shot leave it alone.
                if (rpg != null && Util.Players.IsLocal(owner.data)) rpg.OnOwnShot();
            }
            catch (Exception e) { TfLog.Warn("bulletsetup", "Bullet setup: " + e.Message); }
        }
    }

    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class TfBulletHitPatch
    {
        private static void Postfix(ProjectileHit __instance, bool ___hasControl,
            Vector2 hitPoint, Vector2 hitNormal, Vector2 vel, int viewID, bool wasBlocked)
        {
            // ___hasControl is the projectile's private hasControl field, injected by Harmony.
            // Without control this peer does nothing, so each blast or burst starts only where the
            // hit is controlled.
            if (__instance == null || !___hasControl) return;
            try
            {
                var owner = __instance.ownPlayer;
                if (owner == null) return;

                var bore = __instance.GetComponent<TfBoreBullet>();
                var goo = __instance.GetComponent<TfGooBullet>();
                if (bore == null && goo == null) return;

                // Bore carves terrain; viewID != -1 is a player hit, which carves nothing.
                if (bore != null && !bore.Used && viewID == -1)
                {
                    bore.Used = true;
                    TfThermalBore.Blast(owner, hitPoint, vel);
                }

                // Goo bursts on any hit, player or surface; Used keeps it to once.
                if (goo != null && !goo.Used)
                {
                    goo.Used = true;
                    TfGoo.Burst(owner, hitPoint, hitNormal);
                }
            }
            catch (Exception e) { TfLog.Warn("bullethit", "Bullet hit: " + e.Message); }
        }
    }
}
