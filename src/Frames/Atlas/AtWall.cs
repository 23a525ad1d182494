/*
 * Runs the Atlas stone wall, which erases enemy bullets passing through it. Spawn replaces any
 * wall the same player already has, so at most one of that player's walls is tracked in Live. Each
 * frame Update raises the slab over 0.18 s, resizes its sprites and erases enemy bullets inside
 * its face. The wall crumbles with rubble when its time runs out or its owner is null. Rubble is a
 * local effect that golems reuse, and AtRubbleFx exposes it as an RPC.
 */
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;
using UnboundLib.Networking;

namespace ElnoTix.Sections.Frames.Atlas
{
    // A stone slab the Atlas raised, tearing down enemy bullets until it crumbles.
    public class AtWall : MonoBehaviour
    {
        private static readonly List<AtWall> Live = new List<AtWall>();

        /// <summary>
        /// Returns the first tracked wall owned by p, or null.
        /// </summary>
        internal static AtWall Of(Player p)
        {
            if (p == null) return null;
            foreach (var w in Live)
                if (w != null && w.owner == p) return w;
            return null;
        }

        /// <summary>
        /// Height is at least 1 and lifetime is clamped to 0.5–8 s. A negative side flips the slab
        /// sprite.
        /// </summary>
        internal static void Spawn(Player p, Vector2 baseAt, float side)
        {
            var old = Of(p);
            if (old != null) old.Crumble(true);
            var w = new GameObject("GV_FrAtWall").AddComponent<AtWall>();
            w.owner = p;
            w.baseAt = baseAt;
            w.height = Mathf.Max(1f, AtCfg.WlHeight.Value);
            w.born = Time.time;
            w.until = Time.time + Mathf.Clamp(AtCfg.WlSeconds.Value, 0.5f, 8f);
            w.glow = FrFx.Make("AtWallGlow", Visuals.GlowSprite,
                FrColors.A(AtColors.Amber, 0.3f), 13);
            w.slab = FrFx.Make("AtWall", FrFx.Get("at_wall", Visuals.DotSprite), Color.white, 14);
            w.slab.flipX = side < 0f;
            Live.Add(w);
            Rubble(baseAt, 1.6f);
            Sfx.Play("fr_at_wall", 0.85f);
        }

        /// <summary>
        /// This is the midpoint of the full height, not of the currently risen part.
        /// </summary>
        internal Vector2 Center
        {
            get { return baseAt + Vector2.up * height * 0.5f; }
        }

        private Player owner;
        private SpriteRenderer slab;
        private SpriteRenderer glow;
        private Vector2 baseAt;
        private float until;
        private float born;
        private float height;

        /// <summary>
        /// Plays only on this machine: sparks, four tumbling rocks scaled by size, and an amber
        /// ring.
        /// </summary>
        internal static void Rubble(Vector2 at, float size)
        {
            Fx.Sparks(at, Vector2.up, 160f, 14, 4f, 12f, AtColors.Stone, 0.45f, 0.17f);
            for (int i = 0; i < 4; i++)
                Fx.Drift(FrFx.Get("at_rock", Visuals.DotSprite), at,
                    Random.insideUnitCircle * 6f + Vector2.up * 3f, Random.Range(0.3f, 0.55f) * size,
                    Color.white, 0.6f, Random.Range(-300f, 300f));
            Fx.Ring(at, 0.3f, 2.2f * size, FrColors.A(AtColors.Amber, 0.7f), 0.25f);
        }

        [UnboundRPC]
        public static void AtRubbleFx(float x, float y, float size)
        {
            Rubble(new Vector2(x, y), size);
            Sfx.Play("fr_at_punch", 0.8f, 0.75f);
        }

        internal void Crumble(bool fx)
        {
            Live.Remove(this);
            if (fx) Rubble(Center, 1.4f);
            Destroy(gameObject);
        }

        internal static void ClearAll()
        {
            foreach (var w in Live.ToArray())
                if (w != null) Destroy(w.gameObject);
            Live.Clear();
        }

        /// <summary>
        /// Width is 0.62 × height, and the catch zone uses the current height h, so it grows while
        /// the slab rises. At a full height of 4, w = 2.48 and half = 0.69, so bullets within 0.84
        /// of baseAt.x, between baseAt.y − 0.2 and baseAt.y + 4.2, are erased.
        /// </summary>
        private void Update()
        {
            if (owner == null || Time.time >= until) { Crumble(true); return; }
            float up = Mathf.Clamp01((Time.time - born) / 0.18f); // rises from the ground in 0.18s
            float h = height * up;
            float w = height * 0.62f;
            slab.transform.position = baseAt + Vector2.up * h * 0.5f;
            slab.transform.localScale = new Vector3(w, h, 1f);
            glow.transform.position = slab.transform.position;
            glow.transform.localScale = new Vector3(w * 1.6f, h * 1.2f, 1f);

            // Enemy bullets flying through the slab's face are torn down by it.
            float half = w * 0.28f;
            foreach (var e in Bullets.All())
            {
                // Skips bullets with no object and bullets that aren't enemies of the owner.
                if (e.Go == null || !Bullets.IsEnemyOf(e, owner)) continue;
                var pos = (Vector2)e.Go.transform.position;
                if (Mathf.Abs(pos.x - baseAt.x) > half + 0.15f) continue;
                if (pos.y < baseAt.y - 0.2f || pos.y > baseAt.y + h + 0.2f) continue;
                Bullets.Erase(e, FrColors.A(AtColors.Amber, 0.8f));
                Fx.Sparks(pos, Vector2.up, 120f, 5, 3f, 8f, AtColors.Stone, 0.25f, 0.1f);
            }
        }

        /// <summary>
        /// The slab and glow sprites are separate objects, so they are destroyed here along with
        /// the wall.
        /// </summary>
        private void OnDestroy()
        {
            Live.Remove(this);
            if (slab != null) Destroy(slab.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }
    }
}
