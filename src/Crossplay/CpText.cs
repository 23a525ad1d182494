/*
 * CpLog writes each message key to the plugin log only once per session. CpText formats numbers
 * into short display strings such as seconds, percentages and ordinals.
 */
using UnityEngine;

namespace ElnoTix.Sections.Crossplay;

// --- shared helpers --------------------------------------------------------

internal static class CpLog
{
    private static readonly System.Collections.Generic.HashSet<string> Seen = [];

    internal static void First(string key, string message)
    {
        // HashSet.Add returns false for a key already seen. A repeat is therefore dropped for as
        // long as the static set lives.
        if (Seen.Add(key))
        {
            Plugin.Log?.LogInfo($"[CROSSPLAY] {message}");
        }
    }

    internal static void Warn(string key, string message)
    {
        // The "warn:" prefix keeps warning keys apart from First keys, so the same key can log
        // once through each method.
        if (Seen.Add("warn:" + key))
        {
            Plugin.Log?.LogWarning($"[CROSSPLAY] {message}");
        }
    }
}

internal static class CpText
{
    internal static string Sec(float s) => s.ToString("0.#") + "s";
    internal static string Num(float v) => v.ToString("0.#");

    internal static string Share(float f) => (f * 100f).ToString("0") + "%";
    /// <summary>
    /// A multiplier of 1.25 shows as "+25%".
    /// </summary>
    internal static string Bonus(float mult) => "+" + ((mult - 1f) * 100f).ToString("0") + "%";

    internal static string Ordinal(int n)
    {
        // Numbers whose last two digits are 11 to 13 take "th": 112 gives "112th", while 122 gives
        // "122nd".
        int m = n % 100;
        string suffix = (m >= 11 && m <= 13) ? "th"
            : (n % 10 == 1) ? "st" : (n % 10 == 2) ? "nd" : (n % 10 == 3) ? "rd" : "th";
        return n + suffix;
    }
}
