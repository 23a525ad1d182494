/*
 * Draws a spinning, pulsing marker above a player for a limited time. Show reuses the player's
 * existing component or adds one, so repeated calls just reset the deadline. Update creates the
 * sprite on first use and makes it follow the player. Update destroys the component once time runs
 * out or the player is gone or dead, and OnDestroy then removes the sprite.
 */
using UnityEngine;
using ElnoTix.Util;
namespace ElnoTix.Sections.Frames.Ash {
    public class AhMarkFx : MonoBehaviour
    {
        private Player player;
        private SpriteRenderer mark;
        private float until;
        internal static void Show(Player p, float seconds)
        {
            AhMarkFx fx = p.GetComponent<AhMarkFx>() ?? p.gameObject.AddComponent<AhMarkFx>();
            fx.player = p;
            fx.until = Time.time + seconds;
        }
        private void Update()
        {
            if (this.player == null || Time.time >= this.until || this.player.data == null || this.player.data.dead) {
                UnityEngine.Object.Destroy(this);
                return;
            }
            if (this.mark == null) {
                this.mark = FrFx.Make("AhMark", FrFx.Get("ah_mark", Visuals.StarSprite), Color.white, 26);
            }
            this.mark.enabled = Core.BodyVisibility.Visible(this.player);
            float s = FrAim.Scale(this.player);
            this.mark.transform.position = (Vector2)this.player.transform.position + Vector2.up * 1.35f * s;
            this.mark.transform.rotation = Quaternion.Euler(0f, 0f, Time.time * 120f);
            // Scale pulses by ±10% around 0.95 times the player's scale.
            float k = 0.95f * s * (1f + 0.1f * Mathf.Sin(Time.time * 12f));
            this.mark.transform.localScale = new Vector3(k, k, 1f);
        }
        private void OnDestroy()
        {
            if (this.mark != null) {
                UnityEngine.Object.Destroy(this.mark.gameObject);
            }
        }
    }
}
