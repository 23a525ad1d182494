using UnityEngine;

namespace ElnoTix.Sections.Warframe
{
    // A pellet that curves onto the nearest enemy inside a cone ahead of its heading, turning at
    // up to the configured rate per second. Only a pellet whose line already passes near an enemy
    // curves, so the spread still sprays.
    public class WaHomingBullet : MonoBehaviour
    {
        private MoveTransform move;
        private Player owner;
        private Player target;
        private float retarget;

        /// <summary>
        /// Init must run before the first frame that matters; until then move and owner are null
        /// and Update does nothing.
        /// </summary>
        internal void Init(Player shooter) { this.owner = shooter; this.move = GetComponent<MoveTransform>(); }

        private void Update()
        {
            if (this.move == null || this.owner == null) { return; }
            float dt = TimeHandler.deltaTime;
            if (dt <= 0f) { return; }
            Vector2 vel = this.move.velocity;
            float speed = vel.magnitude;
            // Below this speed the heading from vel / speed is too unreliable to steer by, so an
            // almost stopped pellet is left alone.
            if (speed < 1f) { return; }

            this.retarget -= dt;
            if (this.retarget <= 0f || this.target == null || this.target.data == null || this.target.data.dead)
            {
                // Rescanning every 0.1 s keeps the pellet from retargeting each frame while still
                // switching when a closer enemy enters the cone.
                this.retarget = 0.1f;
                this.target = this.Find(vel / speed);
            }
            if (this.target == null) { return; }

            Vector2 want = (Vector2)this.target.transform.position - (Vector2)this.transform.position;
            if (want.sqrMagnitude < 0.01f) { return; }
            float offDeg = Vector2.SignedAngle(vel, want);
            float max = Mathf.Max(0f, WaCfg.PmTurn.Value) * dt;
            // The turn is limited to PmTurn degrees per second, scaled by dt; at 360 and dt 0.016
            // that is about 5.8 degrees this frame, never more than the angle still left to the
            // target.
            float turn = Mathf.Clamp(offDeg, -max, max) * Mathf.Deg2Rad;
            float c = Mathf.Cos(turn);
            float s = Mathf.Sin(turn);
            // Rotates the flat velocity by the clamped angle, which changes only its direction;
            // speed and z stay as they were.
            this.move.velocity = new Vector3(vel.x * c - vel.y * s, vel.x * s + vel.y * c, this.move.velocity.z);
        }

        // Nearest enemy within range whose bearing from this pellet is inside the half-cone
        // of its travel heading.
        private Player Find(Vector2 heading)
        {
            if (PlayerManager.instance == null) { return null; }
            float range = Mathf.Max(0f, WaCfg.PmRange.Value);
            // The cone is clamped to 1..180 degrees, and an enemy passes when the cosine of its
            // bearing is at least cos(cone); at 30 degrees that threshold is about 0.866.
            float cos = Mathf.Cos(Mathf.Clamp(WaCfg.PmCone.Value, 1f, 180f) * Mathf.Deg2Rad);
            Vector2 from = (Vector2)this.transform.position;
            Player best = null;
            // Starting bestD at range squared both enforces the range and keeps the nearest
            // candidate as the loop tightens it.
            float bestD = range * range;
            foreach (Player p in PlayerManager.instance.players)
            {
                if (!WaAim.IsEnemy(this.owner, p)) { continue; }
                Vector2 to = (Vector2)p.transform.position - from;
                float d2 = to.sqrMagnitude;
                // Enemies at almost zero distance are skipped so that normalising by the square
                // root never divides by zero.
                if (d2 > bestD || d2 < 0.0001f) { continue; }
                if (Vector2.Dot(to / Mathf.Sqrt(d2), heading) < cos) { continue; }
                best = p;
                bestD = d2;
            }
            return best;
        }
    }
}
