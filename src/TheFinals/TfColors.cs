/*
 * Holds the shared tints for THE FINALS effects: opaque colors, one translucent Smoke, and A,
 * which copies a color's RGB with a new alpha. Show gathers five of them in a fixed order.
 */
using ElnoTix.Core;
using ElnoTix.Util;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.TheFinals
{
    internal static class TfColors
    {
        // A returns the same tint with the given alpha, for translucent looks.
        internal static Color A(Color c, float a) => new Color(c.r, c.g, c.b, a);
        internal static readonly Color Red = new Color(1f, 0.18f, 0.3f, 1f);
        internal static readonly Color Cyan = new Color(0.15f, 0.92f, 1f, 1f);
        internal static readonly Color Yellow = new Color(1f, 0.9f, 0.2f, 1f);
        internal static readonly Color Magenta = new Color(1f, 0.25f, 0.82f, 1f);
        internal static readonly Color Lime = new Color(0.5f, 1f, 0.3f, 1f);
        internal static readonly Color Orange = new Color(1f, 0.55f, 0.12f, 1f);
        internal static readonly Color Violet = new Color(0.65f, 0.38f, 1f, 1f);
        internal static readonly Color Goo = new Color(0.45f, 1f, 0.62f, 1f);
        internal static readonly Color Heal = new Color(0.35f, 1f, 0.55f, 1f);
        /// <summary>
        /// Smoke is the only entry with an alpha below 1 (0.55), so it draws see-through without
        /// going through A.
        /// </summary>
        internal static readonly Color Smoke = new Color(0.30f, 0.29f, 0.33f, 0.55f);
        /// <summary>
        /// An index into Show picks by this order, so reordering the array changes which tint each
        /// index gives.
        /// </summary>
        internal static readonly Color[] Show = { Red, Cyan, Yellow, Magenta, Lime };
    }
}
