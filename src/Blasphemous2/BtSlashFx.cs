/*
 * Plays a short cosmetic sword swing on whichever client calls Spawn. Spawn stores the swing's
 * geometry, and Build makes a fixed glow, a crescent at the cast origin and a blade, scatters nine
 * sparks and poses the blade at the start of its sweep. Each frame Update advances the age, sweeps
 * the blade with an ease-out over SweepTime and then fades all three sprites across FadeTime. The
 * object destroys itself after 0.32 s, and OnDestroy also removes the separate sprite objects.
 */
using ElnoTix.Core;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous2
{
    /// <summary>
    /// The Mea Culpa swing: a blade sweeps around the owner while a pale crescent trails its edge.
    /// Purely cosmetic — local to each client's own game object.
    /// </summary>
    public class BtSlashFx : MonoBehaviour
    {
        private const float SweepTime = 0.1f;
        private const float FadeTime = 0.22f;

        private SpriteRenderer blade;
        private SpriteRenderer crescent;
        private SpriteRenderer glow;
        private float age;
        private float reach;
        /// <summary>
        /// Half of the swing's arc in degrees, measured around baseDeg.
        /// </summary>
        private float half;
        private float baseDeg;
        /// <summary>
        /// +1 when flip is set and -1 otherwise; it sets the sweep's direction and whether the
        /// sprites are mirrored.
        /// </summary>
        private float dir;
        private bool pact;
        /// <summary>Where the swing was cast; the blade falls back to it when the owner is inactive.</summary>
        private Vector2 origin;
        private Player owner;

        internal static void Spawn(Player owner, Vector2 origin, Vector2 aim, float reach, float half, bool flip, bool pact)
        {
            var go = new GameObject("GV_BtSlash");
            var fx = go.AddComponent<BtSlashFx>();
            fx.owner = owner;
            fx.origin = origin;
            fx.reach = reach;
            fx.half = half;
            fx.pact = pact;
            // Aim angle in degrees, the centre of the arc.
            fx.baseDeg = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
            fx.dir = flip ? 1f : -1f;
            fx.Build();
        }

        private Color Tint => pact ? BtColors.Crimson : BtColors.Gold;

        private void Build()
        {
            var bladeSprite = Fx.Sprite("bt_sword", 0.08f, 0.5f);
            var arcSprite = Fx.Sprite("bt_slash", 0.5f, 0.5f);
            // Soft halo behind the whole swing.
            glow = BtFx.Make("SlashGlow", Util.Visuals.GlowSprite, BtColors.A(Tint, 0.45f), 14);
            // The glow stays fixed 0.55 of the reach along the aim and does not follow the owner.
            glow.transform.position = origin + new Vector2(Mathf.Cos(baseDeg * Mathf.Deg2Rad),
                Mathf.Sin(baseDeg * Mathf.Deg2Rad)) * reach * 0.55f;
            glow.transform.localScale = Vector3.one * reach * 1.5f;

            crescent = BtFx.Make("SlashArc", arcSprite ?? Fx.RingSprite,
                arcSprite != null ? (pact ? new Color(1f, 0.45f, 0.45f, 1f) : Color.white) : Tint, 15);
            crescent.transform.position = origin;
            // Height follows the arc's width; for example half 45 gives 45/75 = 0.6, clamped into
            // 0.5–1.2.
            float size = reach / 0.46f;
            crescent.transform.localScale = new Vector3(size, size * Mathf.Clamp(half / 75f, 0.5f, 1.2f), 1f);
            crescent.transform.rotation = Quaternion.Euler(0f, 0f, baseDeg);
            if (dir < 0f)
            {
                crescent.flipY = true;
            }

            // The blade itself is sized off `reach`.
            blade = BtFx.Make("SlashBlade", bladeSprite ?? Fx.BeamSprite,
                bladeSprite != null ? Color.white : BtColors.Bone, 16);
            blade.transform.position = origin;
            blade.transform.localScale = bladeSprite != null
                ? new Vector3(reach, reach, 1f)
                : new Vector3(reach, 0.16f, 1f);
            if (dir < 0f)
            {
                blade.flipY = true;
            }

            // Poses the blade at the sweep's start before the first Update.
            Pose(0f);
            for (int i = 0; i < 9; i++)
            {
                // Sparks fly out at random angles inside the arc and 70–100% of the reach, and
                // every third one (i = 0, 3, 6) is Dawn-coloured.
                float deg = (baseDeg + Random.Range(-half, half)) * Mathf.Deg2Rad;
                var heading = new Vector2(Mathf.Cos(deg), Mathf.Sin(deg));
                Fx.Spark(origin + heading * reach * Random.Range(0.7f, 1f), heading * Random.Range(4f, 9f),
                    Random.Range(0.08f, 0.15f), i % 3 == 0 ? BtColors.Dawn : Tint, 0.25f, 17);
            }
        }

        /// <summary>Sweep the blade from one end of the arc to the other over SweepTime.</summary>
        private void Pose(float t)
        {
            float frac = Mathf.Clamp01(t / SweepTime);
            // Ease-out curve: for example t = 0.05 gives a linear 0.5, which becomes 1 − 0.25 =
            // 0.75.
            frac = 1f - (1f - frac) * (1f - frac);
            // The blade runs from +half to −half, mirrored by dir; for example baseDeg 0, half 60
            // and dir 1 sweep from 60° to −60°.
            float angle = baseDeg + dir * Mathf.Lerp(half, -half, frac);
            if (blade == null)
            {
                return;
            }

            // Follow the caster; falls back to the position captured at cast when the owner is inactive.
            Vector2 at = origin;
            // Only the blade tracks the owner, while the crescent and glow stay where the swing
            // was cast.
            if (owner != null && owner.gameObject.activeInHierarchy)
            {
                at = owner.transform.position;
            }
            blade.transform.position = at;
            blade.transform.rotation = Quaternion.Euler(0f, 0f, angle);
        }

        private void Update()
        {
            age += Time.deltaTime;
            Pose(age);
            // Holds at 1 through the sweep, then falls linearly to 0 at SweepTime + FadeTime.
            float fade = 1f - Mathf.Clamp01((age - SweepTime) / FadeTime);
            if (crescent != null)
            {
                var c = crescent.color;
                // The crescent reaches full alpha at about 0.071 s (0.1 / 1.4) and is then scaled
                // by the shared fade.
                c.a = Mathf.Min(Mathf.Clamp01(age / SweepTime) * 1.4f, 1f) * fade;
                crescent.color = c;
            }
            if (blade != null)
            {
                var c = blade.color;
                // The blade stays opaque through the sweep and is gone about 0.132 s after it,
                // ahead of the crescent.
                c.a = Mathf.Clamp01(1f - (age - SweepTime) / (FadeTime * 0.6f));
                blade.color = c;
            }
            if (glow != null)
            {
                glow.color = BtColors.A(Tint, 0.4f * fade);
            }

            // Self-destructs after 0.32 s, once every fade has reached zero.
            if (age >= SweepTime + FadeTime)
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            foreach (SpriteRenderer sr in new[] { blade, crescent, glow })
            {
                if (sr != null)
                {
                    Destroy(sr.gameObject);
                }
            }
        }
    }
}
