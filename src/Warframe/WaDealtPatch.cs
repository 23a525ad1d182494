/*
 * Runs as a low-priority Harmony prefix on HealthHandler.CallTakeDamage, so it can still scale the
 * damage vector before the original method applies it. It handles only hits by a local player on a
 * player of another team. WaPrimeState supplies a bonus fraction that multiplies the damage, and
 * the attacker's WaEnergy then gains energy from the boosted magnitude.
 */
using System;
using HarmonyLib;
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Warframe
{
    /// <summary>
    /// Every hit the local player deals to an enemy fills their energy; a primed enemy takes
    /// the Molecular Prime bonus damage first.
    /// </summary>
    [HarmonyPatch(typeof(HealthHandler), "CallTakeDamage")]
    internal static class WaDealtPatch
    {
        [HarmonyPriority(Priority.Low)]
        private static void Prefix(ref Vector2 damage, Player damagingPlayer,
            CharacterData ___data, bool __runOriginal)
        {
            // Skips when an earlier prefix already cancelled the original, when attacker or victim
            // data is missing, or when the hit is zero, so empty hits never grant energy.
            if (!__runOriginal || damagingPlayer == null || ___data == null || damage == Vector2.zero)
            {
                return;
            }
            try
            {
                Player player = ___data.player;
                // Self-hits and friendly fire neither take the bonus nor grant energy.
                if (player == null || player == damagingPlayer || player.teamID == damagingPlayer.teamID)
                {
                    return;
                }
                if (!Players.IsLocal(damagingPlayer.data) || WaNet.Blocking(player))
                {
                    return;
                }
                float bonus = WaPrimeState.BonusFor(player, damagingPlayer);
                if (bonus > 0f)
                {
                    // Example: a bonus of 0.25 turns a (10, 0) hit into (12.5, 0).
                    damage *= 1f + bonus;
                    WaLog.Once("prime_bonus",
                        "Molecular Prime: primed enemy took +" + (bonus * 100f).ToString("0")
                        + "% damage for the first time.");
                }
                WaEnergy energy = WaEnergy.Of(damagingPlayer);
                if (energy != null)
                {
                    // Gain is taken after the bonus, so priming also raises the energy earned. A
                    // negative EnPerDamage is clamped to zero, so a hit never drains energy.
                    energy.Gain(damage.magnitude * Mathf.Max(0f, WaCfg.EnPerDamage.Value));
                }
            }
            catch (Exception ex) { WaLog.Warn("Damage dealt", ex); }
        }
    }
}
