/*
 * Rolls random gun buffs and an optional curse for one Riven Mod copy, changing the given Gun and
 * GunAmmo in place. Roll seeds a xorshift generator from the player ID, the copy number and an
 * FNV-1a hash of the card names in the deck, so the same inputs always give the same rolls. It
 * draws distinct buffs by weight through PickBuff and applies each through ApplyBuff. It then
 * maybe applies one curse through ApplyCurse and logs what was rolled.
 */
using System;
using ElnoTix.Cards;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.Tenno
{
    public class TnRiven : MonoBehaviour
    {
        /// <summary>Weighted buff pool.</summary>
        private static readonly int[] Weights = { 3, 3, 3, 2, 2, 2, 1 };

        /// <summary>
        /// Deterministic xorshift rng, seeded per player, copy and deck,
        /// so each copy rolls its own result.
        /// </summary>
        private sealed class Rng
        {
            private uint s;

            internal Rng(int playerID, int copy, uint deck)
            {
                s = ((uint)((playerID + 1) * 73856093) ^ (uint)(copy * 19349663)) ^ (deck * 83492791u) ^ 0x9E3779B9u;
                // A zero xorshift state stays zero forever, so it is replaced with a fixed nonzero
                // seed.
                if (s == 0) s = 0x01234567u;
                // Discards four outputs so the first value used has already been mixed.
                for (int i = 0; i < 4; i++) Next();
            }

            internal float Next()
            {
                s ^= s << 13;
                s ^= s >> 17;
                s ^= s << 5;
                // Keeps the low 24 bits and divides by 2^24, giving a float in [0, 1) that never
                // reaches 1.
                return (s & 0xFFFFFF) / 16777216f;
            }

            /// <summary>
            /// Returns a value in [a, b). The upper bound b is never reached.
            /// </summary>
            internal float Range(float a, float b) => a + (b - a) * Next();
        }

        private static uint DeckHash(Player p)
        {
            // FNV-1a over each card name followed by '|', so order and name boundaries change the
            // hash: ["ab","c"] and ["a","bc"] differ. A null card hashes as an empty name.
            uint h = 2166136261u;
            var list = p.data != null ? p.data.currentCards : null;
            // With no data or no card list, the hash is just the starting value.
            if (list == null) return h;
            foreach (CardInfo c in list)
            {
                string n = c != null ? c.cardName : "";
                for (int i = 0; i < n.Length; i++)
                    h = (h ^ n[i]) * 16777619u;
                h = (h ^ '|') * 16777619u;
            }
            return h;
        }

        internal static void Roll(Player p, int copy, Gun gun, GunAmmo ammo)
        {
            if (p == null || gun == null) return;

            var rng = new Rng(p.playerID, copy, DeckHash(p));
            // k scales every roll and is clamped to 0.1..3. The buff count is clamped to 1..4, so
            // at most 4 of the 7 buffs are drawn.
            float k = Mathf.Clamp(TnConfig.RivenStrength.Value, 0.1f, 3f);
            int count = Mathf.Clamp(TnConfig.RivenBuffs.Value, 1, 4);
            var taken = new System.Collections.Generic.List<int>();
            var names = new System.Collections.Generic.List<string>();

            for (int i = 0; i < count; i++)
            {
                int pick = PickBuff(rng, taken);
                // Stops early if PickBuff finds no untaken buff left.
                if (pick < 0) break;
                taken.Add(pick);
                names.Add(ApplyBuff(pick, rng, k, gun, ammo));
            }

            string curse = null;
            if (rng.Next() < Mathf.Clamp01(TnConfig.RivenCurseChance.Value))
                curse = ApplyCurse((int)(rng.Next() * 5) % 5, rng, k, gun, ammo);

            Plugin.Log?.LogInfo($"[TENNO] Riven Mod rolled for player {p.playerID} (copy {copy}): {string.Join(", ", names.ToArray())}" +
                (curse != null ? $" | curse: {curse}" : " | no curse"));
        }

        private static int PickBuff(Rng rng, System.Collections.Generic.List<int> taken)
        {
            float total = 0f;
            for (int i = 0; i < Weights.Length; i++)
                if (!taken.Contains(i)) total += Weights[i];
            if (total <= 0f) return -1;

            // Roulette pick over untaken buffs. Example: with buff 0 taken, total is 13. For r =
            // 4.5, subtracting 3 for buff 1 leaves 1.5, and subtracting 3 for buff 2 leaves -1.5,
            // so buff 2 is picked.
            float r = rng.Next() * total;
            for (int i = 0; i < Weights.Length; i++)
            {
                if (taken.Contains(i)) continue;
                r -= Weights[i];
                if (r < 0f) return i;
            }
            return -1;
        }

        private static string ApplyBuff(int which, Rng rng, float k, Gun gun, GunAmmo ammo)
        {
            switch (which)
            {
                case 0:
                {
                    // The roll range is scaled by k. Example: k = 1.5 and a roll of 0.30 give +45%
                    // damage.
                    float f = rng.Range(0.25f, 0.45f) * k;
                    gun.damage *= 1f + f;
                    return $"+{f * 100f:0}% damage";
                }
                case 1:
                {
                    float f = rng.Range(0.20f, 0.40f) * k;
                    // attackSpeed is divided because a larger value fires slower. With f = 0.3 it
                    // becomes attackSpeed / 1.3.
                    gun.attackSpeed /= 1f + f;
                    return $"+{f * 100f:0}% fire rate";
                }
                case 2:
                {
                    // Capped at 0.7 so the reload multiplier never drops to zero or below.
                    float f = Mathf.Clamp(rng.Range(0.25f, 0.40f) * k, 0f, 0.7f);
                    if (ammo != null) ammo.reloadTimeMultiplier *= 1f - f;
                    return $"-{f * 100f:0}% reload time";
                }
                case 3:
                {
                    float f = rng.Range(0.30f, 0.60f) * k;
                    gun.projectileSpeed *= 1f + f;
                    return $"+{f * 100f:0}% bullet speed";
                }
                case 4:
                {
                    // Example: k = 1 and a roll of 3.6 round to 4. The result is at least 1, and
                    // maxAmmo stays within 1..90.
                    int add = Mathf.Max(1, Mathf.RoundToInt(rng.Range(2f, 4.49f) * k));
                    if (ammo != null) ammo.maxAmmo = Mathf.Clamp(ammo.maxAmmo + add, 1, 90);
                    return $"+{add} ammo";
                }
                case 5:
                {
                    // Two bounces come with chance 0.25 × k, which reaches at most 0.75 at k = 3.
                    int add = rng.Next() < 0.25f * k ? 2 : 1;
                    gun.reflects += add;
                    return $"+{add} bounce";
                }
                // Covers index 6, the weight-1 extra bullet.
                default:
                    gun.numberOfProjectiles += 1;
                    gun.spread += 0.03f;
                    return "+1 bullet per shot";
            }
        }

        private static string ApplyCurse(int which, Rng rng, float k, Gun gun, GunAmmo ammo)
        {
            switch (which)
            {
                case 0:
                {
                    // The damage curse is capped at 50%.
                    float f = Mathf.Clamp(rng.Range(0.10f, 0.15f) * k, 0f, 0.5f);
                    gun.damage *= 1f - f;
                    return $"-{f * 100f:0}% damage";
                }
                case 1:
                {
                    float f = rng.Range(0.15f, 0.25f) * k;
                    if (ammo != null) ammo.reloadTimeMultiplier *= 1f + f;
                    return $"+{f * 100f:0}% reload time";
                }
                case 2:
                {
                    float f = rng.Range(0.04f, 0.08f) * k;
                    gun.spread += f;
                    // Spread is reported as the raw added amount with two decimals, not as a
                    // percent.
                    return $"+{f:0.00} spread";
                }
                case 3:
                {
                    float f = Mathf.Clamp(rng.Range(0.12f, 0.20f) * k, 0f, 0.6f);
                    gun.projectileSpeed *= 1f - f;
                    return $"-{f * 100f:0}% bullet speed";
                }
                default:
                {
                    float f = rng.Range(0.10f, 0.15f) * k;
                    gun.attackSpeed *= 1f + f;   // bigger attackSpeed = slower
                    // The label turns the slowdown into a rate drop. With f = 0.12, the rate falls
                    // by 0.12 / 1.12, about 11%.
                    return $"-{f / (1f + f) * 100f:0}% fire rate";
                }
            }
        }
    }
}
