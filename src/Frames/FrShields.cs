/*
 * Keeps damage-absorbing pools keyed by player and source in a sorted dictionary, so a player's
 * pools drain in ascending source order. Set writes the value locally and sends the same
 * FrShieldSet call to other peers; a pool at or below 0.01 is deleted rather than stored. The
 * DoDamage prefix calls Drain on every peer, which subtracts damage pool by pool, scales the
 * damage vector to what remains and raises the Absorbed and Broken events.
 */
using System;
using System.Collections.Generic;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Frames
{
    // Damage absorbing pools, one per source per player, drained before the player takes the hit.
    // Every peer keeps its own pools; Set replicates a new figure to everyone else.
    public static class FrShields
    {
        /// <summary>
        /// Source ids form the high half of each key and so fix the drain order.
        /// </summary>
        internal const int Revenant = 1;
        internal const int IronSkin = 2;
        internal const int Rally = 3;

        // Broken fires only on the shielded player's own machine, when a pool runs out.
        internal static event Action<Player, int> Broken;
        internal static event Action<Player, int, float> Absorbed;

        private static readonly SortedDictionary<long, float> Pools = new SortedDictionary<long, float>();

        private static long Key(int playerID, int src)
        {
            // Example: player 3 with Rally (3) gives 3 << 32 | 3; the uint cast stops a negative
            // player id from sign-extending into the source bits.
            return ((long)src << 32) | (uint)playerID;
        }

        internal static float Get(Player p, int src)
        {
            float v;
            return p != null && Pools.TryGetValue(Key(p.playerID, src), out v) ? v : 0f;
        }

        internal static float Total(Player p)
        {
            if (p == null || Pools.Count == 0) return 0f;
            float total = 0f;
            foreach (var kv in Pools)
                if ((int)(kv.Key & 0xFFFFFFFF) == p.playerID) total += kv.Value;
            return total;
        }

        internal static void Set(Player p, int src, float pool)
        {
            if (p == null) return;
            FrShieldSet(p.playerID, src, Mathf.Max(0f, pool));
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(FrShields), "FrShieldSet", new object[] { p.playerID, src, Mathf.Max(0f, pool) });
        }

        [UnboundRPC]
        public static void FrShieldSet(int playerID, int src, float pool)
        {
            long key = Key(playerID, src);
            if (pool <= 0.01f) Pools.Remove(key);
            else Pools[key] = pool;
        }

        // Eats incoming damage from the player's pools in key order and scales the vector
        // down to what is left.
        internal static void Drain(Player p, ref Vector2 damage)
        {
            if (p == null || Pools.Count == 0) return;
            float total = damage.magnitude;
            if (total <= 0f) return;

            List<long> mine = null;
            foreach (var kv in Pools)
            {
                // Keys are gathered first because the loop below changes the dictionary.
                if ((int)(kv.Key & 0xFFFFFFFF) != p.playerID || kv.Value <= 0f) continue;
                (mine ?? (mine = new List<long>())).Add(kv.Key);
            }
            if (mine == null) return;

            float left = total;
            // Example: 10 damage against Revenant 4 and IronSkin 20 empties Revenant, takes 6 from
            // IronSkin leaving 14, and ends with left 0, so the hit is fully soaked.
            for (int i = 0; i < mine.Count && left > 0f; i++)
            {
                long key = mine[i];
                float pool = Pools[key];
                float taken = Mathf.Min(pool, left);
                left -= taken;
                pool -= taken;
                int src = (int)(key >> 32);
                if (pool <= 0.01f) Pools.Remove(key);
                else Pools[key] = pool;
                try
                {
                    if (Absorbed != null) Absorbed(p, src, taken);
                    // Absorbed fires on every peer, Broken only where the shielded player is
                    // local.
                    if (pool <= 0.01f && Players.IsLocal(p.data) && Broken != null) Broken(p, src);
                }
                catch (Exception e) { FrLog.Warn("Shield event", e); }
            }
            // Scales the vector by the share left over, keeping its direction; an unabsorbed hit
            // keeps factor 1.
            damage = damage * (left / total);
        }

        internal static void ClearAll()
        {
            Pools.Clear();
        }
    }
}
