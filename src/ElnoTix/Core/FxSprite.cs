using UnityEngine;

namespace ElnoTix.Core
{
    // One sprite spawned by Fx: moves, turns, goes from one size to another and fades out over
    // its life, then destroys its object. Callers reach the renderer with GetComponent.
    public class FxSprite : MonoBehaviour
    {
        internal Vector2 sizeFrom;
        internal Vector2 sizeTo;
        internal Vector2 velocity;
        internal float angle;
        internal float spin;
        internal float life;
        internal Color color;

        private SpriteRenderer sr;
        private float age;

        private void Awake()
        {
            sr = GetComponent<SpriteRenderer>();
        }

        // Poses the sprite for its age; Fx calls it on spawn so the first frame is already right.
        internal void Apply()
        {
            float t = life > 0f ? Mathf.Clamp01(age / life) : 1f;
            // Eased out: most of the size change happens early.
            Vector2 s = Vector2.Lerp(sizeFrom, sizeTo, 1f - (1f - t) * (1f - t));
            transform.localScale = new Vector3(s.x, s.y, 1f);
            transform.rotation = Quaternion.Euler(0f, 0f, angle);
            sr.color = new Color(color.r, color.g, color.b, color.a * (1f - t));
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= life)
            {
                Destroy(gameObject);
                return;
            }
            transform.position += (Vector3)(velocity * Time.deltaTime);
            angle += spin * Time.deltaTime;
            Apply();
        }
    }
}
