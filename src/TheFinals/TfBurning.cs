using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.TheFinals
{
    // Status effect, not damage: it repaints the body with flame and a slow tick of fire licks.
    // Duration takes the longest across refreshes.
    public class TfBurning : MonoBehaviour
    {
        /// <summary>
        /// Set by Refresh. Until the first Refresh runs, Update finds no player and removes the
        /// component.
        /// </summary>
        private Player player;
        private float until;
        private float next;

        /// <summary>
        /// Call this right after AddComponent and again on every new hit; the Player is looked up
        /// on each call.
        /// </summary>
        internal void Refresh(float seconds)
        {
            player = GetComponent<Player>();
            // True when the previous burn has already run out, or none ever started because until
            // begins at 0. The sound and flash then play only when a fresh burn starts, never on a
            // refresh.
            var expired = Time.time >= until;
            // Keeps the later end time, so a short refresh never cuts a long burn short.
            until = Mathf.Max(until, Time.time + seconds);
            if (expired)
            {
                Sfx.Play("tf_burn", 0.6f, Random.Range(0.95f, 1.1f));
                // No flash at a hidden target; you hear it catch.
                if (player != null && BodyVisibility.Visible(player)) Fx.Flash(player.transform.position, 2f, TfColors.A(TfColors.Orange, 0.8f), 0.15f);
            }
        }

        private void Update()
        {
            if (Time.time >= until || player == null) { Destroy(this); return; }
            if (Time.time < next || !BodyVisibility.Visible(player)) return; // Burns at their body, not under a cloak.
            // One flame every 0.05 s, about 20 per second while the body is visible.
            next = Time.time + 0.05f;
            var r = Players.Radius(player);
            // Vertical spread runs from -r to 0.4r, so flames start mostly at or below the body's
            // middle and then drift upward.
            var at = (Vector2)player.transform.position + new Vector2(Random.Range(-r, r), Random.Range(-r, r * 0.4f));
            var colour = Random.value < 0.5f ? TfColors.Orange : TfColors.Yellow;
            Fx.Drift(Fx.Sprite("tf_flame", 0.5f, 0.5f) ?? Visuals.GlowSprite, at, Vector2.up * Random.Range(2f, 3.5f),
                Random.Range(0.3f, 0.55f), TfColors.A(colour, 0.85f), 0.4f, Random.Range(-90f, 90f), 18);
        }
    }
}
