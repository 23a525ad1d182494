/*
 * Spawns the short particle bursts behind TENNO effects through the shared Fx helpers, jittering
 * each particle's direction, speed and size so repeated bursts look varied. Ghost builds a
 * body-sized afterimage from two sprites sorted with the player, and VoidPop stacks a flash, a
 * ring and a Wisps burst at one point.
 */
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.Tenno
{
    internal static class TnFx
    {
        internal static void Wisps(Vector2 at, int n, float speed, Color c, float life, float size = 0.14f)
        {
            for (int i = 0; i < n; i++)
            {
                float a = Random.Range(0f, Mathf.PI * 2f);
                // Angles are uniform around the full circle and each speed is 0.5 to 1.1 of the
                // given value, so the burst spreads unevenly outward.
                Vector2 v = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * speed * Random.Range(0.5f, 1.1f);
                Fx.Drift(Visuals.GlowSprite, at, v, size * Random.Range(1.6f, 2.6f), c, life * Random.Range(0.7f, 1.2f), 0f, 16);
            }
        }

        internal static void Shards(Vector2 at, int n, float speed, Color c, float life, float size = 0.45f)
        {
            Sprite s = Fx.Sprite("tn_shard", 0.5f, 0.5f);
            for (int i = 0; i < n; i++)
            {
                float a = Random.Range(0f, Mathf.PI * 2f);
                Vector2 v = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * speed * Random.Range(0.6f, 1.15f);
                // When Fx.Sprite gives null, each shard falls back to a plain spark at 0.3 of the
                // size; the random spin only applies on the sprite path.
                if (s != null) Fx.Drift(s, at, v, size * Random.Range(0.7f, 1.2f), c, life, Random.Range(-540f, 540f), 17);
                else Fx.Spark(at, v, size * 0.3f, c, life, 17);
            }
        }

        // A fading sprite copy of whoever just changed form.
        internal static void Ghost(Player p, Color c, float life, float alpha = 0.45f)
        {
            // A hidden body leaves no afterimage.
            if (p == null || !BodyVisibility.Visible(p)) return;
            float r = Players.Radius(p);
            Vector2 at = p.transform.position;
            FxSprite g = Fx.Spawn(Visuals.DotSprite, at, 0f, r * 2.1f, r * 1.9f, TnColors.A(c, alpha), life, 12);
            if (g != null) BodyVisibility.SortWithBody(p, g.GetComponent<SpriteRenderer>(), true);
            FxSprite h = Fx.Spawn(Visuals.GlowSprite, at, 0f, r * 3.2f, r * 3.8f, TnColors.A(c, alpha * 0.55f), life, 11);
            if (h != null) BodyVisibility.SortWithBody(p, h.GetComponent<SpriteRenderer>(), true);
        }

        internal static void VoidPop(Vector2 at, float size)
        {
            Fx.Flash(at, size * 1.4f, TnColors.A(TnColors.White, 0.9f), 0.16f);
            Fx.Ring(at, size * 0.2f, size * 1.6f, TnColors.A(TnColors.Void, 0.85f), 0.3f);
            Wisps(at, 8, size * 4f, TnColors.A(TnColors.Void, 0.8f), 0.45f, 0.14f);
        }
    }
}
