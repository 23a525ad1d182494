using System;
using UnityEngine;

namespace ElnoTix.Sections.EldenRing
{
    /// <summary>
    /// A persistent MonoBehaviour that runs the dash watchdog every frame.
    /// </summary>
    public class ElRunner : MonoBehaviour
    {
        private static ElRunner instance;

        internal static void Ensure()
        {
            if (instance != null) return;
            var go = new GameObject("GV_ElRunner");
            // The runner survives scene loads, so dashes keep being watched across map changes.
            DontDestroyOnLoad(go);
            instance = go.AddComponent<ElRunner>();
        }

        private void Update()
        {
            // Catches the case where PlayerVelocity.FixedUpdate never ticks a dash.
            try { ElDash.Watchdog(); }
            catch (Exception ex) { ElLog.Warn("runner", "Runner: " + ex.Message); }
        }
    }
}
