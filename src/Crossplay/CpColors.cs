/*
 * A fixed palette of Unity colours grouped by realm, plus a helper that swaps only the alpha of
 * any colour. The entries are static readonly and built once. Other Crossplay code reads them and
 * usually passes them through A to set a per-effect transparency.
 */
using UnityEngine;

namespace ElnoTix.Sections.Crossplay;

// Crossplay's own palette.
internal static class CpColors
{
    /// <summary>
    /// Keeps r, g and b and replaces alpha outright. For example, A(Star, 0.85f) gives (0.25, 0.45,
    /// 1, 0.85).
    /// </summary>
    internal static Color A(Color c, float a) => new(c.r, c.g, c.b, a);

    // Dark Souls
    internal static readonly Color Crimson = new(0.86f, 0.08f, 0.14f, 1f);
    internal static readonly Color Blood = new(0.55f, 0.02f, 0.06f, 1f);
    internal static readonly Color Bone = new(0.95f, 0.9f, 0.82f, 1f);
    internal static readonly Color Gold = new(1f, 0.82f, 0.3f, 1f);

    // Shadow the Hedgehog
    internal static readonly Color Red = new(1f, 0.18f, 0.12f, 1f); // the quill
    internal static readonly Color Argent = new(0.36f, 1f, 0.3f, 1f);
    internal static readonly Color Steel = new(0.87f, 0.9f, 0.93f, 1f);
    internal static readonly Color Star = new(0.25f, 0.45f, 1f, 1f); // the star
    internal static readonly Color Neon = new(1f, 0.25f, 0.6f, 1f);

    // Knuckles
    internal static readonly Color Pale = new(1f, 0.96f, 0.8f, 1f);
    internal static readonly Color Bile = new(0.62f, 0.86f, 0.28f, 1f);
    internal static readonly Color Estus = new(1f, 0.6f, 0.18f, 1f);

    // Street Fighter
    internal static readonly Color Thunder = new(0.7f, 0.85f, 1f, 1f);
    internal static readonly Color Thorn = new(0.45f, 0.75f, 0.35f, 1f);
    internal static readonly Color Orange = new(1f, 0.55f, 0.12f, 1f);
    /// <summary>
    /// Smoke is the only entry whose alpha is below 1 (0.7). Passing it through A discards that
    /// 0.7.
    /// </summary>
    internal static readonly Color Smoke = new(0.35f, 0.33f, 0.32f, 0.7f);

    // Fortnite
    internal static readonly Color Void = new(0.55f, 0.35f, 1f, 1f);
    internal static readonly Color VoidDeep = new(0.12f, 0.06f, 0.3f, 1f);

    // Sonic 2 and Tails's fox-hole duel
    internal static readonly Color Cyan = new(0.45f, 0.95f, 1f, 1f);
    internal static readonly Color Moon = new(0.62f, 0.8f, 1f, 1f);
    internal static readonly Color Lunar = new(0.78f, 0.55f, 1f, 1f);
    internal static readonly Color Glint = new(0.45f, 0.72f, 1f, 1f);
    internal static readonly Color Sun = new(1f, 0.9f, 0.45f, 1f);

    // Equal fighters
    internal static readonly Color Ripple = new(1f, 0.75f, 0.2f, 1f);
    internal static readonly Color Coin = new(1f, 0.85f, 0.35f, 1f);
}
