/*
 * Base component for card effects on a player: Awake takes the Player and CharacterData from the
 * same object, and subclasses read the gun, aim and alive state through them. Static helpers apply
 * damage and push, scale numbers by the gun's damage or cooldown, and cast rays or circles against
 * the terrain layers.
 */
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Core
{
    // Base of the effects a card adds to a player: the owner, its state, and the shared aim,
    // terrain and damage helpers.
    public class Technique : MonoBehaviour
    {
        // The game's default gun cooldown, which attack-speed factors are measured against.
        private const float DefaultCooldown = 0.3f;

        /// <summary>
        /// Both stay null if the object lacks these components, so the properties below check for
        /// null before use.
        /// </summary>
        protected Player player;
        protected CharacterData data;

        public Player Owner { get { return player; } }
        protected Gun Gun { get { return data != null && data.weaponHandler != null ? data.weaponHandler.gun : null; } }
        protected bool IsLocal { get { return data != null && Players.IsLocal(data); } }
        /// <summary>
        /// Also false while the owner is not playing, not only when dead.
        /// </summary>
        protected bool Alive { get { return player != null && data != null && !data.dead && data.isPlaying; } }

        /// <summary>
        /// Built from the layer names on each access.
        /// </summary>
        internal static int TerrainMask { get { return LayerMask.GetMask("Default", "IgnorePlayer"); } }

        protected virtual void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
        }

        protected Vector2 AimOwner()
        {
            Vector2 aim = data != null ? (Vector2)data.aimDirection : Vector2.right;
            // A near-zero aim falls back to facing right, so callers always get a unit vector.
            return aim.sqrMagnitude > 0.0001f ? aim.normalized : Vector2.right;
        }

        protected void HitPlayer(Player target, Vector2 dir, float damage, float force, float flying)
        {
            HitAnyone(target, player, dir, damage, force, flying);
        }

        // Damage (and an optional push) along dir, dealt by `by`.
        internal static void HitAnyone(Player victim, Player by, Vector2 dir, float damage, float force, float flying)
        {
            if (victim == null || victim.data == null || victim.data.dead) return;
            // A near-zero direction pushes straight up.
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            // Damage and force are separate steps; passing 0 for either skips it.
            if (damage > 0f) victim.data.healthHandler.CallTakeDamage(d * damage, victim.transform.position, null, by);
            if (force > 0f) victim.data.healthHandler.CallTakeForce(d * force, ForceMode2D.Impulse, false, false, flying);
        }

        internal static float DamageScale(Gun gun) { return gun != null ? gun.damage : 1f; }

        /// <summary>
        /// Cooldown relative to 0.3 s: a gun at 0.15 s gives 0.5, so faster firing gives a smaller
        /// factor.
        /// </summary>
        internal static float AttackSpeedFactor(Gun gun) { return gun != null ? gun.usedCooldown / DefaultCooldown : 1f; }

        internal static Vector2 Ahead(Vector2 from, Vector2 dir, float d)
        {
            return from + (dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right) * d;
        }

        // Distance to the first terrain along dir, or max when the way is clear.
        internal static float CastTerrain(Vector2 from, Vector2 dir, float max, out Vector2 normal)
        {
            if (CastTerrainHit(from, dir, max, out Vector2 point, out normal)) return Vector2.Distance(from, point);
            return max;
        }

        internal static bool CastTerrainHit(Vector2 from, Vector2 dir, float max, out Vector2 point, out Vector2 normal)
        {
            RaycastHit2D hit = Physics2D.Raycast(from, dir.normalized, max, TerrainMask);
            // On a miss the point is the ray's far end and the normal is zero.
            point = hit ? hit.point : from + dir.normalized * max;
            normal = hit ? hit.normal : Vector2.zero;
            return hit;
        }

        internal static bool OverlapsTerrain(Vector2 at, float r)
        {
            return Physics2D.OverlapCircle(at, r, TerrainMask) != null;
        }
    }
}
