// Stand-in for UnityEngine's 2D physics: colliders, rigidbody holders, layer masks, ray casts and overlaps on live objects.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public enum ForceMode2D
{
    Force = 0,
    Impulse = 1
}

// Layer table (fixed): 0 Default, 1 TransparentFX, 2 Ignore Raycast, 4 Water, 5 UI, 8 Player, 9 Projectile,
// 10 IgnorePlayer, 11 IgnoreMap, 12 BackgroundObject, 13 Map. Unknown names give -1, as in Unity.
public struct LayerMask
{
    private static readonly string[] Names = new string[32];

    static LayerMask()
    {
        Names[0] = "Default";
        Names[1] = "TransparentFX";
        Names[2] = "Ignore Raycast";
        Names[4] = "Water";
        Names[5] = "UI";
        Names[8] = "Player";
        Names[9] = "Projectile";
        Names[10] = "IgnorePlayer";
        Names[11] = "IgnoreMap";
        Names[12] = "BackgroundObject";
        Names[13] = "Map";
    }

    private int mask;

    public static implicit operator int(LayerMask m) => m.mask;
    public static implicit operator LayerMask(int i) => new LayerMask { mask = i };

    public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);

    public static int GetMask(params string[] layerNames)
    {
        int m = 0;
        foreach (string n in layerNames)
        {
            int layer = NameToLayer(n);
            if (layer >= 0)
                m |= 1 << layer;
        }
        return m;
    }
}

public class Collider2D : Behaviour
{
    public Vector2 offset { get; set; }
    public bool isTrigger { get; set; }

    public Bounds bounds
    {
        get
        {
            Shape(out Vector2 c, out Vector2 half, out _);
            return new Bounds(c, new Vector3(half.x * 2f, half.y * 2f, 0f));
        }
    }

    // World shape: centre, half extents (radius in x for circles), and whether it is a circle.
    internal virtual void Shape(out Vector2 center, out Vector2 half, out bool round)
    {
        center = WorldCenter();
        half = Vector2.zero;
        round = false;
    }

    internal Vector2 WorldCenter() => (Vector2)transform.position + Vector2.Scale(offset, transform.lossyScale);

    internal bool OverlapsCircle(Vector2 p, float r)
    {
        Shape(out Vector2 c, out Vector2 half, out bool round);
        if (round)
            return (p - c).sqrMagnitude <= (half.x + r) * (half.x + r);
        float dx = Math.Max(Math.Abs(p.x - c.x) - half.x, 0f);
        float dy = Math.Max(Math.Abs(p.y - c.y) - half.y, 0f);
        return dx * dx + dy * dy <= r * r;
    }

    // Ray (unit dir) against the shape grown by inflate. t is 0 when the origin is inside.
    internal bool Cast(Vector2 o, Vector2 d, float inflate, out float t, out Vector2 normal)
    {
        Shape(out Vector2 c, out Vector2 half, out bool round);
        t = 0f;
        normal = -d;
        if (round)
        {
            float r = half.x + inflate;
            Vector2 m = o - c;
            float b = Vector2.Dot(m, d);
            float cc = Vector2.Dot(m, m) - r * r;
            if (cc <= 0f)
                return true;
            if (b > 0f)
                return false;
            float disc = b * b - cc;
            if (disc < 0f)
                return false;
            t = -b - (float)Math.Sqrt(disc);
            normal = (o + d * t - c).normalized;
            return true;
        }
        Vector2 h = half + new Vector2(inflate, inflate);
        float tNear = float.NegativeInfinity;
        float tFar = float.PositiveInfinity;
        int axis = -1;
        for (int i = 0; i < 2; i++)
        {
            float lo = c[i] - h[i];
            float hi = c[i] + h[i];
            if (Math.Abs(d[i]) < 1e-9f)
            {
                if (o[i] < lo || o[i] > hi)
                    return false;
                continue;
            }
            float t1 = (lo - o[i]) / d[i];
            float t2 = (hi - o[i]) / d[i];
            if (t1 > t2)
                (t1, t2) = (t2, t1);
            if (t1 > tNear)
            {
                tNear = t1;
                axis = i;
            }
            tFar = Math.Min(tFar, t2);
        }
        if (tNear > tFar || tFar < 0f)
            return false;
        if (tNear <= 0f || axis < 0)
            return true;
        t = tNear;
        normal = Vector2.zero;
        normal[axis] = d[axis] > 0f ? -1f : 1f;
        return true;
    }
}

public class BoxCollider2D : Collider2D
{
    public Vector2 size { get; set; } = Vector2.one;
    public float edgeRadius { get; set; }

    internal override void Shape(out Vector2 center, out Vector2 half, out bool round)
    {
        center = WorldCenter();
        Vector2 s = Vector2.Scale(size, transform.lossyScale);
        half = new Vector2(Math.Abs(s.x) * 0.5f + edgeRadius, Math.Abs(s.y) * 0.5f + edgeRadius);
        round = false;
    }
}

public class CircleCollider2D : Collider2D
{
    public float radius { get; set; } = 0.5f;

    internal override void Shape(out Vector2 center, out Vector2 half, out bool round)
    {
        center = WorldCenter();
        Vector3 s = transform.lossyScale;
        float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
        half = new Vector2(r, r);
        round = true;
    }
}

public sealed class Rigidbody2D : Component
{
    /// <summary>
    /// The velocity is only stored here and nothing moves the body by it, whereas Unity's physics
    /// step advances the body by its velocity.
    /// </summary>
    public Vector2 velocity { get; set; }

    public Vector2 position
    {
        get => transform.position;
        set => transform.position = new Vector3(value.x, value.y, transform.position.z);
    }
}

public struct RaycastHit2D
{
    public Vector2 point { get; set; }
    public Vector2 normal { get; set; }
    public Vector2 centroid { get; set; }
    public float distance { get; set; }
    public float fraction { get; set; }
    public Collider2D collider { get; set; }
    public Transform transform => collider != null ? collider.transform : null;

    public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
}

// Queries see enabled colliders on active objects whose layer is in the mask; triggers only when
// queriesHitTriggers is set (false here, unlike Unity's default).
public static class Physics2D
{
    public const int IgnoreRaycastLayer = 4;
    public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

    public static bool queriesStartInColliders { get; set; } = true;
    public static bool queriesHitTriggers { get; set; }

    private static List<Collider2D> Candidates(int layerMask)
    {
        var list = new List<Collider2D>();
        foreach (GameObject go in EngineLoop.objects)
        {
            if ((layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy)
                continue;
            foreach (Component c in go.components)
                if (c is Collider2D col && col.enabled && !col.destroyed && (!col.isTrigger || queriesHitTriggers))
                    list.Add(col);
        }
        return list;
    }

    private static List<RaycastHit2D> Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
    {
        var hits = new List<RaycastHit2D>();
        if (direction.sqrMagnitude < 1e-12f)
            return hits;
        Vector2 d = direction.normalized;
        foreach (Collider2D col in Candidates(layerMask))
        {
            if (!col.Cast(origin, d, radius, out float t, out Vector2 normal) || t > distance)
                continue;
            if (t == 0f && !queriesStartInColliders)
                continue;
            Vector2 centre = origin + d * t;
            hits.Add(new RaycastHit2D
            {
                point = t == 0f ? origin : centre - normal * radius,
                normal = normal,
                centroid = centre,
                distance = t,
                fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : t / distance,
                collider = col
            });
        }
        hits.Sort((a, b) => a.distance.CompareTo(b.distance));
        return hits;
    }

    private static RaycastHit2D First(List<RaycastHit2D> hits) => hits.Count > 0 ? hits[0] : default;

    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        => First(Cast(origin, 0f, direction, distance, layerMask));

    public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        => Cast(origin, 0f, direction, distance, layerMask).ToArray();

    public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        => Cast(origin, radius, direction, distance, layerMask).ToArray();

    public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        => Candidates(layerMask).FindAll(c => c.OverlapsCircle(point, radius)).ToArray();

    public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        => Candidates(layerMask).Find(c => c.OverlapsCircle(point, radius));
}
