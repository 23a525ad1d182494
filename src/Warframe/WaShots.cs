using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Sections.Warframe
{
    /// <summary>
    /// The shot flags every wish pillar shares. The local Gun.Attack call
    /// carries them encoded in its damage multiplier, in a range just above 1
    /// that no ordinary multiplier lands on, and ApplyProjectileStats decodes
    /// them on each bullet it sets up. Flags are consumed once Attack reports
    /// that a shot was fired.
    /// </summary>
    internal static class WaShots
    {
        internal const int Peace = 1;
        internal const int Empower = 2;
        internal const int Orb = 4;

        /// <summary>
        /// Flags are offsets of Step above Base. Encode(7) stays within about 0.00011 of 1, so
        /// ordinary multipliers such as 1, 1.5 or 2 never decode.
        /// </summary>
        const float Base = 1.0004883f;
        const float Step = 0.000015258789f;

        internal static float Encode(int flags) { return Base + flags * Step; }

        internal static int Decode(float damageM)
        {
            // The small slack above the top flag leaves room for float rounding while still ruling
            // out values near the range.
            if (damageM < Base || damageM > Base + 7 * Step + 0.000000305f) return 0;
            int flags = Mathf.RoundToInt((damageM - Base) / Step);
            if (flags <= 0 || flags > 7) return 0;
            // Only an exact float round trip is accepted, so a multiplier that only happens to be
            // close decodes as no flags.
            if (Encode(flags) != damageM) return 0;
            return flags;
        }

        /// <summary>Wishes buffered so far this shot — sampled during Attack's prefix before
        /// anything consumes them.</summary>
        internal static int Compute(Player p)
        {
            int flags = 0;
            var pm = p.GetComponent<WaPeacemakerEffect>();
            // The Peacemaker's damage is applied per bullet in ApplyProjectileStats and not here.
            if (pm != null && pm.OwnerOnShot()) flags |= Peace;      // damage decides in ApplyProjectileStats
            if (WaEmpower.Armed(p)) flags |= Empower;
            var orb = p.GetComponent<WaAntimatterEffect>();
            if (orb != null && orb.Ready) flags |= Orb;
            return flags;
        }

        internal static void Consume(Player p, int flags)
        {
            if ((flags & Empower) != 0) WaEmpower.Clear(p);
            if ((flags & Orb) != 0)
            {
                var orb = p.GetComponent<WaAntimatterEffect>();
                if (orb != null) orb.Spent();
            }
        }
    }

    internal static class WaEmpower
    {
        static readonly Dictionary<int, float> Until = new Dictionary<int, float>();   // playerID -> expiry time

        internal static void Arm(Player p, float seconds)
        {
            if (p == null) return;
            Until[p.playerID] = Time.time + Mathf.Max(0.1f, seconds);
        }

        internal static bool Armed(Player p)
        {
            float t;
            return p != null && Until.TryGetValue(p.playerID, out t) && Time.time < t;
        }

        internal static void Clear(Player p) { if (p != null) Until.Remove(p.playerID); }
        internal static void ClearAll() { Until.Clear(); }
    }

    [HarmonyPatch(typeof(Gun), "Attack")]
    internal static class WaGunAttackPatch
    {
        static bool warned;

        [HarmonyPriority(Priority.Last)]
        static void Prefix(Gun __instance, bool forceAttack, ref float damageM, out int __state)
        {
            __state = 0;
            // Only a plain Attack with an untouched multiplier is tagged. Forced attacks and
            // multipliers that other code has changed pass through as they are.
            if (forceAttack || damageM != 1f || __instance == null) return;
            try
            {
                var p = __instance.player;
                if (p == null || p.data == null || !Util.Players.IsLocal(p.data)) return;
                // No flags are set on a shot that will not fire, so buffered wishes are not
                // sampled for nothing.
                if (__instance.isReloading || !__instance.IsReady()) return;
                int flags = WaShots.Compute(p);
                if (flags == 0) return;
                damageM = WaShots.Encode(flags);
                __state = flags;
            }
            catch (Exception e)
            {
                if (warned) return;
                warned = true;
                WaLog.Warn("Shot flags", e);
            }
        }

        static void Postfix(Gun __instance, bool __result, int __state)
        {
            // Wishes are cleared only when Attack returns true. A shot that failed leaves them
            // buffered for the next one.
            if (__state == 0 || !__result || __instance == null) return;
            try { WaShots.Consume(__instance.player, __state); }
            catch (Exception e) { WaLog.Warn("Shot consume", e); }
        }
    }

    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class WaBulletSetupPatch
    {
        static void Postfix(Gun __instance, GameObject obj, int numOfProj, float damageM)
        {
            if (obj == null || __instance == null) return;
            int flags = WaShots.Decode(damageM);
            if (flags == 0) return;
            try
            {
                var p = __instance.player;
                var hit = obj.GetComponent<ProjectileHit>();
                if (p == null || hit == null) return;
                float mult = 1f;
                if ((flags & WaShots.Peace) != 0) mult *= Mathf.Max(0f, WaCfg.PmDamage.Value);
                if ((flags & WaShots.Empower) != 0) mult *= Mathf.Max(0f, WaCfg.StEmpowerDamage.Value);
                if ((flags & WaShots.Orb) != 0)
                {
                    // The orb's damage replaces the bullet damage outright. It is split across
                    // numOfProj bullets, so a spread of 3 gives each bullet a third.
                    hit.damage = Mathf.Max(0f, WaCfg.AdDamage.Value) * WaNet.GunScale(p) / Mathf.Max(1, numOfProj) * mult;
                    obj.AddComponent<WaAntimatterOrb>().Init(p, hit);
                    WaLog.Once("orb_setup", "Antimatter Drop orb set up on a bullet for the first time.");
                }
                else
                {
                    // The encoded damageM has already scaled the bullet damage, so dividing by it
                    // removes that tiny factor before mult is applied.
                    hit.damage *= mult / damageM;   // peace / empower ride whatever damage stands, minus the encoded factor
                }
                // The homing rides the bullet itself.
                if ((flags & WaShots.Peace) != 0 && obj.GetComponent<WaHomingBullet>() == null)
                {
                    obj.AddComponent<WaHomingBullet>().Init(p);
                    WaLog.Once("pm_bullet", "Peacemaker homing attached to a bullet for the first time.");
                }
                // Peacemaker and empowered shots carry a glow — gold, or larger and
                // violet when empowered. Orb shots get none; the orb shows itself.
                Color glow = (flags & WaShots.Orb) != 0 ? WaColors.Antimatter
                    : (flags & WaShots.Empower) != 0 ? WaColors.Violet : WaColors.Gold;
                if ((flags & WaShots.Orb) == 0)
                    WaShotGlow.Attach(obj, glow, (flags & WaShots.Empower) != 0 ? 1.2f : 0.85f);
                if ((flags & WaShots.Empower) != 0)
                    WaLog.Once("empower_bullet", "Empowered shot (Switch Teleport) fired for the first time.");
            }
            catch (Exception e) { WaLog.Warn("Bullet setup", e); }
        }
    }

    [HarmonyPatch(typeof(GunAmmo), "Shoot")]
    internal static class WaAmmoPatch
    {
        // While Peacemaker is active, shots cost no ammo: GunAmmo.Shoot is skipped.
        static bool Prefix(Gun ___gun)
        {
            // If anything throws, the prefix returns true and ammo is spent as normal.
            try { return ___gun == null || ___gun.player == null || !WaPeacemakerEffect.Active(___gun.player); }
            catch { return true; }
        }
    }

    /// <summary>
    /// After a bullet hit has run (and only if it did): an orb bullet bursts, a
    /// Charged bullet plays its hit effect on an enemy, and on the controlling
    /// client a direct enemy hit goes on to WaHits.
    /// </summary>
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class WaHitPatch
    {
        [HarmonyPriority(Priority.Last)]
        static void Prefix(bool __runOriginal, out bool __state) { __state = __runOriginal; }

        static void Postfix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint, Vector2 vel, int viewID, bool wasBlocked, bool __state)
        {
            // The hook does nothing when another prefix skipped the original hit.
            if (!__state || __instance == null) return;
            try
            {
                var shooter = __instance.ownPlayer;
                if (shooter == null) return;
                Player target = null;
                // A viewID of -1 means the hit had no PhotonView target, for example a wall.
                if (viewID != -1)
                {
                    var view = Photon.Pun.PhotonView.Find(viewID);
                    target = view != null ? view.GetComponent<Player>() : null;
                }
                var orb = __instance.GetComponent<WaAntimatterOrb>();
                if (orb != null)
                    orb.Burst(hitPoint, ___hasControl, wasBlocked ? null : target);
                // The Charged bullet's hit effect plays against an enemy only.
                bool hitEnemy = target != null && !wasBlocked && WaAim.IsEnemy(shooter, target);
                var cb = __instance.GetComponent<WaChargedBullet>();
                if (cb != null && hitEnemy) cb.HitFx(hitPoint, vel);
                // Hit effects play on every client, but the gameplay hooks run only on the
                // controlling client.
                if (!___hasControl || !hitEnemy) return;
                WaHits.OnBulletHit(shooter, target, hitPoint, __instance.damage * Mathf.Max(0f, __instance.dealDamageMultiplierr));
            }
            catch (Exception e) { WaLog.Warn("Bullet hit", e); }
        }
    }

    internal static class WaHits
    {
        /// <summary>
        /// The hook for a direct bullet hit on an enemy; the orb's splash does
        /// not pass through here.
        /// </summary>
        internal static void OnBulletHit(Player shooter, Player target, Vector2 at, float damage)
        {
            var pm = shooter.GetComponent<WaPrimeEffect>(); if (pm != null) pm.OnHit(target);
            if (shooter.GetComponent<WaBladestormEffect>() != null) WaMarks.OwnerAdd(shooter, target, 1);
            var fr = shooter.GetComponent<WaFrenzyEffect>(); if (fr != null) fr.OnHit(target, damage);
        }

    }

    [HarmonyPatch(typeof(PlayerMovement), "Move")]
    internal static class WaMovePatch
    {
        /// <summary>
        /// Trims the movement input by the Prime slow and the Leech Globe's
        /// slow. Only the magnitude changes, never the direction.
        /// </summary>
        static void Prefix(ref Vector2 direction, CharacterData ___data)
        {
            if (___data == null || direction == Vector2.zero) return;
            try
            {
                Player p = ___data.player;
                float factor = WaPrimeState.SlowFactor(p) * WaGlobe.SlowFactor(p);
                // Factors of 0.999 or above are treated as no slow. The clamp keeps a factor above
                // 1 from speeding the player up.
                if (factor < 0.999f) direction = direction * Mathf.Clamp01(factor);
            }
            catch { }
        }
    }

    /// <summary>
    /// Iron Skin's shield absorbs incoming damage here, before the rest of
    /// DoDamage applies what remains.
    /// </summary>
    [HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    internal static class WaArmorPatch
    {
        static void Prefix(ref Vector2 damage, CharacterData ___data, bool __runOriginal)
        {
            // Unstoppable damage returns before any other check, so shields never see it.
            if (Core.Unstoppable.Damaging) return;      // Unstoppable damage skips shields
            if (!__runOriginal || ___data == null || damage == Vector2.zero) return;
            try { WaIronSkinState.Absorb(___data.player, ref damage); }
            catch (Exception e) { WaLog.Warn("Iron Skin absorb", e); }
        }
    }

    // === shot glow ============================================
    /// <summary>
    /// The cosmetic tell for a flagged shot: a glow in the shot's colour that
    /// pulses over the bullet, with sparks thrown off at a limited rate.
    /// Parented, so it vanishes with the bullet.
    /// </summary>
    public class WaShotGlow : MonoBehaviour
    {
        SpriteRenderer glow;

        internal static void Attach(GameObject bullet, Color c, float size)
        {
            if (bullet == null || bullet.GetComponent<WaShotGlow>() != null) return;
            WaShotGlow g = bullet.AddComponent<WaShotGlow>();
            g.color = c; g.size = size;
            g.glow = Core.Fx.MakeSprite("GV_WaShotGlow", Util.Visuals.GlowSprite, WaColors.A(c, 0.85f), 16, bullet.transform);
            g.glow.transform.localPosition = Vector3.zero;
        }

        Color color;
        float size;
        float sparkTimer;

        void Update()
        {
            if (glow == null) return;
            float pulse = size * (0.9f + 0.15f * Mathf.Sin(Time.time * 28f));
            Vector3 w = transform.lossyScale;
            // The glow size is divided by the bullet's world scale, so it looks the same on
            // bullets of any size.
            float inv = Mathf.Abs(w.x) > 0.001f ? 1f / Mathf.Abs(w.x) : 1f;
            glow.transform.localScale = new Vector3(pulse * inv, pulse * inv, 1f);
            sparkTimer -= Time.deltaTime;
            if (sparkTimer <= 0f)
            {
                // There is at most one spark every 0.07 s, about 14 a second, whatever the frame
                // rate.
                sparkTimer = 0.07f;
                Core.Fx.Spark(transform.position, UnityEngine.Random.insideUnitCircle * 2f, 0.09f, WaColors.A(color, 0.8f), 0.22f, 15);
            }
        }
    }
}
