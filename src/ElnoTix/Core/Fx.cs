using System.Collections.Generic;
using System.IO;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Core
{
    // One-shot visuals: each is a sprite object that animates itself (FxSprite) and is gone after
    // its life. Sizes are world units across. Plus the sprite helpers the sections build with.
    internal static class Fx
    {
        // Sort orders of the effects whose callers do not pick one.
        private const int FlashOrder = 14;
        private const int RingOrder = 15;
        private const int BeamOrder = 16;
        private const int StarOrder = 18;

        private static readonly Dictionary<string, Sprite> Named = new Dictionary<string, Sprite>();
        private static string artDir;
        private static Sprite ring, beam;

        internal static void Flash(Vector2 at, float size, Color color, float life = 0.15f)
        {
            Play("GV_FxFlash", Visuals.GlowSprite, at, 0f, Vector2.one * size, Vector2.one * size, Vector2.zero, 0f,
                color, life, FlashOrder);
        }

        // r0 and r1 are the ring's width across at start and end (callers pass radius * 2).
        internal static void Ring(Vector2 at, float r0, float r1, Color color, float life = 0.3f)
        {
            Play("GV_FxRing", RingSprite, at, 0f, Vector2.one * r0, Vector2.one * r1, Vector2.zero, 0f,
                color, life, RingOrder);
        }

        // A straight beam from a to b that thins as it fades.
        internal static void Beam(Vector2 a, Vector2 b, float width, Color color, float life = 0.2f)
        {
            Vector2 d = b - a;
            float len = d.magnitude;
            Play("GV_FxBeam", BeamSprite, (a + b) * 0.5f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg,
                new Vector2(len, width), new Vector2(len, width * 0.3f), Vector2.zero, 0f, color, life, BeamOrder);
        }

        // A dot flying at vel that shrinks away.
        internal static void Spark(Vector2 at, Vector2 vel, float size, Color color, float life, int order = 17)
        {
            Play("GV_FxSpark", Visuals.DotSprite, at, 0f, Vector2.one * size, Vector2.zero, vel, 0f,
                color, life, order);
        }

        // n sparks around dir, spread over spreadDeg in all (360 = every way), at speeds vMin..vMax.
        internal static void Sparks(Vector2 at, Vector2 dir, float spreadDeg, int n, float vMin, float vMax,
            Color color, float life, float size = 0.12f)
        {
            float baseDeg = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            for (int i = 0; i < n; i++)
            {
                float a = (baseDeg + Random.Range(-0.5f, 0.5f) * spreadDeg) * Mathf.Deg2Rad;
                Vector2 v = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * Random.Range(vMin, vMax);
                Spark(at, v, size, color, life * Random.Range(0.6f, 1f));
            }
        }

        internal static void Star(Vector2 at, float size, Color color, float life)
        {
            Play("GV_FxStar", Visuals.StarSprite, at, 0f, Vector2.one * size * 0.5f, Vector2.one * size,
                Vector2.zero, 0f, color, life, StarOrder);
        }

        // A sprite that floats at vel, turning spin degrees a second, and fades.
        internal static void Drift(Sprite sprite, Vector2 at, Vector2 vel, float size, Color color, float life,
            float spin = 0f, int order = 18)
        {
            Play("GV_FxDrift", sprite, at, 0f, Vector2.one * size, Vector2.one * size, vel, spin, color, life, order);
        }

        internal static void Spinner(Sprite sprite, Vector2 at, float size, Color color, float life, float degPerSec,
            int order = 16)
        {
            Play("GV_FxSpinner", sprite, at, 0f, Vector2.one * size, Vector2.one * size, Vector2.zero, degPerSec,
                color, life, order);
        }

        // A sprite turned to angleDeg that goes from sizeFrom to sizeTo and fades.
        internal static FxSprite Spawn(Sprite sprite, Vector2 at, float angleDeg, float sizeFrom, float sizeTo,
            Color color, float life, int order = 20)
        {
            return Play("GV_FxSpawn", sprite, at, angleDeg, Vector2.one * sizeFrom, Vector2.one * sizeTo,
                Vector2.zero, 0f, color, life, order);
        }

        // Screen shake through the game's own game feel, pushed along the vector.
        internal static void Shake(Vector2 push)
        {
            GamefeelManager.GameFeel(push);
        }

        // Named art: <name>.png in the Art folder beside the plug-in, with the pivot at (px, py) and
        // its longer side one world unit. Null when the file is absent; misses are cached too.
        internal static Sprite Sprite(string name, float px = .5f, float py = .5f)
        {
            string key = name + "|" + px + "|" + py;
            if (Named.TryGetValue(key, out Sprite s)) return s;
            if (artDir == null) artDir = Path.Combine(Path.GetDirectoryName(typeof(Fx).Assembly.Location), "Art");
            string path = Path.Combine(artDir, name + ".png");
            if (File.Exists(path))
            {
                Texture2D t = new Texture2D(2, 2);
                t.LoadImage(File.ReadAllBytes(path));
                t.wrapMode = TextureWrapMode.Clamp;
                s = UnityEngine.Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(px, py),
                    Mathf.Max(t.width, t.height));
                s.name = name;
            }
            Named[key] = s;
            return s;
        }

        // A thin ring at the rim of a one-unit square.
        internal static Sprite RingSprite => ring ?? (ring = Visuals.Bake("GV_Ring", 64, (x, y) =>
            Mathf.Clamp01(1f - Mathf.Abs(Mathf.Sqrt(x * x + y * y) - 0.88f) / 0.1f)));

        // Solid along x, soft across y: stretched, it is a beam or a bar.
        internal static Sprite BeamSprite => beam ?? (beam = Visuals.Bake("GV_Beam", 32, (x, y) =>
            Mathf.Clamp01((1f - y * y) * 1.5f)));

        internal static SpriteRenderer MakeSprite(string name, Sprite sprite, Color color, int order,
            Transform parent = null)
        {
            GameObject go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.color = color;
            sr.sortingOrder = order;
            return sr;
        }

        // Lays a one-unit sprite (BeamSprite) from a to b, width thick.
        internal static void Stretch(SpriteRenderer sr, Vector2 a, Vector2 b, float width)
        {
            Vector2 d = b - a;
            sr.transform.position = (a + b) * 0.5f;
            sr.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
            sr.transform.localScale = new Vector3(d.magnitude, width, 1f);
        }

        // Named art for a strip (a bolt, a panel): vertical when taller than wide. Null when absent.
        internal static Sprite StripSprite(string name, out bool vertical)
        {
            Sprite s = Sprite(name);
            vertical = s != null && s.rect.height > s.rect.width;
            return s;
        }

        // Lays a strip sprite from a to b along its long side, width thick, whatever its size.
        internal static void PlaceStrip(SpriteRenderer sr, bool vertical, Vector2 a, Vector2 b, float width)
        {
            Vector2 d = b - a;
            Vector2 size = sr.sprite.bounds.size;
            float angle = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            sr.transform.position = (a + b) * 0.5f;
            if (vertical)
            {
                // The strip's long side is its y, so it is turned a quarter less.
                sr.transform.rotation = Quaternion.Euler(0f, 0f, angle - 90f);
                sr.transform.localScale = new Vector3(width / size.x, d.magnitude / size.y, 1f);
            }
            else
            {
                sr.transform.rotation = Quaternion.Euler(0f, 0f, angle);
                sr.transform.localScale = new Vector3(d.magnitude / size.x, width / size.y, 1f);
            }
        }

        private static FxSprite Play(string name, Sprite sprite, Vector2 at, float angle, Vector2 sizeFrom,
            Vector2 sizeTo, Vector2 vel, float spin, Color color, float life, int order)
        {
            SpriteRenderer sr = MakeSprite(name, sprite, color, order);
            sr.transform.position = at;
            FxSprite fx = sr.gameObject.AddComponent<FxSprite>();
            fx.sizeFrom = sizeFrom;
            fx.sizeTo = sizeTo;
            fx.velocity = vel;
            fx.angle = angle;
            fx.spin = spin;
            fx.life = life;
            fx.color = color;
            fx.Apply();
            return fx;
        }
    }
}
