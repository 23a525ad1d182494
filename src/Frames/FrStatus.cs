/*
 * Tracks timed effects per player, one value and one end time for each of eight kinds, checked
 * against Time.time so an expired slot simply reads 0. Apply and Clear write locally and send the
 * same FrStatusSet call to other peers, and each peer works out the end time from its own clock.
 * ActiveCount rises with each non-clearing set and falls only in ClearAll, so the movement and jam
 * patches treat zero as "nothing applied since the last clear".
 */
using System.Collections.Generic;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Frames
{
    // Per-player timed effects, one value and end time per kind.
    // Every side keeps its own table: the sender applies locally and tells the others.
    public static class FrStatus
    {
        internal const int Vuln = 0;
        internal const int Buff = 1;
        internal const int Slow = 2;
        internal const int Jam = 3;
        internal const int Reduce = 4;
        internal const int Intangible = 5;
        internal const int Float = 6;
        internal const int Hold = 7;
        private const int Kinds = 8;

        private sealed class Row
        {
            /// <summary>
            /// End times in Time.time seconds, indexed by kind.
            /// </summary>
            public readonly float[] Until = new float[Kinds];
            public readonly float[] Value = new float[Kinds];
        }

        private static readonly Dictionary<int, Row> Rows = new Dictionary<int, Row>();

        internal static int ActiveCount { get; private set; }

        internal static float Value(Player p, int kind)
        {
            Row r;
            if (p == null || !Rows.TryGetValue(p.playerID, out r)) return 0f;
            // The slot is live strictly before its end time.
            return Time.time < r.Until[kind] ? r.Value[kind] : 0f;
        }

        internal static bool Has(Player p, int kind)
        {
            return Value(p, kind) > 0f;
        }

        /// <summary>
        /// Remaining seconds, floored at 0 once the effect has ended.
        /// </summary>
        internal static float Left(Player p, int kind)
        {
            Row r;
            if (p == null || !Rows.TryGetValue(p.playerID, out r)) return 0f;
            return Mathf.Max(0f, r.Until[kind] - Time.time);
        }

        internal static void Apply(Player target, int kind, float value, float seconds)
        {
            // A non-positive value or duration is ignored, so clearing must go through Clear,
            // which sends zero seconds.
            if (target == null || seconds <= 0f || value <= 0f) return;
            FrStatusSet(target.playerID, kind, value, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(FrStatus), "FrStatusSet",
                    new object[] { target.playerID, kind, value, seconds });
        }

        internal static void Clear(Player target, int kind)
        {
            if (target == null) return;
            FrStatusSet(target.playerID, kind, 0f, 0f);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(FrStatus), "FrStatusSet",
                    new object[] { target.playerID, kind, 0f, 0f });
        }

        [UnboundRPC]
        public static void FrStatusSet(int playerID, int kind, float value, float seconds)
        {
            // Kind can come from other peers, so out-of-range kinds are dropped instead of
            // indexing past the arrays.
            if (kind < 0 || kind >= Kinds) return;
            Row r;
            if (!Rows.TryGetValue(playerID, out r)) Rows[playerID] = r = new Row();
            if (seconds <= 0f)
            {
                r.Until[kind] = 0f;
                r.Value[kind] = 0f;
                return;
            }
            // Re-applying never drops below what's already running, so a spammed debuff can't shrink.
            bool live = Time.time < r.Until[kind];
            // Example: Slow 0.3 with 2 s left, then 0.2 for 5 s, keeps 0.3 and ends in 5 s; then
            // 0.5 for 1 s raises the value to 0.5 and keeps the later end.
            r.Value[kind] = live ? Mathf.Max(r.Value[kind], value) : value;
            r.Until[kind] = Mathf.Max(live ? r.Until[kind] : 0f, Time.time + seconds);
            // Counts every call that gets this far, remote ones included, and never decreases when
            // an effect expires.
            ActiveCount++;
        }

        internal static void ClearAll()
        {
            Rows.Clear();
            ActiveCount = 0;
        }
    }
}
