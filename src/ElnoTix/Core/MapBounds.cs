using UnityEngine;

namespace ElnoTix.Core
{
    // The extent of the current map: every collider of it together.
    internal static class MapBounds
    {
        internal static Bounds Current
        {
            get
            {
                var b = new Bounds(Vector3.zero, Vector3.zero);
                GameObject map = MapManager.instance != null && MapManager.instance.currentMap != null ? MapManager.instance.currentMap.Map.gameObject : null;
                if (map == null) return b;
                bool first = true;
                foreach (Collider2D c in map.GetComponentsInChildren<Collider2D>())
                {
                    if (first) b = c.bounds; else b.Encapsulate(c.bounds);
                    first = false;
                }
                return b;
            }
        }

        internal static float Top { get { return Current.max.y; } }

        // Inside the map, grown by margin (shrunk when it is negative).
        internal static bool Contains(Vector2 p, float margin)
        {
            Bounds b = Current;
            return p.x >= b.min.x - margin && p.x <= b.max.x + margin && p.y >= b.min.y - margin && p.y <= b.max.y + margin;
        }
    }
}
