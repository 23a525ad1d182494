/*
 * Draws a row of diamond sprites above the local player, one per FrAbility component on the
 * object, ordered by slot. Each LateUpdate rebuilds the ability list, grows a pool of back and
 * fill renderer pairs as needed, and places, sizes and colours each pair from the ability's
 * ReadyFrac and PipColor. Unused pairs are disabled, and so is every pair when the HUD should not
 * show: the setting is off, the player is not local, not playing or dead, or the body is hidden.
 * The diamond sprite is built once in code and shared by all instances.
 */
using System.Collections.Generic;
using UnityEngine;
using ElnoTix.Util;
using ElnoTix.Core;

namespace ElnoTix.Sections.Frames
{
    /// <summary>
    /// The ability HUD above the local player. One diamond per ability the frame has:
    /// dimmed and growing while charging, full colour and a pulse when ready.
    ///
    /// World-space sprites, hidden when the body is. No canvas, no font.
    /// </summary>
    public class FrPips : MonoBehaviour
    {
        /// <summary>
        /// Lift and Gap are in world units before the player's scale is applied.
        /// </summary>
        private const float Lift = 1.9f;   // off the head
        private const float Gap = 0.34f;

        private Player player;
        private CharacterData data;
        private readonly List<FrAbility> abilities = new List<FrAbility>();
        private readonly List<SpriteRenderer> backs = new List<SpriteRenderer>();
        private readonly List<SpriteRenderer> fills = new List<SpriteRenderer>();
        private static Sprite diamond;

        private void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
        }

        private static Sprite Diamond
        {
            get
            {
                if (diamond != null) return diamond;
                Texture2D t = new Texture2D(48, 48, TextureFormat.RGBA32, false);
                t.wrapMode = TextureWrapMode.Clamp;
                t.filterMode = FilterMode.Bilinear;
                // 23.5 is the centre of the 0..47 pixel grid. d is the diamond-shaped distance, 1
                // at the tips. The fill is opaque up to d = 0.9 and fades to nothing at 1. The
                // ring peaks at d = 0.86 and fades to zero 0.12 either side, giving a brighter rim
                // around an 85%-opaque interior.
                float c = 23.5f;
                for (int y = 0; y < 48; y++)
                for (int x = 0; x < 48; x++)
                {
                    float d = (Mathf.Abs(x - c) + Mathf.Abs(y - c)) / c;
                    float fill = Mathf.Clamp01((1f - d) * 10f);
                    float ring = Mathf.Clamp01(1f - Mathf.Abs(d - 0.86f) / 0.12f);
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Max(fill * 0.85f, ring)));
                }
                t.Apply();
                // At 48 pixels per unit the sprite is one world unit wide, so localScale equals
                // its size in world units.
                diamond = Sprite.Create(t, new Rect(0, 0, 48, 48), new Vector2(0.5f, 0.5f), 48f);
                diamond.name = "GV_FrDiamond";
                return diamond;
            }
        }

        private void LateUpdate()
        {
            abilities.Clear();
            GetComponents(abilities);
            abilities.Sort((a, b) => ((int)a.Slot).CompareTo((int)b.Slot));

            bool live = FrCfg.AbilityPips != null && FrCfg.AbilityPips.Value
                && data != null && Players.IsLocal(data) && data.isPlaying && !data.dead
                && BodyVisibility.Visible(player);

            // The pool only grows. Sorting order 28 draws each fill above its back at 27.
            while (backs.Count < abilities.Count)
            {
                backs.Add(FrFx.Make("PipBack", Diamond, new Color(0.05f, 0.04f, 0.08f, 0.75f), 27, null));
                fills.Add(FrFx.Make("PipFill", Diamond, Color.white, 28, null));
            }

            float scale = FrAim.Scale(player);
            // Centres the row. Example: three abilities give total 0.68 and offsets -0.34, 0 and
            // 0.34, each multiplied by scale.
            float total = (abilities.Count - 1) * Gap;
            Vector2 o = (Vector2)transform.position + Vector2.up * (Lift * scale);
            for (int i = 0; i < backs.Count; i++)
            {
                bool on = live && i < abilities.Count;
                backs[i].enabled = fills[i].enabled = on;
                if (!on) continue;

                FrAbility a = abilities[i];
                float big = (a.Slot == FrSlot.Ult ? 0.30f : 0.22f) * scale;
                Vector2 pos = o + Vector2.right * (i * Gap - total * 0.5f) * scale;
                backs[i].transform.position = pos;
                // The back is 15% larger than the largest fill so its dark edge stays visible.
                backs[i].transform.localScale = new Vector3(big * 1.15f, big * 1.15f, 1f);

                float f = a.ReadyFrac;
                bool ready = f >= 0.999f;
                // Counts as ready at 0.999 or more. While charging, the fill grows from 25% to 80%
                // of full size. When ready, it pulses by 8%, phase-shifted by index so the pips do
                // not pulse together.
                float fs = ready ? big * (1f + 0.08f * Mathf.Sin(Time.time * 5f + i)) : big * (0.25f + 0.55f * f);
                fills[i].transform.position = pos;
                fills[i].transform.localScale = new Vector3(fs, fs, 1f);
                Color c = a.PipColor;
                fills[i].color = ready ? FrColors.A(c, 1f) : FrColors.A(c, 0.55f);
            }
        }

        /// <summary>
        /// Hides the separately created sprites while this component is off.
        /// </summary>
        private void OnDisable()
        {
            foreach (SpriteRenderer r in backs) if (r != null) r.enabled = false;
            foreach (SpriteRenderer r in fills) if (r != null) r.enabled = false;
        }

        /// <summary>
        /// The sprites are separate objects made through FrFx.Make, so they are destroyed with this
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            foreach (SpriteRenderer r in backs) if (r != null) Destroy(r.gameObject);
            foreach (SpriteRenderer r in fills) if (r != null) Destroy(r.gameObject);
        }
    }
}
