/*
 * Parries bullets caught right after a block. OnBlock stamps the block time per player id in a
 * static table. TryParry checks that stamp against the window and a 0.4 s cooldown, then runs
 * RPCA_DkParried locally and on the other clients. The RPC stuns the shooter, shows DkStunFx
 * sparks, arms the riposte through DkShots and plays effects. Update shows a glow while the
 * riposte is armed, and ClearAll empties both tables.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.DarkSouls
{
    // Parry Riposte — a bullet that lands right after a block stuns its shooter and arms
    // a riposte for the parrier. The reaction window is tunable, with its own setting
    // when Chaos Blade is held.
    public class DkParry : BlockTechnique
    {
        /// <summary>
        /// Keyed by playerID and static, so entries outlive the component until ClearAll; each new
        /// block overwrites the last.
        /// </summary>
        private static readonly Dictionary<int, float> BlockedAt = new Dictionary<int, float>();
        /// <summary>
        /// Earliest time each parrier may parry again.
        /// </summary>
        private static readonly Dictionary<int, float> NextParry = new Dictionary<int, float>();
        private SpriteRenderer readyGlow;
        internal static void ClearAll() { BlockedAt.Clear(); NextParry.Clear(); }

        protected override void OnBlock()
        {
            if (player != null) BlockedAt[player.playerID] = Time.time;
        }

        internal static void TryParry(Player parrier, Player shooter)
        {
            if (!DkUtil.Alive(parrier) || !DkUtil.Alive(shooter)) return;
            if (!BlockedAt.TryGetValue(parrier.playerID, out float blockedAt)) return;
            bool chaosBlade = parrier.GetComponent<DkChaosBlade>() != null;
            // The window is floored at 0.05 s. With a window of 0.3 and a block at 10.0, a bullet
            // at 10.25 is parried and one at 10.35 is not.
            float window = Mathf.Max(0.05f, chaosBlade ? DkConfig.CbParryWindow.Value : DkConfig.ParryWindow.Value);
            if (Time.time - blockedAt > window) return; // the catch missed
            // Caps parries at one per 0.4 s, even when several bullets land inside one window.
            if (NextParry.TryGetValue(parrier.playerID, out float next) && Time.time < next) return;
            NextParry[parrier.playerID] = Time.time + 0.4f;
            float stun = Mathf.Max(0f, DkConfig.ParryStun.Value);
            float windowSecs = Mathf.Max(0.2f, DkConfig.RiposteSeconds.Value);
            // Stun and riposte length are worked out here and sent, so every client applies the
            // same numbers.
            RPCA_DkParried(parrier.playerID, shooter.playerID, stun, windowSecs);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(DkParry), nameof(RPCA_DkParried), parrier.playerID, shooter.playerID, stun, windowSecs);
            DkLog.Once("parry", $"Parry Riposte parried a bullet for the first time (shooter stunned {stun:0.0}s).");
        }

        [UnboundRPC]
        public static void RPCA_DkParried(int parrierID, int shooterID, float stun, float riposteSeconds)
        {
            Player parrier = Players.ById(parrierID);
            Player shooter = Players.ById(shooterID);
            try
            {
                // The stun is applied before the parrier is checked, so it still lands if the
                // parrier has died.
                if (DkUtil.Alive(shooter) && stun > 0f && shooter.data.stunHandler != null)
                {
                    shooter.data.stunHandler.AddStun(stun);
                    (shooter.GetComponent<DkStunFx>() ?? shooter.gameObject.AddComponent<DkStunFx>()).Show(stun);
                }
                if (!DkUtil.Alive(parrier)) return;
                DkShots.ArmRiposte(parrier, riposteSeconds);
                Vector2 from = parrier.transform.position;
                // Faces right when the shooter is gone.
                Vector2 dir = shooter != null ? ((Vector2)shooter.transform.position - from).normalized : Vector2.right;
                if (BodyVisibility.Visible(parrier))
                {
                    Vector2 spot = from + dir * (Players.Radius(parrier) + 0.4f);
                    Fx.Flash(spot, 3.4f, DkColors.A(DkColors.Hot, 0.95f), 0.16f);
                    Fx.Star(spot, 2.6f, Color.white, 0.22f);
                    Fx.Ring(spot, 0.3f, 3.2f, DkColors.A(DkColors.Flame, 0.85f), 0.28f);
                    Fx.Sparks(spot, dir, 120f, 16, 8f, 20f, DkColors.Flame, 0.3f, 0.12f);
                }
                // Sound and shake play even when the flash is hidden.
                Sfx.Play("dk_parry", 0.95f, Random.Range(0.97f, 1.05f));
                Fx.Shake(dir * 0.8f);
                // A parry with Chaos Blade lights the Power Within too.
                if (parrier.GetComponent<DkChaosBlade>() != null && Players.IsLocal(parrier.data)) DkPowerWithin.Ignite(parrier, true);
            }
            catch (System.Exception e) { DkLog.Warn("parried", "Parry: " + e.Message); }
        }

        // A glow in the aimed direction while the riposte is armed — only for bodies the
        // local player can actually see.
        private void Update()
        {
            // Hides the glow, without destroying it, whenever the riposte is not armed or the body
            // is unseen.
            if (!Alive || !DkShots.RiposteArmed(player) || !BodyVisibility.Visible(player))
            {
                if (readyGlow != null) readyGlow.enabled = false;
                return;
            }
            bool chaosBlade = player.GetComponent<DkChaosBlade>() != null;
            if (readyGlow == null) readyGlow = DkFx.Make("RiposteGlow", Visuals.GlowSprite, Color.white, 17);
            readyGlow.enabled = true;
            float r = Players.Radius(player);
            // A near-zero aim points the glow to the right.
            Vector2 d = data.aimDirection.sqrMagnitude > 0.01f ? (Vector2)data.aimDirection.normalized : Vector2.right;
            readyGlow.transform.position = (Vector2)transform.position + d * (r + 0.35f);
            float pulse = r * 1.6f * (1f + 0.15f * Mathf.Sin(Time.time * 16f));
            readyGlow.transform.localScale = new Vector3(pulse, pulse, 1f);
            readyGlow.color = DkColors.A(chaosBlade ? DkColors.Chaos : DkColors.Crimson, 0.8f);
        }

        private void OnDisable() { if (readyGlow != null) readyGlow.enabled = false; }
        /// <summary>
        /// The base cleanup runs first, then the glow object is destroyed.
        /// </summary>
        protected override void OnDestroy() { base.OnDestroy(); if (readyGlow != null) Destroy(readyGlow.gameObject); }
    }

    // A brief pair of orbiting sparks over a stunned body.
    public class DkStunFx : MonoBehaviour
    {
        private Player player;
        private float until;
        private float next;
        internal void Show(float seconds)
        {
            player = GetComponent<Player>();
            // Only lengthens the effect: a 1 s stun at t=5 sets 6, and a later 0.5 s stun at t=5.2
            // leaves it at 6. The floor is 0.2 s.
            until = Mathf.Max(until, Time.time + Mathf.Max(0.2f, seconds));
        }
        private void Update()
        {
            // Removes only this component, so a later Show adds a fresh one.
            if (player == null || Time.time >= until) { Destroy(this); return; }
            if (Time.time < next || !BodyVisibility.Visible(player)) return;
            // One pair of sparks every 0.06 s.
            next = Time.time + 0.06f;
            float r = Players.Radius(player);
            float a = Time.time * 9f;
            Vector2 at = (Vector2)player.transform.position + Vector2.up * (r + 0.45f);
            // two sparks orbiting above the stunned head
            for (int i = 0; i < 2; i++)
            {
                // The two sparks sit half a turn apart on a flat ellipse, 0.9r wide and 0.18 tall.
                float aa = a + i * Mathf.PI;
                Fx.Spark(at + new Vector2(Mathf.Cos(aa) * r * 0.9f, Mathf.Sin(aa) * 0.18f), Vector2.zero, 0.16f, i == 0 ? DkColors.Hot : DkColors.Flame, 0.18f, 17);
            }
        }
    }
}
