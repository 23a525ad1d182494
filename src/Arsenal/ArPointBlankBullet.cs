/*
 * Makes a bullet hit harder up close. Init multiplies its damage by the close multiplier and
 * attaches a fading glow. Once distance travelled reaches the range, Update swaps that multiplier
 * for the far one, removes the glow and throws sparks, and this happens only once.
 */
using UnityEngine;
using ElnoTix.Core;

namespace ElnoTix.Sections.Arsenal
{
    public class ArPointBlankBullet : MonoBehaviour
    {
        private MoveTransform move;
        private ProjectileHit hit;
        private ArBulletGlow glow;
        private float range;
        private float close;
        private float far;
        private bool done;

        internal void Init(ProjectileHit projectile, float closeRange, float closeMult, float farMult)
        {
            hit = projectile;
            range = closeRange;
            close = Mathf.Max(0.01f, closeMult);
            far = farMult;
            move = GetComponent<MoveTransform>();
            hit.damage *= close;
            glow = ArBulletGlow.Attach(gameObject, ArColors.Ember, 0.65f, 0.05f);
        }

        void Update()
        {
            if (done || move == null || hit == null) return;
            float f = move.distanceTravelled / range;
            if (glow != null) glow.SetAlpha(0.9f * (1f - f));
            if (f < 1f) return;
            done = true;
            // Dividing by close undoes the earlier boost. For example, 10 × 2 = 20, then 20 × 0.5
            // / 2 = 5, the same as 10 × 0.5. Init floors close at 0.01 so this never divides by
            // zero.
            hit.damage *= far / close;
            if (glow != null) Destroy(glow);
            Fx.Sparks(transform.position, move.velocity, 60f, 4, 2f, 5f, ArColors.Ember, 0.18f, 0.08f);
        }
    }
}
