using System;
using ElnoTix.Core;
using ElnoTix.Sections.TheFinals;
using ElnoTix.Util;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Sections.Crossplay
{
    /// <summary>The Devil Warhead's RPG-7 blast also scatters bomblet shots around the blast, and the RPG-7
    ///  reload is shortened. Only the local owner of the card scatters bomblets.</summary>
    public class CpWarheadEffect : MonoBehaviour
    {
        /// <summary>Each boom: <c>CpBolt</c> shots fan out upward around the blast.</summary>
        internal static void OnBoom(int playerID, Vector2 at)
        {
            Player p = Players.ById(playerID);
            // Bomblets spawn only for a living local owner of this card, so a blast is not
            // scattered once per client.
            if (p == null || p.GetComponent<CpWarheadEffect>() == null || !Players.IsLocal(p.data) || p.data.dead) return;
            // The bomblet count is held to 0..8, and zero stops before any damage or spread is
            // worked out.
            int n = Mathf.Clamp(CpCfg.DwBomblets.Value, 0, 8);
            if (n == 0) return;
            float dmg = Mathf.Max(0f, CpCfg.DwBombDamage.Value) * CpNet.Scale(p);
            float spread = Mathf.Max(2f, CpCfg.DwScatter.Value);
            for (int i = 0; i < n; i++)
            {
                // A centred fan spanning most of the upward half circle, so the bomblets read as debris.
                float t = n == 1 ? 0.5f : (float)i / (n - 1);
                // Angles run evenly from 20° to 160°. With n = 3 that gives 20°, 90° and 160°, and
                // a single bomblet goes straight up at 90°.
                float deg = Mathf.Lerp(20f, 160f, t) * Mathf.Deg2Rad;
                // Each shot's speed varies ±15% around the scatter value, and the extra upward
                // push keeps even the flat 20° and 160° shots climbing.
                Vector2 fan = new Vector2(Mathf.Cos(deg), Mathf.Sin(deg)) * spread * UnityEngine.Random.Range(0.85f, 1.15f)
                              + Vector2.up * 3f;
                // Shots start 0.5 units out along their own heading, and the last argument steps
                // by 0.06 per shot (0.45, 0.51, ...).
                CpBolt.Fire(p, CpBolt.Bomblet, at + fan.normalized * 0.5f, fan, dmg, null, 0.45f + 0.06f * i);
            }
            CpLog.First("warhead", "Devil Warhead: an RPG-7 blast scattered " + n + " bomblets for the first time.");
        }

        /// <summary>After an RPG-7 (<see cref="TfRpg"/>) reload has been set: only a configured share of the
        ///  remaining cooldown is kept.</summary>
        internal static void OnRocket(TfRpg rpg, float before)
        {
            // This only acts when the set just lengthened the reload, so an unchanged or shortened
            // reload is never cut twice.
            if (rpg == null || rpg.readyAt <= before || rpg.Owner == null || rpg.Owner.GetComponent<CpWarheadEffect>() == null) return;
            float keep = rpg.readyAt - Time.time;
            // Only the remaining time is scaled. For example, 4 s left with a share of 0.5 gives 2
            // s. The share is held to 0.2..1 and the result never drops below 0.5 s.
            rpg.readyAt = Time.time + Mathf.Max(0.5f, keep * Mathf.Clamp(CpCfg.DwRpgCooldown.Value, 0.2f, 1f));
            CpLog.First("warheadreload", "Devil Warhead: RPG-7 reload cut to " + (rpg.readyAt - Time.time).ToString("0.0") + "s.");
        }
    }
}
