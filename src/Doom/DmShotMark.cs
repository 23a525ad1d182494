/*
 * Decorates a flagged bullet. Init stores the flags, builds a glow and a core sprite under the
 * bullet and picks their colours; Update then resizes, pulses and turns them every frame.
 */
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.Doom
{
    // Bullet decoration: a pulsing glow plus a spinning rune (Quad Damage) or a fist pointing along
    // the flight (Blood Punch).
    public class DmShotMark : MonoBehaviour
    {
        internal int Flags;
        private SpriteRenderer glow, core;
        private MoveTransform move;

        /// <summary>
        /// Both read bits of Flags, so one bullet can carry both marks at once.
        /// </summary>
        internal bool IsQuad => (Flags & DmShots.Quad) != 0;
        internal bool IsBlood => (Flags & DmShots.Blood) != 0;

        internal void Init(int flags)
        {
            Flags = flags;
            var c = IsBlood ? DmColors.Blood : DmColors.Quad;
            glow = Fx.MakeSprite("GV_DmShotGlow", Visuals.GlowSprite, DmColors.A(c, 0.85f), 16, transform);
            move = GetComponent<MoveTransform>();
            core = Fx.MakeSprite("GV_DmShotCore", IsBlood ? DmSprites.FistCentered : DmSprites.Rune,
                DmColors.A(IsBlood && IsQuad ? DmColors.Quad : Color.white, 0.9f), 17, transform);
            glow.transform.localPosition = Vector3.zero;
            core.transform.localPosition = Vector3.zero;
            // Called at once so the sprites are already sized before the first frame.
            Update();
        }

        private void Update()
        {
            if (glow == null) return; // not initialised yet
            var ls = transform.lossyScale;
            // Dividing by the bullet's world x scale keeps the marks the same size on bullets of
            // any scale; a scale near zero falls back to 1.
            float inv = Mathf.Abs(ls.x) > 0.001f ? 1f / Mathf.Abs(ls.x) : 1f;
            float pulse = IsBlood ? 1.5f : 1.1f;
            // The glow swings between 0.72 and 1.08 times its base, about 4.5 times a second.
            float s = pulse * (0.9f + 0.18f * Mathf.Sin(Time.time * 28f));
            glow.transform.localScale = new Vector3(s * inv, s * inv, 1f);
            float cs = (IsBlood ? 0.7f : 0.55f) * inv;
            core.transform.localScale = new Vector3(cs, cs, 1f);
            // The rune turns once per second, while the fist keeps its last heading when the
            // bullet is almost still.
            if (!IsBlood) core.transform.rotation = Quaternion.Euler(0f, 0f, Time.time * 360f);
            else if (move != null && move.velocity.sqrMagnitude > 0.01f)
                core.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(move.velocity.y, move.velocity.x) * Mathf.Rad2Deg);
        }
    }
}
