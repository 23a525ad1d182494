/*
 * Shows four ghost sprites around a player for a set time, fading them in over 0.2 s and out over
 * the last 0.25 s. The component removes itself and its sprites when time runs out or the player
 * dies.
 */
using UnityEngine;
using ElnoTix;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Frames.Styanax
{
    public class SxSpectres : MonoBehaviour
    {
        private Player player;
        private float until;
        private float born;
        private readonly SpriteRenderer[] ghosts = new SpriteRenderer[4];

        internal static void Show(Player p, float seconds)
        {
            // Calling Show again on the same player refreshes the end time and restarts the
            // fade-in.
            var s = p.GetComponent<SxSpectres>() ?? p.gameObject.AddComponent<SxSpectres>();
            s.player = p;
            s.born = Time.time;
            s.until = Time.time + seconds;
        }

        private void Update()
        {
            if (player == null || Time.time >= until || player.data == null || player.data.dead) { Destroy(this); return; }
            // Example: 0.1 s after Show with time left gives a fade of 0.5.
            float fade = Mathf.Clamp01((Time.time - born) / 0.2f) * Mathf.Clamp01((until - Time.time) / 0.25f);
            bool visible = BodyVisibility.Visible(player);
            float scale = FrAim.Scale(player);
            for (int i = 0; i < 4; i++)
            {
                if (ghosts[i] == null) ghosts[i] = FrFx.Make("SxSpectre", FrFx.Get("sx_spartan", Visuals.GlowSprite), Color.white, 15, null);
                ghosts[i].enabled = visible;
                // Ghosts sit at angles 45, 135, 225 and 315, 1.6 units times scale out, each
                // bobbing 0.1 with its own phase.
                Vector2 offset = FrAim.Rotate(Vector2.up, i * 90f + 45f) * 1.6f * scale;
                ghosts[i].transform.position = (Vector2)player.transform.position + offset + Vector2.up * 0.1f * Mathf.Sin(Time.time * 4f + i);
                ghosts[i].flipX = offset.x > 0f;
                float gs = 1.5f * scale;
                ghosts[i].transform.localScale = new Vector3(gs, gs, 1f);
                ghosts[i].color = Color.white.A(0.85f * fade);
            }
        }

        private void OnDestroy()
        {
            foreach (var g in ghosts)
                if (g != null) Destroy(g.gameObject);
        }
    }
}
