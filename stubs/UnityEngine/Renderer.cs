// Stand-in for UnityEngine's renderers, materials, shaders and sorting layers: values only, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine;

public enum SpriteDrawMode
{
    Simple = 0,
    Sliced = 1,
    Tiled = 2
}

public enum SpriteMaskInteraction
{
    None = 0,
    VisibleInsideMask = 1,
    VisibleOutsideMask = 2
}

// The project's sorting layers. Values give the draw order; IDs deliberately run the other way.
public struct SortingLayer
{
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

    public static SortingLayer[] layers => (SortingLayer[])Table.Clone();

    public static int NameToID(string name)
    {
        foreach (SortingLayer l in Table)
            if (l.name == name)
                return l.id;
        return 0;
    }

    public static string IDToName(int id)
    {
        foreach (SortingLayer l in Table)
            if (l.id == id)
                return l.name;
        return "<unknown layer>";
    }

    public static int GetLayerValueFromID(int id)
    {
        foreach (SortingLayer l in Table)
            if (l.id == id)
                return l.value;
        return 0;
    }

    public static int GetLayerValueFromName(string name) => GetLayerValueFromID(NameToID(name));

    public static bool IsValid(int id) => IDToName(id) != "<unknown layer>";
}

public sealed class Shader : Object
{
    private static readonly Dictionary<string, Shader> Known = new Dictionary<string, Shader>();
    private static readonly Dictionary<string, int> PropertyIds = new Dictionary<string, int>();

    public static Shader Find(string name)
    {
        if (!Known.TryGetValue(name, out Shader s))
            Known[name] = s = new Shader { name = name };
        return s;
    }

    public static int PropertyToID(string name)
    {
        if (!PropertyIds.TryGetValue(name, out int id))
            PropertyIds[name] = id = PropertyIds.Count + 1;
        return id;
    }
}

public class Material : Object
{
    private readonly Dictionary<string, object> values = new Dictionary<string, object>();

    public Material(Shader shader)
    {
        this.shader = shader;
        name = shader != null ? shader.name : "";
    }

    public Material(Material source)
    {
        shader = source.shader;
        name = source.name;
        renderQueue = source.renderQueue;
        values = new Dictionary<string, object>(source.values);
    }

    public Shader shader { get; set; }
    public int renderQueue { get; set; } = 3000;

    public Color color
    {
        get => GetColor("_Color");
        set => SetColor("_Color", value);
    }

    public Texture mainTexture
    {
        get => GetTexture("_MainTex");
        set => SetTexture("_MainTex", value);
    }

    public bool HasProperty(string name) => values.ContainsKey(name);
    public void SetColor(string name, Color value) => values[name] = value;
    public Color GetColor(string name) => values.TryGetValue(name, out object v) && v is Color c ? c : Color.white;
    public void SetFloat(string name, float value) => values[name] = value;
    public float GetFloat(string name) => values.TryGetValue(name, out object v) && v is float f ? f : 0f;
    public void SetInt(string name, int value) => values[name] = (float)value;
    public int GetInt(string name) => (int)GetFloat(name);
    public void SetVector(string name, Vector4 value) => values[name] = value;
    public Vector4 GetVector(string name) => values.TryGetValue(name, out object v) && v is Vector4 f ? f : Vector4.zero;
    public void SetTexture(string name, Texture value) => values[name] = value;
    public Texture GetTexture(string name) => values.TryGetValue(name, out object v) ? v as Texture : null;
}

public class Renderer : Component
{
    private Material shared;
    private bool instanced;

    public bool enabled { get; set; } = true;
    public int sortingLayerID { get; set; }
    public int sortingOrder { get; set; }

    public string sortingLayerName
    {
        get => SortingLayer.IDToName(sortingLayerID);
        set => sortingLayerID = SortingLayer.NameToID(value);
    }

    public bool isVisible => enabled && gameObject.activeInHierarchy;

    public Material sharedMaterial
    {
        get => shared;
        set
        {
            shared = value;
            instanced = false;
        }
    }

    // Like Unity, reading material gives this renderer its own copy of the shared material.
    public Material material
    {
        get
        {
            if (!instanced)
            {
                shared = shared != null ? new Material(shared) : new Material(Shader.Find("Sprites/Default"));
                instanced = true;
            }
            return shared;
        }
        set
        {
            shared = value;
            instanced = true;
        }
    }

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
    public SpriteMaskInteraction maskInteraction { get; set; }

    public Vector2 size
    {
        get => drawSize;
        set => drawSize = value;
    }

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

    internal int Count
    {
        get => points.Length;
        set => System.Array.Resize(ref points, System.Math.Max(0, value));
    }

    internal void Set(Vector3[] values)
    {
        points = (Vector3[])values.Clone();
    }

    internal int CopyTo(Vector3[] into)
    {
        int n = System.Math.Min(into.Length, points.Length);
        System.Array.Copy(points, into, n);
        return n;
    }
}

public sealed class LineRenderer : Renderer
{
    private readonly PointList line = new PointList();

    public int positionCount
    {
        get => line.Count;
        set => line.Count = value;
    }

    public float startWidth { get; set; } = 1f;
    public float endWidth { get; set; } = 1f;
    public float widthMultiplier { get; set; } = 1f;
    public Color startColor { get; set; } = Color.white;
    public Color endColor { get; set; } = Color.white;
    public bool useWorldSpace { get; set; } = true;
    public bool loop { get; set; }
    public int numCapVertices { get; set; }
    public int numCornerVertices { get; set; }

    public void SetPosition(int index, Vector3 position) => line.points[index] = position;
    public Vector3 GetPosition(int index) => line.points[index];
    public void SetPositions(Vector3[] positions) => line.Set(positions);
    public int GetPositions(Vector3[] positions) => line.CopyTo(positions);

    public override Bounds bounds
    {
        get
        {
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
    private readonly PointList trail = new PointList();

    public int positionCount => trail.Count;
    public float time { get; set; } = 5f;
    public float startWidth { get; set; } = 1f;
    public float endWidth { get; set; } = 1f;
    public float widthMultiplier { get; set; } = 1f;
    public Color startColor { get; set; } = Color.white;
    public Color endColor { get; set; } = Color.white;
    public bool emitting { get; set; } = true;
    public bool autodestruct { get; set; }
    public float minVertexDistance { get; set; } = 0.1f;
    public int numCapVertices { get; set; }
    public int numCornerVertices { get; set; }

    public void Clear() => trail.Count = 0;
    public void AddPosition(Vector3 position)
    {
        trail.Count++;
        trail.points[trail.Count - 1] = position;
    }

    public void SetPosition(int index, Vector3 position) => trail.points[index] = position;
    public Vector3 GetPosition(int index) => trail.points[index];
    public void SetPositions(Vector3[] positions) => trail.Set(positions);
    public int GetPositions(Vector3[] positions) => trail.CopyTo(positions);
}
