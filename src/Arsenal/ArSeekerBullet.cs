/*
 * Steers a bullet toward enemies after a launch delay. Update ages the bullet, then searches again
 * every 0.1 seconds, or sooner when the target is missing or dead. The search picks the nearest
 * enemy inside the range and the cone around the current heading. On the first lock it lights a
 * glow, and each frame it rotates the velocity toward the target by at most turn degrees per
 * second, keeping the speed.
 */
using UnityEngine;
using ElnoTix.Core;

namespace ElnoTix.Sections.Arsenal
{
    public class ArSeekerBullet : MonoBehaviour
    {
        private MoveTransform move;
        private Player owner;
        private Player target;
        private float delay;
        private float turn;
        private float age;
        private float retarget;
        private bool engaged;

        internal void Init(Player shooter, float delaySeconds, float turnRate)
        {
            owner = shooter;
            delay = delaySeconds;
            turn = turnRate;
            move = GetComponent<MoveTransform>();
        }

        void Update()
        {
            if (move == null || owner == null) return;
            float dt = TimeHandler.deltaTime;
            if (dt <= 0f) return;
            age += dt;
            if (age < delay) return;
            Vector2 v = move.velocity;
            float speed = v.magnitude;
            // Bullets slower than 1 unit per second neither search nor steer.
            if (speed < 1f) return;
            retarget -= dt;
            if (retarget <= 0f || target == null || target.data == null || target.data.dead)
            {
                retarget = 0.1f;
                target = Find(v / speed);
            }
            if (target == null) return;
            if (!engaged) Engage();
            Vector2 want = (Vector2)target.transform.position - (Vector2)transform.position;
            if (want.sqrMagnitude < 0.01f) return;
            // The signed angle to the target is clamped to this frame's turn budget. For example,
            // turn 180 at dt 0.02 allows 3.6° even when the target is 40° off.
            float step = Mathf.Clamp(Vector2.SignedAngle(v, want), -turn * dt, turn * dt) * Mathf.Deg2Rad;
            float co = Mathf.Cos(step);
            float si = Mathf.Sin(step);
            move.velocity = new Vector3(v.x * co - v.y * si, v.x * si + v.y * co, move.velocity.z);
        }

        private void Engage()
        {
            engaged = true;
            ArBulletGlow.Attach(gameObject, ArColors.Seek, 0.7f, 0.06f);
            Fx.Ring(transform.position, 0.2f, 1.1f, ArColors.A(ArColors.Seek, 0.85f), 0.18f);
        }

        private Player Find(Vector2 heading)
        {
            float range = Mathf.Max(0f, ArCfg.SkRange.Value);
            // Half the cone angle is clamped to 1–180°, and its cosine is the dot-product
            // threshold. An enemy passes when its direction lies within that half-angle of the
            // heading.
            float cos = Mathf.Cos(Mathf.Clamp(ArCfg.SkCone.Value * 0.5f, 1f, 180f) * Mathf.Deg2Rad);
            Vector2 from = transform.position;
            Player best = null;
            // Starting at range squared caps the search distance; each accepted enemy lowers the
            // bound, so the nearest one wins.
            float bestD = range * range;
            foreach (Player other in ArAim.Enemies(owner))
            {
                Vector2 to = (Vector2)other.transform.position - from;
                float d = to.sqrMagnitude;
                if (d > bestD || d < 0.0001f || Vector2.Dot(to / Mathf.Sqrt(d), heading) < cos) continue;
                best = other;
                bestD = d;
            }
            return best;
        }
    }
}
