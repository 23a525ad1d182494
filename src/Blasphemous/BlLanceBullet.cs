/*
 * Init records the owner and whether the lance is thunder-charged, builds the glow and spear child
 * sprites, and plays a launch sound. Update pulses the glow, points the spear along the movement
 * since the last trail point, and lays trail beams at most every 0.025 seconds. Impact bursts at
 * the hit point; for a charged lance on the controlling client it also calls down one delayed
 * bolt.
 */
using System;
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Blasphemous
{
    // Lance bullets for Saeta Dolorosa: a glow, a spear trail and, when thunder-charged, a bolt where they land.
    public class BlLanceBullet : BlBulletFx
    {
        private Player owner;
        private bool saeta;
        private bool struck;
        private UnityEngine.SpriteRenderer glow;
        private UnityEngine.SpriteRenderer spear;
        private UnityEngine.Vector2 last;
        private float next;

        internal void Init(Player p, bool thunder)
        {
            owner = p;
            saeta = thunder;
            // Seeds the trail start at the spawn point so the first beam begins there.
            last = transform.position;
            glow = MakeChild("LanceGlow", ElnoTix.Util.Visuals.GlowSprite, BlColors.A(saeta ? BlColors.Bolt : BlColors.Holy, 0.95f), 16);
            Sprite art = Fx.Sprite("bl_lance", 0.75f, 0.5f);
            if (art != null)
            {
                // The spear child is skipped when the bl_lance sprite is unavailable; Update
                // checks spear for null.
                spear = MakeChild("LanceSpear", art, UnityEngine.Color.white, 17);
            }
            Sfx.Play("bl_debla", 0.4f, saeta ? 0.85f : UnityEngine.Random.Range(1f, 1.1f));
        }

        void Update()
        {
            float inv = InvScale();
            if (glow != null)
            {
                // The glow pulses between 1.05 and 1.55 times inv, cycling at 35 radians per
                // second.
                float s = (1.3f + 0.25f * Mathf.Sin(Time.time * 35f)) * inv;
                glow.transform.localScale = new Vector3(s, s, 1f);
            }
            Vector2 now = transform.position;
            Vector2 seg = now - last;
            if (spear != null && seg.sqrMagnitude > 0.0001f)
            {
                // The spear faces the movement since the last drawn trail point, not the current
                // velocity.
                spear.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(seg.y, seg.x) * UnityEngine.Mathf.Rad2Deg);
                spear.transform.localScale = new UnityEngine.Vector3(2.2f * inv, 2.2f * inv, 1f);
            }
            // last only advances when a beam is drawn, so each beam spans the full distance since
            // the previous one.
            if (Time.time >= next && seg.sqrMagnitude > 0.01f)
            {
                next = Time.time + 0.025f;
                var c = BlColors.A(saeta ? BlColors.Bolt : BlColors.PaleGold, 0.75f);
                Fx.Beam(last, now, 0.32f, c, 0.22f);
                last = now;
            }
        }

        internal void Impact(bool control, Vector2 point)
        {
            BlFx.Burst(point, 1.4f, saeta ? BlColors.Bolt : BlColors.Holy, BlColors.PaleGold, 8);
            // struck limits the bolt to one per lance, and only a controlling client with a known
            // owner calls it.
            if (!saeta || struck || !control || this.owner == null) return;
            struck = true;
            // The bolt delay is floored at 0.02 seconds.
            BlStrikes.Bolt(this.owner, point, Mathf.Max(0.02f, BlConfig.SaetaDelay.Value),
                BlConfig.SaetaBoltDamage.Value, true);
            BlLog.Once("saetabolt", "Saeta Dolorosa: a lance called a bolt where it landed.");
        }
    }
}
