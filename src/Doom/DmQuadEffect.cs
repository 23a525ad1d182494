/*
 * Update runs a timer for the living local owner. When it fires, it computes the duration,
 * schedules the next pickup, and runs DmQuadSet on this client and via RPC on the others.
 * DmQuadSet records the quad time in DmState, which the gauge reads, and shows the aura, flash and
 * spinning rune. Disabling or destroying the effect clears the quad state and aura, and RearmAll
 * restarts every instance's timer from its first delay.
 */
namespace ElnoTix.Sections.Doom
{
    using System.Collections.Generic;
    using ElnoTix.Cards;
    using ElnoTix.Core;
    using UnboundLib;
    using UnboundLib.Networking;
    using UnityEngine;

    // Quad Damage: on a timer the player picks up a Quad Damage, shown as a rune spinning over a golden flash.
    public class DmQuadEffect : Technique, IDmGauge
    {
        private float nextAt;

        public int GaugeOrder { get { return 50; } }
        public int GaugeCount { get { return 1; } }
        public int GaugeLit { get { return DmState.Quad(this.player) ? 1 : 0; } }
        public Color GaugeColor { get { return DmColors.Quad; } }

        internal static float Duration(Player p)
        {
            int c = Cards.Copies.Capped<DmQuadEffect>(p, DmCfg.QdMaxCopies.Value);
            // With QdDuration 2, QdDurationPerCopy 0.5 and 3 copies, the duration is 2 + 0.5 × 2 =
            // 3 s. The result is always clamped to between 0.5 and 5 s.
            return Mathf.Clamp(DmCfg.QdDuration.Value + Mathf.Max(0f, DmCfg.QdDurationPerCopy.Value) * (c - 1), 0.5f, 5f);
        }

        protected override void Awake()
        {
            base.Awake();
            DmRegistry<DmQuadEffect>.All.Add(this);
        }

        internal static void RearmAll()
        {
            DmRegistry<DmQuadEffect>.ForEach(delegate(DmQuadEffect q)
            {
                // Restarts each timer from now, using the first-pickup delay rather than the
                // regular interval.
                q.nextAt = Time.time + Mathf.Max(0f, DmCfg.QdFirst.Value);
            });
        }

        private void Start()
        {
            DmHud.Ensure(this.player);
            this.nextAt = Time.time + Mathf.Max(0f, DmCfg.QdFirst.Value);
        }

        private void Update()
        {
            // Only the owning client runs the timer; other clients act only on the DmQuadSet RPC.
            if (!this.IsLocal || !this.Alive || Time.time < this.nextAt)
            {
                return;
            }
            float dur = Duration(this.player);
            // The next pickup comes at least 0.5 s after this one ends: with a 3 s duration and
            // QdEvery 2, it waits 3.5 s.
            this.nextAt = Time.time + Mathf.Max(dur + 0.5f, DmCfg.QdEvery.Value);
            DmQuadSet(this.player.playerID, dur);
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(DmQuadEffect), "DmQuadSet", this.player.playerID, dur);
            }
            DmLog.Once("quad", $"Quad Damage up for {dur:0.#}s (x{DmCfg.QdMultiplier.Value:0.#}).");
        }

        private void OnDisable()
        {
            if (this.player == null)
            {
                return;
            }
            // Setting 0 seconds ends any active quad for this player.
            DmState.SetQuad(this.player.playerID, 0f);
            DmAura.Hide(this.player, "quad");
        }

        private void OnDestroy()
        {
            // Runs the same cleanup as OnDisable before leaving the registry.
            this.OnDisable();
            DmRegistry<DmQuadEffect>.All.Remove(this);
        }

        [UnboundRPC]
        public static void DmQuadSet(int playerID, float seconds)
        {
            Player player = Util.Players.ById(playerID);
            // A player who has died is not given the quad.
            if (player == null || player.data == null || player.data.dead)
            {
                return;
            }
            DmState.SetQuad(playerID, seconds);
            DmAura.Show(player, "quad", DmColors.Quad, seconds, 2.8f, DmSprites.Rune, 140f);
            Util.Sfx.Play("dm_quad", 0.9f, 1f);
            Vector2 at = player.transform.position;
            Core.Fx.Flash(at, 3.6f, DmColors.A(DmColors.Quad, 0.85f), 0.22f);
            Core.Fx.Spinner(DmSprites.Rune, at, 3.2f, DmColors.A(Color.white, 0.9f), 0.45f, 300f, 16);
        }
    }
}
