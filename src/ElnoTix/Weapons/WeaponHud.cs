/*
 * Draws a HUD above one player every frame. Init must run first, since it builds the backing, bar
 * and ring sprites that LateUpdate uses without checking. The chained setters only store values,
 * and LateUpdate reads them to enable, place, size and colour each part. Pip dots are made on
 * demand as pipMax grows and are only ever disabled, never removed.
 */
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Weapons
{
    // A gun replacer's HUD over its player: a gauge (style 2) or pips (style 1), a ring for a
    // cooldown, a pulse when ready. Each setter returns the HUD, so calls chain.
    public class WeaponHud : MonoBehaviour
    {
        /// <summary>
        /// Gauge length in world units; each row lifts the HUD by RowHeight before the player scale
        /// is applied.
        /// </summary>
        private const float Width = 1f;
        private const float RowHeight = 0.3f;

        private Player player;
        private int style, row;
        private float lift, fill, ring;
        private int pips, pipMax;
        private bool shown = true, pulse;
        private Color tint;
        private SpriteRenderer back, bar, cooldown;
        private readonly List<SpriteRenderer> dots = new List<SpriteRenderer>();
        private int order, sortingLayer;

        internal void Init(Player p, int style, Color tint, int row, int order, int sortingLayer)
        {
            player = p;
            this.style = style;
            this.tint = tint;
            this.row = row;
            // order and sortingLayer are set before Part is called because Part reads them; the
            // backing draws at this order and every other part draws one above it.
            this.order = 24 + order;
            this.sortingLayer = sortingLayer;
            back = Part(Fx.BeamSprite, new Color(0f, 0f, 0f, 0.6f), 0);
            bar = Part(Fx.BeamSprite, tint, 1);
            cooldown = Part(Fx.RingSprite, tint, 1);
        }

        internal WeaponHud Lift(float v) { lift = v; return this; }
        internal WeaponHud Show(bool v) { shown = v; return this; }
        internal WeaponHud Fill(float v) { fill = Mathf.Clamp01(v); return this; }
        /// <summary>
        /// A ring of 0 hides the cooldown ring entirely.
        /// </summary>
        internal WeaponHud Ring(float v) { ring = Mathf.Clamp01(v); return this; }
        internal WeaponHud Pips(int n, int max) { pips = n; pipMax = max; return this; }
        internal WeaponHud Pulse(bool v) { pulse = v; return this; }
        internal WeaponHud Tint(Color c) { tint = c; return this; }

        private SpriteRenderer Part(Sprite s, Color c, int over)
        {
            SpriteRenderer sr = Fx.MakeSprite("GV_WeaponHudPart", s, c, order + over, transform);
            if (sortingLayer != 0) sr.sortingLayerID = sortingLayer;
            return sr;
        }

        private void LateUpdate()
        {
            bool on = shown && player != null;
            back.enabled = bar.enabled = on && style == 2;
            cooldown.enabled = on && ring > 0f;
            while (dots.Count < pipMax) dots.Add(Part(Visuals.DotSprite, tint, 1));
            for (int i = 0; i < dots.Count; i++) dots[i].enabled = on && style == 1 && i < pipMax;
            if (!on) return;
            // The player's scale is clamped to 0.6..2, so the HUD's height does not run away on
            // very large or small players.
            float mag = Mathf.Clamp(player.transform.localScale.x, 0.6f, 2f);
            // With lift 0, row 1 and scale 1, the HUD sits 1.3 + 0.3 = 1.6 units above the player.
            Vector2 top = (Vector2)player.transform.position + Vector2.up * (1.3f + lift + row * RowHeight) * mag;
            // The blend factor swings from 0 to 1 and back, a full cycle roughly every 0.79
            // seconds.
            Color c = pulse ? Color.Lerp(tint, Color.white, 0.5f + 0.5f * Mathf.Sin(Time.time * 8f)) : tint;
            Vector2 left = top - Vector2.right * Width * 0.5f;
            Fx.Stretch(back, left, left + Vector2.right * Width, 0.13f);
            // The bar is at least 0.02 long, so an empty gauge still shows a sliver.
            Fx.Stretch(bar, left, left + Vector2.right * Mathf.Max(0.02f, Width * fill), 0.08f);
            bar.color = c;
            cooldown.transform.position = top + Vector2.right * (Width * 0.5f + 0.2f);
            cooldown.transform.localScale = Vector3.one * 0.3f * ring;
            cooldown.color = tint;
            for (int i = 0; i < pipMax && i < dots.Count; i++)
            {
                // Pips are centred on top: with pipMax 3 they sit at offsets -0.25, 0 and 0.25.
                dots[i].transform.position = top + Vector2.right * (i - (pipMax - 1) * 0.5f) * 0.25f;
                dots[i].transform.localScale = Vector3.one * 0.16f;
                // Filled pips take the pulsing colour, and empty ones the same colour at alpha
                // 0.25.
                dots[i].color = i < pips ? c : new Color(c.r, c.g, c.b, 0.25f);
            }
        }
    }
}
