using System;
using System.Collections.Generic;
using System.Globalization;
using ElnoTix.Core;
using UnityEngine;

namespace ElnoTix.Sections.Frames
{
    /// <summary>When an ability casts; FrPips orders the diamonds by this value.</summary>
    public enum FrSlot { Tap, Double, Ult, AirJump }

    /// <summary>Knockback taken by the holder is multiplied by this.</summary>
    public interface IFrForce { float ForceMult { get; } }

    /// <summary>Every cooldown the holder starts is multiplied by this.</summary>
    public interface IFrCooldownMod { float CooldownMult { get; } }

    /// <summary>Told when one of the holder's abilities damages a foe.</summary>
    public interface IFrAbilityHit { void AbilityHit(Player victim, float damage); }

    /// <summary>Shapes damage the holder is about to deal.</summary>
    public interface IFrDealing { void Dealing(Player victim, bool gun, ref float mult, ref float add); }

    /// <summary>Shapes damage the holder is about to take; true cancels the hit.</summary>
    public interface IFrTaking { bool Taking(Player dealer, bool gun, float damage, ref float mult); }

    /// <summary>Told after the holder's hit has landed.</summary>
    public interface IFrDealt { void Dealt(Player victim, bool gun, float damage); }

    /// <summary>All live objects of one kind, for the resets.</summary>
    internal static class FrRegistry<T> where T : Component
    {
        internal static readonly List<T> All = new List<T>();

        internal static void ForEach(Action<T> a)
        {
            foreach (var x in All.ToArray())
            {
                if (x == null) continue;
                try { a(x); } catch (Exception e) { FrLog.Warn(typeof(T).Name + " reset", e); }
            }
        }
    }

    /// <summary>Outcome-only log lines, once per distinct key.</summary>
    internal static class FrLog
    {
        private static readonly HashSet<string> Seen = new HashSet<string>();

        internal static void Once(string section, string key, string message)
        {
            if (Seen.Add(section + ":" + key)) Plugin.Log?.LogInfo("[" + section + "] " + message);
        }

        internal static void Warn(string where, Exception e)
        {
            if (Seen.Add("warn:" + where))
                Plugin.Log?.LogWarning("[WARFRAMES] " + where + ": " + (e.InnerException ?? e).Message);
        }
    }

    internal static class FrColors
    {
        /// <summary>"#rrggbb" or "#rrggbbaa".</summary>
        internal static Color Hex(string hex)
        {
            string h = hex.TrimStart('#');
            float C(int i) => int.Parse(h.Substring(i, 2), NumberStyles.HexNumber) / 255f;
            return new Color(C(0), C(2), C(4), h.Length >= 8 ? C(6) : 1f);
        }

        internal static Color A(this Color c, float a) => new Color(c.r, c.g, c.b, a);
    }

    internal static class FrFmt
    {
        /// <summary>The config heading of one card, e.g. "ASH - Smoke & Teleport".</summary>
        internal static string Cfg(string section, string card) => section + " - " + card;
        internal static string Secs(float v) => v.ToString(v < 10f ? "0.#" : "0") + "s";
        internal static string Num(float v) => v.ToString("0.#");
        /// <summary>A signed change: 0.3 gives "+30%", -0.15 gives "-15%".</summary>
        internal static string Pct(float frac) => (frac >= 0f ? "+" : "-") + Mathf.RoundToInt(Mathf.Abs(frac) * 100f) + "%";
        /// <summary>A share: 0.3 gives "30%".</summary>
        internal static string Pct0(float frac) => Mathf.RoundToInt(frac * 100f) + "%";
    }

    /// <summary>Targeting and placement; every query goes by team.</summary>
    internal static class FrAim
    {
        internal static bool IsEnemy(Player owner, Player p)
        {
            return p != null && owner != null && p != owner && p.data != null && !p.data.dead
                && p.gameObject.activeInHierarchy && p.teamID != owner.teamID;
        }

        internal static List<Player> Enemies(Player owner)
        {
            var list = new List<Player>();
            if (PlayerManager.instance == null) return list;
            foreach (Player p in PlayerManager.instance.players)
                if (IsEnemy(owner, p)) list.Add(p);
            return list;
        }

        internal static Player Nearest(Player owner, Vector2 from, float range)
        {
            Player best = null;
            float min = range;
            foreach (Player p in Enemies(owner))
            {
                float d = Vector2.Distance(from, p.transform.position);
                if (d < min) { best = p; min = d; }
            }
            return best;
        }

        /// <summary>The nearest foe within range and within halfAngle degrees of dir.</summary>
        internal static Player NearestInCone(Player owner, Vector2 from, Vector2 dir, float range, float halfAngle, bool needSight)
        {
            Player best = null;
            float min = range;
            foreach (Player p in Enemies(owner))
            {
                Vector2 to = (Vector2)p.transform.position - from;
                float d = to.magnitude;
                if (d >= min || (d > 0.01f && Vector2.Angle(dir, to) > halfAngle)) continue;
                if (needSight && !Sight(from, p.transform.position)) continue;
                best = p;
                min = d;
            }
            return best;
        }

        /// <summary>No terrain between the two points.</summary>
        internal static bool Sight(Vector2 a, Vector2 b)
        {
            float dist = Vector2.Distance(a, b);
            return dist < 0.05f || !Technique.CastTerrainHit(a, (b - a) / dist, dist, out _, out _);
        }

        internal static Vector2 Rotate(Vector2 v, float degrees)
        {
            float r = degrees * Mathf.Deg2Rad, c = Mathf.Cos(r), s = Mathf.Sin(r);
            return new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
        }

        internal static float Scale(Player p)
        {
            return p != null ? Mathf.Max(0.8f, Mathf.Abs(p.transform.lossyScale.x)) : 1f;
        }

        internal static Vector2 AimOf(Player p)
        {
            CharacterData data = p != null ? p.data : null;
            Vector2 a = data != null && data.input != null ? data.input.aimDirection : Vector2.zero;
            if (a.sqrMagnitude < 0.01f && data != null) a = data.aimDirection;
            if (a.sqrMagnitude < 0.01f) a = Vector2.right;
            return a.normalized;
        }

        /// <summary>The first offset from center inside the map and clear of terrain.</summary>
        internal static bool FreeSpot(Vector2 center, Vector2[] offsets, float radius, out Vector2 spot)
        {
            foreach (Vector2 o in offsets)
            {
                Vector2 c = center + o;
                if (MapBounds.Contains(c, -1.2f) && !Technique.OverlapsTerrain(c, radius)) { spot = c; return true; }
            }
            spot = center;
            return false;
        }
    }
}
