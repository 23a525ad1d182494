/*
 * Wrath of the Gods: when the local player takes a hit that leaves health under a configured
 * fraction, it blasts nearby enemies and launches them. Update detects hits by comparing health
 * from frame to frame. Fire applies damage and launch on the local side. RPCA_DkWrath runs locally
 * and on other clients: it sets the cooldown on each copy, erases nearby enemy bullets and plays
 * the effects.
 */
using System;
using BepInEx.Configuration;
using ElnoTix;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.DarkSouls
{
    public class DkWrath : Technique
    {
        internal float readyAt;
        /// <summary>
        /// -1 means there is no reading yet, so the first frame never counts as a hit.
        /// </summary>
        private float lastHealth = -1f;

        internal static void ClearAll()
        {
            // Resets every DkWrath in the scene, so cooldowns and the hit baseline start fresh.
            foreach (DkWrath w in FindObjectsOfType<DkWrath>()) { w.readyAt = 0f; w.lastHealth = -1f; }
        }

        private void Update()
        {
            if (!IsLocal || data == null) return;
            float hp = data.health;
            // A hit is a drop larger than 0.5 or 1% of max health, whichever is greater; with 100
            // max health, a loss of more than 1 counts.
            bool tookHit = lastHealth >= 0f && hp < lastHealth - Mathf.Max(0.5f, data.maxHealth * 0.01f);
            lastHealth = hp;
            if (!tookHit || !Alive || Time.time < readyAt || data.maxHealth <= 0f) return;
            // Fires only below the threshold: WrathBelow 0.3 with 100 max health needs health
            // under 30 after the hit.
            if (hp / data.maxHealth >= Mathf.Clamp01(DkConfig.WrathBelow.Value)) return;

            Fire();
        }

        private void Fire()
        {
            readyAt = Time.time + Mathf.Max(0.5f, DkConfig.WrathCooldown.Value);
            float radius = Mathf.Max(1f, DkConfig.WrathRadius.Value);
            Vector2 c = transform.position;

            // Calls the RPC body directly on this client before sending it to others, so the local
            // client gets the effects and cooldown even when not networked.
            RPCA_DkWrath(player.playerID, c.x, c.y, radius);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DkWrath), nameof(RPCA_DkWrath), player.playerID, c.x, c.y, radius);

            float dmg = Mathf.Max(0f, DkConfig.WrathDamage.Value) * DkUtil.Scale(player);
            float push = Mathf.Max(0f, DkConfig.WrathLaunch.Value);
            foreach (Player e in DkUtil.Enemies(player))
            {
                if (DkUtil.Gap(e, c) > radius) continue;
                Vector2 d = (Vector2)e.transform.position - c;
                // An enemy at the exact centre is pushed straight up instead of in an undefined
                // direction.
                if (d.sqrMagnitude < 0.01f) d = Vector2.up;
                DkUtil.Damage(player, e, d, dmg);
                if (push > 0f)
                    DkNet.Launch(e, (d.normalized + Vector2.up * 0.35f).normalized * push);
            }
            DkLog.Once("wrath", $"Wrath of the Gods unleashed for the first time (radius {radius:0.#}).");
        }

        [UnboundRPC]
        public static void RPCA_DkWrath(int playerID, float x, float y, float radius)
        {
            Player owner = Players.ById(playerID);
            if (owner == null) return;
            DkWrath w = owner.GetComponent<DkWrath>();
            // Sets the cooldown on the receiving client's copy too, keeping readyAt in step across
            // clients.
            if (w != null) w.readyAt = Time.time + Mathf.Max(0.5f, DkConfig.WrathCooldown.Value);

            Vector2 c = new Vector2(x, y);
            try
            {
                foreach (Bullets.Entry e in Bullets.All())
                {
                    if (e.Go == null || !Bullets.IsEnemyOf(e, owner)) continue;
                    if (Vector2.Distance(e.Go.transform.position, c) <= radius)
                        Bullets.Erase(e, DkColors.A(DkColors.Sun, 0.8f));
                }
                DkFx.Wrath(c, radius);
            }
            catch (Exception ex) { DkLog.Warn("wrathfx", "Wrath visual: " + ex.Message); }
            // The sound sits outside the try, so it plays even if the visuals throw.
            Sfx.Play("dk_wrath", 1f, UnityEngine.Random.Range(0.96f, 1.04f), 0f);
        }
    }
}
