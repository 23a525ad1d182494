/*
 * A short-lived projectile that flies straight or homes on a target, hurts the first enemy it
 * touches and bursts on terrain. Spawn builds the bolt and its three sprites. Each frame, Update
 * ages the bolt and lets Steer bend its direction. It then casts against terrain and sweeps the
 * travelled segment for enemies through Contact, and either redraws or ends the bolt. Damage is
 * passed on only where the owner is the local player, while every copy moves and draws. OnDestroy
 * removes the three sprite objects with the bolt.
 */
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Ultrakill
{
    public class UkBolt : MonoBehaviour
    {
        private Player owner;
        private Player target;
        private bool isOwner;
        private Vector2 pos;
        private Vector2 dir;
        private float speed;
        private float damage;
        private float age;
        private float width;
        private float trail;
        private float turn;
        private Color color;
        private SpriteRenderer glow;
        private SpriteRenderer core;
        private SpriteRenderer head;

        /// <summary>
        /// Lifetime in seconds; Update also uses it as the cap on trail length in world units.
        /// </summary>
        private const float Life = 1.8f;

        /// <summary>
        /// Returns without making a bolt when the owner is null or the direction is near zero.
        /// Speed is raised to at least 5 and the turn rate to at least 0. A null homeOn leaves
        /// Steer with nothing to aim at.
        /// </summary>
        internal static void Spawn(Player owner, Vector2 from, Vector2 dir, float speed, float damage, Color color, float width, Player homeOn, float turnDegPerSec)
        {
            if (owner == null || dir.sqrMagnitude < 0.0001f) return;
            UkBolt bolt = new GameObject("GV_UkBolt").AddComponent<UkBolt>();
            bolt.owner = owner;
            bolt.target = homeOn;
            bolt.turn = Mathf.Max(0f, turnDegPerSec);
            // Only the bolt whose owner is local passes damage to HitAnyone in Contact; other
            // copies still end on contact.
            bolt.isOwner = Players.IsLocal(owner.data);
            bolt.pos = from;
            bolt.dir = dir.normalized;
            bolt.speed = Mathf.Max(5f, speed);
            bolt.damage = damage;
            bolt.color = color;
            bolt.width = width;
            bolt.glow = Fx.MakeSprite("GV_UkBoltGlow", Fx.BeamSprite, UkColors.A(color, 0.9f), 17, null);
            bolt.core = Fx.MakeSprite("GV_UkBoltCore", Fx.BeamSprite, Color.white, 18, null);
            bolt.head = Fx.MakeSprite("GV_UkBoltHead", Visuals.GlowSprite, UkColors.A(Color.Lerp(color, Color.white, 0.4f), 0.95f), 18, null);
            // Drawing once here places the sprites at the start point before the first Update
            // runs.
            bolt.Draw();
        }

        /// <summary>
        /// Destroys every bolt in the scene; each one's OnDestroy then removes its sprites.
        /// </summary>
        internal static void ClearAll()
        {
            foreach (UkBolt bolt in Object.FindObjectsOfType<UkBolt>())
            {
                if (bolt != null) Object.Destroy(bolt.gameObject);
            }
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            // The lifetime and owner check runs before any movement, so an expired bolt never
            // takes another step.
            if (owner == null || age > Life)
            {
                Object.Destroy(gameObject);
                return;
            }
            Steer(dt);
            float step = speed * dt;
            Vector2 next = pos + dir * step;
            Vector2 wallAt, wallNormal, hitAt;
            // This frame's step is clipped at the first terrain hit, so enemies behind the wall
            // are not tested.
            bool wall = Technique.CastTerrainHit(pos, dir, step, out wallAt, out wallNormal);
            if (wall) next = wallAt;
            // Enemy contact is checked before the wall ends the bolt, so an enemy between the bolt
            // and the wall takes the hit.
            if (Contact(pos, next, out hitAt))
            {
                End(hitAt);
                return;
            }
            // The trail grows by the distance flown, capped at Life (1.8), so the streak lengthens
            // from nothing to at most 1.8 units.
            trail = Mathf.Min(Life, trail + step);
            pos = next;
            Draw();
            // The wall end comes after Draw, so the final frame shows the bolt reaching the wall.
            if (wall)
            {
                End(wallAt);
                return;
            }
            // Leaving the map bounds plus a 6-unit margin removes the bolt with no impact effect.
            if (!MapBounds.Contains(pos, 6f))
            {
                Object.Destroy(gameObject);
            }
        }

        /// <summary>
        /// Turns dir toward the target by at most turn*dt degrees per frame. With turn 180 and dt
        /// 0.02 that is 3.6 degrees, so a target 90 degrees off takes 25 frames to line up. Skips
        /// dead targets and targets within 0.1 units.
        /// </summary>
        private void Steer(float dt)
        {
            if (turn <= 0f || target == null || target.data == null || target.data.dead) return;
            Vector2 toTarget = (Vector2)target.transform.position - pos;
            if (toTarget.sqrMagnitude < 0.01f) return;
            float angle = Mathf.Clamp(Vector2.SignedAngle(dir, toTarget), -turn * dt, turn * dt) * Mathf.Deg2Rad;
            float cos = Mathf.Cos(angle);
            float sin = Mathf.Sin(angle);
            // A standard 2D rotation by angle; normalizing stops rounding from changing the
            // length.
            dir = new Vector2(dir.x * cos - dir.y * sin, dir.x * sin + dir.y * cos).normalized;
        }

        /// <summary>
        /// Tests each enemy's distance to the segment against its radius plus the bolt width plus
        /// 0.15. The first match in the iteration order of UkAim.Enemies is hit, which is not
        /// necessarily the nearest enemy. at stays at the segment end when nothing is hit.
        /// </summary>
        private bool Contact(Vector2 from, Vector2 to, out Vector2 at)
        {
            at = to;
            foreach (Player enemy in UkAim.Enemies(owner))
            {
                Vector2 p = enemy.transform.position;
                if (Bullets.DistanceToSegment(p, from, to) <= Players.Radius(enemy) + width + 0.15f)
                {
                    at = p;
                    if (isOwner && damage > 0f)
                    {
                        Technique.HitAnyone(enemy, owner, dir, damage, 0f, 0.3f);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The impact flash and sparks spray back against the flight direction, then the bolt is
        /// destroyed.
        /// </summary>
        private void End(Vector2 at)
        {
            Fx.Flash(at, 1.5f, UkColors.A(color, 0.85f), 0.14f);
            Fx.Sparks(at, -dir, 120f, 7, 3f, 10f, Color.Lerp(color, Color.white, 0.35f), 0.25f, 0.1f);
            Object.Destroy(gameObject);
        }

        private void Draw()
        {
            // The streak is drawn back from the head; the 0.05 floor gives it a length on the
            // spawn frame, while trail is still 0.
            Vector2 tail = pos - dir * Mathf.Max(0.05f, trail);
            Fx.Stretch(glow, tail, pos, width * 2.6f);
            Fx.Stretch(core, tail, pos, width * 0.8f);
            head.transform.position = new Vector3(pos.x, pos.y, 0f);
            head.transform.localScale = new Vector3(width * 3.2f, width * 3.2f, 1f);
        }

        private void OnDestroy()
        {
            if (glow != null) Object.Destroy(glow.gameObject);
            if (core != null) Object.Destroy(core.gameObject);
            if (head != null) Object.Destroy(head.gameObject);
        }
    }
}
