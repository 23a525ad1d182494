/*
 * Adds a glow sprite under the bullet in Init and, each frame, pulses its size and picks violet or
 * cyan at random for its colour.
 */
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.TheFinals
{
    /// <summary>A phase bullet: pulsing glow that flickers between violet and cyan.</summary>
    public class TfPhaseBullet : MonoBehaviour
    {
        private SpriteRenderer glow;

        internal void Init()
        {
            glow = Fx.MakeSprite("GV_TfPhaseGlow", Visuals.GlowSprite,
                TfColors.A(TfColors.Violet, 0.8f), 16, transform);
            glow.transform.localPosition = Vector3.zero;
        }

        private void Update()
        {
            if (glow == null) return;
            Vector3 ls = transform.lossyScale;
            // Dividing by the parent's x scale keeps the glow the same size in the world; a scale
            // near zero falls back to 1.
            float fix = Mathf.Abs(ls.x) > 0.001f ? 1f / Mathf.Abs(ls.x) : 1f;
            float pulse = (0.9f + 0.3f * Mathf.Sin(Time.time * 40f)) * fix;
            glow.transform.localScale = new Vector3(pulse, pulse, 1f);
            glow.color = TfColors.A(
                Random.value < 0.5f ? TfColors.Violet : TfColors.Cyan, 0.8f);
        }
    }
}
