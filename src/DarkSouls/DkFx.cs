/*
 * Provides the section's colour palette and composite visual effects built from the core Fx
 * primitives. Each effect layers beams, flashes, rings, sparks and drifting motes. Pillar and Lava
 * also spawn a sprite object and attach a DkPillarFx or DkLavaFx to animate it. DkPillarFx resizes
 * and fades its pillar each frame and destroys its own GameObject when its lifetime ends.
 */
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.DarkSouls
{
    // Dark Souls look for the shared core effects, plus the few bespoke effects of the section.
    internal static class DkColors
    {
        /// <summary>
        /// The three-argument Color constructor sets alpha to 1, so every palette colour is opaque
        /// until DkColors.A changes it.
        /// </summary>
        internal static readonly Color Ember = new Color(1f, 0.48f, 0.10f);
        internal static readonly Color Flame = new Color(1f, 0.72f, 0.25f);
        internal static readonly Color Hot = new Color(1f, 0.95f, 0.75f);
        internal static readonly Color Chaos = new Color(1f, 0.25f, 0.05f);
        internal static readonly Color Ash = new Color(0.55f, 0.50f, 0.47f);
        internal static readonly Color Estus = new Color(1f, 0.60f, 0.15f);
        internal static readonly Color Soul = new Color(0.55f, 0.82f, 1f);
        internal static readonly Color Crystal = new Color(0.60f, 1f, 1f);
        internal static readonly Color Sun = new Color(1f, 0.90f, 0.40f);
        internal static readonly Color Moon = new Color(0.82f, 0.88f, 1f);
        internal static readonly Color Darkmoon = new Color(0.45f, 0.35f, 0.90f);
        internal static readonly Color Crimson = new Color(0.95f, 0.12f, 0.18f);
        internal static readonly Color Stone = new Color(0.72f, 0.68f, 0.60f);

        /// <summary>
        /// Keeps the RGB and swaps in a new alpha; A(Sun, 0.9f) gives (1, 0.90, 0.40, 0.9).
        /// </summary>
        internal static Color A(Color c, float a) => new Color(c.r, c.g, c.b, a);
    }

    internal static class DkFx
    {
        /// <summary>
        /// Prefixes every object name with "GV_Dk" so these effect objects are easy to tell apart
        /// in the scene.
        /// </summary>
        internal static SpriteRenderer Make(string name, Sprite sprite, Color c, int order, Transform parent = null)
            => Fx.MakeSprite("GV_Dk" + name, sprite, c, order, parent);

        /// <summary>
        /// These are properties, so each access calls Fx.Sprite again. PillarSprite, LavaSprite,
        /// CrescentSprite and FlaskSprite have no fallback here and may come back null, which is
        /// why Pillar and Lava check for it.
        /// </summary>
        internal static Sprite PillarSprite => Fx.Sprite("dk_pillar", 0.5f, 0f);
        internal static Sprite LavaSprite => Fx.Sprite("dk_lava", 0.5f, 0.5f);
        internal static Sprite CrescentSprite => Fx.Sprite("dk_crescent", 0.5f, 0.5f);
        internal static Sprite FlaskSprite => Fx.Sprite("dk_flask", 0.5f, 0.5f);
        internal static Sprite ShardSprite => Fx.Sprite("dk_shard", 0.5f, 0.5f) ?? Visuals.StarSprite;
        internal static Sprite EmberSprite => Fx.Sprite("dk_ember", 0.5f, 0.5f) ?? Visuals.DotSprite;

        // The Dark Souls sparkle: tiny bright motes that drift up and fade.
        internal static void Embers(Vector2 at, int count, float spreadX, Color c, float life = 0.8f, float size = 0.16f)
        {
            var sprite = EmberSprite;
            for (int i = 0; i < count; i++)
            {
                // Motes spawn within ±spreadX sideways and slightly above the point, since the
                // vertical offset runs from -0.2 to 0.4.
                var pos = at + new Vector2(Random.Range(-spreadX, spreadX), Random.Range(-0.2f, 0.4f));
                var drift = new Vector2(Random.Range(-1.2f, 1.2f), Random.Range(2.5f, 6f));
                // Every third mote (i = 0, 3, 6...) is drawn in Hot instead of the given colour;
                // size and lifetime each vary by a random factor.
                Fx.Drift(sprite, pos, drift, size * Random.Range(0.6f, 1.3f),
                    i % 3 == 0 ? DkColors.Hot : c, life * Random.Range(0.7f, 1.3f), Random.Range(-200f, 200f), 18);
            }
        }

        // A jagged lightning line (core plus glow) from one place to another.
        internal static void Bolt(Vector2 a, Vector2 b, Color core, Color glow, float width, float life, int segments = 6)
        {
            var d = b - a;
            var len = d.magnitude;
            // Very short bolts are skipped, which also keeps the division by len on the next line
            // away from zero.
            if (len < 0.05f) return;
            // The perpendicular unit vector along which the intermediate points are jittered.
            var unit = new Vector2(-d.y, d.x) / len;
            var prev = a;
            for (int i = 1; i <= segments; i++)
            {
                var t = (float)i / segments;
                // The last point lands exactly on b. Earlier points sit on the straight line,
                // pushed sideways by up to 0.35 × min(1.5, 0.12 × len); for len 10 that is ±0.42.
                var target = i == segments ? b
                    : a + d * t + unit * Random.Range(-0.35f, 0.35f) * Mathf.Min(1.5f, len * 0.12f);
                // The glow is drawn first, 2.6 times wider, at 45% of its own alpha and living 20%
                // longer. The core beam then goes over it.
                Fx.Beam(prev, target, width * 2.6f, DkColors.A(glow, glow.a * 0.45f), life * 1.2f);
                Fx.Beam(prev, target, width, core, life);
                prev = target;
            }
        }

        // A falling spear of sunlight.
        internal static void SunSpear(Vector2 at, float scale = 1f)
        {
            // The bolt starts 9 × scale above the target, offset up to 1.5 sideways, and uses 7
            // segments.
            Bolt(at + new Vector2(Random.Range(-1.5f, 1.5f), 9f * scale), at,
                DkColors.A(DkColors.Hot, 0.95f), DkColors.A(DkColors.Sun, 0.9f), 0.22f * scale, 0.22f, 7);
            Fx.Flash(at, 3.2f * scale, DkColors.A(DkColors.Sun, 0.9f), 0.18f);
            Fx.Ring(at, 0.4f, 3.4f * scale, DkColors.A(DkColors.Sun, 0.75f), 0.30f);
            Fx.Star(at, 2.0f * scale, DkColors.Hot, 0.25f);
            Fx.Sparks(at, Vector2.up, 200f, 12, 5f, 14f, DkColors.Sun, 0.30f, 0.12f);
        }

        // Pillar of fire: the sprite grows up out of the ground, then fades.
        internal static void Pillar(Vector2 groundAt, float width, float height, float life)
        {
            var sprite = PillarSprite;
            // Without a pillar sprite, a plain flame beam of the same size stands in. The flash,
            // sparks and embers below play either way.
            if (sprite != null)
            {
                var sr = Make("Pillar", sprite, DkColors.A(Color.white, 0.95f), 15);
                sr.transform.position = groundAt;
                sr.gameObject.AddComponent<DkPillarFx>().Init(sr, width, height, life);
            }
            else
                Fx.Beam(groundAt, groundAt + Vector2.up * height, width, DkColors.A(DkColors.Flame, 0.9f), life);
            Fx.Flash(groundAt + Vector2.up * 0.4f, width * 2.2f, DkColors.A(DkColors.Chaos, 0.85f), 0.2f);
            Fx.Sparks(groundAt, Vector2.up, 70f, 8, 8f, 18f, DkColors.Flame, 0.4f, 0.13f);
            Embers(groundAt + Vector2.up * height * 0.4f, 4, width * 0.4f, DkColors.Ember, 0.9f, 0.14f);
        }

        // The lava a pillar leaves behind.
        internal static void Lava(Vector2 at, float width, float life)
        {
            // Unlike Pillar, Lava always spawns an animated object, falling back to the core glow
            // sprite.
            var sprite = LavaSprite ?? Visuals.GlowSprite;
            var sr = Make("Lava", sprite, DkColors.A(Color.white, 0.95f), 13);
            sr.transform.position = at;
            sr.gameObject.AddComponent<DkLavaFx>().Init(sr, width, life);
        }
    }

    // A pillar of fire: the sprite is the pillar itself (base at the pivot). It grows to full height
    // in a tenth of a second, flickers, and fades out over the last 40% of its life.
    public class DkPillarFx : MonoBehaviour
    {
        private SpriteRenderer sr;
        private float width, height, life, age;

        /// <summary>
        /// The lifetime is floored at 0.1 s so age / life in Apply stays finite. Apply runs at once
        /// so the first frame already has the right size.
        /// </summary>
        internal void Init(SpriteRenderer r, float w, float h, float lifetime)
        { sr = r; width = w; height = h; life = Mathf.Max(0.1f, lifetime); Apply(); }

        private void Update()
        {
            age += Time.deltaTime;
            // The object also removes itself if its renderer has gone.
            if (age >= life || sr == null) { Destroy(gameObject); return; }
            Apply();
        }

        private void Apply()
        {
            if (sr == null || sr.sprite == null) return;
            var t = age / life;
            // Height reaches full size 0.1 s after spawning.
            var grow = Mathf.Clamp01(age / 0.1f);                 // the erupt
            // For life 1 s at age 0.8, t = 0.8 and fade = 1 - 0.2 / 0.4 = 0.5.
            var fade = t > 0.6f ? 1f - (t - 0.6f) / 0.4f : 1f;     // the last 40% dies out
            var flicker = 1f + 0.08f * Mathf.Sin(age * 47f) + 0.05f * Mathf.Sin(age * 83f);
            // Dividing by the sprite's size turns width and height into world units, whatever the
            // sprite's own dimensions.
            var sz = (Vector2)sr.sprite.bounds.size;
            transform.localScale = new Vector3(
                width * flicker * Mathf.Lerp(0.6f, 1f, fade) / Mathf.Max(0.01f, sz.x),
                height * grow * Mathf.Lerp(0.3f, 1f, fade) / Mathf.Max(0.01f, sz.y), 1f);
            // Alpha is fade × 1.4 clamped to 1, so the pillar stays fully opaque until fade drops
            // to about 0.714, which is t ≈ 0.714. At fade 0.5 it shows at 0.7.
            sr.color = new Color(1f, 1f, 1f, Mathf.Clamp01(fade * 1.4f));
        }
    }
}
