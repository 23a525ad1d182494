/*
 * Gives a bullet a fixed number of zaps. Each frame, once the gap since the last zap has passed,
 * Update looks for the nearest enemy whose edge is in range and has a clear line. Zap then spends
 * a charge, schedules the next one, draws the arc and sound, and deals a share of the bullet's
 * damage when this client controls the projectile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Arsenal
{
    public class ArStaticBullet : MonoBehaviour
    {
        private Player owner;
        private ProjectileHit hit;
        private bool control;
        private float range;
        private float share;
        private float gap;
        private float nextZap;
        private int zapsLeft;

        internal void Init(Player shooter, ProjectileHit projectile, float zapRange, float damageShare, int zaps, float secondsBetween)
        {
            owner = shooter;
            hit = projectile;
            control = ArAim.HasControl(projectile);
            range = zapRange;
            share = damageShare;
            zapsLeft = zaps;
            gap = secondsBetween;
        }

        void Update()
        {
            // nextZap starts at 0, so the first zap can happen on the first frame an enemy is in
            // reach.
            if (zapsLeft <= 0 || owner == null || hit == null || Time.time < nextZap) return;
            List<Player> players = ArAim.All();
            if (players == null) return;
            Vector2 from = transform.position;
            Player best = null;
            // The search starts at the zap range and tightens to each closer enemy found.
            float bestD = range;
            foreach (Player other in players)
            {
                if (!ArAim.IsEnemy(owner, other)) continue;
                Vector2 to = other.transform.position;
                // Distance is measured to the enemy's edge by subtracting its radius, so larger
                // players are reachable from further away.
                float d = Vector2.Distance(from, to) - Util.Players.Radius(other);
                if (d > bestD || !ArAim.Clear(from, to)) continue;
                best = other;
                bestD = d;
            }
            if (best != null) Zap(from, best);
        }

        private void Zap(Vector2 from, Player target)
        {
            zapsLeft--;
            nextZap = Time.time + gap;
            Vector2 at = target.transform.position;
            ArFx.Arc(from, at, ArColors.A(ArColors.Volt, 0.95f), 0.13f, 0.15f, 6);
            ArFx.Arc(from, at, ArColors.A(Color.white, 0.8f), 0.05f, 0.1f, 4);
            Fx.Flash(at, 1.3f, ArColors.A(ArColors.Volt, 0.8f), 0.14f);
            Fx.Sparks(at, at - from, 120f, 8, 4f, 10f, ArColors.Volt, 0.22f, 0.1f);
            Sfx.Play("ar_zap", 0.5f, UnityEngine.Random.Range(0.92f, 1.12f));
            // Damage is bullet damage times its multiplier, floored at zero, times share, for
            // example 40 × 1 × 0.25 = 10. The arcs and sound play on every client; only the damage
            // needs control.
            if (control) ArAim.Damage(owner, target, at - from, Mathf.Max(0f, hit.damage * hit.dealDamageMultiplierr) * share);
            ArLog.First("zap", "Static Rounds zapped an enemy for the first time.");
        }
    }
}
