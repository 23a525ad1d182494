/*
 * Fixed colours, all fully opaque and stored as static read-only values, plus a helper that makes
 * a translucent copy of any of them; channels are 0 to 1 floats, as UnityEngine.Color expects.
 */
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous2
{
    /// <summary>
    /// The section's palette, kept in one place so every card, particle
    /// and flash uses the same colours.
    /// </summary>
    internal static class BtColors
    {
        internal static readonly Color Gold = new Color(1f, 0.78f, 0.32f, 1f);
        internal static readonly Color Dawn = new Color(1f, 0.92f, 0.62f, 1f);
        internal static readonly Color Crimson = new Color(0.78f, 0.05f, 0.1f, 1f);
        internal static readonly Color Blood = new Color(0.45f, 0.02f, 0.05f, 1f);
        internal static readonly Color Bone = new Color(0.95f, 0.9f, 0.8f, 1f);
        internal static readonly Color Ember = new Color(1f, 0.45f, 0.1f, 1f);
        internal static readonly Color Flame = new Color(1f, 0.7f, 0.2f, 1f);
        internal static readonly Color Thunder = new Color(0.7f, 0.85f, 1f, 1f);
        internal static readonly Color Briar = new Color(0.35f, 0.75f, 0.35f, 1f);
        internal static readonly Color Silver = new Color(0.85f, 0.9f, 0.97f, 1f);
        internal static readonly Color Miasma = new Color(0.45f, 0.75f, 0.25f, 1f);
        internal static readonly Color Rot = new Color(0.45f, 0.2f, 0.55f, 1f);

        /// <summary>
        /// Returns the same RGB with alpha replaced rather than multiplied. Color is a struct, so
        /// the argument is left as it was. For example, A(Gold, 0.55f) gives (1, 0.78, 0.32, 0.55).
        /// </summary>
        internal static Color A(Color c, float a)
        {
            return new Color(c.r, c.g, c.b, a);
        }
    }
}
