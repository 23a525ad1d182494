using HarmonyLib;
using UnityEngine;
using ElnoTix.Util;
using ElnoTix.Core;

namespace ElnoTix.Sections.Frames
{
    /// <summary>The resets between rounds and battles.</summary>
    internal static class FrReset
    {
        private static int lastFrame = -1;
        private static bool lastStart;

        /// <summary>
        /// Idempotent within a frame for the same argument, so repeated calls do not
        /// re-arm every cooldown again.
        /// </summary>
        internal static void Run(bool battleStart)
        {
            // A second call in the same frame with the other flag still runs. Only a repeat of the
            // same argument is skipped.
            if (lastFrame == Time.frameCount && lastStart == battleStart) return;
            lastFrame = Time.frameCount;
            lastStart = battleStart;
            // Each clear gets its own guard so one failure cannot skip the clears after it.
            Try(FrInputLock.ReleaseAll);
            Try(FrStatus.ClearAll);
            Try(FrShields.ClearAll);
            Try(FrMove.ClearAll);
            Try(FrProj.ClearAll);
            Try(FrAura.ClearAll);
            Try(FrHide.ClearAll);
            // Cooldowns are re-armed only when a battle starts, not between rounds.
            if (battleStart) Try(FrAbility.RearmAll);
        }

        internal static void Try(System.Action a)
        {
            try { a(); } catch (System.Exception e) { FrLog.Warn("Round reset", e); }
        }
    }
}
