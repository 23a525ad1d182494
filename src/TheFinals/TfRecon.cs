using System.Collections.Generic;
using UnityEngine;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.TheFinals
{
    // Recon Senses, the body effect: a red reticle marks enemies you are not currently rendering.
    public class TfRecon : MonoBehaviour
    {
        internal const string CardName = "Recon Senses";

        private Player player;
        private readonly Dictionary<int, SpriteRenderer> marks = new Dictionary<int, SpriteRenderer>();

        // Turn toward the nearest enemy inside the cone: degrees/sec at stack 1, plus tfReconPerCopy extra per
        // copy beyond the first (capped at tfReconMaxCopies).
        internal static float TurnFor(Player p) => Mathf.Max(0f, TfConfig.RcTurn.Value)
            * (1f + Mathf.Max(0f, TfConfig.RcPerCopy.Value) * (Mathf.Clamp(Copies.Of<TfRecon>(p), 1, Mathf.Max(1, TfConfig.RcMaxCopies.Value)) - 1));

        private void Awake() { player = GetComponent<Player>(); }

        private void Update()
        {
            // Marks are drawn only on the local player's own machine; other clients never build
            // them.
            if (player == null || player.data == null || !Players.IsLocal(player.data) || PlayerManager.instance == null) return;
            foreach (var e in PlayerManager.instance.players)
            {
                if (e == null || e == player) continue;
                // The mark hides as soon as the enemy is visible or not playing, or the owner is
                // dead.
                var show = TfNet.IsEnemy(player, e) && e.data.isPlaying && !player.data.dead && !BodyVisibility.Visible(e);
                marks.TryGetValue(e.playerID, out var m);
                if (!show) { if (m != null) m.enabled = false; continue; }
                if (m == null)
                {
                    m = Fx.MakeSprite("GV_TfReconMark", Fx.Sprite("tf_ping", 0.5f, 0.5f) ?? Fx.RingSprite, TfColors.A(TfColors.Red, 0.9f), 29);
                    // One reticle per player ID, created once and then reused every frame.
                    marks[e.playerID] = m;
                }
                m.enabled = true;
                var t = Time.time; const float Pulse = 1.5f;
                // With Pulse 1.5 a beat lasts about 0.67 s. Over each beat the scale grows from
                // 1.2 to 2.0 and alpha falls from 0.9 to 0.27.
                var p = Mathf.Repeat(t * Pulse, 1f); // 0 at the start of each beat, fading as it widens
                m.transform.position = e.transform.position;
                m.transform.localScale = Vector3.one * (1.2f + 0.8f * p);
                m.color = TfColors.A(TfColors.Red, 0.9f * (1f - p * 0.7f));
                TfLog.First("reconping", "Recon Senses pinged a hidden enemy for the first time.");
            }
        }

        /// <summary>
        /// Disabling only hides the marks; OnDestroy frees them.
        /// </summary>
        private void OnDisable() { foreach (var m in marks.Values) if (m != null) m.enabled = false; }

        private void OnDestroy()
        {
            foreach (var m in marks.Values) if (m != null) Destroy(m.gameObject);
            marks.Clear();
        }
    }
}
