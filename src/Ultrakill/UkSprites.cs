using ElnoTix.Core;
using UnityEngine;
using UnboundLib.GameModes;

namespace ElnoTix.Sections.Ultrakill
{
    // Pixel-art glyphs for the section. Each icon falls back to a shared
    // primitive sprite when its file is missing; rank glyphs have no fallback.
    internal static class UkSprites
    {
        internal static Sprite Coin => Fx.Sprite("uk_coin", 0.5f, 0.5f) ?? Util.Visuals.DotSprite;
        internal static Sprite Fist => Fx.Sprite("uk_fist", 0.5f, 0.5f) ?? Util.Visuals.GlowSprite;
        internal static Sprite Hook => Fx.Sprite("uk_hook", 0.5f, 0.5f) ?? Util.Visuals.StarSprite;
        internal static Sprite Core => Fx.Sprite("uk_core", 0.5f, 0.5f) ?? Util.Visuals.GlowSprite;
        internal static Sprite Arc => Fx.Sprite("uk_arc", 0.5f, 0.5f) ?? Fx.RingSprite;
        /// <summary>
        /// The rank is clamped to the seven rank glyphs. With no fallback, this can return null
        /// when the file is missing.
        /// </summary>
        internal static Sprite Rank(int r) => Fx.Sprite("uk_rank_" + Mathf.Clamp(r, 1, 7), 0.5f, 0.5f);
    }
}
