/*
 * Defines a fixed palette of six colors for the Grendel frame, each parsed once from a hex string
 * through FrColors.Hex when the class is first used.
 */
using UnityEngine;
using ElnoTix.Core;

namespace ElnoTix.Sections.Frames.Grendel
{
    internal static class GdColors
    {
        internal static readonly Color Bile = FrColors.Hex("#a6ec3a");
        internal static readonly Color Toxin = FrColors.Hex("#2fe0a0");
        internal static readonly Color Plum = FrColors.Hex("#9a2a86");
        internal static readonly Color Flesh = FrColors.Hex("#ff6aa0");
        internal static readonly Color Viral = FrColors.Hex("#d64aff");
        internal static readonly Color Olive = FrColors.Hex("#8a9a2a");
    }
}
