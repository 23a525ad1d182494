/*
 * Hooks Gun.Attack on the shooting client and Gun.ApplyProjectileStats on all clients, with the
 * static DmShots helpers between them. The attack prefix replaces an unmodified multiplier of
 * exactly 1 with Encode(flags) and passes the flags to its postfix through __state. The bullet
 * postfix recovers them with Decode from the damageM argument that ApplyProjectileStats receives.
 */
using ElnoTix.Core;
using ElnoTix.Util;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Sections.Doom
{
    // Bullet flags. The local shooter encodes Quad Damage and a charged Blood Punch into the damage
    // multiplier passed to Gun.Attack; every client decodes them in ApplyProjectileStats, scales the
    // bullet's damage (Blood Punch also doubles its knockback) and marks it. A Blood Punch charge is
    // spent only when the attack actually fired.
    internal static class DmShots
    {
        internal const int Quad = 1;
        internal const int Blood = 2;
        private const float Base = 1.003418f;
        private const float Step = 1.5258789e-05f;

        internal static float Encode(int flags)
        {
            // Flags 1, 2 and 3 give Base plus one, two or three Steps, all just above 1: flags 3
            // gives about 1.0034638.
            return Base + flags * Step;
        }

        internal static int Decode(float damageM)
        {
            // The upper bound sits about four Steps above Base, so values far outside the encoded
            // band are rejected before rounding.
            if (damageM < Base || damageM > 1.003479f) return 0;
            int flags = Mathf.RoundToInt((damageM - Base) / Step);
            if (flags <= 0 || flags > (Quad | Blood)) return 0;
            // Only a value that re-encodes to exactly the same float is accepted, so a multiplier
            // that merely lands near a code reads as no flags.
            if (Encode(flags) != damageM) return 0;
            return flags;
        }

        internal static int Compute(Player p)
        {
            int flags = 0;
            // Quad needs both the effect component and DmState.Quad reporting it for this player.
            if (p.GetComponent<DmQuadEffect>() != null && DmState.Quad(p)) flags |= Quad;
            var blood = p.GetComponent<DmBloodPunchEffect>();
            if (blood != null && blood.Charged) flags |= Blood;
            return flags;
        }

        internal static void Consume(Player p, int flags)
        {
            // Only Blood Punch has a charge to spend; Quad costs nothing per shot.
            if ((flags & Blood) == 0) return;
            var blood = p.GetComponent<DmBloodPunchEffect>();
            if (blood != null) blood.Spend();
        }

        internal static float Multiplier(int flags)
        {
            float m = 1f;
            // The two factors multiply together, each config value floored at 0: multipliers of 4
            // and 2 give 8.
            if ((flags & Quad) != 0) m *= Mathf.Max(0f, DmCfg.QdMultiplier.Value);
            if ((flags & Blood) != 0) m *= Mathf.Max(0f, DmCfg.BpMultiplier.Value);
            return m;
        }
    }

    [HarmonyPatch(typeof(Gun), nameof(Gun.Attack))]
    internal static class DmGunAttackPatch
    {
        [HarmonyPriority(Priority.Low)]
        private static void Prefix(Gun __instance, bool forceAttack, ref float damageM, out int __state)
        {
            __state = 0;
            // Forced attacks, any multiplier already changed from 1, and other players' guns are
            // left alone.
            if (forceAttack || damageM != 1f || __instance == null) return;
            try
            {
                var p = __instance.player;
                if (p == null || p.data == null || !p.data.IsLocal()) return;
                int flags = DmShots.Compute(p);
                if (flags == 0) return;
                damageM = DmShots.Encode(flags);
                // __state hands the flags to the Postfix of the same call, where 0 means there is
                // nothing to consume.
                __state = flags;
            }
            catch (System.Exception e) { DmLog.Warn("Shot flags", e); }
        }

        private static void Postfix(Gun __instance, bool __result, int __state)
        {
            // A false result means no shot went off, so the charge is kept.
            if (__state == 0 || !__result || __instance == null) return;
            try { DmShots.Consume(__instance.player, __state); }
            catch (System.Exception e) { DmLog.Warn("Shot consume", e); }
        }
    }

    // Every client decodes the flags here, rescales the bullet's damage and marks it.
    [HarmonyPatch(typeof(Gun), nameof(Gun.ApplyProjectileStats))]
    internal static class DmBulletSetupPatch
    {
        /// <summary>
        /// Starts at -10 so the first Quad bullet always plays its sound.
        /// </summary>
        private static float lastQuadSound = -10f;

        private static void Postfix(Gun __instance, GameObject obj, float damageM)
        {
            if (obj == null || __instance == null) return;
            try
            {
                int flags = DmShots.Decode(damageM);
                // A bullet that already carries a mark is skipped, so a second pass cannot scale
                // it twice.
                if (flags == 0 || obj.GetComponent<DmShotMark>() != null) return;
                if (obj.GetComponent<ProjectileHit>() is ProjectileHit h)
                {
                    // The factor is Multiplier divided by the encoded damageM: Quad with
                    // multiplier 4 scales damage by 4 / 1.0034333, about 3.986.
                    h.damage *= DmShots.Multiplier(flags) / damageM;
                    if ((flags & DmShots.Blood) != 0) h.force *= 2f; // Blood Punch doubles the push
                }
                obj.AddComponent<DmShotMark>().Init(flags);
                if ((flags & DmShots.Quad) != 0 && Time.time - lastQuadSound > 0.12f)
                {
                    lastQuadSound = Time.time;
                    // Throttled so a burst of pellets plays the sound once.
                    Sfx.Play("dm_quad_shot", 0.45f, Random.Range(0.95f, 1.08f));
                }
                if ((flags & DmShots.Quad) != 0) DmLog.Once("quadshot", "Quad Damage bullet fired for the first time.");
                if ((flags & DmShots.Blood) != 0) DmLog.Once("bloodshot", "Blood Punch shot fired for the first time.");
            }
            catch (System.Exception e) { DmLog.Warn("Bullet setup", e); }
        }
    }
}
