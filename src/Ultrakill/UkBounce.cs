/*
 * Makes bounced bullets turn toward a foe. The Sharpshooter card sets reflect count, bounce damage
 * and projectile speed within fixed clamps, and attaches the UkSharpshooter marker. A Harmony
 * postfix on RayHitReflect.DoHitEffect acts only on a call that bounced this frame for a marked
 * shooter. It finds the nearest foe through UkAim.Nearest and points the bullet's velocity at it
 * at the same speed.
 */
using System;
using ElnoTix.Cards;
using ElnoTix.Core;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Sections.Ultrakill
{
    public class UkSharpshooterCard : ComponentCard<UkSharpshooter>
    {
        protected override string Art => "uk_sharpshooter";

        protected override string Section => "ULTRAKILL";

        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;

        protected override bool AllowMultiple => true;

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Bounces are clamped to 0 to 10, bounce damage to 0.5 to 3 and speed to 0.3 to 3.
            gun.reflects = Mathf.Clamp(UkCfg.SsBounces.Value, 0, 10);
            gun.dmgMOnBounce = Mathf.Clamp(UkCfg.SsBounceDamage.Value, 0.5f, 3f);
            gun.projectileSpeed = Mathf.Clamp(UkCfg.SsSpeed.Value, 0.3f, 3f);
        }

        protected override string GetTitle() => "Sharpshooter";

        protected override string GetDescription() =>
            "Bullets bounce, and every ricochet snaps toward the nearest foe.";

        protected override CardInfoStat[] GetStats() =>
            new[]
            {
                S.Good("Bounces", "+" + Mathf.Max(0, UkCfg.SsBounces.Value)),
                S.Good("Bounce Damage", S.Pct(UkCfg.SsBounceDamage.Value)),
                S.Good("Bullet Speed", S.Pct(UkCfg.SsSpeed.Value))
            };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    // ===== the once-per-bounce redirect ================================================

    /// <summary>
    /// Fires once per bounce. If the shooter runs Sharpshooter, the freshly
    /// reflected bullet gets re-aimed toward the nearest foe while keeping its speed.
    /// The foe search range never drops below 2 units.
    /// </summary>
    [HarmonyPatch(typeof(RayHitReflect), "DoHitEffect")]
    internal static class UkBouncePatch
    {
        private static void Postfix(RayHitReflect __instance)
        {
            // Acts only when timeOfBounce equals this frame's time, meaning this call just
            // reflected the bullet.
            if (__instance == null || __instance.timeOfBounce != Time.time) return;
            try
            {
                var hit = __instance.GetComponentInParent<ProjectileHit>();
                var owner = hit != null ? hit.ownPlayer : null;
                if (owner == null || owner.GetComponent<UkSharpshooter>() == null) return;
                var move = __instance.GetComponentInParent<MoveTransform>();
                if (move == null) return;

                Vector2 pos = (Vector2)move.transform.position;
                // Search range has a floor of 2, and SsSight is passed through to the nearest-foe
                // search.
                var foe = UkAim.Nearest(owner, pos, Mathf.Max(2f, UkCfg.SsRange.Value), UkCfg.SsSight.Value);
                if (foe == null) return;

                Vector3 vel = move.velocity;
                float speed = ((Vector2)vel).magnitude;
                // A nearly stopped bullet, or a foe sitting on the bullet, gives no usable
                // direction, so the bullet is left alone.
                if (speed < 0.5f) return;
                Vector2 dir = (Vector2)foe.transform.position - pos;
                if (dir.sqrMagnitude < 0.01f) return;
                dir.Normalize();
                // Keeps the speed and z: a velocity of (3, 4) with a foe straight above becomes
                // (0, 5).
                move.velocity = new Vector3(dir.x * speed, dir.y * speed, vel.z);

                Fx.Star(pos, 1.1f, UkColors.Gold, 0.18f);
                Fx.Sparks(pos, dir, 40f, 5, 6f, 14f, UkColors.Yellow, 0.2f, 0.09f);
                UkLog.Once("sharpshooter", "Sharpshooter turned a bounced bullet toward a foe for the first time.");
            }
            catch (Exception e) { UkLog.Warn("Sharpshooter bounce", e); }
        }
    }

    /// <summary>Marker component: turns each bounce of the shooter's bullet toward a foe.</summary>
    public class UkSharpshooter : MonoBehaviour { }
}
