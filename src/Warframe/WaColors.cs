/*
 * Fixed WARFRAME colour palette, plus A, which returns a colour with only its alpha replaced so
 * effects can fade a palette colour without changing it.
 */
using UnityEngine;

namespace ElnoTix.Sections.Warframe
{
    /// <summary>WARFRAME palette.</summary>
    internal static class WaColors
    {
        /// <summary>
        /// Color is a struct, so the palette fields stay unchanged. For example, A(Gold, 0.5f)
        /// gives (1, 0.82, 0.36, 0.5).
        /// </summary>
        internal static Color A(Color c, float a) => new Color(c.r, c.g, c.b, a);

        internal static readonly Color Gold = new Color(1f, 0.82f, 0.36f, 1f);
        internal static readonly Color PaleGold = new Color(1f, 0.95f, 0.78f, 1f);
        internal static readonly Color White = new Color(0.97f, 0.98f, 1f, 1f);
        internal static readonly Color Azure = new Color(0.45f, 0.78f, 1f, 1f);
        internal static readonly Color Iron = new Color(0.62f, 0.62f, 0.66f, 1f);
        internal static readonly Color Ice = new Color(0.72f, 0.92f, 1f, 1f);
        internal static readonly Color Violet = new Color(0.68f, 0.35f, 1f, 1f);
        internal static readonly Color Antimatter = new Color(1f, 0.45f, 0.85f, 1f);
        internal static readonly Color Ember = new Color(1f, 0.48f, 0.12f, 1f);
        internal static readonly Color Flame = new Color(1f, 0.78f, 0.25f, 1f);
        internal static readonly Color Volt = new Color(0.55f, 0.85f, 1f, 1f);
        internal static readonly Color Mark = new Color(1f, 0.22f, 0.25f, 1f);
        internal static readonly Color Dark = new Color(0.07f, 0.06f, 0.05f, 1f);
    }
}
