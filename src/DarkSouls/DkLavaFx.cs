/*
 * Two self-running visual components. DkLavaFx is given a renderer, width and lifetime through
 * Init. After that it rescales and fades the renderer each frame, throws single embers at random
 * 0.12–0.3 s gaps, and destroys its own object when its lifetime ends. DkBulletGlow is added to a
 * bullet through Attach; it keeps a glow child at a steady world size and can drop drifting trail
 * sprites at a fixed interval.
 */
using UnityEngine;
using UnboundLib;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.DarkSouls
{
    // A lava sprite that pulses, fades in and out over its lifetime and throws embers
    // up from where it lies.
    public class DkLavaFx : MonoBehaviour
    {
        private SpriteRenderer sr;
        private float width;
        private float life;
        private float age;
        private float nextSpark;
        /// <summary>
        /// The lifetime is floored at 0.1 so age / life in Apply never divides by zero. Apply runs
        /// at once so the first frame already has the right scale.
        /// </summary>
        internal void Init(SpriteRenderer r, float w, float lifetime)
        {
            sr = r;
            width = w;
            life = Mathf.Max(0.1f, lifetime);
            Apply();
        }
        private void Update()
        {
            age += Time.deltaTime;
            // A renderer destroyed elsewhere also ends the effect.
            if (age >= life || sr == null)
            {
                Destroy(gameObject);
                return;
            }
            Apply();
            // nextSpark starts at 0, so the first Update throws an ember at once.
            if (Time.time >= nextSpark)
            {
                nextSpark = Time.time + Random.Range(0.12f, 0.3f);
                DkFx.Embers((Vector2)transform.position + Vector2.up * 0.1f, 1, width * 0.4f, DkColors.Ember, 0.6f, 0.12f);
            }
        }
        private void Apply()
        {
            if (sr == null || sr.sprite == null) return;
            float f = age / life;
            float pulse = 1f + 0.06f * Mathf.Sin(age * 9f);
            Vector2 sz = sr.sprite.bounds.size;
            float h = width * 0.28f;
            // Dividing by the sprite's own size turns the wanted world width into a scale; the
            // height stays at 28% of the width.
            transform.localScale = new Vector3(width * pulse / Mathf.Max(0.01f, sz.x), h / Mathf.Max(0.01f, sz.y), 1f);
            // Fades in over the first 0.1 s and fades out over the last 30% of life. With life 2
            // at age 1.7, f is 0.85, giving alpha 1 − 0.15/0.3 = 0.5.
            float alpha = Mathf.Clamp01(age / 0.1f) * (f > 0.7f ? 1f - (f - 0.7f) / 0.3f : 1f);
            sr.color = new Color(1f, 1f, 1f, alpha);
        }
    }

    // A pulsing glow attached to a bullet, optionally shedding a drifting trail.
    public class DkBulletGlow : MonoBehaviour
    {
        private SpriteRenderer glow;
        private Color color;
        private float size;
        private float nextTrail;
        private float trailEvery;
        private Sprite trailSprite;
        /// <summary>
        /// Reuses a glow already on the bullet. The size only grows, the trail sprite is replaced
        /// only when one is passed, and the interval is always overwritten.
        /// </summary>
        internal static DkBulletGlow Attach(GameObject bullet, Color c, float worldSize, Sprite trail = null, float trailEvery = 0.03f)
        {
            if (bullet == null) return null;
            var g = bullet.GetComponent<DkBulletGlow>() ?? bullet.AddComponent<DkBulletGlow>();
            g.color = c;
            g.size = Mathf.Max(g.size, worldSize);
            if (trail != null) g.trailSprite = trail;
            g.trailEvery = trailEvery;
            if (g.glow == null)
            {
                g.glow = DkFx.Make("BulletGlow", Visuals.GlowSprite, c, 16, bullet.transform);
                g.glow.transform.localPosition = Vector3.zero;
            }
            g.glow.color = c;
            return g;
        }
        private void Update()
        {
            if (glow == null) return;
            float pulse = size * (0.9f + 0.15f * Mathf.Sin(Time.time * 28f));
            Vector3 ls = transform.lossyScale;
            // Dividing by the bullet's x scale keeps the glow's world size near size; a bullet at
            // scale 0.5 with size 1 gets local scale about 2.
            float inv = Mathf.Abs(ls.x) > 0.001f ? 1f / Mathf.Abs(ls.x) : 1f;
            glow.transform.localScale = new Vector3(pulse * inv, pulse * inv, 1f);
            // Without a trail sprite only the glow pulses.
            if (trailSprite == null || Time.time < nextTrail) return;
            nextTrail = Time.time + trailEvery;
            Fx.Drift(trailSprite, transform.position, Random.insideUnitCircle * 1.2f, size * 0.35f, DkColors.A(color, 0.8f), 0.35f, Random.Range(-300f, 300f), 15);
        }
    }
}
