/*
 * Shared palette of opaque colors for the DOOM effects, plus an alpha helper and small number
 * formatters used for card text.
 */
using UnityEngine;

namespace ElnoTix.Sections.Doom
{
    internal static class DmColors
    {
        /// <summary>
        /// Color is a struct, so c arrives as a copy: A(Hell, 0.5f) returns (1, 0.27, 0.06, 0.5)
        /// and leaves the readonly palette entry untouched.
        /// </summary>
        internal static Color A(Color c, float a) { c.a = a; return c; }

        internal static readonly Color Hell = new Color(1f, 0.27f, 0.06f, 1f);
        internal static readonly Color Ember = new Color(1f, 0.6f, 0.12f, 1f);
        internal static readonly Color Hot = new Color(1f, 0.92f, 0.65f, 1f);
        internal static readonly Color Blood = new Color(0.86f, 0.04f, 0.08f, 1f);
        internal static readonly Color Crucible = new Color(1f, 0.1f, 0.12f, 1f);
        internal static readonly Color Argent = new Color(0.36f, 1f, 0.3f, 1f);
        internal static readonly Color ArgentPale = new Color(0.8f, 1f, 0.7f, 1f);
        internal static readonly Color Quad = new Color(0.68f, 0.28f, 1f, 1f);
        internal static readonly Color Steel = new Color(0.86f, 0.9f, 0.95f, 1f);
        internal static readonly Color Stagger = new Color(1f, 0.55f, 0.1f, 1f);
        internal static readonly Color StaggerBlue = new Color(0.35f, 0.6f, 1f, 1f);
    }

    internal static class DmFmt
    {
        /// <summary>
        /// Below 10, the value keeps at most one decimal: 2.5 gives "2.5s" and 3 gives "3s". From
        /// 10 up it rounds to whole seconds, so 12.4 gives "12s". The decimal separator follows the
        /// current culture.
        /// </summary>
        internal static string Secs(float v) { return v.ToString(v < 10f ? "0.#" : "0") + "s"; }
        internal static string Num(float v) { return v.ToString("0"); }
        /// <summary>
        /// Takes a fraction, not a percent: 0.25 gives "25%", and 0.005 rounds to "0%" or "1%"
        /// under Mathf's banker's rounding.
        /// </summary>
        internal static string Pct(float share) { return Mathf.RoundToInt(share * 100f) + "%"; }
        internal static string PlusPct(float share) { return "+" + Mathf.RoundToInt(share * 100f) + "%"; }
    }
}
