// Stand-in for UnityEngine's renderers and sorting layers: values only, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine;

public enum SpriteDrawMode
{
    Simple = 0
}

// The project's sorting layers. Values give the draw order; IDs deliberately run the other way.
public struct SortingLayer
{
    /// <summary>
    /// A fixed table; Unity reads sorting layers from the project settings.
    /// </summary>
    private static readonly SortingLayer[] Table =
    {
        new SortingLayer("Default", 0, 0),
        new SortingLayer("Background", 505, 1),
        new SortingLayer("MapParticle", 404, 2),
        new SortingLayer("Player", 303, 3),
        new SortingLayer("Front", 202, 4),
        new SortingLayer("UI", 101, 5)
    };

    private SortingLayer(string name, int id, int value)
    {
        this.name = name;
        this.id = id;
        this.value = value;
    }

    public string name { get; }
    public int id { get; }
    public int value { get; }

    public static int NameToID(string name)
    {
        foreach (SortingLayer l in Table)
            if (l.name == name)
                return l.id;
        return 0;
    }

    public static int GetLayerValueFromID(int id)
    {
        foreach (SortingLayer l in Table)
            if (l.id == id)
                return l.value;
        return 0;
    }
}

public class Renderer : Component
{
    public bool enabled { get; set; } = true;
    public int sortingLayerID { get; set; }
    public int sortingOrder { get; set; }

    public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

    internal Bounds WorldBounds(Vector3 localMin, Vector3 localMax)
    {
        var b = new Bounds(transform.TransformPoint(localMin), Vector3.zero);
        b.Encapsulate(transform.TransformPoint(new Vector3(localMax.x, localMin.y, localMin.z)));
        b.Encapsulate(transform.TransformPoint(new Vector3(localMin.x, localMax.y, localMin.z)));
        b.Encapsulate(transform.TransformPoint(localMax));
        return b;
    }
}

public class SpriteRenderer : Renderer
{
    private Sprite current;
    private Vector2 drawSize;

    public Sprite sprite
    {
        get => current;
        set
        {
            current = value;
            if (value != null)
                drawSize = value.bounds.size;
        }
    }

    public Color color { get; set; } = Color.white;
    public bool flipX { get; set; }
    public bool flipY { get; set; }
    public SpriteDrawMode drawMode { get; set; }

    public override Bounds bounds
    {
        get
        {
            if (current == null)
                return base.bounds;
            Bounds local = current.bounds;
            if (drawMode != SpriteDrawMode.Simple)
                local.size = new Vector3(drawSize.x, drawSize.y, 0f);
            Vector3 c = local.center;
            if (flipX)
                c.x = -c.x;
            if (flipY)
                c.y = -c.y;
            local.center = c;
            return WorldBounds(local.min, local.max);
        }
    }
}

// Point list shared by the line and trail renderers.
internal sealed class PointList
{
    internal Vector3[] points = new Vector3[0];
}

public sealed class LineRenderer : Renderer
{
    private readonly PointList line = new PointList();

    public Color startColor { get; set; } = Color.white;
    public Color endColor { get; set; } = Color.white;
    public bool useWorldSpace { get; set; } = true;

    public override Bounds bounds
    {
        get
        {
            // No member here ever sets the points, so this branch always falls back to the
            // renderer's position; Unity's LineRenderer takes its points through SetPosition and
            // SetPositions.
            if (line.points.Length == 0)
                return base.bounds;
            var b = new Bounds(World(line.points[0]), Vector3.zero);
            foreach (Vector3 p in line.points)
                b.Encapsulate(World(p));
            return b;
        }
    }

    private Vector3 World(Vector3 p) => useWorldSpace ? p : transform.TransformPoint(p);
}

public sealed class TrailRenderer : Renderer
{
    public Color startColor { get; set; } = Color.white;
    public Color endColor { get; set; } = Color.white;
}
