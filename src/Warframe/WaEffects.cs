/*
 * Shared helpers: a log that writes each keyed message only once, number formatters for display
 * text, and a per-type registry of live components whose ForEach logs a failing action once and
 * carries on.
 */
using System;
using System.Collections.Generic;
using UnboundLib;
using UnityEngine;

namespace ElnoTix.Sections.Warframe
{
    /// <summary>Outcome-only log lines, once per distinct message.</summary>
    internal static class WaLog
    {
        private static readonly HashSet<string> Seen = new HashSet<string>();

        internal static void Once(string key, string message)
        {
            // Messages are deduplicated by key, not by text. The key is recorded even when
            // Plugin.Log is null, so that message is not logged later either.
            if (Seen.Add(key)) Plugin.Log?.LogInfo("[WARFRAME] " + message);
        }

        internal static void Warn(string where, Exception e)
        {
            // The warn: prefix keeps warning keys apart from Once keys. The inner exception's
            // message is preferred when one exists.
            if (Seen.Add("warn:" + where))
                Plugin.Log?.LogWarning("[WARFRAME] " + where + ": " + (e.InnerException ?? e).Message);
        }
    }

    internal static class WaFmt
    {
        /// <summary>
        /// 2.5 gives "2.5s", 3 gives "3s", and 12.4 gives "12s".
        /// </summary>
        internal static string Secs(float v) => v.ToString(v < 10f ? "0.#" : "0") + "s";
        internal static string Num(float v) => v.ToString("0");
        internal static string Pct(float frac) => "+" + Mathf.RoundToInt(frac * 100f) + "%";
        internal static string Ordinal(int n)
        {
            // Values below 1 count as 1, which returns empty. Otherwise 2 gives "2nd ", 11 gives
            // "11th " and 21 gives "21st ", with the trailing space included.
            n = Mathf.Max(1, n);
            if (n == 1) return "";
            int ten = n % 100, one = n % 10;
            string s = (ten >= 11 && ten <= 13) ? "th"
                : one == 1 ? "st" : one == 2 ? "nd" : one == 3 ? "rd" : "th";
            return n + s + " ";
        }
    }

    /// <summary>All live objects of one kind, for global effects (globes, walls, sensors).</summary>
    internal static class WaRegistry<T> where T : Component
    {
        internal static readonly List<T> All = new List<T>();

        internal static void ForEach(Action<T> a)
        {
            // Loops over a snapshot so actions may add to or remove from All. Unity's == also
            // skips destroyed components.
            foreach (var x in All.ToArray())
            {
                if (x == null) continue;
                try { a(x); } catch (Exception e) { WaLog.Warn(typeof(T).Name + " reset", e); }
            }
        }
    }
}
