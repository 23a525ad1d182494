using System;
using UnityEngine;

namespace ElnoTix.Util
{
    // Sprites the code draws itself, each built once and one world unit across, so a localScale
    // is a size in world units.
    internal static class Visuals
    {
        private static Sprite glow, dot, star;

        // A soft round glow, brightest in the middle.
        internal static Sprite GlowSprite => glow ?? (glow = Bake("GV_Glow", 64, (x, y) =>
        {
            float k = Mathf.Clamp01(1f - Mathf.Sqrt(x * x + y * y));
            return k * k;
        }));

        // A solid disc with a soft rim of one or two texels.
        internal static Sprite DotSprite => dot ?? (dot = Bake("GV_Dot", 32, (x, y) =>
            Mathf.Clamp01((1f - Mathf.Sqrt(x * x + y * y)) * 12f)));

        // A four-armed sparkle: thin arms along the axes over a small bright core.
        internal static Sprite StarSprite => star ?? (star = Bake("GV_Star", 64, (x, y) =>
        {
            float d = Mathf.Sqrt(x * x + y * y);
            float arms = Mathf.Clamp01(1f - Mathf.Abs(x * y) * 14f) * Mathf.Clamp01(1f - d);
            return Mathf.Max(arms, Mathf.Clamp01(1f - d * 3f));
        }));

        internal static SpriteRenderer MakeWorldSprite(string name, Transform parent, Sprite sprite, Color color,
            int layer, int order)
        {
            SpriteRenderer sr = ElnoTix.Core.Fx.MakeSprite(name, sprite, color, order, parent);
            sr.gameObject.layer = layer;
            return sr;
        }

        // A white n x n sprite, one unit across, whose alpha is alpha(x, y) with x and y running
        // -1..1 from edge to edge. Fx builds its ring and beam with it too.
        internal static Sprite Bake(string name, int n, Func<float, float, float> alpha)
        {
            Texture2D t = new Texture2D(n, n, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Clamp;
            t.filterMode = FilterMode.Bilinear;
            for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++)
            {
                // Texel centres, so the texture is symmetric about its middle.
                float u = (x + 0.5f) / n * 2f - 1f;
                float v = (y + 0.5f) / n * 2f - 1f;
                t.SetPixel(x, y, new Color(1f, 1f, 1f, alpha(u, v)));
            }
            t.Apply();
            Sprite s = Sprite.Create(t, new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f), n);
            s.name = name;
            return s;
        }
    }
}
