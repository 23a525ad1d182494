/*
 * Shared ARSENAL helpers: number formatting for card text, a palette, once-only logging, enemy and
 * line-of-sight checks, damage through a target's HealthHandler, magazine access by reflection,
 * and two short effects. Reflection handles are looked up once, when each class initialises.
 * Readers return false or -1 if a lookup or read fails. ArAmmo keeps a static cache of GunAmmo by
 * gun instance ID until ClearCache is called.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ElnoTix.Core;
using ElnoTix.Util;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Sections.Arsenal
{
    // ---------------------------------------------------------------- formatting

    internal static class ArFmt
    {
        /// <summary>
        /// Values under 10 keep one optional decimal, and larger ones are whole: 0.5 gives "0.5s",
        /// 2 gives "2s" and 12.4 gives "12s".
        /// </summary>
        internal static string Secs(float v) => v.ToString(v < 10f ? "0.#" : "0") + "s";

        internal static string Num(float v) => v.ToString("0.#");

        /// <summary>
        /// Only non-negative values get an explicit "+"; negatives already carry their sign, so 3
        /// gives "+3" and -2 gives "-2".
        /// </summary>
        internal static string Plus(int v) => (v >= 0 ? "+" : "") + v;

        internal static string PerCopy(int baseN, int perCopy) => baseN + " +" + perCopy;

        internal static string Share(float v) => Mathf.RoundToInt(v * 100f) + "%";

        /// <summary>
        /// The sign is written separately from the rounded magnitude: 0.5 gives "+50%", -0.2 gives
        /// "-20%" and 0 gives "+0%".
        /// </summary>
        internal static string Bonus(float v) => (v >= 0f ? "+" : "-") + Mathf.RoundToInt(Mathf.Abs(v) * 100f) + "%";

        /// <summary>
        /// Turns a cooldown multiplier into a speed percent; 0.5 gives S.Pct(2). The 0.05 floor
        /// avoids dividing by zero, so any multiplier below 0.05 gives S.Pct(20).
        /// </summary>
        internal static string AtkSpd(float cooldownMult) => Cards.S.Pct(1f / Mathf.Max(0.05f, cooldownMult));

        internal static float Cooldown(float speedBonus) => 1f / Mathf.Max(0.05f, 1f + speedBonus);
    }

    // ---------------------------------------------------------------- palette

    internal static class ArColors
    {
        internal static Color A(Color c, float a) => new Color(c.r, c.g, c.b, a);

        internal static readonly Color Brass = new Color(1f, 0.74f, 0.25f);
        internal static readonly Color Ember = new Color(1f, 0.32f, 0.16f);
        internal static readonly Color Hot = new Color(1f, 0.93f, 0.7f);
        internal static readonly Color Volt = new Color(0.5f, 0.92f, 1f);
        internal static readonly Color Seek = new Color(1f, 0.38f, 0.85f);
        internal static readonly Color Steel = new Color(0.86f, 0.9f, 0.96f);
    }

    // ---------------------------------------------------------------- one-line failure log

    internal static class ArLog
    {
        /// <summary>
        /// One set serves both methods. Warn prefixes its keys with "warn:", so the same key can
        /// produce one info line and one warning. Entries are never removed.
        /// </summary>
        private static readonly HashSet<string> Done = new HashSet<string>();

        internal static void First(string key, string message)
        {
            if (!Done.Add(key)) return;
            Plugin.Log?.LogInfo("[ARSENAL] " + message);
        }

        internal static void Warn(string key, Exception e)
        {
            if (!Done.Add("warn:" + key)) return;
            Plugin.Log?.LogWarning("[ARSENAL] " + key + " failed (further errors hidden): " + e);
        }
    }

    // ---------------------------------------------------------------- targeting / damage

    internal static class ArAim
    {
        /// <summary>Is this player a living, active opponent of the shooter (different team)?</summary>
        internal static bool IsEnemy(Player shooter, Player other)
            => shooter != null && other != null && other != shooter
               && other.data != null && !other.data.dead
               && other.teamID != shooter.teamID
               && other.gameObject.activeInHierarchy;

        /// <summary>Is the straight line between two points free of terrain?</summary>
        internal static bool Clear(Vector2 a, Vector2 b)
        {
            Vector2 d = b - a;
            float dist = d.magnitude;
            // Points closer than 0.05 count as clear, which also avoids dividing by a near-zero
            // distance below.
            if (dist < 0.05f) return true;
            // The cast result is compared as a distance along the unit direction; reaching within
            // 0.05 of the target point counts as unobstructed.
            return Technique.CastTerrain(a, d / dist, dist, out _) >= dist - 0.05f;
        }
        internal static List<Player> All() => PlayerManager.instance != null ? PlayerManager.instance.players : null;

        /// <summary>This player's living enemies.</summary>
        internal static List<Player> Enemies(Player shooter)
        {
            var list = new List<Player>();
            PlayerManager pm = PlayerManager.instance;   // may not exist between rounds
            if (pm == null || pm.players == null) return list;
            foreach (Player p in pm.players)
                if (IsEnemy(shooter, p)) list.Add(p);
            return list;
        }

        /// <summary>Reads the private hasControl flag of a ProjectileHit. Cached reflection.</summary>
        private static readonly FieldInfo HasControlField = AccessTools.Field(typeof(ProjectileHit), "hasControl");

        internal static bool HasControl(ProjectileHit hit)
        {
            if (hit == null) return false;
            try { return HasControlField != null && (bool)HasControlField.GetValue(hit); }
            catch { return false; }
        }

        /// <summary>Directional damage applied through the target's own health handler.
        /// Only call with damage > 0.</summary>
        internal static void Damage(Player shooter, Player target, Vector2 dir, float damage)
        {
            // Nonpositive damage, a missing or dead target, or a missing health handler all make
            // the call do nothing.
            if (target == null || target.data == null || target.data.dead || damage <= 0f) return;
            HealthHandler health = target.data.healthHandler;
            if (health == null) return;
            Vector2 pos = target.transform.position;
            // A near-zero direction falls back to straight up, so the damage vector always has a
            // length equal to damage.
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            health.CallTakeDamage(d * damage, pos, null, shooter, true);
        }
    }

    // ---------------------------------------------------------------- ammo count access

    internal static class ArAmmo
    {
        private static readonly FieldInfo CurrentField = AccessTools.Field(typeof(GunAmmo), "currentAmmo");
        private static readonly MethodInfo SetActiveBullets = AccessTools.Method(typeof(GunAmmo), "SetActiveBullets");
        private static readonly Dictionary<int, GunAmmo> Cache = new Dictionary<int, GunAmmo>();

        internal static GunAmmo Of(Gun gun)
        {
            if (gun == null) return null;
            int id = gun.GetInstanceID();
            GunAmmo cached;
            // Unity's overloaded null check makes a destroyed cached GunAmmo count as missing, so
            // it is searched for again.
            if (Cache.TryGetValue(id, out cached) && cached != null) return cached;
            cached = gun.GetComponentInChildren<GunAmmo>();
            if (cached != null) Cache[id] = cached;
            return cached;
        }

        internal static int Current(GunAmmo ammo)
        {
            if (ammo == null || CurrentField == null) return -1;
            try { return (int)CurrentField.GetValue(ammo); }
            catch { return -1; }
        }

        /// <summary>Put n rounds back into the magazine (capped at its size) and refresh the
        /// ammo display. Returns whether anything was put back.</summary>
        internal static bool Refund(Gun gun, int n)
        {
            GunAmmo ammo = Of(gun);
            if (ammo == null || gun.isReloading || CurrentField == null || n <= 0) return false;
            int cur = Current(ammo);
            if (cur < 0 || cur >= ammo.maxAmmo) return false;
            // Caps at maxAmmo: with a size of 6, a current count of 5 and n of 3, the magazine
            // becomes 6.
            CurrentField.SetValue(ammo, Mathf.Min(ammo.maxAmmo, cur + n));
            // Called with false to refresh the display; any failure here is ignored, and the
            // refund still reports true.
            try { SetActiveBullets?.Invoke(ammo, new object[] { false }); }
            catch { }
            return true;
        }

        internal static void ClearCache() => Cache.Clear();
    }

    // ---------------------------------------------------------------- small shared VFX

    internal static class ArFx
    {
        /// <summary>A jagged electric zap between two world points: a few segments that
        /// flicker and fade.</summary>
        internal static void Arc(Vector2 a, Vector2 b, Color color, float width, float life, int segments = 5)
        {
            Vector2 d = b - a;
            float len = d.magnitude;
            if (len < 0.05f) return;
            Vector2 perp = new Vector2(-d.y, d.x) / len;
            Vector2 cur = a;
            for (int i = 1; i <= segments; i++)
            {
                float t = i / (float)segments;
                Vector2 next = a + d * t;
                // Only interior points are jittered, so the zap starts and ends exactly on a and
                // b. The offset is up to ±0.35 scaled by min(1, 0.3 × length), e.g. ±0.21 for a
                // length of 2.
                if (i < segments) next += perp * UnityEngine.Random.Range(-0.35f, 0.35f) * Mathf.Min(1f, len * 0.3f);
                Fx.Beam(cur, next, width, color, life);
                cur = next;
            }
        }

        /// <summary>An ejected casing: a small tumbling sprite that kicks off along the
        /// given normal, falls, and vanishes.</summary>
        internal static void Casing(Vector2 at, Vector2 normal)
        {
            Sprite s = Fx.Sprite("ar_casing", 0.5f, 0.5f) ?? Visuals.DotSprite;
            // A kick of 6 along the normal, or straight up if the normal is near zero, plus up to
            // 3 of random spread and a fixed upward 4.
            Vector2 vel = (normal.sqrMagnitude > 0.01f ? normal.normalized : Vector2.up) * 6f
                          + UnityEngine.Random.insideUnitCircle * 3f + Vector2.up * 4f;
            Fx.Drift(s, at, vel, 0.45f, ArColors.Brass, 0.55f, UnityEngine.Random.Range(-720f, 720f), 17);
        }
    }
}
