/*
 * Defines the shared colour palette for TENNO effects, all fully opaque, plus a helper that swaps
 * only the alpha so a palette colour can be drawn faded without a second definition.
 */
using UnityEngine;

namespace ElnoTix.Sections.Tenno
{
    internal static class TnColors
    {
        /// <summary>
        /// Keeps c's red, green and blue and replaces its alpha, e.g. A(Void, 0.85f) gives Void at
        /// 85% opacity.
        /// </summary>
        internal static Color A(Color c, float a) { return new Color(c.r, c.g, c.b, a); }

        internal static readonly Color Void = new Color(0.55f, 0.85f, 1f, 1f);
        internal static readonly Color White = new Color(0.93f, 0.97f, 1f, 1f);
        internal static readonly Color Deep = new Color(0.22f, 0.45f, 1f, 1f);
        internal static readonly Color Energy = new Color(0.35f, 1f, 0.95f, 1f);
        internal static readonly Color Riven = new Color(0.72f, 0.42f, 1f, 1f);
        internal static readonly Color Gold = new Color(1f, 0.86f, 0.38f, 1f);

        /// <summary>
        /// Entries follow the same order as the TnStatus mask bits, so entry i lines up with bit 1
        /// &lt;&lt; i.
        /// </summary>
        internal static readonly Color[] Status = new[]
        {
            new Color(0.45f, 0.8f, 1f, 1f),     // slowed  (frost)
            new Color(1f, 0.95f, 0.35f, 1f),    // stunned (shock)
            new Color(0.75f, 0.45f, 1f, 1f),    // silenced
            new Color(0.5f, 1f, 0.35f, 1f),     // burning / poisoned
            new Color(1f, 0.55f, 0.25f, 1f),    // knocked flying
        };
    }
}
