/*
 * Spawns short-lived visual effects through Fx. Ghost layers a core dot and a wider glow at half
 * the given alpha on the player's position. Motes scatters drifting glow particles, ArcSlash
 * chains beams along a circular arc, and Sprite loads a named sprite with a fallback.
 */
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.EldenRing
{
    /// <summary>
    /// Presentation helpers shared by the Elden Ring techniques, wrapping Fx /
    /// FxSprite. Visual only - nothing here may ever change a combat decision.
    /// </summary>
    internal static class ElFx
    {
        internal static void Ghost(Player p, Color c, float life, float alpha = 0.45f)
        {
            // Nothing spawns for a null player or when BodyVisibility.Visible returns false.
            if (p == null || !BodyVisibility.Visible(p)) return;
            float r = Players.Radius(p);
            var core = Fx.Spawn(Visuals.DotSprite, p.transform.position, 0f, r * 2.1f, r * 1.8f, ElColors.A(c, alpha), life, 12);
            if (core != null) BodyVisibility.SortWithBody(p, core.GetComponent<SpriteRenderer>(), true);
            var glow = Fx.Spawn(Visuals.GlowSprite, p.transform.position, 0f, r * 3.2f, r * 3.8f, ElColors.A(c, alpha * .5f), life, 11);
            if (glow != null) BodyVisibility.SortWithBody(p, glow.GetComponent<SpriteRenderer>(), true);
        }

        internal static void Motes(Vector2 at, float radius, int n, Color c, float life, float rise = 3f, float size = 0.14f)
        {
            for (int i = 0; i < n; i++)
            {
                // Each mote starts at a random point inside the radius. It drifts sideways by up
                // to 0.6 and upward by 0.6 to 1.3 times rise, so rise 3 gives 1.8 to 3.9.
                Vector2 o = at + Random.insideUnitCircle * radius;
                Fx.Drift(Visuals.GlowSprite, o, new Vector2(Random.Range(-0.6f, 0.6f), rise * Random.Range(0.6f, 1.3f)),
                    size * Random.Range(0.7f, 1.4f), c, life * Random.Range(0.7f, 1.2f), 0f, 15);
            }
        }

        /// <summary>A slash across an arc, built from short beams.</summary>
        internal static void ArcSlash(Vector2 c, float r, float a0, float a1, Color col, float width, float life, int segs = 8)
        {
            // Starts at angle a0, so the loop draws exactly segs beams ending at a1.
            Vector2 prev = c + new Vector2(Mathf.Cos(a0 * Mathf.Deg2Rad), Mathf.Sin(a0 * Mathf.Deg2Rad)) * r;
            for (int i = 1; i <= segs; i++)
            {
                float a = Mathf.Lerp(a0, a1, i / (float)segs) * Mathf.Deg2Rad;
                Vector2 cur = c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r;
                // With segs 8, i=1 gives about 0.2 of width and i=4 about 0.98. Max keeps the ends
                // at least 0.05 wide.
                float w = width * Mathf.Sin(Mathf.PI * (i - 0.5f) / segs); // thick in the middle
                Fx.Beam(prev, cur, Mathf.Max(0.05f, w), col, life);
                prev = cur;
            }
        }

        /// <summary>
        /// Falls back when Fx.Sprite returns null. The pivot defaults to the centre.
        /// </summary>
        internal static Sprite Sprite(string name, Sprite fallback, float px = .5f, float py = .5f) =>
            Fx.Sprite(name, px, py) ?? fallback;
    }
}
