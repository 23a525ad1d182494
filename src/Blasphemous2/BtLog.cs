using System.Collections.Generic;

namespace ElnoTix.Sections.Blasphemous2
{
    /// <summary>
    /// Logging that cannot spam: a message sent every frame prints once.
    /// Prefixed so the section's lines are easy to pick out of the log.
    /// </summary>
    internal static class BtLog
    {
        /// <summary>
        /// Shared across Once and WarnOnce; the "warn:" prefix keeps the same key usable once for
        /// each. Never cleared, so a key prints once per session.
        /// </summary>
        private static readonly HashSet<string> Seen = new HashSet<string>();

        internal static void Once(string key, string message)
        {
            if (!Seen.Add(key))
            {
                return;
            }
            // The null check keeps this quiet if called before the plugin logger exists.
            Plugin.Log?.LogInfo("[BLASPHEMOUS II] " + message);
        }

        internal static void WarnOnce(string key, string message)
        {
            if (!Seen.Add("warn:" + key))
            {
                return;
            }
            Plugin.Log?.LogWarning("[BLASPHEMOUS II] " + message);
        }
    }
}
