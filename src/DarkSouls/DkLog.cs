/*
 * Logs a message only the first time its key appears. Warn prefixes keys with "warn:", so Once and
 * Warn can share a key and both still print.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElnoTix.Sections.DarkSouls
{
    internal static class DkLog
    {
        private static readonly HashSet<string> Seen = new HashSet<string>();

        internal static void Once(string key, string message)
        {
            if (Seen.Add(key)) Plugin.Log?.LogInfo("[DARK SOULS] " + message);
        }

        internal static void Warn(string key, string message)
        {
            if (Seen.Add("warn:" + key)) Plugin.Log?.LogWarning("[DARK SOULS] " + message);
        }
    }
}
