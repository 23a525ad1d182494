using ElnoTix.Core;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous2
{
    /// <summary>
    /// Effects the section's weapons and passives share: sprites, bolts of
    /// lightning and icon bursts.
    /// </summary>
    internal static class BtFx
    {
        /// <summary>A sprite renderer named with the section's prefix.</summary>
        internal static SpriteRenderer Make(string name, Sprite sprite, Color c, int order,
            Transform parent = null)
        {
            return Fx.MakeSprite("GV_Bt" + name, sprite, c, order, parent);
        }

        /// <summary>
        /// A vertical bolt of lightning over a point: a jagged light column
        /// built from chained beams, with briar thorns when asked for.
        /// </summary>
        internal static void SkyBolt(Vector2 at, Color core, Color glow, bool thorns)
        {
            // Starts one unit above the map top so the bolt enters from off screen.
            float topY = MapBounds.Top + 1f;
            // The top end drifts up to 3 units sideways so bolts are not all straight vertical.
            Vector2 prev = new Vector2(at.x + Random.Range(-3f, 3f), topY);
            Vector2 first = prev;
            const int Steps = 9;
            for (int i = 1; i <= Steps; i++)
            {
                float t = i / (float)Steps;
                Vector2 p = Vector2.Lerp(first, at, t);
                // The last point gets no jitter, so the bolt always ends exactly on the target.
                if (i < Steps)
                {
                    p += new Vector2(Random.Range(-0.9f, 0.9f), 0f);
                }
                Fx.Beam(prev, p, 0.55f, BtColors.A(glow, 0.55f), 0.28f);
                Fx.Beam(prev, p, 0.18f, core, 0.22f);
                // Thorns grow on every other segment, four times with nine steps.
                if (thorns && i % 2 == 0)
                {
                    Vector2 seg = (p - prev).normalized;
                    Vector2 twist = new Vector2(-seg.y, seg.x) *
                        (Random.value < 0.5f ? -1f : 1f);
                    // The thorn leans 0.4 toward the bolt direction so it angles along the strike
                    // rather than straight out.
                    Fx.Beam(p, p + (twist + seg * 0.4f).normalized * Random.Range(0.8f, 1.5f),
                        0.1f, BtColors.Briar, 0.3f);
                }
                prev = p;
            }
            Fx.Flash(at, 3.2f, BtColors.A(glow, 0.9f), 0.18f);
            Fx.Ring(at, 0.3f, 2.8f, core, 0.25f);
            Fx.Sparks(at, Vector2.up, 200f, 12, 5f, 13f, core, 0.3f, 0.12f);
        }

        /// <summary>
        /// An icon burst at a point: the named sprite if there is one, a plain
        /// star otherwise.
        /// </summary>
        internal static void Glyph(string fx, Vector2 at, float size, Color fallback, float life)
        {
            // A null sprite falls back to a star in the given colour; the sprite itself is drawn
            // white, so fallback only tints the star.
            Sprite sprite = Core.Fx.Sprite(fx, 0.5f, 0.5f);
            if (sprite != null)
            {
                // Drawn 0.6 as wide as tall at sort order 20.
                Fx.Spawn(sprite, at, 0f, size * 0.6f, size, Color.white, life, 20);
            }
            else
            {
                Fx.Star(at, size, fallback, life);
            }
        }
    }
}
