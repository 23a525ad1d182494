using System.Collections.Generic;
using BepInEx.Logging;

namespace ElnoTix.Sections.Tenno
{
    internal static class TnLog
    {
        /// <summary>
        /// Info and warning keys share this set; warnings are kept apart by their "warn:" prefix.
        /// </summary>
        private static readonly HashSet<string> Seen = new HashSet<string>();

        // One info line per event per session, so a long fight doesn't spam the console.
        internal static void First(string key, string message)
        {
            if (Seen.Add(key)) Plugin.Log?.LogInfo("[TENNO] " + message);
        }

        internal static void Warn(string key, string message)
        {
            // One warning per key per session, so it never buries the console.
            if (Seen.Add("warn:" + key)) Plugin.Log?.LogWarning("[TENNO] " + message);
        }
    }
}
