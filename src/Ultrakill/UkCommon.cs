/*
 * Shared helpers for the ULTRAKILL cards: colours, short number formats for card text, once-only
 * logging, counting held copies of a card, enemy and line-of-sight queries, bullet control checks,
 * and networked launch, pull and heal effects. Each networked effect runs its RPC body locally
 * first, then sends the same arguments to the other peers when the game is networked. The launch
 * and pull bodies act only on the peer where the target player is local, so only that client
 * changes the player's movement. UkLog's Once and Warn share one Seen key set for the whole
 * session.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using ElnoTix.Core;
using static ElnoTix.Core.Bullets;
using ElnoTix.Util;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace ElnoTix.Sections.Ultrakill
{
    internal static class UkColors
    {
        /// <summary>
        /// Color is a struct, so c is a copy and the caller's colour keeps its alpha; the colours
        /// below are all opaque and get faded through this, as UkHeal does with 0.4.
        /// </summary>
        internal static Color A(Color c, float a) { c.a = a; return c; }

        internal static readonly Color Red = new Color(1f, 0.13f, 0.10f, 1f);
        internal static readonly Color Blood = new Color(0.62f, 0.02f, 0.04f, 1f);
        internal static readonly Color Yellow = new Color(1f, 0.86f, 0.20f, 1f);
        internal static readonly Color Gold = new Color(1f, 0.74f, 0.22f, 1f);
        internal static readonly Color Hot = new Color(1f, 0.96f, 0.78f, 1f);
        internal static readonly Color Orange = new Color(1f, 0.50f, 0.10f, 1f);
        internal static readonly Color Blue = new Color(0.32f, 0.62f, 1f, 1f);
        internal static readonly Color Cyan = new Color(0.50f, 0.95f, 1f, 1f);
        internal static readonly Color Green = new Color(0.45f, 1f, 0.40f, 1f);
    }

    // Short number formatting for card descriptions.
    internal static class UkFmt
    {
        /// <summary>
        /// Values under 10 keep at most one decimal and larger ones keep none: 2.5 gives 2.5s, 1
        /// gives 1s, and 12.4 gives 12s.
        /// </summary>
        internal static string Secs(float v) => v.ToString(v < 10f ? "0.#" : "0") + "s";
        internal static string Num(float v) => v.ToString("0.#");
        /// <summary>
        /// Turns a fraction into a rounded percent: 0.06 gives 6% and 0.3 gives 30%.
        /// </summary>
        internal static string Share(float v) => Mathf.RoundToInt(v * 100f) + "%";
        /// <summary>
        /// Keeps up to two decimals: 1.35 gives x1.35 and 2 gives x2.
        /// </summary>
        internal static string Mult(float v) => "x" + v.ToString("0.##");
    }

    internal static class UkLog
    {
        /// <summary>
        /// This set is never cleared, so each key logs at most once for the lifetime of the
        /// process.
        /// </summary>
        private static readonly HashSet<string> Seen = new HashSet<string>();

        internal static void Once(string key, string message)
        {
            // The key is recorded even when Plugin.Log is null, so that message will not be logged
            // later either.
            if (Seen.Add(key)) Plugin.Log?.LogInfo("[ULTRAKILL] " + message);
        }

        internal static void Warn(string where, Exception e)
        {
            // The warn: prefix keeps warning keys apart from Once keys; only the first failure for
            // each location is logged, and it shows the inner exception's message when there is
            // one.
            if (Seen.Add("warn:" + where)) Plugin.Log?.LogWarning("[ULTRAKILL] " + where + ": " + (e.InnerException ?? e).Message);
        }
    }

    internal static class UkStack
    {
        /// <summary>
        /// Counts by exact, case-sensitive cardName equality; a missing player, player data or card
        /// list counts as zero.
        /// </summary>
        internal static int Count(Player p, string title)
        {
            if (p == null || p.data == null || p.data.currentCards == null) return 0;
            int n = 0;
            foreach (var c in p.data.currentCards) if (c != null && c.cardName == title) n++;
            return n;
        }

        /// <summary>
        /// Always returns at least 1, even when no copy is held: a count of 5 with cap 3 gives 3, a
        /// count of 0 gives 1, and a cap of 0 or less acts as 1.
        /// </summary>
        internal static int Copies(Player p, string title, int cap) => Mathf.Clamp(Count(p, title), 1, Mathf.Max(1, cap));
    }

    // Shared targeting + geometry helpers.
    internal static class UkAim
    {
        internal static bool IsEnemy(Player owner, Player p)
        {
            // Excludes the owner, dead or inactive players and anyone on the owner's team; a null
            // owner makes nobody an enemy.
            return p != null && owner != null && p != owner && p.data != null && !p.data.dead
                && p.gameObject.activeInHierarchy && p.teamID != owner.teamID;
        }

        internal static bool Blocking(Player p)
            => p != null && p.data != null && p.data.block != null && p.data.block.IsBlocking();

        /// <summary>
        /// Builds a new list on every call; the list is empty when there is no PlayerManager.
        /// </summary>
        internal static List<Player> Enemies(Player owner)
        {
            var list = new List<Player>();
            if (PlayerManager.instance == null) return list;
            foreach (var p in PlayerManager.instance.players) if (IsEnemy(owner, p)) list.Add(p);
            return list;
        }

        /// <summary>
        /// Points closer than 0.05 count as clear without a cast. Otherwise the terrain cast runs
        /// along the unit direction for the full length, and its returned value must reach len
        /// minus 0.05, so a wall right at b still counts as clear: for a 10-unit segment a return
        /// of 9.97 passes and 6 fails.
        /// </summary>
        internal static bool Clear(Vector2 a, Vector2 b)
        {
            Vector2 d = b - a;
            float len = d.magnitude;
            if (len < 0.05f) return true;
            Vector2 hit;
            return Technique.CastTerrain(a, d / len, len, out hit) >= len - 0.05f;
        }

        /// <summary>
        /// bd starts at range squared and shrinks to each accepted distance, so no square roots are
        /// needed. An enemy at exactly the current best distance replaces it, and the sight cast
        /// runs only for enemies that are not already farther away than the best.
        /// </summary>
        internal static Player Nearest(Player owner, Vector2 from, float range, bool needSight)
        {
            Player best = null;
            float bd = range * range;
            foreach (var p in Enemies(owner))
            {
                Vector2 at = p.transform.position;
                float d = (at - from).sqrMagnitude;
                if (d > bd) continue;
                if (needSight && !Clear(from, at)) continue;
                best = p;
                bd = d;
            }
            return best;
        }

        /// <summary>
        /// This is null when ProjectileHit has no hasControl field, and ShooterDecides then uses
        /// the owner fallback.
        /// </summary>
        private static readonly FieldInfo HasControlField = AccessTools.Field(typeof(ProjectileHit), "hasControl");

        // The peer that controls a bullet decides every effect on it (erasing,
        // turning, punching); without that flag, the local owner decides.
        internal static bool ShooterDecides(Entry e)
        {
            // Any reflection failure is swallowed and falls through to the owner check below.
            try
            {
                if (e.Hit != null && HasControlField != null) return (bool)HasControlField.GetValue(e.Hit);
            }
            catch { }
            // Without a readable flag, a bullet with no owner is decided by no peer locally.
            return e.Owner != null && Util.Players.IsLocal(e.Owner.data);
        }

        // Damage a projectile is carrying right now.
        internal static float BulletDamage(ProjectileHit h)
        {
            if (h == null) return 0f;
            // Multiplies base damage by the current damage multiplier and clamps the product, so a
            // negative result reads as 0.
            return Mathf.Max(0f, h.damage * h.dealDamageMultiplierr);
        }

        // How big a player body is this frame - effect look and feel follows it.
        internal static float Scale(Player p)
        {
            // Uses only the absolute x scale, clamped to 0.8 to 1.8: a scale of 2.5 gives 1.8, 0.5
            // gives 0.8, and a null player gives 1.
            return p == null ? 1f : Mathf.Clamp(Mathf.Abs(p.transform.lossyScale.x), 0.8f, 1.8f);
        }

        // Erase the nearest matching bullet within the radius that another peer
        // controls. Skip if we hold it.
        internal static void EraseRemoteCopy(Vector2 at, float radius, Func<Entry, bool> match, Color poof)
        {
            Entry best = null;
            // bd starts at the radius and shrinks to each closer match; the strict comparison
            // leaves out a bullet exactly at the radius, and at most one bullet is erased per
            // call.
            float bd = radius;
            foreach (var e in Bullets.All())
            {
                // Bullets that ShooterDecides reports as controlled here are skipped, so only
                // copies held by another peer are erased.
                if (e.Go == null || !match(e) || ShooterDecides(e)) continue;
                float d = Vector2.Distance(e.Go.transform.position, at);
                if (d >= bd) continue;
                best = e;
                bd = d;
            }
            if (best != null) Bullets.Erase(best, poof);
        }
    }

    // Networked effect launchers. Anything that changes what another peer's game
    // computes (their position, their damage received) must run ON that peer too.
    public static class UkNet
    {
        internal readonly static FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");

        internal static void Launch(Player target, Vector2 velocity, float flying)
        {
            if (target == null) return;
            // The effect is applied locally first; on any peer where the target is not local,
            // UkLaunch returns without doing anything.
            UkLaunch(target.playerID, velocity.x, velocity.y, flying);
            // The argument order must match UkLaunch's parameters, and nameof keeps the method
            // name tied to the RPC target.
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(UkNet), nameof(UkLaunch), target.playerID, velocity.x, velocity.y, flying);
        }

        [UnboundRPC]
        public static void UkLaunch(int playerID, float vx, float vy, float flying)
        {
            var p = Players.ById(playerID);
            // Only the client that controls this player changes its velocity; every other peer
            // ignores the call.
            if (p == null || p.data == null || p.data.dead || !Players.IsLocal(p.data)) return;
            if (UkAim.Blocking(p)) return; // blocking holds its ground
            try
            {
                if (VelocityField != null && p.data.playerVel != null)
                {
                    Vector2 cur = (Vector2)VelocityField.GetValue(p.data.playerVel);
                    Vector2 add = new Vector2(vx, vy);
                    // along is the current speed in the push direction, never negative. The new
                    // velocity replaces the old one with the push plus up to 8 of that carried
                    // speed: current (0,12) with push (0,20) gives (0,28), while current (10,0)
                    // with push (0,20) gives (0,20), dropping the sideways motion. A near-zero
                    // push sets the velocity to that push alone.
                    float along = add.sqrMagnitude > 0.0001f ? Mathf.Max(0f, Vector2.Dot(cur, add.normalized)) : 0f;
                    VelocityField.SetValue(p.data.playerVel, add + (add.sqrMagnitude > 0.0001f
                        ? add.normalized * Mathf.Min(along, 8f) : Vector2.zero));
                }
                // This only raises flyingFor and never shortens a longer time that is already
                // running.
                if (flying > 0f && p.data.healthHandler != null) p.data.healthHandler.flyingFor = Mathf.Max(p.data.healthHandler.flyingFor, flying);
            }
            catch (Exception e) { UkLog.Warn("Launch", e); }
        }

        // Drag a player toward a point. Runs on every peer; each applies it only
        // to the player its own client controls.
        internal static void Pull(Player target, Vector2 to, float speed, float seconds)
        {
            if (target == null) return;
            UkPull(target.playerID, to.x, to.y, speed, seconds);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(UkNet), nameof(UkPull), target.playerID, to.x, to.y, speed, seconds);
        }

        [UnboundRPC]
        public static void UkPull(int playerID, float x, float y, float speed, float seconds)
        {
            var p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead || !Players.IsLocal(p.data)) return;
            if (UkAim.Blocking(p)) return;
            // The timed drag itself is started on the mover obtained for this player.
            UkMover.For(p).BeginPull(new Vector2(x, y), speed, 2f, seconds, "Whiplash drag");
        }

        // Heal through the health handler on every peer, then a burst wherever
        // the body is visible.
        internal static void Heal(Player target, float amount, int kind)
        {
            // Zero or negative amounts stop here, before any RPC is sent.
            if (target == null || amount <= 0f) return;
            UkHeal(target.playerID, amount, kind);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(UkNet), nameof(UkHeal), target.playerID, amount, kind);
        }

        /// <summary>
        /// These are sent over the network as plain ints; UkHeal treats any value other than
        /// HealParry or HealBlood as gold.
        /// </summary>
        internal const int HealGold = 0, HealBlood = 1, HealParry = 2;

        [UnboundRPC]
        public static void UkHeal(int playerID, float amount, int kind)
        {
            var p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead || p.data.healthHandler == null) return;
            // A failing Heal is logged once, and the burst below still plays.
            try { p.data.healthHandler.Heal(amount); }
            catch (Exception e) { UkLog.Warn("Heal", e); }
            // The heal has already been applied at this point; visibility only controls whether
            // the flash and sparks are shown.
            if (!BodyVisibility.Visible(p)) return;
            Vector2 at = p.transform.position;
            Color col = kind == HealParry ? UkColors.Blue : (kind == HealBlood ? UkColors.Red : UkColors.Gold);
            Fx.Flash(at, 2.2f * UkAim.Scale(p), UkColors.A(col, 0.4f), 0.22f);
            Fx.Sparks(at, Vector2.up, 120f, 5, 2f, 5f, Color.Lerp(col, Color.white, 0.35f), 0.4f, 0.10f);
        }
    }
}
