/*
 * Mark adds the halo component or refreshes it for 0.25s, longer than Glory Kill's 0.1s scan, so
 * the halo stays while the enemy remains staggered and ends shortly after. Update creates the glow
 * sprite on first use, keeps it on the player, swaps colors and pulses its size. It hides the
 * sprite when the body is not visible. Once the time lapses, the component destroys itself and
 * OnDestroy removes the sprite.
 */
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.Doom
{
    /// <summary>
    /// The blue halo drawn around a staggered player while their body is visible.
    /// Refreshed each time Glory Kill looks, so it lapses on its own.
    /// </summary>
    public class DmStaggerFx : MonoBehaviour
    {
        Player player;
        float until;
        SpriteRenderer glow;

        internal static void Mark(Player p)
        {
            if (p == null) return;
            var fx = p.GetComponent<DmStaggerFx>() ?? p.gameObject.AddComponent<DmStaggerFx>();
            fx.player = p;
            fx.until = Time.time + 0.25f;
        }

        void Update()
        {
            if (player == null || Time.time > until) { Destroy(this); return; }

            if (glow == null) glow = Fx.MakeSprite("GV_DmStagger", Visuals.GlowSprite, Color.clear, 11);

            bool seen = BodyVisibility.Visible(player);
            glow.enabled = seen;
            if (!seen) return;

            // The colors swap every 0.125s, four full cycles per second.
            bool alt = Mathf.Repeat(Time.time * 4f, 1f) < 0.5f;
            Color c = alt ? DmColors.Stagger : DmColors.StaggerBlue;
            // At scale 1 the size pulses ±15% around 2.4, between 2.04 and 2.76.
            float size = 2.4f * Mathf.Max(0.8f, Mathf.Abs(player.transform.lossyScale.x))
                * (1f + 0.15f * Mathf.Sin(Time.time * 18f));

            glow.transform.position = player.transform.position;
            glow.transform.localScale = new Vector3(size, size, 1f);
            glow.color = DmColors.A(c, 0.55f);
        }

        void OnDisable() { if (glow != null) glow.enabled = false; }

        void OnDestroy() { if (glow != null) Destroy(glow.gameObject); }
    }
}
