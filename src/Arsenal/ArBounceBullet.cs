/*
 * Adds bounce effects to a bullet. Init captures the shooter, gun and projectile, then subscribes
 * OnReflect to the bullet's RayHitReflect; OnDestroy removes that handler. On each reflection the
 * incoming velocity is mirrored about the surface normal to get an outgoing direction. If
 * splinters are set, ArSplinters.Spray fans that many terrain-stopped rays along this direction.
 * If refunds remain, one round goes back to the gun. Spray draws every splinter but deals damage
 * only when this client controls the projectile, and it hits each enemy at most once per spray.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Arsenal
{
    public class ArBounceBullet : MonoBehaviour
    {
        private Player owner;
        private Gun gun;
        private ProjectileHit hit;
        private MoveTransform move;
        private RayHitReflect reflect;
        /// <summary>
        /// Read once in Init from ArAim.HasControl and passed to Spray, which skips all damage when
        /// it is false.
        /// </summary>
        private bool control;
        private int splinters;
        /// <summary>
        /// Each successful refund spends one of these, so a bullet given 2 returns at most two
        /// rounds however often it bounces.
        /// </summary>
        private int refundsLeft;

        /// <summary>
        /// Needs the MoveTransform and RayHitReflect components already on this object; without a
        /// RayHitReflect, OnReflect is never subscribed and bounces do nothing.
        /// </summary>
        internal void Init(Player shooter, Gun shooterGun, ProjectileHit projectile, int splinterCount, int refunds)
        {
            owner = shooter;
            gun = shooterGun;
            hit = projectile;
            control = ArAim.HasControl(projectile);
            splinters = splinterCount;
            refundsLeft = refunds;
            move = GetComponent<MoveTransform>();
            reflect = GetComponent<RayHitReflect>();
            if (reflect != null) reflect.reflectAction += OnReflect;
        }

        void OnDestroy()
        {
            if (reflect != null) reflect.reflectAction -= OnReflect;
        }

        private void OnReflect(HitInfo info)
        {
            try
            {
                if (info == null || owner == null) return;
                // A reported normal with squared length of 0.01 or less (under 0.1 units long)
                // falls back to straight up.
                Vector2 normal = info.normal.sqrMagnitude > 0.01f ? info.normal.normalized : Vector2.up;
                Vector2 inbound = move != null ? (Vector2)move.velocity : Vector2.zero;
                // Example: inbound (3,-4) on floor normal (0,1) reflects to (3,4), which
                // normalizes to (0.6,0.8). A nearly still bullet uses the normal itself.
                Vector2 dir = inbound.sqrMagnitude > 0.01f ? Vector2.Reflect(inbound, normal).normalized : normal;
                if (splinters > 0 && hit != null)
                {
                    // Bullet damage times its multiplier, floored at zero, then scaled by the
                    // floored share. For example, 50 × 1 × 0.3 gives 15 per splinter hit.
                    float dmg = Mathf.Max(0f, hit.damage * hit.dealDamageMultiplierr) * Mathf.Max(0f, ArCfg.SpShare.Value);
                    // The spray starts 0.15 units out from the contact point along the normal
                    // rather than on the surface itself.
                    ArSplinters.Spray(owner, control, info.point + normal * 0.15f, dir, splinters, dmg);
                }
                // The count only drops when ArAmmo.Refund reports success, so a failed refund
                // leaves the allowance for a later bounce.
                if (refundsLeft > 0 && ArAmmo.Refund(gun, 1))
                {
                    refundsLeft--;
                    ArFx.Casing(info.point, normal);
                    Sfx.Play("ar_carom", 0.45f, UnityEngine.Random.Range(0.95f, 1.15f));
                    ArLog.First("carom", "Carom Rounds refunded a bullet for the first time.");
                }
            }
            catch (Exception e) { ArLog.Warn("Bounce", e); }
        }
    }

    internal static class ArSplinters
    {
        /// <summary>
        /// Spreads count rays evenly across a cone centred on dir. The cone is clamped to 0–180
        /// degrees and the range is at least 0.5.
        /// </summary>
        internal static void Spray(Player owner, bool control, Vector2 at, Vector2 dir, int count, float damage)
        {
            float spread = Mathf.Clamp(ArCfg.SpCone.Value, 0f, 180f);
            float range = Mathf.Max(0.5f, ArCfg.SpRange.Value);
            HashSet<int> hurt = new HashSet<int>();
            List<Player> enemies = control ? ArAim.Enemies(owner) : null;
            for (int i = 0; i < count; i++)
            {
                // Offset for ray i is (i/(count-1) − 0.5) × cone. With a 60° cone and 3 rays this
                // gives −30°, 0° and +30°. A single ray uses 0.5, which is straight along dir.
                float a = (((count == 1) ? 0.5f : i / (count - 1f)) - 0.5f) * spread * Mathf.Deg2Rad;
                // Rotates dir by angle a using the 2D rotation matrix.
                Vector2 d = new Vector2(dir.x * Mathf.Cos(a) - dir.y * Mathf.Sin(a), dir.x * Mathf.Sin(a) + dir.y * Mathf.Cos(a));
                // Each ray stops at terrain, so end is both the drawn tip and the far end of the
                // segment that enemies must touch.
                Vector2 normal; float dist = Technique.CastTerrain(at, d, range, out normal);
                Vector2 end = at + d * dist;
                Fx.Beam(at, end, 0.09f, ArColors.A(ArColors.Brass, 0.95f), 0.16f);
                Fx.Beam(at, end, 0.035f, ArColors.A(Color.white, 0.9f), 0.1f);
                Fx.Spark(end, d * 4f, 0.12f, ArColors.Hot, 0.2f, 17);
                // Without control the enemy list is null, so splinters are visuals only.
                if (enemies == null) continue;
                foreach (Player enemy in enemies)
                {
                    if (hurt.Contains(enemy.playerID)) continue;
                    // An enemy counts as hit when the segment passes within its radius plus 0.15
                    // units of its position.
                    if (Bullets.DistanceToSegment(enemy.transform.position, at, end) > Util.Players.Radius(enemy) + 0.15f) continue;
                    // The hurt set is shared by all rays of one spray, so an enemy crossed by
                    // several rays takes damage once.
                    hurt.Add(enemy.playerID);
                    ArAim.Damage(owner, enemy, d, damage);
                }
            }
            Fx.Flash(at, 1.1f, ArColors.A(ArColors.Brass, 0.85f), 0.12f);
            Sfx.Play("ar_splinter", 0.5f, UnityEngine.Random.Range(0.92f, 1.1f));
            ArLog.First("splinter", "Splinter Rounds sprayed splinters for the first time.");
        }
    }
}
