/*
 * Cuts holes into the current map's solid box colliders. CarveCircle and CarveCapsule each pass
 * Carve a point-in-hole test and an axis-aligned bounding box; Carve runs Cut on every box that
 * IsPiece accepts, and Cut rebuilds each touched box as smaller boxes through Piece before
 * destroying it. Raycast uses the same IsPiece test, so anything it finds can be carved.
 */
using System;
using System.Collections.Generic;
using ElnoTix.Core;
using UnityEngine;

namespace ElnoTix.Terrain
{
    // Cuts holes in the current map's box pieces. A cut piece is replaced by the boxes around the
    // hole (the cut area in rows of Cell-high strips), so every later collider query sees the hole.
    internal static class TerrainCarve
    {
        /// <summary>
        /// Grid step in world units, so a 1 x 1 area is 4 x 4 cells, each kept or removed whole.
        /// </summary>
        private const float Cell = 0.25f;
        private static readonly Color Dust = new Color(0.35f, 0.3f, 0.25f, 0.6f);

        // Returns how many map pieces the hole changed; rim sizes the dust ring drawn around it.
        internal static int CarveCircle(Vector2 at, float r, CarveFilter filter, float rim)
        {
            // The bounding square spans r on each side of the centre; the test compares squared
            // distances, so r = 1 at (0,0) removes cells whose centres lie within 1 unit, inside
            // the box (-1,-1) to (1,1).
            int n = Carve(p => (p - at).sqrMagnitude <= r * r, at - Vector2.one * r, at + Vector2.one * r);
            // Dust only appears when at least one piece was actually cut.
            if (n > 0) Fx.Ring(at, r, r * rim, Dust, 0.35f);
            return n;
        }

        internal static int CarveCapsule(Vector2 a, Vector2 b, float r, CarveFilter filter, float rim)
        {
            // The box spans both ends of the segment, grown by r on every side.
            int n = Carve(p => Bullets.DistanceToSegment(p, a, b) <= r, Vector2.Min(a, b) - Vector2.one * r,
                Vector2.Max(a, b) + Vector2.one * r);
            if (n > 0) Fx.Beam(a, b, 2f * r * rim, Dust, 0.35f);
            return n;
        }

        // The first carvable map piece along the ray.
        internal static bool Raycast(Vector2 from, Vector2 dir, float range, out RaycastHit2D hit)
        {
            // Returns the first hit, in RaycastAll's order, that passes IsPiece; other colliders
            // on the mask are skipped.
            foreach (RaycastHit2D h in Physics2D.RaycastAll(from, dir, range, Technique.TerrainMask))
                if (IsPiece(h.collider)) { hit = h; return true; }
            hit = default;
            return false;
        }

        private static Transform MapRoot
        {
            // Null when there is no manager, current map or map object, and then nothing is
            // carved.
            get { return MapManager.instance != null && MapManager.instance.currentMap != null && MapManager.instance.currentMap.Map != null ? MapManager.instance.currentMap.Map.transform : null; }
        }

        private static bool IsPiece(Collider2D c)
        {
            Transform root = MapRoot;
            // Only non-trigger boxes under the map root count, so circle or polygon colliders are
            // never carved.
            return c is BoxCollider2D && !c.isTrigger && root != null && c.transform.IsChildOf(root);
        }

        private static int Carve(Func<Vector2, bool> inside, Vector2 lo, Vector2 hi)
        {
            Transform root = MapRoot;
            if (root == null) return 0;
            int n = 0;
            // The array is gathered before the loop, so pieces that Cut adds during it are not cut
            // again in the same call.
            foreach (BoxCollider2D box in root.GetComponentsInChildren<BoxCollider2D>())
                if (IsPiece(box) && Cut(box, inside, lo, hi)) n++;
            return n;
        }

        private static bool Cut(BoxCollider2D box, Func<Vector2, bool> inside, Vector2 lo, Vector2 hi)
        {
            Bounds b = box.bounds;
            // World-space bounds, so the grid and every replacement piece are axis-aligned.
            Vector2 min = b.min, max = b.max;
            // The cut area on the piece's own cell grid.
            float x0 = Snap(Mathf.Max(lo.x, min.x), min.x, max.x, Mathf.Floor), x1 = Snap(Mathf.Min(hi.x, max.x), min.x, max.x, Mathf.Ceil);
            // Snap rounds the overlap outward onto a grid anchored at the piece's min corner and
            // clamps it to the piece.
            float y0 = Snap(Mathf.Max(lo.y, min.y), min.y, max.y, Mathf.Floor), y1 = Snap(Mathf.Min(hi.y, max.y), min.y, max.y, Mathf.Ceil);
            // No overlap with the piece, so it is left untouched.
            if (x1 - x0 < 0.001f || y1 - y0 < 0.001f) return false;

            var keep = new List<Rect>();
            bool removed = false;
            // Rows run bottom to top; the 0.001 margin stops float drift from adding a sliver row,
            // and the last row is clipped to y1.
            for (float y = y0; y < y1 - 0.001f; y += Cell)
            {
                float yt = Mathf.Min(y + Cell, y1);
                // NaN means no solid run is open; otherwise it holds the x where the current run
                // began.
                float run = float.NaN;
                for (float x = x0; x < x1 - 0.001f; x += Cell)
                {
                    float xr = Mathf.Min(x + Cell, x1);
                    // Only the cell's centre is tested, so hole edges are stair-stepped at Cell
                    // resolution.
                    bool hole = inside(new Vector2((x + xr) * 0.5f, (y + yt) * 0.5f));
                    removed |= hole;
                    if (!hole && float.IsNaN(run)) run = x;
                    // A hole cell closes the open run at its left edge, so neighbouring solid
                    // cells merge into one rectangle.
                    if (hole && !float.IsNaN(run)) { keep.Add(Rect.MinMaxRect(run, y, x, yt)); run = float.NaN; }
                }
                // A run that reaches the right edge of the cut area is closed at x1.
                if (!float.IsNaN(run)) keep.Add(Rect.MinMaxRect(run, y, x1, yt));
            }
            // The area can overlap the piece while no cell centre is in the hole, as at the
            // corners of a circle's box; the piece then stays whole.
            if (!removed) return false;

            // Below and above span the full width; left and right span only the cut rows, so the
            // four bands never overlap. Bands of zero size, where the cut area meets the piece's
            // edge, are dropped below.
            keep.Add(Rect.MinMaxRect(min.x, min.y, max.x, y0));
            keep.Add(Rect.MinMaxRect(min.x, y1, max.x, max.y));
            keep.Add(Rect.MinMaxRect(min.x, y0, x0, y1));
            keep.Add(Rect.MinMaxRect(x1, y0, max.x, y1));
            foreach (Rect r in keep)
                if (r.width > 0.001f && r.height > 0.001f) Piece(box, r);
            // Deactivated first so it stops colliding at once, since Destroy only takes effect at
            // the end of the frame.
            box.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(box.gameObject);
            return true;
        }

        private static float Snap(float v, float min, float max, Func<float, float> round)
        {
            // With min = 0, v = 0.3 and Floor: 0.3 / 0.25 = 1.2, rounded to 1, giving 0.25; v =
            // 0.9 with Ceil: 3.6, rounded to 4, giving 1.0.
            return Mathf.Clamp(min + round((v - min) / Cell) * Cell, min, max);
        }

        // A new piece covering r, on the old piece's parent, layer and look.
        private static void Piece(BoxCollider2D from, Rect r)
        {
            // The name and layer are copied, so layer masks such as the raycast's still match the
            // new piece.
            GameObject go = new GameObject(from.gameObject.name);
            go.layer = from.gameObject.layer;
            // Parented to the old piece's parent, so the new piece stays under the map root and
            // IsPiece still accepts it.
            go.transform.SetParent(from.transform.parent, false);
            go.transform.position = r.center;
            Vector3 ps = go.transform.parent != null ? go.transform.parent.lossyScale : Vector3.one;
            // A unit collider scaled by r's size over the parent's scale: a parent lossyScale of 2
            // and r.width 3 give localScale.x 1.5.
            go.transform.localScale = new Vector3(r.width / ps.x, r.height / ps.y, 1f);
            go.AddComponent<BoxCollider2D>().size = Vector2.one;
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = CarveGfx.Square;
            SpriteRenderer old = from.GetComponent<SpriteRenderer>();
            // With no old renderer, the new sprite keeps the SpriteRenderer defaults for colour
            // and sorting.
            if (old == null) return;
            sr.color = old.color;
            sr.sortingLayerID = old.sortingLayerID;
            sr.sortingOrder = old.sortingOrder;
        }
    }
}
