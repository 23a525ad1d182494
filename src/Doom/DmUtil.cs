/*
 * Shared helpers for the DOOM cards: once-per-key logging, per-type component lists, enemy and
 * line-of-sight queries, timed per-player state windows, and networked game actions. Launch, Heal
 * and Unblockable apply their effect on the calling client first. When the match is networked,
 * they then send the same parameters to the other clients via UnboundLib RPCs, where the
 * Dm-prefixed methods replay it. DmLaunch only takes effect on the client that owns the target.
 * DmState keeps absolute Time.time deadlines keyed by playerID and drops an expired one only when
 * it is next read.
 */
using System;
using System.Collections.Generic;
using ElnoTix.Core;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Doom
{
    // One-line-per-key console logging: the log proves the code ran without spamming every frame.
    internal static class DmLog
    {
        /// <summary>
        /// Shared by Once and Warn. Nothing clears it, so each key prints at most once per process.
        /// Warn prefixes its keys with "warn:" so they cannot collide with a Once key.
        /// </summary>
        private static readonly HashSet<string> Seen = new HashSet<string>();
        internal static void Once(string key, string message)
        {
            if (Seen.Add(key)) Plugin.Log?.LogInfo("[DOOM] " + message);
        }
        internal static void Warn(string where, Exception e)
        {
            // Logs the inner exception's message when there is one, otherwise the exception's own.
            // Only the first failure for each location string is printed.
            if (Seen.Add("warn:" + where)) Plugin.Log?.LogWarning("[DOOM] " + where + ": " + (e.InnerException ?? e).Message);
        }
    }

    // The live components of one kind.
    internal static class DmRegistry<T> where T : Component
    {
        /// <summary>
        /// Filled from outside this class. ForEach walks a ToArray snapshot so callbacks may add or
        /// remove entries, and the null check uses Unity's equality, which also skips destroyed
        /// components still in the list.
        /// </summary>
        internal static readonly List<T> All = new List<T>();
        internal static void ForEach(Action<T> a) { foreach (var d in All.ToArray()) if (d != null) a(d); }
    }

    // Line-of-sight against the terrain and target helpers.
    internal static class DmAim
    {
        /// <summary>
        /// Rejects null, the owner itself, dead or inactive players and teammates, so a player on
        /// the owner's team is never an enemy.
        /// </summary>
        internal static bool IsEnemy(Player owner, Player p)
        {
            return p != null && owner != null && p != owner
                && p.data != null && !p.data.dead && p.gameObject.activeInHierarchy
                && p.teamID != owner.teamID;
        }

        /// <summary>
        /// The best distance starts at range and only a strict &lt; replaces it, so an enemy
        /// exactly at range is excluded. On a tie, the earlier player in the list wins, and null
        /// comes back when none qualifies.
        /// </summary>
        internal static Player Nearest(Player owner, Vector2 from, float range)
        {
            if (PlayerManager.instance == null) return null;
            Player best = null;
            float d = range;
            foreach (var p in PlayerManager.instance.players)
                if (IsEnemy(owner, p))
                {
                    float dist = Vector2.Distance(from, p.transform.position);
                    if (dist < d) { best = p; d = dist; }
                }
            return best;
        }

        // No wall between the two points (a short miss before the target still counts as clear).
        internal static bool Clear(Vector2 a, Vector2 b)
        {
            Vector2 d = b - a;
            float dist = d.magnitude;
            // Points closer than 0.05 count as clear, which also keeps the division below away
            // from a near-zero length.
            if (dist < 0.05f) return true;
            // Allows a 0.3 shortfall: for points 5 apart, any cast result of at least 4.7 still
            // counts as clear.
            return Technique.CastTerrain(a, d / dist, dist, out _) >= dist - 0.3f;
        }

        internal static float Scale(Player p)
        {
            // Passes a null gun whenever any link from player to gun is missing, leaving that case
            // to Technique.DamageScale.
            return Technique.DamageScale(p != null && p.data != null && p.data.weaponHandler != null ? p.data.weaponHandler.gun : null);
        }
    }

    // Per-player time windows: evade (close-range bullets fly through), Berserk, Quad Damage
    // and burning reads. Every reader is static so the harmony patches stay tiny.
    internal static class DmState
    {
        /// <summary>
        /// Each value is the absolute Time.time at which the window ends, not the seconds
        /// remaining.
        /// </summary>
        private static readonly Dictionary<int, float> EvadeUntil = new Dictionary<int, float>();
        private static readonly Dictionary<int, float> BerserkUntil = new Dictionary<int, float>();
        private static readonly Dictionary<int, float> BurnUntil = new Dictionary<int, float>();
        private static readonly Dictionary<int, float> QuadUntil = new Dictionary<int, float>();

        // Some patches run every frame: the counts below let them skip the whole dictionary
        // scan when the effect is not active.
        internal static bool AnyEvade { get { return EvadeUntil.Count > 0; } }
        internal static bool AnyBerserk { get { return BerserkUntil.Count > 0; } }

        /// <summary>
        /// A non-positive duration ends the window at once. Otherwise the later deadline wins: at
        /// time 10 with a stored 15, Set(…, 2) computes 12 and keeps 15.
        /// </summary>
        private static void Set(Dictionary<int, float> d, int id, float seconds)
        {
            if (seconds <= 0f) { d.Remove(id); return; }
            float until = Time.time + seconds;
            if (!d.TryGetValue(id, out float old) || old < until) d[id] = until;
        }

        /// <summary>
        /// Expired entries are removed here, on read. Until some reader checks a player, AnyEvade
        /// and AnyBerserk can still count that player's stale window.
        /// </summary>
        private static bool On(Dictionary<int, float> d, Player p)
        {
            if (p == null || !d.TryGetValue(p.playerID, out float t)) return false;
            if (Time.time < t) return true;
            d.Remove(p.playerID);
            return false;
        }

        internal static void SetEvade(int id, float s) { Set(EvadeUntil, id, s); }
        internal static void SetBerserk(int id, float s) { Set(BerserkUntil, id, s); }
        internal static void SetBurning(int id, float s) { Set(BurnUntil, id, s); }
        internal static void SetQuad(int id, float s) { Set(QuadUntil, id, s); }

        internal static bool Evading(Player p) { return On(EvadeUntil, p); }
        internal static bool Berserk(Player p) { return On(BerserkUntil, p); }
        internal static bool Burning(Player p) { return On(BurnUntil, p); }
        internal static bool Quad(Player p) { return On(QuadUntil, p); }

        internal static void ClearPlayer(int id) { EvadeUntil.Remove(id); BerserkUntil.Remove(id); QuadUntil.Remove(id); }

        internal static void Clear() { EvadeUntil.Clear(); BerserkUntil.Clear(); BurnUntil.Clear(); QuadUntil.Clear(); }
    }

    // Game actions run locally and are replayed on the other clients with the same
    // parameters through an RPC.
    public static class DmNet
    {
        /// <summary>
        /// AccessTools.Field returns null if the private field is not found, which is why DmLaunch
        /// checks it before use.
        /// </summary>
        internal static readonly System.Reflection.FieldInfo VelocityField =
            AccessTools.Field(typeof(PlayerVelocity), "velocity");

        internal static bool Blocking(Player p)
        {
            return p != null && p.data != null && p.data.block != null && p.data.block.IsBlocking();
        }

        // Push the target on its owner's client and optionally keep it airborne.
        internal static void Launch(Player target, Vector2 velocity, float flying)
        {
            // Calls DmLaunch locally and then on the others. DmLaunch's IsLocal check makes only
            // the target's owner actually apply the push.
            if (target == null) return;
            DmLaunch(target.playerID, velocity.x, velocity.y, flying);
            if (Util.Players.Networked)
                NetworkingManager.RPC_Others(typeof(DmNet), nameof(DmLaunch), target.playerID, velocity.x, velocity.y, flying);
        }

        [UnboundRPC]
        public static void DmLaunch(int playerID, float vx, float vy, float flying)
        {
            Player p = Util.Players.ById(playerID);
            // A blocking target ignores the launch entirely, including the flying time.
            if (p == null || p.data == null || p.data.dead || !Util.Players.IsLocal(p.data) || Blocking(p)) return;
            try
            {
                if (VelocityField != null && p.data.playerVel != null)
                {
                    Vector2 cur = (Vector2)VelocityField.GetValue(p.data.playerVel);
                    Vector2 push = new Vector2(vx, vy);
                    // The new direction wins: whatever speed was running along the push at most
                    // adds back a capped amount, so direction always carries.
                    float keep = push.sqrMagnitude > 0.0001f ? Mathf.Max(0f, Vector2.Dot(cur, push.normalized)) : 0f;
                    // Examples with a push of (20,0): a current velocity of (30,0) keeps min(30,8)
                    // = 8 and ends at (28,0); (-10,0) has a negative dot, keeps 0 and ends at
                    // (20,0). A current velocity of (10,0) under a push of (0,20) is perpendicular
                    // and ends at (0,20).
                    VelocityField.SetValue(p.data.playerVel, push + (push.sqrMagnitude > 0.0001f ? push.normalized * Mathf.Min(keep, 8f) : Vector2.zero));
                }
                // Max keeps any longer airborne window already running rather than shortening it.
                if (flying > 0f && p.data.healthHandler != null)
                    p.data.healthHandler.flyingFor = Mathf.Max(p.data.healthHandler.flyingFor, flying);
            }
            catch (Exception e) { DmLog.Warn("Launch", e); }
        }

        internal static void Heal(Player target, float amount)
        {
            // Unlike DmLaunch, DmHeal has no local-owner check, so every client applies the heal
            // to its copy of the player.
            if (target == null || amount <= 0f) return;
            DmHeal(target.playerID, amount);
            if (Util.Players.Networked)
                NetworkingManager.RPC_Others(typeof(DmNet), nameof(DmHeal), target.playerID, amount);
        }

        [UnboundRPC]
        public static void DmHeal(int playerID, float amount)
        {
            Player p = Util.Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead || p.data.healthHandler == null) return;
            p.data.healthHandler.Heal(amount);
        }

        // Damage that no block absorbs, routed through HealthHandler.TakeDamage.
        internal static void Unblockable(Player target, Player dealer, Vector2 dir, float damage)
        {
            // The damage amount travels as the length of the vector: a zero direction falls back
            // to straight up, and -1 marks a missing dealer.
            if (target == null || damage <= 0f) return;
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            int src = dealer != null ? dealer.playerID : -1;
            DmUnblockable(target.playerID, src, d.x * damage, d.y * damage);
            if (Util.Players.Networked)
                NetworkingManager.RPC_Others(typeof(DmNet), nameof(DmUnblockable), target.playerID, src, d.x * damage, d.y * damage);
        }

        [UnboundRPC]
        public static void DmUnblockable(int playerID, int dealerID, float dx, float dy)
        {
            Player p = Util.Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead || p.data.healthHandler == null) return;
            try
            {
                // Runs on every client that receives the call. The dealer is resolved from the
                // sent ID on each one.
                p.data.healthHandler.TakeDamage(new Vector2(dx, dy), p.transform.position, null, Util.Players.ById(dealerID), true, true);
            }
            catch (Exception e) { DmLog.Warn("Unblockable damage", e); }
        }

        // A health hit through the damage event: `dir` is the direction of the blow.
        internal static void Hit(Player target, Player dealer, Vector2 dir, float damage)
        {
            // Makes no RPC here. It calls CallTakeDamage only on the current client and returns
            // early on dead targets or non-positive damage.
            if (target == null || target.data == null || target.data.dead || damage <= 0f) return;
            HealthHandler hh = target.data.healthHandler;
            if (hh == null) return;
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            hh.CallTakeDamage(d * damage, target.transform.position, null, dealer, true);
        }
    }
}
