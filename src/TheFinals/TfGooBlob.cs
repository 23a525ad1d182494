using System.Collections.Generic;
using UnityEngine;

namespace ElnoTix.Sections.TheFinals
{
    // Goo blob: a solid on the terrain layer (players slow by distance if it is
    // owned by an enemy team), reads as an organic wobbling globule, lives for the
    // configured time with a fade, and self-caps: each owner can have at most the
    // configured number of blobs live at once, the oldest pops first.
    public class TfGooBlob : MonoBehaviour
    {
        internal static readonly List<TfGooBlob> Live = new List<TfGooBlob>();

        internal Player Owner;
        internal UnityEngine.Vector2 Pos;
        internal float Radius;
        private float life, age, delay;
        private float phase;
        private UnityEngine.SpriteRenderer sr, shine;
        private UnityEngine.CircleCollider2D col;

        internal static void Spawn(Player owner, UnityEngine.Vector2 at, float radius, float life, float delay)
        {
            // The cap is at least 1, so a config of zero or below still lets one blob exist.
            int cap = UnityEngine.Mathf.Max(1, ElnoTix.Sections.TheFinals.TfConfig.GooMaxBlobs.Value);
            int mine = 0;
            for (int i = Live.Count - 1; i >= 0; i--)
                if (Live[i] != null && Live[i].Owner == owner) mine++;
            // Live is in spawn order, so the first matching entry is this owner's oldest blob.
            // Only one is popped because each call adds exactly one.
            if (mine >= cap)
                foreach (var old in Live.ToArray())
                {
                    if (old == null || old.Owner != owner) continue;
                    old.Pop();      // free the oldest BEFORE placing the new one
                    break;
                }

            var go = new GameObject("GV_TfGooBlob");
            // Being on the terrain layer makes the blob solid ground for players and bullets.
            go.layer = TfTerrain.Layer;
            go.transform.position = new UnityEngine.Vector3(at.x, at.y, 0);
            var blob = go.AddComponent<TfGooBlob>();
            blob.Owner = owner; blob.Pos = at; blob.Radius = radius; blob.life = life; blob.delay = delay;
            blob.phase = UnityEngine.Random.value * 6f;

            // Solid globule on the terrain layer with a soft highlight dot.
            blob.col = go.AddComponent<UnityEngine.CircleCollider2D>();
            blob.col.radius = radius;
            blob.sr = ElnoTix.Core.Fx.MakeSprite("GV_TfGooBody",
                ElnoTix.Core.Fx.Sprite("tf_goo") ?? ElnoTix.Util.Visuals.DotSprite,
                UnityEngine.Color.white, 6);
            blob.shine = ElnoTix.Core.Fx.MakeSprite("GV_TfGooShine", ElnoTix.Util.Visuals.GlowSprite,
                TfColors.A(UnityEngine.Color.white, 0.35f), 7);

            Live.Add(blob);
            // Place runs right away so the sprites are not shown at their default transform for
            // one frame before the first Update.
            blob.Place();
        }

        internal static void ClearAll()
        {
            foreach (var b in Live.ToArray())
                if (b != null) UnityEngine.Object.Destroy(b.gameObject);
            Live.Clear();
        }

        private void Update()
        {
            age += UnityEngine.Time.deltaTime;
            if (age >= life) { Pop(); return; }
            Place();
        }

        // Organic look: a soft wobbling oval that grows in, breathes and fades out.
        private void Place()
        {
            // Before its delay a blob stays at scale 0.05 rather than 0. It then grows over 0.12
            // s, eased by the smoothstep 3g² - 2g³.
            float grow = UnityEngine.Mathf.Clamp01((age - delay) / 0.12f);
            grow = grow * grow * (3f - 2f * grow);
            float wob = 1f + 0.05f * UnityEngine.Mathf.Sin(UnityEngine.Time.time * 6f + phase);
            // The alpha fade covers the last 0.3 s of life, and alpha never drops below 40% of
            // full.
            float fade = UnityEngine.Mathf.Clamp01((life - age) / 0.3f);
            float s = Radius * 2.15f * UnityEngine.Mathf.Max(0.05f, grow);
            sr.transform.position = new UnityEngine.Vector3(Pos.x, Pos.y, 0);
            sr.transform.localScale = new UnityEngine.Vector3(s * wob, s / wob, 1);
            sr.color = new UnityEngine.Color(1f, 1f, 1f, 0.95f * (0.4f + 0.6f * fade));  // white keeps the sprite's own colours
            shine.transform.position = new UnityEngine.Vector3(Pos.x - Radius * 0.3f, Pos.y + Radius * 0.35f, 0);
            shine.transform.localScale = UnityEngine.Vector3.one * Radius * 0.9f * grow;
        }

        private void Pop()
        {
            // Remove it here as well as in OnDestroy, because Destroy is deferred and a Spawn in
            // the same frame must not count this blob toward the cap.
            Live.Remove(this);
            // Skip sparks and sound when the blob is being torn down with an inactive hierarchy.
            if (gameObject.activeInHierarchy)
            {
                ElnoTix.Core.Fx.Sparks(Pos, UnityEngine.Vector2.up, 360f, 6, 2f, 6f, TfColors.Goo, 0.3f, 0.14f);
                if (UnityEngine.Random.value < 0.3f)
                    ElnoTix.Util.Sfx.Play("tf_goo_pop", 0.35f, UnityEngine.Random.Range(1f, 1.3f));
            }
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            Live.Remove(this);
            // The sprites were made without a parent, so they have to be destroyed along with the
            // blob.
            if (sr != null) Destroy(sr.gameObject);
            if (shine != null) Destroy(shine.gameObject);
        }
    }
}
