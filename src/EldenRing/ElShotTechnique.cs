using System;
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.EldenRing
{
    /// <summary>
    /// Shooting with an Elden Ring spell on top ("already shoot, then own a spell").
    /// Subscribes to the held gun's ShootPojectileAction, so it works with any
    /// weapon and needs no patch.
    /// </summary>
    public abstract class ElShotTechnique : Technique
    {
        /// <summary>
        /// Bullets fired within 50ms of each other count as one shot, so a spread of pellets counts
        /// once.
        /// </summary>
        private const float SameShot = 0.05f;
        private Gun boundGun;

        /// <summary>Called once per shot you actually fire. Owner only.</summary>
        protected abstract void OnOwnerShot(Vector2 muzzle, Vector2 aim, float bulletDamage);

        protected virtual void Start() { Bind(); }
        protected virtual void Update()
        {
            // Guns can change, so keep the subscription pointed at whatever is now held.
            if (Time.frameCount % 30 == 0) Bind();
        }

        private void Bind()
        {
            Gun g = Gun;
            if (g == boundGun) return;
            Unbind();
            // The old gun is unsubscribed before the new one is subscribed, so the handler is
            // never attached twice.
            boundGun = g;
            if (boundGun != null) boundGun.ShootPojectileAction += HandleShoot;
        }

        private void Unbind()
        {
            if (boundGun != null) boundGun.ShootPojectileAction -= HandleShoot;
            boundGun = null;
        }

        protected virtual void OnDestroy() { Unbind(); }

        private float lastShot = -10f;

        private void HandleShoot(GameObject bullet)
        {
            try
            {
                // Only the owning client fires spells, so other clients do not launch extra waves.
                if (bullet == null || !IsLocal || !Alive) return;
                // Bullets fired within the same instant count as one shot.
                if (Time.time - lastShot < SameShot) return;
                lastShot = Time.time;
                ProjectileHit ph = bullet.GetComponent<ProjectileHit>();
                OnOwnerShot(bullet.transform.position, AimOwner(),
                            ph != null ? ph.damage : 55f * DamageScale(Gun));
            }
            catch (Exception ex) { ElLog.Warn(GetType().Name + ":shot", GetType().Name + " shot hook: " + ex); }
        }
    }

    /// <summary>
    /// Moonveil: every few shots, launch a wave of moonlight in the direction you
    /// are aiming.
    /// </summary>
    public class ElMoonveil : ElShotTechnique
    {
        internal const string CardName = "Moonveil";

        private int shots;

        /// <summary>Resets the shot count on every live Moonveil.</summary>
        internal static void ClearAll()
        {
            foreach (ElMoonveil t in UnityEngine.Object.FindObjectsOfType<ElMoonveil>())
                t.shots = 0;
        }

        protected override void OnOwnerShot(Vector2 muzzle, Vector2 aim, float bulletDamage)
        {
            shots++;
            // The interval never drops below 2, so a config value of 0 or 1 cannot fire a wave on
            // every shot or divide by zero.
            if (shots % Mathf.Max(2, ElConfig.MoonEvery.Value) != 0) return;

            // The wave spawns just outside the player's body radius, so it does not start inside
            // the shooter.
            Vector2 wave = Technique.Ahead(transform.position, aim, Players.Radius(player) + 0.4f);
            float dmg = Mathf.Max(0f, ElConfig.MoonDamage.Value) * ElNet.Power(player);
            ElBolt.Fire(player, ElBolt.Moon, wave, aim * Mathf.Max(5f, ElConfig.MoonSpeed.Value),
                        dmg, Mathf.Max(0.2f, ElConfig.MoonRadius.Value), 1f, 0f);
            ElLog.First("moonveil", string.Format("Moonveil loosed a moonlight wave for the first time ({0:0} damage).", dmg));
        }
    }
}
