/*
 * Adds a pulsing glow sprite, and optionally timed sparks, to a bullet. Attach creates the
 * component and a child sprite. Update then rescales that sprite each frame and counts down the
 * spark timer, while SetColor and SetAlpha recolor it from the stored color.
 */
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;

namespace ElnoTix.Sections.Arsenal {
public class ArBulletGlow : MonoBehaviour {
    private SpriteRenderer glow;
    private Color color;
    private float size;
    private float sparkTimer;
    private float sparkEvery;

    /// <summary>
    /// Returns null for a null bullet. A sparkEvery of 0 or less turns sparks off.
    /// </summary>
    internal static ArBulletGlow Attach(GameObject bullet, Color c, float size, float sparkEvery = 0f) {
        if (bullet == null) return null;
        ArBulletGlow b = bullet.AddComponent<ArBulletGlow>();
        b.color = c;
        b.size = size;
        b.sparkEvery = sparkEvery;
        b.glow = Fx.MakeSprite("GV_ArBulletGlow", Visuals.GlowSprite, ArColors.A(c, 0.85f), 16, bullet.transform);
        b.glow.transform.localPosition = Vector3.zero;
        return b;
    }

    internal void SetSize(float s) { size = s; }

    internal void SetColor(Color c) {
        color = c;
        if (glow != null) glow.color = ArColors.A(c, glow.color.a);
    }

    internal void SetAlpha(float a) {
        if (glow != null) glow.color = ArColors.A(color, Mathf.Clamp01(a));
    }

    private void Update() {
        if (glow == null) return;
        // Pulses between 0.75 and 1.05 times size, so a size of 1.25 swings between about 0.94 and
        // 1.31.
        float s = size * (0.9f + 0.15f * Mathf.Sin(Time.time * 28f));
        Vector3 p = transform.lossyScale;
        // Cancels the bullet's world x scale so the glow keeps its world size whatever the
        // bullet's scale. A near-zero scale falls back to 1 to avoid dividing by zero.
        float f = Mathf.Abs(p.x) > 0.001f ? 1f / Mathf.Abs(p.x) : 1f;
        glow.transform.localScale = new Vector3(s * f, s * f, 1f);
        // sparkTimer starts at zero, so when sparks are on, the very first Update already throws
        // one.
        if (sparkEvery <= 0f) return;
        sparkTimer -= Time.deltaTime;
        if (sparkTimer > 0f) return;
        sparkTimer = sparkEvery;
        Fx.Spark(transform.position, Random.insideUnitCircle * 2.5f, 0.1f, ArColors.A(color, 0.85f), 0.25f);
    }
}
}
