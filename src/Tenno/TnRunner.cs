/*
 * Keeps a single hidden GameObject alive across scene loads whose Update calls TnDash.Watchdog
 * every frame; Ensure must run once to create it, and later calls do nothing.
 */
using System;
using UnityEngine;

namespace ElnoTix.Sections.Tenno
{
    // One global driver; each frame it runs the dash watchdog.
    public class TnRunner : MonoBehaviour
    {
        private static TnRunner instance;

        internal static void Ensure()
        {
            if (instance != null) return;
            GameObject go = new GameObject("GV_TnRunner");
            UnityEngine.Object.DontDestroyOnLoad(go);
            instance = go.AddComponent<TnRunner>();
        }

        private void Update()
        {
            try
            {
                TnDash.Watchdog();
            }
            catch (Exception e) { TnLog.Warn("runner", "Runner: " + e.Message); }
        }
    }
}
