using System;
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous
{
    // "Mea Culpa, Mea Culpa, Mea Culpa. Ora pro nobis peccatoribus." — CUT & THROW: her blood-forged shot leaves
    // the gun as her sword — spinning on its own axis — and while a blade is in the air it cuts any enemy bullet it
    // crosses.
    public class BlThrownBlade : BlBulletFx
    {
        Player owner;
        SpriteRenderer blade;
        SpriteRenderer glow;
        float spin;
        float next;

        internal void Init(Player p)
        {
            owner = p;
            // the sword sprite (a beam when it is missing) over a crimson glow
            Sprite s = Fx.Sprite("bl_sword", 0.5f, 0.5f) ?? Fx.BeamSprite;
            glow = MakeChild("ThrowGlow", Visuals.GlowSprite, BlColors.A(BlColors.Crimson, 0.7f), 15);
            blade = MakeChild("ThrowBlade", s, Color.white, 17);
            BlLog.Once("throw", "Mea Culpa Throw: a primed shot became a spinning blade for the first time.");
        }

        void Update()
        {
            float inv = InvScale();
            // 1080 degrees a second is three full turns a second; a negative angle turns
            // clockwise.
            spin -= 1080f * Time.deltaTime; // three turns a second, the clockwise way
            if (blade != null)
            {
                blade.transform.localScale = new Vector3(1.8f * inv, 1.8f * inv, 1f);
                blade.transform.rotation = Quaternion.Euler(0f, 0f, spin);
            }
            if (glow != null) glow.transform.localScale = new Vector3(2.2f * inv, 2.2f * inv, 1f);

            if (Time.time >= next)
            {
                next = Time.time + 0.04f;
                Fx.Spark(transform.position, UnityEngine.Random.insideUnitCircle * 2f, 0.16f, BlColors.Crimson, 0.25f, 17);
            }
            // Without an owner there is no side to judge bullets by, so only the visuals run.
            if (owner == null) return;
            // on every client every frame: cut any enemy bullet the blade crosses (erasing a bullet needs no
            // ownership, only its GameObject, which every client has)
            try
            {
                float radius = Mathf.Max(0f, BlConfig.ThrowCutRadius.Value);
                Vector2 at = transform.position;
                foreach (Bullets.Entry e in Bullets.All())
                {
                    // The blade skips its own bullet and entries whose object is already gone.
                    if (e.Go == null || e.Go == gameObject) continue;
                    if (!Bullets.IsEnemyOf(e, owner)) continue;
                    // Every client runs this same test each frame, so all of them erase the same
                    // bullets; a negative radius setting counts as 0.
                    if (((Vector2)e.Go.transform.position - at).magnitude > radius) continue;
                    Bullets.Erase(e, BlColors.Crimson);
                    BlLog.Once("throwcut", "Mea Culpa Throw cut an enemy bullet out of the air.");
                }
            }
            catch (Exception e) { BlLog.Warn("throwcut", "Blade cut: " + e.Message); }
        }

    }
}
