using System;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Warframe
{
    /// <summary>
    /// The Exalted blade's crescent wave bullet: fired with a marker damage multiplier, it flies
    /// straight through walls without gravity, drawn as a crescent with a glow and sparks.
    /// </summary>
    public class WaWaveShot : MonoBehaviour
    {
        /// <summary>
        /// Two distinct multipliers tell a plain wave from a fire wave; Is compares them exactly,
        /// so a forced shot must pass these values unchanged.
        /// </summary>
        internal const float WaveM = 0.6004883f;   // an Exalted blade's crescent wave
        internal const float FireM = 0.6254883f;   // a Chromatic blade's fire wave
        private const float AimLift = 0.13f;       // the aim lift, scaled down by the gun's projectile speed

        internal bool Fire;
        private RayCastTrail trail;
        private MoveTransform move;
        private SpriteRenderer crescent, glow;
        private bool started;
        private float lift;
        private float sparkTimer;

        internal static bool Is(float damageM) => damageM == WaveM || damageM == FireM;

        /// <summary>The wave's aim lift for the gun's projectile speed, clamped to 1..100.</summary>
        internal static float LiftOf(Gun g)
            => AimLift / Mathf.Clamp(g != null ? g.projectileSpeed : 1f, 1f, 100f);

        /// <summary>Turns the fired direction back by the aim lift so the wave flies along the
        /// aimed line; returns the direction unchanged when there is nothing to correct.</summary>
        internal static Vector2 Unlift(Vector2 d, float L)
        {
            if (d.sqrMagnitude < 1e-6f || L <= 0f)
            {
                return d;
            }
            d.Normalize();
            // Solves for the unit direction that, with L added upward, points along d; then L is
            // removed again to leave the corrected direction.
            Vector2 proper = (L * d.y + Mathf.Sqrt(Mathf.Max(0f, L * L * d.y * d.y - L * L + 1f))) * d
                             - new Vector2(0f, L);
            // A result too small to normalise keeps the original direction.
            return proper.sqrMagnitude > 1e-6f ? proper.normalized : d;
        }

        internal void Init(bool fire, float aimLift)
        {
            Fire = fire;
            lift = aimLift;
            trail = GetComponent<RayCastTrail>();
            move = GetComponent<MoveTransform>();
            glow = WaFx.Make("WaveShotGlow", WaFx.Glow, WaColors.A(fire ? WaColors.Ember : WaColors.Azure, 0.4f), 15, transform);
            crescent = WaFx.Make("WaveShot", WaFx.Wave, fire ? new Color(1f, 0.72f, 0.4f, 0.95f) : new Color(1f, 0.96f, 0.86f, 0.95f),
                16, transform);
            glow.transform.localPosition = crescent.transform.localPosition = Vector3.zero;
            Pose();
        }

        private void Update()
        {
            // The lift is corrected once on the first frame, after the gun has set the velocity;
            // doing it later would bend the flight again.
            if (!started)
            {
                // First frame: widen the trail to the wave's radius and take the aim lift off
                // the velocity.
                started = true;
                if (trail != null)
                {
                    // The trail never shrinks below the gun's own size, and never below 0.2.
                    trail.size = Mathf.Max(trail.size, Mathf.Max(0.2f, WaCfg.EbWaveShotRadius.Value));
                }
                if (move != null)
                {
                    Vector2 vel = move.velocity;
                    float speed = vel.magnitude;
                    if (speed > 0.01f)
                    {
                        Vector2 proper = Unlift(vel / speed, lift);
                        move.velocity = new Vector3(proper.x * speed, proper.y * speed, move.velocity.z);
                    }
                }
            }
            Pose();
        }

        private void Pose()
        {
            Vector3 ls = transform.lossyScale;
            // Dividing by the world scale keeps the crescent the configured size whatever the
            // bullet's scale.
            float unit = Mathf.Abs(ls.x) > 0.001f ? 1f / Mathf.Abs(ls.x) : 1f;
            float r = Mathf.Max(0.2f, WaCfg.EbWaveShotRadius.Value);
            Vector2 dir = move != null ? (Vector2)move.velocity : Vector2.right;
            float angle = dir.sqrMagnitude > 0.01f ? Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg : 0f;
            if (crescent != null)
            {
                crescent.transform.rotation = Quaternion.Euler(0f, 0f, angle);
                crescent.transform.localScale = new Vector3(r * 1.7f * unit, r * 2.2f * unit, 1f);
            }
            if (glow != null)
            {
                glow.transform.localScale = new Vector3(r * 3f * unit, r * 3f * unit, 1f);
            }
            sparkTimer -= Time.deltaTime;
            // Sparks stop when the wave has no meaningful velocity, since their direction comes
            // from it.
            if (sparkTimer <= 0f && dir.sqrMagnitude >= 0.01f)
            {
                sparkTimer = 0.05f;
                Vector2 b = dir.normalized;
                Fx.Spark((Vector2)transform.position - b * r * 0.4f + new Vector2(-b.y, b.x) * UnityEngine.Random.Range(-r, r),
                    -b * UnityEngine.Random.Range(3f, 7f), 0.08f, Fire ? WaColors.Flame : WaColors.PaleGold, 0.2f, 15);
            }
        }
    }

    /// <summary>A forced wave shot gets the wave's damage and speed, flies straight without
    /// gravity, passes through walls and carries WaWaveShot.</summary>
    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class WaWaveShotSetupPatch
    {
        private static void Postfix(Gun __instance, GameObject obj, float damageM)
        {
            if (obj == null || __instance == null || !WaWaveShot.Is(damageM)
                || obj.GetComponent<WaWaveShot>() != null)
            {
                return;
            }
            try
            {
                bool fire = damageM == WaWaveShot.FireM;
                ProjectileHit hit = obj.GetComponent<ProjectileHit>();
                if (hit != null)
                {
                    // Dividing by damageM cancels the marker multiplier, so the wave's damage
                    // comes from its own setting.
                    hit.damage *= Mathf.Max(0f, WaCfg.EbWaveShotDamage.Value)
                                 * (fire ? Mathf.Max(0f, WaCfg.CbWave.Value) : 1f)
                                 / damageM;
                }
                MoveTransform move = obj.GetComponent<MoveTransform>();
                if (move != null)
                {
                    move.localForce *= Mathf.Max(0.2f, WaCfg.EbWaveShotSpeed.Value);
                    move.gravity = 0f;                                           // straight as an arrow
                    move.worldForce = Vector3.zero;                              // no world force
                }
                RayCastTrail trail = obj.GetComponent<RayCastTrail>();
                if (trail != null)
                {
                    trail.mask = trail.ignoreWallsMask;                          // passes through walls
                }
                obj.AddComponent<WaWaveShot>().Init(fire, WaWaveShot.LiftOf(__instance));
                WaLog.Once("waveshot", "Exalted Blade wave bullet set up for the first time (passes walls, flies straight).");
            }
            catch (Exception ex) { WaLog.Warn("Exalted wave setup", ex); }
        }
    }

    /// <summary>A chromatic fire wave's unblocked hit on an enemy player, on the controlling
    /// client, applies a burn.</summary>
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class WaWaveShotHitPatch
    {
        private static void Postfix(ProjectileHit __instance, bool ___hasControl, int viewID, bool wasBlocked)
        {
            // Only the client controlling the projectile applies the burn, so it lands once; -1 is
            // a hit on no view.
            if (!___hasControl || wasBlocked || viewID == -1 || __instance == null)
            {
                return;
            }
            try
            {
                WaWaveShot wave = __instance.GetComponent<WaWaveShot>();
                if (wave == null || !wave.Fire)
                {
                    return;
                }
                PhotonView view = PhotonView.Find(viewID);
                Player victim = view != null ? view.GetComponent<Player>() : null;
                Player source = __instance.ownPlayer;
                if (victim == null || !WaAim.IsEnemy(source, victim) || WaNet.Blocking(victim))
                {
                    return;
                }
                WaBurn.OwnerApply(victim, source, __instance.damage * Mathf.Max(0f, WaCfg.CbBurnShare.Value),
                    WaCfg.CbBurnSeconds.Value);
            }
            catch (Exception ex) { WaLog.Warn("Exalted wave hit", ex); }
        }
    }
}
