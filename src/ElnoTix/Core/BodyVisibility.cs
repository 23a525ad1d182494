/*
 * Decides whether a player's body is shown by caching one renderer under its "Art" child, and
 * sorts effect sprites against the player's renderers. Visible and BodyRenderer add this component
 * on first use and call Check. Check trusts an enabled cached renderer and otherwise runs Find at
 * most once per 0.25 unscaled seconds. Find prefers an enabled "Health" child, then the largest
 * enabled sprite, then the largest renderer, skipping IsModVisual names. SortWithBody takes its
 * sorting layer from BodyRenderer and TopLayer.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Core
{
    // Tracks the renderer that shows a player's body and sorts effects against it.
    public class BodyVisibility : MonoBehaviour
    {
        private Transform art;
        private Renderer body;
        /// <summary>
        /// Both search paths in Check set this before calling Find, so each component runs Find at
        /// most once per 0.25 s.
        /// </summary>
        private float nextSearch;
        private bool lastResult = true;

        private const string BodyName = "Health";

        // False when the player is dead or inactive, or when its body renderer is hidden.
        internal static bool Visible(Player p)
        {
            if (p == null || p.data == null || p.data.dead || !p.gameObject.activeInHierarchy) return false;
            // The component stays on the player, so its cached renderer and search timer carry
            // over between calls.
            var bv = p.GetComponent<BodyVisibility>() ?? p.gameObject.AddComponent<BodyVisibility>();
            return bv.Check();
        }

        internal static Renderer BodyRenderer(Player p)
        {
            if (p == null) return null;
            var bv = p.GetComponent<BodyVisibility>() ?? p.gameObject.AddComponent<BodyVisibility>();
            bv.Check();
            return bv.body;
        }

        private bool Check()
        {
            if (art == null) art = transform.Find("Art");
            // With no Art child the player counts as visible, and Find, which needs art, never
            // runs.
            if (art == null) return true;
            if (!art.gameObject.activeInHierarchy) return false;

            bool anyRenderer;
            if (body != null && body.gameObject.activeInHierarchy)
            {
                if (body.enabled) return lastResult = true;
                // Within the 0.25 s window a disabled cached body counts as hidden.
                if (Time.unscaledTime < nextSearch) return lastResult = false;

                // Look for another enabled body; none found means hidden.
                nextSearch = Time.unscaledTime + 0.25f;
                // Only a found renderer replaces body. With none found, this path reports hidden
                // even if Art has no counted renderer, unlike the path below.
                var next = Find(out var any);
                if (next != null) body = next;
                return lastResult = next != null;
            }

            body = null;
            if (Time.unscaledTime < nextSearch) return lastResult;
            nextSearch = Time.unscaledTime + 0.25f;
            body = Find(out anyRenderer);
            // Art holding only prefixed mod visuals gives true; Art holding one disabled sprite
            // gives false.
            return lastResult = body != null || !anyRenderer;
        }

        // Cosmetics named like other mods' visuals must not count as the body.
        internal static bool IsModVisual(Component c)
        {
            var n = c.gameObject.name;
            return n.StartsWith("JJK_") || n.StartsWith("RR_") || n.StartsWith("MV_")
                || n.StartsWith("OV_") || n.StartsWith("AV_") || n.StartsWith("XV_")
                || n.StartsWith("SV_") || n.StartsWith("GV_");
        }

        // anyRenderer reports whether any renderer besides mod visuals exists, enabled or not.
        private Renderer Find(out bool anyRenderer)
        {
            anyRenderer = false;

            var named = art.Find(BodyName);
            var flagged = named != null ? named.GetComponent<SpriteRenderer>() : null;
            if (flagged != null && flagged.enabled && flagged.sprite != null
                && flagged.gameObject.activeInHierarchy && !IsModVisual(flagged))
            {
                anyRenderer = true;
                return flagged;
            }

            Renderer best = null;
            float bestArea = 0f;
            foreach (var sr in art.GetComponentsInChildren<SpriteRenderer>(false))
            {
                if (sr == null || IsModVisual(sr) || sr.sprite == null) continue;
                // Set before the enabled test, so a disabled sprite still signals a hidden body
                // rather than no body.
                anyRenderer = true;
                if (!sr.enabled) continue;
                var size = sr.sprite.bounds.size;
                var scale = sr.transform.lossyScale;
                // Abs undoes flipped axes: a 1×2 sprite at scale (-0.5, 1) gives area 1.
                float area = Mathf.Abs(size.x * scale.x * size.y * scale.y);
                if (best == null || area > bestArea)
                {
                    best = sr;
                    bestArea = area;
                }
            }
            // Plain renderers are tried only when no sprite renderer holds a sprite. If every such
            // sprite is disabled, this returns null with anyRenderer true.
            if (best != null || anyRenderer) return best;

            foreach (var r in art.GetComponentsInChildren<Renderer>(false))
            {
                if (r == null || IsModVisual(r)) continue;
                anyRenderer = true;
                if (!r.enabled) continue;
                var size = r.bounds.size;
                float area = size.x * size.y; // 3D bounds: no scale needed, and no sprite
                if (best == null || area > bestArea)
                {
                    best = r;
                    bestArea = area;
                }
            }
            return best;
        }

        // Behind puts sr on the body's layer below the others there; otherwise on the topmost
        // layer above the others there.
        internal static void SortWithBody(Player p, SpriteRenderer sr, bool behind = false)
        {
            if (p == null || sr == null) return;
            var art = p.transform.Find("Art") ?? p.transform;

            var body = BodyRenderer(p);
            bool hasTop = TopLayer(art, sr, out int top);
            int layer;
            // Behind with a body uses the body's layer. Otherwise the topmost layer is used, then
            // the body's layer; with neither, sr is left untouched.
            if (behind && body != null) layer = body.sortingLayerID;
            else if (hasTop) layer = top;
            else if (body != null) layer = body.sortingLayerID;
            else return;

            // Order range of the other renderers on the target layer.
            bool anyOnLayer = false;
            int low = 0, high = 0;
            // Inactive renderers count here, unlike in Find.
            foreach (var r in art.GetComponentsInChildren<Renderer>(true))
            {
                if (r == null || r == sr || IsModVisual(r) || r.sortingLayerID != layer) continue;
                // The first match seeds both bounds: orders 2, 5 and -1 give low -1 and high 5, so
                // behind sets -2 and in front sets 6.
                if (!anyOnLayer || r.sortingOrder < low) low = r.sortingOrder;
                if (!anyOnLayer || r.sortingOrder > high) high = r.sortingOrder;
                anyOnLayer = true;
            }

            sr.sortingLayerID = layer;
            if (anyOnLayer) sr.sortingOrder = behind ? low - 1 : high + 1;
        }

        private static bool TopLayer(Transform art, Renderer self, out int layer)
        {
            layer = 0;
            int order = int.MinValue;
            foreach (var r in art.GetComponentsInChildren<Renderer>(true))
            {
                if (r == null || r == self || IsModVisual(r)) continue;
                // Layers are ranked by their position in the sorting layer list, not by ID, and
                // ties keep the first renderer met.
                int value = SortingLayer.GetLayerValueFromID(r.sortingLayerID);
                if (value <= order) continue;
                order = value;
                layer = r.sortingLayerID;
            }
            return order != int.MinValue;
        }
    }
}
