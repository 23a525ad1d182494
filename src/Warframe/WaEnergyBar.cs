/*
 * Draws an energy bar above the player from three sprites created in Awake and destroyed in
 * OnDestroy: a dark back, a gold fill whose width follows WaEnergy.Fill, and a glow that rides the
 * fill's leading edge. LateUpdate places them every frame. It hides all three when energy is
 * missing, the setting is off, the player is not playing or is hidden, or an Exalted blade shows
 * its own gauge. Flash sets a flare that LateUpdate fades out, while a full bar pulses.
 */
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Warframe
{
    /// <summary>
    /// Energy bar above the player: a gold fill over a dark back, pulsing when full and
    /// flaring when a cast lands. Hidden while an Exalted blade shows its own gauge.
    /// </summary>
    public class WaEnergyBar : MonoBehaviour
    {
        /// <summary>
        /// Full fill width in world units; the back is drawn 0.03 wider at each end.
        /// </summary>
        private const float Width = 1.1f;
        private const float Height = 0.085f;
        /// <summary>
        /// Height above the player's position, multiplied by WaAim.Scale so larger players get a
        /// higher bar.
        /// </summary>
        private const float Lift = 1.5f;

        private Player player;
        private CharacterData data;
        private WaEnergy energy;
        private SpriteRenderer back, fill, glow;
        /// <summary>
        /// Set to 1 by Flash and decayed at 3 per second in LateUpdate, so a flare fades over about
        /// a third of a second.
        /// </summary>
        private float flash;

        private void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            energy = GetComponent<WaEnergy>();
            back = Fx.MakeSprite("GV_WaBarBack", Fx.BeamSprite, WaColors.A(WaColors.Dark, 0.7f), 24);
            fill = Fx.MakeSprite("GV_WaBarFill", Fx.BeamSprite, WaColors.Gold, 25);
            glow = Fx.MakeSprite("GV_WaBarGlow", Visuals.GlowSprite, WaColors.A(WaColors.PaleGold, 0f), 23);
        }

        /// <summary>A cast just landed: the bar flares down its length.</summary>
        internal void Flash() { flash = 1f; }

        private void LateUpdate()
        {
            bool shows = energy != null && WaCfg.EnShowBar.Value && data != null && data.isPlaying
                         && BodyVisibility.Visible(player) && !WaExaltedBladeEffect.ShowsGauge(player);
            fill.enabled = glow.enabled = back.enabled = shows;
            if (!shows)
            {
                return;
            }

            float mag = WaAim.Scale(player);
            Vector2 top = (Vector2)player.transform.position + Vector2.up * Lift * mag;
            Vector2 left = top - Vector2.right * Width * 0.5f;
            Fx.Stretch(back, left - Vector2.right * 0.03f, left + Vector2.right * (Width + 0.03f), 0.135f);

            float fraction = energy.Fill;
            // The 0.02 floor keeps a sliver visible when energy is empty. Example: a fraction of
            // 0.5 draws 0.55 of the 1.1 width.
            Fx.Stretch(fill, left, left + Vector2.right * Mathf.Max(0.02f, Width * fraction), Height);
            flash = Mathf.Max(0f, flash - Time.deltaTime * 3f);
            // Pulses only at full, using 0.999 to absorb float rounding. The sine maps into 0..1
            // and cycles at 8 radians per second.
            float pulse = fraction >= 0.999f ? 0.5f + 0.5f * Mathf.Sin(Time.time * 8f) : 0f;
            // The fill whitens by whichever is stronger: the flash or 40% of the pulse.
            fill.color = Color.Lerp(WaColors.Gold, Color.white, Mathf.Max(flash, pulse * 0.4f));
            glow.transform.position = new Vector3(left.x + Width * fraction, top.y, 0f);
            // The glow grows from 0.35 to 0.6 with the pulse.
            float gs = 0.35f + 0.25f * pulse;
            glow.transform.localScale = new Vector3(gs, gs, 1f);
            glow.color = WaColors.A(WaColors.PaleGold, 0.35f + 0.4f * Mathf.Max(flash, pulse));
        }

        /// <summary>
        /// LateUpdate stops while the component is disabled, so the sprites are hidden here rather
        /// than left frozen at their last position.
        /// </summary>
        private void OnDisable()
        {
            if (back != null) back.enabled = false;
            if (fill != null) fill.enabled = false;
            if (glow != null) glow.enabled = false;
        }

        private void OnDestroy()
        {
            if (back != null) Destroy(back.gameObject);
            if (fill != null) Destroy(fill.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }
    }
}
