using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Tenno
{
    // A pulsing crit glow on a bullet. Pure visual.
    public class TnCritRound : MonoBehaviour
    {
        private SpriteRenderer glow;

        internal void Init()
        {
            // The glow is parented to the bullet, so it follows it with no extra code.
            glow = Fx.MakeSprite("GV_TnCritGlow", Visuals.GlowSprite, TnColors.A(TnColors.Crit, 0.9f), 16, transform);
            glow.transform.localPosition = Vector3.zero;
        }

        private void Update()
        {
            if (glow == null) return;
            var pulse = 1f + 0.2f * Mathf.Sin(Time.time * 28f);
            // Cancels the bullet's own scale so the halo keeps the same size.
            var b = transform.lossyScale;
            // Example: a bullet scale of 2 gives k = 0.5. Scales near zero fall back to 1 to avoid
            // a huge halo.
            var k = Mathf.Abs(b.x) > 0.001f ? 1f / Mathf.Abs(b.x) : 1f;
            glow.transform.localScale = new Vector3(pulse * k, pulse * k, 1f);
        }
    }
}
