/*
 * Draws a spinning, pulsing ring at a player's hand for a limited time. Show attaches this
 * component, or takes the one GetComponent finds, and overwrites the expiry, so a repeat call
 * resets the timer instead of adding a second marker. Update builds the sprite on first use,
 * follows the hand (or the body if there is no hand), and removes the component once time runs out
 * or the player is gone or dead. OnDestroy then destroys the sprite.
 */
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Frames.Mesa
{
    public class MsJamFx : MonoBehaviour
    {
        private Player player;
        private SpriteRenderer mark;
        private float until;

        internal static void Show(Player p, float seconds)
        {
            var f = p.GetComponent<MsJamFx>() ?? p.gameObject.AddComponent<MsJamFx>();
            f.player = p;
            f.until = Time.time + seconds;
        }

        private void Update()
        {
            if (player == null || Time.time >= until || player.data == null || player.data.dead)
            {
                Destroy(this);
                return;
            }
            if (mark == null)
                mark = FrFx.Make("MsJam", FrFx.Get("ms_lasso", Fx.RingSprite), MsColors.Teal, 26);
            mark.enabled = BodyVisibility.Visible(player);
            Transform hand = player.data.hand;
            Vector2 at = hand != null ? (Vector2)hand.position : (Vector2)player.transform.position;
            mark.transform.position = at;
            // Spins clockwise at 200 degrees per second.
            mark.transform.rotation = Quaternion.Euler(0f, 0f, -Time.time * 200f);
            // Scale pulses 10% either side of 0.8, so it ranges from 0.72 to 0.88.
            float p = 0.8f * (1f + 0.1f * Mathf.Sin(Time.time * 14f));
            mark.transform.localScale = new Vector3(p, p, 1f);
        }

        private void OnDestroy()
        {
            if (mark != null) Destroy(mark.gameObject);
        }
    }
}
