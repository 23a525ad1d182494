/*
 * Provides carved-tile graphics without a compile-time reference to the SpriteMask module. Square
 * builds a white 4x4 sprite on first use and caches it. MasksAvailable looks up the SpriteMask
 * type and its properties once, through reflection. GetMask, GetMasksInChildren and CloneMask
 * check it first and return null or an empty array when the type is missing, while MaskSprite only
 * tests pSprite. CloneMask adds a mask to the target and copies the source's settings through the
 * cached properties. It can also move a mask with no custom range onto the MapParticle sorting
 * layer.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace ElnoTix.Terrain
{
    // Helpers for carved tiles: a plain square sprite that defines mask regions,
    // and SpriteMasks copied from one object to another.
    internal static class CarveGfx
    {
        // 4x4 flat white square, for sprites that only exist to define a mask region.
        private static Sprite square;

        /// <summary>
        /// Built lazily on first get. Unity's overloaded == treats a destroyed sprite as null, so a
        /// destroyed sprite is rebuilt on the next read.
        /// </summary>
        internal static Sprite Square
        {
            get {
                if (square == null)
                {
                    var px = new Color32[4 * 4];
                    for (int i = 0; i < px.Length; i++) px[i] = new Color32(255, 255, 255, 255);
                    var tex = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "lel-carve-square" };
                    tex.wrapMode = TextureWrapMode.Clamp;
                    tex.filterMode = FilterMode.Bilinear;
                    tex.hideFlags = HideFlags.HideAndDontSave;
                    tex.SetPixels32(px);
                    // No mipmaps are updated. The true argument makes the texture non-readable and
                    // frees its CPU-side copy, so its pixels cannot be read or set afterwards.
                    tex.Apply(false, true);
                    // Four pixels at four pixels per unit gives a 1x1 world-unit sprite with a
                    // centred pivot.
                    square = Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 4f, 0, SpriteMeshType.FullRect);
                    square.name = "lel-carve-square";
                    // HideAndDontSave keeps the sprite out of the hierarchy and out of saves, and
                    // stops unused-asset unloading from freeing it.
                    square.hideFlags = HideFlags.HideAndDontSave;
                }
                return square;
            }
        }

        // ---- SpriteMask, resolved by reflection (no reference to the SpriteMask module) ----

        private static Type maskType;
        /// <summary>
        /// Set before the lookup, so the lookup and its warning happen only once; a failed lookup
        /// is never retried.
        /// </summary>
        private static bool looked;
        private static PropertyInfo pSprite, pCutoff, pCustom, pFrontLayer, pFrontOrder, pBackLayer, pBackOrder, pSortPoint;

        internal static bool MasksAvailable
        {
            get {
                if (!looked)
                {
                    looked = true;
                    try
                    {
                        // Tries the assembly-qualified name first without throwing, then falls
                        // back to scanning every loaded assembly.
                        maskType = Type.GetType("UnityEngine.SpriteMask, UnityEngine.SpriteMaskModule", false);
                        if (maskType == null)
                        {
                            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                            {
                                var t = asm.GetType("UnityEngine.SpriteMask", false);
                                if (t != null) { maskType = t; break; }
                            }
                        }
                        if (maskType != null)
                        {
                            pSprite     = maskType.GetProperty("sprite");
                            pCutoff     = maskType.GetProperty("alphaCutoff");
                            pCustom     = maskType.GetProperty("isCustomRangeActive");
                            pFrontLayer = maskType.GetProperty("frontSortingLayerID");
                            pFrontOrder = maskType.GetProperty("frontSortingOrder");
                            pBackLayer  = maskType.GetProperty("backSortingLayerID");
                            pBackOrder  = maskType.GetProperty("backSortingOrder");
                            pSortPoint  = maskType.GetProperty("spriteSortPoint");
                            // Without a sprite property the type counts as missing. The other
                            // properties may stay null, and Copy and Set skip null ones.
                            if (pSprite == null) maskType = null;
                        }
                    }
                    catch (Exception e)
                    {
                        maskType = null;
                        Debug.LogWarning("[lel-carve] SpriteMask lookup failed: " + e.Message);
                    }
                    if (maskType == null)
                        Debug.LogWarning("[lel-carve] UnityEngine.SpriteMask not found; carved tiles get no mask (ground fill may look flat).");
                }
                return maskType != null;
            }
        }

        internal static Component GetMask(GameObject go)
        {
            if (!MasksAvailable) return null;
            // Returns the first mask on the object itself, or null.
            return go.GetComponent(maskType);
        }

        internal static Component[] GetMasksInChildren(GameObject go)
        {
            if (!MasksAvailable) return new Component[0];
            return go.GetComponentsInChildren(maskType, true);
        }

        internal static Sprite MaskSprite(Component mask)
        {
            // Does not run the lookup, so before MasksAvailable has been read, pSprite is null and
            // this returns null.
            if (mask == null || pSprite == null) return null;
            return pSprite.GetValue(mask, null) as Sprite;
        }

        // Copy a SpriteMask to another object with a new sprite. With mapRange, a mask
        // that has no custom range gets one on the MapParticle sorting layer.
        internal static Component CloneMask(Component src, GameObject dst, Sprite sprite, bool mapRange)
        {
            if (!MasksAvailable || src == null) return null;
            var m = dst.AddComponent(maskType);
            Set(pSprite, m, sprite);
            Copy(pCutoff, src, m);
            Copy(pCustom, src, m);
            Copy(pFrontLayer, src, m); Copy(pFrontOrder, src, m);
            Copy(pBackLayer, src, m);  Copy(pBackOrder, src, m);
            Copy(pSortPoint, src, m);
            // When both casts succeed, the renderer sorting layer and order are copied as well.
            var r = src as Renderer; var mr = m as Renderer;
            if (r != null && mr != null)
            {
                mr.sortingLayerID = r.sortingLayerID;
                mr.sortingOrder   = r.sortingOrder;
            }
            if (mapRange)
            {
                // Read on the new mask after copying, so it reflects the source's custom-range
                // setting. A null or non-bool result leaves the range alone.
                var custom = pCustom != null ? pCustom.GetValue(m, null) : null;
                if (custom is bool && !(bool)custom)
                {
                    // Only a false custom range is replaced. The front bound becomes MapParticle
                    // order 1 and the back bound MapParticle order 0.
                    int layer = SortingLayer.NameToID("MapParticle");
                    Set(pCustom, m, true);
                    Set(pFrontLayer, m, layer); Set(pFrontOrder, m, 1);
                    Set(pBackLayer, m, layer);  Set(pBackOrder, m, 0);
                }
            }
            return m;
        }

        private static void Copy(PropertyInfo p, object from, object to)
        {
            if (p == null || !p.CanRead || !p.CanWrite) return;
            // Per-property failures are swallowed, so one bad property does not stop the rest of
            // the clone.
            try { p.SetValue(to, p.GetValue(from, null), null); } catch { }
        }

        private static void Set(PropertyInfo p, object target, object value)
        {
            // Unlike Copy, Set lets exceptions from the setter reach the caller.
            if (p != null && p.CanWrite) p.SetValue(target, value, null);
        }
    }
}
