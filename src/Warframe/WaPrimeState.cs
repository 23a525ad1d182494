/*
 * Keeps one mark per player id in a static dictionary. Set writes a mark, and IsPrimed, BonusFor
 * and SlowFactor read it. Expired marks are never removed: each query compares Time.time with
 * Until, so a stale entry answers false, a 0 bonus or a 1 slow factor until ClearAll or a new Set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElnoTix.Sections.Warframe
{
    /// <summary>Per-player mark: who set it, until when, the damage bonus it grants that player, and its slow.</summary>
    internal static class WaPrimeState
    {
        private sealed class Prime
        {
            public int By;
            public float Until;
            public float Bonus;
            public float Slow;
        }

        private static readonly Dictionary<int, Prime> Primes = new Dictionary<int, Prime>();

        internal static void Set(Player target, int byId, float seconds, float bonus, float slow)
        {
            if (target == null) return;
            // Indexer assignment replaces any earlier mark on this target, so a second marker
            // takes over the bonus and restarts the timer.
            Primes[target.playerID] = new Prime { By = byId, Until = Time.time + seconds, Bonus = bonus, Slow = slow };
        }

        internal static bool IsPrimed(Player p) => p != null && Primes.TryGetValue(p.playerID, out var prime) && Time.time < prime.Until;

        /// <summary>The bonus only applies to damage from the player who set the mark.</summary>
        internal static float BonusFor(Player victim, Player dealer)
        {
            if (Primes.Count == 0 || victim == null || dealer == null) return 0f;
            if (!Primes.TryGetValue(victim.playerID, out var prime) || prime.By != dealer.playerID || !(Time.time < prime.Until)) return 0f;
            return prime.Bonus;
        }

        internal static float SlowFactor(Player p)
        {
            if (Primes.Count == 0 || p == null) return 1f;
            if (!Primes.TryGetValue(p.playerID, out var prime) || !(Time.time < prime.Until)) return 1f;
            // Slow is clamped to 0..1, so 0.3 gives a 0.7 speed factor and 1.5 gives 0.
            return 1f - Mathf.Clamp01(prime.Slow);
        }

        internal static void ClearAll() => Primes.Clear();
    }
}
