using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.EldenRing
{
    /// <summary>
    /// Replication plumbing for Elden Ring. Knockback is sent to every client and
    /// only the struck character's own client applies it.
    /// </summary>
    public static class ElNet
    {
        // Reflection passthroughs the handlers share.
        internal static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");
        internal static readonly FieldInfo SimulatedField = AccessTools.Field(typeof(PlayerVelocity), "simulated");

        private static int idCounter;

        /// <summary>
        /// Ids are the owner's playerID times a million plus a counter that wraps at a million, so
        /// ids from different owners never collide. Example: player 3, counter 42 gives 3000042. A
        /// null owner falls into the player-0 block. A volley of count bolts takes count ids in a
        /// row (baseId + i), so the next id starts past them.
        /// </summary>
        internal static int NextId(Player owner, int count = 1)
        {
            int first = idCounter + 1;
            idCounter += Mathf.Max(1, count);
            return (owner != null ? owner.playerID : 0) * 1000000 + first % 1000000;
        }

        // ---------------------------------------------------------------
        // Knockback
        // ---------------------------------------------------------------
        /// <summary>
        /// Throws a character. Applied locally and sent to the other clients;
        /// only the client that owns the target acts on it.
        /// </summary>
        internal static void Knock(Player target, Vector2 velocity, float flying)
        {
            // Near-zero knocks are dropped before any network traffic is sent.
            if (target == null || velocity.sqrMagnitude < 0.0001f) return;
            // The local call comes first because RPC_Others skips the sender, so without it the
            // sending client would never see its own knock.
            ElRpcKnock(target.playerID, velocity.x, velocity.y, flying);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(ElNet), nameof(ElRpcKnock),
                    target.playerID, velocity.x, velocity.y, flying);
            }
        }

        /// <summary>
        /// Sets the struck character's velocity on its own client and keeps it
        /// flying for a while. A blocking character takes no knock.
        /// </summary>
        [UnboundRPC]
        public static void ElRpcKnock(int playerID, float vx, float vy, float flying)
        {
            // Every client receives this call. The guards below make only the struck character's
            // own client change its velocity.
            Player player = Players.ById(playerID);
            if (player == null || player.data == null || player.data.dead) return;
            if (!Players.IsLocal(player.data)) return;
            // The block check runs on the target's client, so it sees that client's own block
            // state.
            if (Blocking(player)) return; // your own shield absorbs the knock

            try
            {
                PlayerVelocity pv = player.data.playerVel;
                if (VelocityField != null && pv != null)
                {
                    Vector2 v = (Vector2)VelocityField.GetValue(pv);
                    // Up to 8 units of speed already heading along the knock are
                    // kept on top of it; everything else is replaced.
                    Vector2 knock = new Vector2(vx, vy);
                    // Only speed already pointing along the knock counts, and speed against it is
                    // dropped. Example: knock (10,0) while moving (12,3) keeps min(12,8)=8, giving
                    // (18,0).
                    float along = Mathf.Max(0f, Vector2.Dot(v, knock.normalized));
                    VelocityField.SetValue(pv, knock + knock.normalized * Mathf.Min(along, 8f));
                }
                if (player.data.healthHandler != null)
                    player.data.healthHandler.flyingFor = Mathf.Max(player.data.healthHandler.flyingFor, flying);
            }
            catch (Exception ex) { ElLog.Warn("knock", "Knockback failed: " + ex.Message); }
        }

        // ---------------------------------------------------------------
        // Shared gameplay helpers
        // ---------------------------------------------------------------
        internal static bool Simulated(CharacterData d)
        {
            if (d == null || d.playerVel == null) return false;
            // A missing "simulated" field counts as simulated, so dashes still work if the
            // reflection lookup fails.
            return SimulatedField == null || (bool)SimulatedField.GetValue(d.playerVel);
        }

        internal static bool Blocking(Player p)
        {
            return p != null && p.data != null && p.data.block != null && p.data.block.IsBlocking();
        }

        internal static bool IsEnemy(Player me, Player other)
        {
            // A player counts as an enemy only when it is alive, active, on a different team and
            // not the caller.
            return me != null && other != null && other != me && other.data != null
                && !other.data.dead && other.teamID != me.teamID && other.gameObject.activeInHierarchy;
        }

        internal static List<Player> Enemies(Player me)
        {
            var list = new List<Player>();
            if (PlayerManager.instance == null || PlayerManager.instance.players == null) return list;
            foreach (Player p in PlayerManager.instance.players)
                if (IsEnemy(me, p)) list.Add(p);
            return list;
        }

        // The nearest enemy inside a range and (optionally) a forward cone
        internal static Player Nearest(Player me, Vector2 from, float range, Vector2 heading = default, float coneDeg = 180f)
        {
            Player best = null;
            // Starting the best distance at range squared makes the range test and the
            // nearest-so-far test one comparison.
            float bestSqr = range * range;
            float cos = Mathf.Cos(Mathf.Clamp(coneDeg, 1f, 180f) * Mathf.Deg2Rad);
            // A zero heading or a cone of about 180 degrees or more turns the cone test off.
            // Enemies at the origin point always pass it.
            bool useCone = heading.sqrMagnitude > 0.0001f && coneDeg < 179f;

            foreach (Player enemy in Enemies(me))
            {
                Vector2 to = (Vector2)enemy.transform.position - from;
                float sqr = to.sqrMagnitude;
                if (sqr > bestSqr) continue;
                if (useCone && sqr > 0.0001f && Vector2.Dot(to / Mathf.Sqrt(sqr), heading.normalized) < cos) continue;
                best = enemy;
                bestSqr = sqr;
            }
            return best;
        }

        /// <summary>Damage scaling shared by all Elden Ring techniques.</summary>
        internal static float Power(Player p)
        {
            float gunScale = Technique.DamageScale((p != null && p.data != null && p.data.weaponHandler != null)
                ? p.data.weaponHandler.gun : null);
            // Gun scaling and every live buff on the player multiply together.
            return gunScale * ElBuffs.DamageMult(p);
        }

        internal static Map CurrentMap
        {
            get
            {
                if (MapManager.instance == null || MapManager.instance.currentMap == null) return null;
                return MapManager.instance.currentMap.Map;
            }
        }

        /// <summary>
        /// Pushes every loose box on the stage away from a point, weaker with distance.
        /// </summary>
        internal static void PushBoxes(Vector2 from, float range, float speed)
        {
            Map map = CurrentMap;
            if (map == null || map.allRigs == null) return;
            foreach (Rigidbody2D rig in map.allRigs)
            {
                if (rig == null || !rig.gameObject.activeInHierarchy) continue;
                Vector2 to = rig.position - from;
                float d = to.magnitude;
                // Rigs closer than 0.01 are skipped, which avoids dividing by zero when taking the
                // direction.
                if (d > range || d < 0.01f) continue;
                // An upward bias of 0.6 lifts crates as well as pushing them away.
                Vector2 dir = (to / d + Vector2.up * 0.6f).normalized;
                // The push falls off linearly to half strength at the edge of the range. Example:
                // at d = range/2 it is 0.75 of speed.
                rig.velocity += dir * speed * (1f - 0.5f * d / range);
            }
        }
    }

    /// <summary>
    /// Timed buff windows, e.g. "+50% damage for 12s". Entries are keyed by owner
    /// and source so two sources do not overwrite each other.
    /// </summary>
    internal static class ElBuffs
    {
        private sealed class Buff
        {
            public float Until;
            public float Damage = 1f;
            public float Taken = 1f;
        }

        private static readonly Dictionary<string, Buff> Live = new Dictionary<string, Buff>();

        /// <summary>
        /// Keys are "playerID|source". Prefix matching on "id|" keeps player 1 from matching player
        /// 12.
        /// </summary>
        private static string Key(int playerID, string source) => playerID + "|" + source;

        internal static void Set(int playerID, string source, float seconds, float damage, float taken = 1f)
        {
            // Setting the same owner and source again replaces the old window instead of stacking
            // it. Negative inputs are clamped to zero.
            Live[Key(playerID, source)] = new Buff
            {
                Until = Time.time + Mathf.Max(0f, seconds),
                Damage = Mathf.Max(0f, damage),
                Taken = Mathf.Max(0f, taken)
            };
        }

        internal static bool Active(Player p, string source)
        {
            if (p == null) return false;
            return Live.TryGetValue(Key(p.playerID, source), out Buff b) && Time.time < b.Until;
        }

        internal static float DamageMult(Player p)
        {
            if (p == null || Live.Count == 0) return 1f;
            float m = 1f;
            foreach (KeyValuePair<string, Buff> kv in Live)
                if (Time.time < kv.Value.Until && kv.Key.StartsWith(p.playerID + "|")) m *= kv.Value.Damage;
            return m;
        }

        internal static float TakenMult(Player p)
        {
            if (p == null || Live.Count == 0) return 1f;
            float m = 1f;
            foreach (KeyValuePair<string, Buff> kv in Live)
                if (Time.time < kv.Value.Until && kv.Key.StartsWith(p.playerID + "|")) m *= kv.Value.Taken;
            return m;
        }

        internal static void ClearPlayer(int playerID)
        {
            var drop = new List<string>();
            foreach (string k in Live.Keys) if (k.StartsWith(playerID + "|")) drop.Add(k);
            foreach (string k in drop) Live.Remove(k);
        }

        internal static void ClearAll() => Live.Clear();
    }
}
