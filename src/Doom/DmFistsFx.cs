/*
 * Two fist sprites are drawn beside a raging player. DmBerserkSet creates them and extends their
 * life through Refresh, and DmBerserkPunch triggers their strikes through Punch. Each frame Update
 * places each fist at a guard point to one side of the aim direction and swings it toward its last
 * target for 0.18s. Once the lifetime passes or the player is gone, the component destroys itself,
 * and OnDestroy removes both sprites.
 */
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.Doom
{
    /// <summary>
    /// Two fists that hover beside the raging player and snap out at whoever was just hit.
    /// </summary>
    public class DmFistsFx : MonoBehaviour
    {
        readonly SpriteRenderer[] fists = new SpriteRenderer[2];
        /// <summary>
        /// Starting at 9s, well past the 0.18s swing, keeps both fists at guard until the first
        /// punch.
        /// </summary>
        readonly float[] punchAge = { 9f, 9f };
        readonly Vector2[] punchAt = new Vector2[2];
        Player player;
        float until;

        internal void Refresh(float seconds)
        {
            player = GetComponent<Player>();
            // Max keeps a shorter refresh from cutting an existing lifetime.
            until = Mathf.Max(until, Time.time + seconds);
            for (int i = 0; i < 2; i++)
                if (fists[i] == null) fists[i] = Fx.MakeSprite("GV_DmFist", DmSprites.Fist, DmColors.A(new Color(1f, 0.75f, 0.7f), 1f), 21);
        }

        /// <summary>
        /// Any side outside 0..1 is clamped, so only the two fists are used.
        /// </summary>
        internal void Punch(Vector2 at, int side) { int s = Mathf.Clamp(side, 0, 1); punchAge[s] = 0f; punchAt[s] = at; }

        void Update()
        {
            if (player == null || Time.time > until) { Destroy(this); return; }

            bool seen = BodyVisibility.Visible(player);
            Vector2 me = transform.position;
            float scale = Mathf.Max(0.8f, Mathf.Abs(player.transform.lossyScale.x));
            // With no meaningful aim, the fists face right.
            Vector2 face = player.data != null && player.data.aimDirection.sqrMagnitude > 0.01f ? (Vector2)player.data.aimDirection.normalized : Vector2.right;

            for (int i = 0; i < 2; i++)
            {
                SpriteRenderer f = fists[i];
                if (f == null) continue;
                f.enabled = seen;
                if (!seen) continue;

                punchAge[i] += Time.deltaTime;

                // Perpendicular to the facing, 0.55 units scaled, with fist 0 on one side and fist
                // 1 on the other.
                Vector2 side = new Vector2(-face.y, face.x) * (i == 0 ? 0.55f : -0.55f) * scale;
                Vector2 guard = me + side + face * 0.35f * scale + Vector2.up * 0.08f * Mathf.Sin(Time.time * 14f + i * 3f);

                Vector2 pos = guard;
                Vector2 aim = face;
                if (punchAge[i] < 0.18f)
                {
                    // t runs 0 → 1 → 0 over 0.18s and peaks at 0.09s. The fist moves out to 85% of
                    // the way to the target and back.
                    float t = Mathf.Sin(Mathf.PI * punchAge[i] / 0.18f);
                    Vector2 d = punchAt[i] - guard;
                    pos = guard + d * t * 0.85f;
                    if (d.sqrMagnitude > 0.01f) aim = d.normalized;
                }

                f.transform.position = new Vector3(pos.x, pos.y, 0f);
                f.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg);
                float size = 0.75f * scale;
                f.transform.localScale = new Vector3(size, size, 1f);
            }
        }

        void OnDisable()
        {
            // Only hides the sprites; they are destroyed in OnDestroy.
            foreach (var f in fists) if (f != null) f.enabled = false;
        }

        void OnDestroy()
        {
            foreach (var f in fists) if (f != null) Destroy(f.gameObject);
        }
    }
}
