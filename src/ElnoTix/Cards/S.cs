using UnityEngine;

namespace ElnoTix.Cards
{
    // Stat lines and their amounts for card text.
    internal static class S
    {
        internal static CardInfoStat Good(string stat, string amount) { return new CardInfoStat { positive = true, stat = stat, amount = amount }; }
        internal static CardInfoStat Bad(string stat, string amount) { return new CardInfoStat { positive = false, stat = stat, amount = amount }; }

        // A multiplier as a change in percent: 1.3 -> "+30%", 0.85 -> "-15%".
        internal static string Pct(float multiplier)
        {
            int p = Mathf.RoundToInt((multiplier - 1f) * 100f);
            return (p >= 0 ? "+" : "") + p + "%";
        }
    }
}
