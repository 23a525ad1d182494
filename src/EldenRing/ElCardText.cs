/*
 * Formats card text: English ordinals and a base count with an optional per-copy bonus.
 */
using ElnoTix.Core;
using UnityEngine;

namespace ElnoTix.Sections.EldenRing
{
    internal static class ElCardText
    {
        /// <summary>
        /// 11–13 take "th" through n % 100: 12 gives "12th", 112 gives "112th", 22 gives "22nd".
        /// </summary>
        internal static string Ordinal(int n)
        {
            int rem = n % 100;
            if (rem >= 11 && rem <= 13) return n + "th";
            switch (n % 10)
            {
                case 1: return n + "st";
                case 2: return n + "nd";
                case 3: return n + "rd";
                default: return n + "th";
            }
        }

        internal static string WithPerCopy(int baseCount, int perCopy)
        {
            // (3, 1) gives "3 (+1)"; a per-copy value of zero or less shows only the base.
            return perCopy <= 0 ? baseCount.ToString() : string.Format("{0} (+{1})", baseCount, perCopy);
        }
    }
}
