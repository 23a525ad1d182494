/*
 * Draws a stone crust and a pulsing glow over a player for a set time, then removes itself with a
 * burst of sparks. Show adds the component or reuses the one already there, and sets the end time
 * to now plus the given seconds. Update creates the sprites on its first live pass and follows the
 * player each frame. It also ends early when the player is dead, has no data, or no longer exists.
 * OnDestroy removes both sprites.
 */
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.Frames.Atlas
{
    /// <summary>
    /// Petrified: the stone crust drawn over a petrified player until the effect ends.
    /// </summary>
    public class AtStoneSkin : MonoBehaviour
    {
        private Player player;
        private SpriteRenderer crust;
        private SpriteRenderer glow;
        private float until;

        /// <summary>
        /// Calling it again replaces the end time, so a shorter duration also cuts a running skin
        /// short.
        /// </summary>
        internal static void Show(Player p, float seconds)
        {
            AtStoneSkin skin = p.GetComponent<AtStoneSkin>() ?? p.gameObject.AddComponent<AtStoneSkin>();
            skin.player = p;
            skin.until = Time.time + seconds;
        }

        private void Update()
        {
            // Ends on timeout, death, missing data or a destroyed player. The sparks play only if
            // the player is still active in the scene.
            if (player == null || Time.time >= until || player.data == null || player.data.dead)
            {
                if (player != null && player.gameObject.activeInHierarchy)
                {
                    Fx.Sparks(player.transform.position, Vector2.up, 360f, 10, 3f, 9f, AtColors.Stone, 0.35f, 0.14f);
                }
                Destroy(this);
                return;
            }
            // Created here and not in Show, so both sprites exist only once Update runs for a live
            // skin.
            if (crust == null)
            {
                glow = FrFx.Make("AtStoneGlow", Visuals.GlowSprite, FrColors.A(AtColors.Amber, 0.4f), 21);
                crust = FrFx.Make("AtStone", FrFx.Get("at_stone", Visuals.DotSprite), Color.white, 22);
            }
            bool vis = BodyVisibility.Visible(player);
            crust.enabled = glow.enabled = vis;
            // The crust spans 2.6 times the player's radius and the glow 1.5 times that.
            float size = Players.Radius(player) * 2.6f;
            crust.transform.position = glow.transform.position = player.transform.position;
            crust.transform.localScale = new Vector3(size, size, 1f);
            glow.transform.localScale = new Vector3(size * 1.5f, size * 1.5f, 1f);
            // The glow alpha swings between 0.15 and 0.45 with a period of about one second.
            glow.color = FrColors.A(AtColors.Amber, 0.3f + 0.15f * Mathf.Sin(Time.time * 6f));
        }

        private void OnDestroy()
        {
            if (crust != null)
            {
                Destroy(crust.gameObject);
            }
            if (glow != null)
            {
                Destroy(glow.gameObject);
            }
        }
    }
}
