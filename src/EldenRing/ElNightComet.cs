/*
 * ElNightComet only carries the card name. ElNightBullet is attached to a bullet through Init, and
 * each client steers its own copy of that bullet toward the enemy ElNet.Nearest finds inside a
 * cone around the current heading. The turn is limited to NightTurn degrees per second. On the
 * shooter's client the bullet gets a pulsing glow. On every other client, LateUpdate fades its
 * renderers once.
 */
namespace ElnoTix.Sections.EldenRing
{
    using ElnoTix.Cards;
    using ElnoTix.Core;
    using ElnoTix.Util;
    using UnboundLib.Networking;
    using UnityEngine;

    // Night Comet card marker.
    public class ElNightComet : MonoBehaviour
    {
        internal const string CardName = "Night Comet";
    }

    // Steers a bullet toward the nearest enemy in its cone. Runs locally on each client.
    // The shooter's own bullets get a glow; bullets fired by others are veiled once.
    public class ElNightBullet : MonoBehaviour
    {
        private MoveTransform move;
        private Player owner;
        private Player target;
        private float retarget;
        private bool mine;
        private bool dimmed;
        private SpriteRenderer glow;

        internal void Init(Player shooter)
        {
            this.owner = shooter;
            this.move = this.GetComponent<MoveTransform>();
            // Decides between the shooter's glow and the dimming other clients apply.
            this.mine = Players.IsLocal(shooter.data);
            if (this.mine)
            {
                // Parented to the bullet so it follows it.
                this.glow = Fx.MakeSprite("GV_ElNightGlow", Visuals.GlowSprite, ElColors.A(ElColors.Night, 0.7f), 16, this.transform);
                this.glow.transform.localPosition = Vector3.zero;
            }
            ElLog.First("night", "Night Comet attached to a bullet for the first time.");
        }

        private void Update()
        {
            if (this.glow != null)
            {
                Vector3 wsc = this.transform.lossyScale;
                // Cancels the bullet's world scale so the glow keeps a constant size. Example:
                // world scale 2 gives inv 0.5.
                float inv = Mathf.Abs(wsc.x) > 0.001f ? 1f / Mathf.Abs(wsc.x) : 1f;
                float g = (0.9f + 0.15f * Mathf.Sin(Time.time * 20f)) * inv;
                this.glow.transform.localScale = new Vector3(g, g, 1f);
            }
            if (this.move == null || this.owner == null)
            {
                return;
            }
            float dt = TimeHandler.deltaTime;
            // No steering when no time passes, such as while the game is paused.
            if (dt <= 0f)
            {
                return;
            }
            Vector2 vel = (Vector2)this.move.velocity;
            float speed = vel.magnitude;
            // Slow bullets are not steered; this also keeps the divide by speed below nonzero.
            if (speed < 1f)
            {
                return;
            }
            this.retarget -= dt;
            // Targets are re-picked every 0.1s, or sooner when the current one is gone or dead.
            if (this.retarget <= 0f || this.target == null || this.target.data == null || this.target.data.dead)
            {
                this.retarget = 0.1f;
                // The cone is measured around the bullet's current heading, vel / speed.
                this.target = ElNet.Nearest(this.owner, this.transform.position, Mathf.Max(0f, ElConfig.NightRange.Value), vel / speed, ElConfig.NightCone.Value);
            }
            if (this.target == null)
            {
                return;
            }
            Vector2 to = (Vector2)this.target.transform.position - (Vector2)this.transform.position;
            // Within 0.1 units of the target there is no steering.
            if (to.sqrMagnitude < 0.01f)
            {
                return;
            }
            // Example: NightTurn 180 at dt 0.02 allows at most 3.6° this frame.
            float maxTurn = Mathf.Max(0f, ElConfig.NightTurn.Value) * dt;
            // Signed angle from the heading to the target, clamped to the turn limit.
            float ang = Mathf.Clamp(Vector2.SignedAngle(vel, to), -maxTurn, maxTurn) * Mathf.Deg2Rad;
            float c = Mathf.Cos(ang);
            float s = Mathf.Sin(ang);
            // A pure rotation, so speed and the z component are unchanged.
            this.move.velocity = new Vector3(vel.x * c - vel.y * s, vel.x * s + vel.y * c, this.move.velocity.z);
        }

        // Fades every renderer of a bullet fired by someone else, once, after it has rendered.
        private void LateUpdate()
        {
            if (this.mine || this.dimmed)
            {
                return;
            }
            // Set before fading so the fade happens only once.
            this.dimmed = true;
            // Fade factor held between 0 and 1.
            float a = Mathf.Clamp01(ElConfig.NightEnemyAlpha.Value);
            int n = 0;
            // Inactive children are included.
            foreach (SpriteRenderer sr in this.GetComponentsInChildren<SpriteRenderer>(true))
            {
                Color c = sr.color;
                // Red and green drop to 60%, blue is kept, and alpha is scaled. Example: with a =
                // 0.5, white becomes (0.6, 0.6, 1, 0.5).
                sr.color = new Color(c.r * 0.6f, c.g * 0.6f, c.b, c.a * a);
                n++;
            }
            foreach (TrailRenderer tr in this.GetComponentsInChildren<TrailRenderer>(true))
            {
                Color cs = tr.startColor;
                Color ce = tr.endColor;
                tr.startColor = new Color(cs.r, cs.g, cs.b, cs.a * a);
                tr.endColor = new Color(ce.r, ce.g, ce.b, ce.a * a);
                n++;
            }
            foreach (LineRenderer lr in this.GetComponentsInChildren<LineRenderer>(true))
            {
                Color cs = lr.startColor;
                Color ce = lr.endColor;
                lr.startColor = new Color(cs.r, cs.g, cs.b, cs.a * a);
                lr.endColor = new Color(ce.r, ce.g, ce.b, ce.a * a);
                n++;
            }
            ElLog.First("nightdim", $"Night Comet veiled an enemy bullet on this screen for the first time ({n} renderers faded).");
        }
    }
}
