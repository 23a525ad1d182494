using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous
{
    // Shared by the marked bullets' visuals: children that follow the bullet and keep their size whatever its scale.
    public abstract class BlBulletFx : MonoBehaviour
    {
        protected SpriteRenderer MakeChild(string name, Sprite s, Color c, int order)
        {
            SpriteRenderer r = BlFx.Make(name, s, c, order, transform);
            r.transform.localPosition = Vector3.zero;
            return r;
        }

        // undoes the bullet's own scale so the children keep their size
        protected float InvScale()
        {
            Vector3 scale = transform.lossyScale;
            // Only the x scale is undone; a near-zero scale leaves the children unscaled rather
            // than dividing by it.
            return Mathf.Abs(scale.x) > 0.001f ? 1f / Mathf.Abs(scale.x) : 1f;
        }
    }

    // "Mea Culpa, Mea Culpa, Mea Culpa. Ora pro nobis peccatoribus." — Blood-forged Shot: a primed round reads
    // at a glance — a pulsing crimson glow around the bullet and a trail of crimson sparks. The same sprites on every
    // client.
    public class BlBloodBullet : BlBulletFx
    {
        SpriteRenderer glow;
        float next;

        void Start()
        {
            glow = MakeChild("BloodGlow", Visuals.GlowSprite, BlColors.A(BlColors.Crimson, 0.9f), 16);
        }

        void Update()
        {
            if (glow != null)
            {
                // The glow pulses between 0.9 and 1.3 times its size.
                float pulse = 1.1f + 0.2f * Mathf.Sin(Time.time * 28f);
                float inv = InvScale();
                glow.transform.localScale = new Vector3(pulse * inv, pulse * inv, 1f);
            }
            if (Time.time < next) return;
            // A spark every 0.03 s, about 33 a second, whatever the frame rate.
            next = Time.time + 0.03f;
            // A downward bias of 2 makes the sparks trail and fall.
            Fx.Spark(transform.position, Random.insideUnitCircle * 1.5f + Vector2.down * 2f, 0.14f, BlColors.Crimson, 0.3f, 17);
        }
    }
}
