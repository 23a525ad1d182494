using System.Collections.Generic;
using UnityEngine;

namespace ElnoTix.Sections.TheFinals
{
    // One logging helper for THE FINALS: each notice goes out once per key instead of every frame.
    internal static class TfLog
    {
        /// <summary>
        /// Keys live for the whole session and are never cleared, so each notice appears at most
        /// once per run.
        /// </summary>
        private static readonly HashSet<string> Seen = new HashSet<string>();
        internal static void First(string key, string message)
        {
            // Plugin.Log may be null before the plugin has started; the message is then dropped
            // but the key still counts as seen.
            if (Seen.Add(key)) Plugin.Log?.LogInfo("[THE FINALS] " + message);
        }
        internal static void Warn(string key, string message)
        {
            // The "warn:" prefix keeps warnings from sharing keys with First, so the same key can
            // log once at each level.
            if (Seen.Add("warn:" + key)) Plugin.Log?.LogWarning("[THE FINALS] " + message);
        }
    }

    // A list of live instances of a component; ForEach runs an action on each one still alive and logs
    // a failing one once instead of stopping the rest.
    internal static class TfRegistry<T> where T : Component
    {
        /// <summary>
        /// Components add and remove themselves; entries can be destroyed objects, which compare
        /// equal to null in Unity.
        /// </summary>
        internal static readonly List<T> All = new List<T>();
        internal static void ForEach(System.Action<T> a)
        {
            // Iterates a copy so the action may add to or remove from All without breaking the
            // loop.
            foreach (T t in All.ToArray())
            {
                // Skips destroyed components that were never removed.
                if (t == null) continue;
                // One failure is caught so the rest still run; the warning key is per type, so
                // only the first failure of each type is logged.
                try { a(t); }
                catch (System.Exception e) { TfLog.Warn("registry:" + typeof(T).Name, typeof(T).Name + " reset: " + e.Message); }
            }
        }
    }
}
