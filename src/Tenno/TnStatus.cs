/*
 * Builds a five-bit status mask for a player from the game's slow, stun, silence and flying state
 * plus damage-over-time end times, and counts its set bits. The end times live in DotUntil,
 * written by a postfix on HealthHandler.TakeDamageOverTime and read by Mask; ClearAll empties it.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Sections.Tenno
{
    // Status bits: 1 slowed, 2 stunned, 4 silenced, 8 burning or poisoned, 16 knocked flying.
    internal static class TnStatus
    {
        internal static readonly Dictionary<int, float> DotUntil = new Dictionary<int, float>();

        internal static int Mask(Player t)
        {
            if (t == null || t.data == null) return 0;
            int mask = 0;
            CharacterData d = t.data;
            // Values at or under 0.05 are ignored, so a nearly finished slow or flight does not
            // count.
            if (d.stats != null && d.stats.GetSlow() > 0.05f) mask |= 1;
            if (d.isStunned) mask |= 2;
            if (d.isSilenced) mask |= 4;
            float until;
            if (DotUntil.TryGetValue(t.playerID, out until) && Time.time < until) mask |= 8;
            if (d.healthHandler != null && d.healthHandler.flyingFor > 0.05f) mask |= 16;
            return mask;
        }

        internal static int Count(int mask)
        {
            int n = 0;
            // Only the low five bits count; e.g. mask 13 (1 + 4 + 8) gives 3.
            for (int i = 0; i < 5; i++)
                if ((mask & (1 << i)) != 0) n++;
            return n;
        }

        internal static void ClearAll() { DotUntil.Clear(); }
    }

    // Remembers how long each player keeps taking damage over time.
    [HarmonyPatch(typeof(HealthHandler), "TakeDamageOverTime")]
    internal static class TnDotPatch
    {
        private static void Postfix(HealthHandler __instance, float time)
        {
            try
            {
                Player p = __instance != null ? __instance.GetComponent<Player>() : null;
                if (p == null) return;
                // Duration is clamped to 0.2–10 s, and a shorter new effect never shortens a later
                // recorded end.
                float until = Time.time + Mathf.Clamp(time, 0.2f, 10f);
                float current;
                if (!TnStatus.DotUntil.TryGetValue(p.playerID, out current) || current < until)
                    TnStatus.DotUntil[p.playerID] = until;
            }
            catch (Exception e) { TnLog.Warn("dot", "Damage-over-time tracking failed: " + e.Message); }
        }
    }
}
