/*
 * Provides shared player helpers for the section: liveness, blocking and enemy tests, enumerations
 * over PlayerManager's players, and gun-based damage scaling. It also deals damage and measures a
 * body's distance to a point.
 */
using System.Collections.Generic;
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.DarkSouls
{
    internal static class DkUtil
    {
        internal static bool Alive(Player p)
            => p != null && p.data != null && !p.data.dead && p.gameObject.activeInHierarchy;

        internal static bool Blocking(Player p)
            => p != null && p.data != null && p.data.block != null && p.data.block.IsBlocking();

        /// <summary>
        /// Team membership is compared by teamID, so same-team players never count as enemies, and
        /// neither does the player itself.
        /// </summary>
        internal static bool IsEnemy(Player me, Player other)
            => me != null && other != null && other != me && other.teamID != me.teamID && Alive(other);

        internal static IEnumerable<Player> Enemies(Player me)
        {
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null) yield break;
            // Iterates over a copy, so the players list can change while a caller is still
            // consuming the lazy sequence.
            foreach (var other in new List<Player>(pm.players))
                if (IsEnemy(me, other)) yield return other;
        }

        internal static IEnumerable<Player> All()
        {
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null) yield break;
            foreach (var p in new List<Player>(pm.players))
                if (p != null) yield return p;
        }

        /// <summary>
        /// Returns null when any link from player to gun is missing.
        /// </summary>
        internal static Gun GunOf(Player p)
            => p != null && p.data != null && p.data.weaponHandler != null ? p.data.weaponHandler.gun : null;

        // Scale an effect by the owner's gun damage, clamped to 0.5x-3x.
        internal static float Scale(Player p) => Mathf.Clamp(Technique.DamageScale(GunOf(p)), 0.5f, 3f);

        // Deal an amount of damage from the dealer to the target, aimed along `dir`.
        internal static void Damage(Player dealer, Player target, Vector2 dir, float amount)
        {
            // Dead or inactive targets, zero or negative amounts and bodies without a health
            // handler are ignored.
            if (!Alive(target) || amount <= 0f || target.data.healthHandler == null) return;
            // A near-zero direction falls back to straight up.
            var d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            // The damage vector carries both the direction and the amount; for dir (3, 4) and
            // amount 10 it is (6, 8).
            target.data.healthHandler.CallTakeDamage(d * amount, target.transform.position, null, dealer, true);
        }

        // Distance from a body to a point once its collider radius is taken off.
        internal static float Gap(Player p, Vector2 at)
            => Vector2.Distance(p.transform.position, at) - Players.Radius(p);
    }
}
