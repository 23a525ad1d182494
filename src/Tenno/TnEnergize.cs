/*
 * When a player's gun runs empty, the owner's machine rolls the proc chance. On success it runs
 * the energize RPC locally and on every other machine with the same fire-rate multiplier and
 * duration. The RPC sets a timed fire rate under the "energize" key, plays the sound and, if the
 * body is visible, the burst effects, and schedules a refill on the player's first TnEnergize
 * component. Update performs that refill 0.08 seconds later by reloading the gun's ammo. Start
 * subscribes to the stat event and OnDestroy unsubscribes.
 */
using System;
using System.Linq;
using ElnoTix.Core;
using ElnoTix.Util;
using ElnoTix.Cards;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Technique = ElnoTix.Core.Technique;
using Fx = ElnoTix.Core.Fx;
using Visuals = ElnoTix.Util.Visuals;

namespace ElnoTix.Sections.Tenno
{
    public class TnEnergize : Technique
    {
        // Proc chance on an empty magazine for this player, growing with each extra copy.
        internal static float Chance(Player p)
        {
            // Example: base 0.2, per copy 0.1 and three copies give 0.2 + 0.1 × 2 = 0.4. A
            // negative per-copy value counts as 0, and the sum is clamped to 0..1.
            return Mathf.Clamp01(TnConfig.EnChance.Value +
                Mathf.Max(0f, TnConfig.EnChancePerCopy.Value) * (Cards.Copies.Of<TnEnergize>(p) - 1));
        }

        private CharacterStatModifiers stats;

        private void Start()
        {
            stats = data != null ? data.stats : null;
            if (stats != null)
            {
                stats.OutOfAmmpAction += OnOutOfAmmo;
            }
        }

        private void OnDestroy()
        {
            if (stats != null)
            {
                stats.OutOfAmmpAction -= OnOutOfAmmo;
            }
        }

        private void OnOutOfAmmo(int maxAmmo)
        {
            try
            {
                // The roll happens only on the owner's machine, once per player (Chance counts every
                // copy); the others just follow the RPC.
                if (!IsLocal || !Alive || GetComponent<TnEnergize>() != this)
                {
                    return;
                }
                // A chance of 0 never procs.
                if (UnityEngine.Random.value >= Chance(player))
                {
                    return;
                }
                // The floors keep the multiplier at least 1 and the duration at least 0.2 seconds,
                // and these exact values travel in the RPC so every machine applies the same
                // boost.
                float fire = Mathf.Max(1f, TnConfig.EnFireRate.Value);
                float seconds = Mathf.Max(0.2f, TnConfig.EnDuration.Value);

                // The direct call covers this machine, since RPC_Others reaches only the others.
                TnEnergizeRpc(player.playerID, fire, seconds);
                if (Players.Networked)
                {
                    NetworkingManager.RPC_Others(typeof(TnEnergize), "TnEnergizeRpc", player.playerID, fire, seconds);
                }
                TnLog.First("energize", $"Arcane Energize proc'd for the first time (chance {Chance(player) * 100f:0}%).");
            }
            catch (Exception e)
            {
                TnLog.Warn("energize", "Arcane Energize failed: " + e.Message);
            }
        }

        [UnboundRPC]
        public static void TnEnergizeRpc(int playerID, float fire, float seconds)
        {
            Player p = Players.ById(playerID);
            TnEnergize e = p != null ? p.GetComponent<TnEnergize>() : null;
            if (e == null || p.data == null || p.data.dead)
            {
                return;
            }
            // Every machine schedules its own refill 0.08 seconds ahead, and Update picks it up.
            e.refillAt = Time.time + 0.08f;
            TnFireRate.Set(p, "energize", fire, seconds);

            Sfx.Play("tn_energize", 0.8f, UnityEngine.Random.Range(0.97f, 1.05f));
            // The sound plays regardless; only the visuals are skipped for a hidden body.
            if (!BodyVisibility.Visible(p))
            {
                return;
            }
            Vector2 pos = p.transform.position;
            float r = Players.Radius(p);
            Fx.Ring(pos, r * 4f, r * 1.2f, TnColors.A(TnColors.Energy, 0.9f), 0.3f);
            for (int i = 0; i < 10; i++)
            {
                // Ten orbs at 36° steps start 3.2 radii out, with a velocity pointing back toward
                // the body.
                float a = (i * 36f) * Mathf.Deg2Rad;
                Vector2 dir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                Fx.Drift(Fx.Sprite("tn_orb") ?? Visuals.GlowSprite, pos + dir * r * 3.2f, -dir * r * 3.2f * 5f,
                    0.45f, TnColors.A(TnColors.Energy, 0.95f), 0.25f, 0f, 18);
            }
            Fx.Flash(pos, 2.6f, TnColors.A(TnColors.White, 0.85f), 0.2f);
        }

        // The refill follows a moment after the proc.
        private float refillAt = -1f;

        private void Update()
        {
            if (refillAt < 0f || Time.time < refillAt)
            {
                return;
            }
            // The sentinel is reset before the attempt so a failing reload is not retried every
            // frame.
            refillAt = -1f;
            try
            {
                GunAmmo a = Gun != null ? Gun.GetComponentInChildren<GunAmmo>() : null;
                if (a != null && Alive)
                {
                    a.ReloadAmmo(true);
                }
                if (BodyVisibility.Visible(player))
                {
                    Fx.Sparks(player.transform.position, Vector2.up, 120f, 10, 6f, 12f, TnColors.Energy, 0.35f, 0.12f);
                }
            }
            catch (Exception e)
            {
                TnLog.Warn("energize_refill", "Arcane Energize refill failed: " + e.Message);
            }
        }
    }
}
