/*
 * Turns a bullet's velocity a limited number of degrees per frame toward a chosen enemy. Init
 * fixes the turn rate from the shooter's Recon card copies. Update re-picks the target through
 * Find every 0.1 s or when the target is lost or dead. Find chooses the closest enemy within range
 * and within the cone around the current heading.
 */
using UnityEngine;

namespace ElnoTix.Sections.TheFinals
{
    // Steers a recon shooter's bullets toward the nearest enemy inside a cone. Steers the projectile, never the
    // player's aim.
    public class TfReconBullet : MonoBehaviour
    {
        private MoveTransform move;
        private Player owner;
        private Player target;
        private float retarget;
        private float turn;

        /// <summary>
        /// The turn rate is computed once at spawn, so copies gained later do not change bullets
        /// already in flight.
        /// </summary>
        internal void Init(Player shooter) { owner = shooter; move = GetComponent<MoveTransform>(); turn = TfRecon.TurnFor(shooter); }

        private void Update()
        {
            if (move == null || owner == null) return;
            var dt = TimeHandler.deltaTime;
            // A zero delta time, for example while time is stopped, leaves the bullet untouched.
            if (dt <= 0f) return;
            var velocity = (Vector2)move.velocity;
            var speed = velocity.magnitude;
            // Bullets slower than 1 unit per second are not steered, which also avoids dividing a
            // near-zero velocity when normalising it.
            if (speed < 1f) return;
            retarget -= dt;
            // The retarget timer resets to 0.1 s each time, so the search runs at most about ten
            // times a second unless the target dies.
            if (retarget <= 0f || target == null || target.data == null || target.data.dead)
            {
                retarget = 0.1f;
                target = Find(velocity / speed);
            }
            if (target == null) return;
            var to = (Vector2)target.transform.position - (Vector2)transform.position;
            if (to.sqrMagnitude < 0.01f) return;
            // At the card's turn rate, never faster.
            var angle = Mathf.Clamp(Vector2.SignedAngle(velocity, to), -turn * dt, turn * dt) * Mathf.Deg2Rad;
            var (c, s) = (Mathf.Cos(angle), Mathf.Sin(angle));
            // This is a 2D rotation by the angle, so speed and the z component stay unchanged.
            move.velocity = new Vector3(velocity.x * c - velocity.y * s, velocity.x * s + velocity.y * c, move.velocity.z);
        }

        private Player Find(Vector2 heading)
        {
            var range = Mathf.Max(0f, TfConfig.RcRange.Value);
            // The cone is clamped to 1–180°. It is compared as a half-angle, because an enemy
            // counts when its direction is within that many degrees of the heading.
            var cos = Mathf.Cos(Mathf.Clamp(TfConfig.RcCone.Value, 1f, 180f) * Mathf.Deg2Rad);
            var here = (Vector2)transform.position;
            Player best = null;
            // The search starts at range squared, so enemies beyond range are never picked, and a
            // range of 0 finds no one.
            var bestD = range * range;
            foreach (var e in TfNet.Enemies(owner))
            {
                var d = (Vector2)e.transform.position - here;
                var dist = d.sqrMagnitude;
                // Dividing by the square root normalises the offset for the dot product. Enemies
                // almost on top of the bullet are skipped, which also avoids dividing by zero.
                if (dist > bestD || dist < 0.0001f || Vector2.Dot(d / Mathf.Sqrt(dist), heading) < cos) continue;
                best = e;
                bestD = dist;
            }
            return best;
        }
    }
}
