// Stand-in for UnityEngine.Rect and Bounds: axis-aligned 2D rectangles and 3D boxes.
using System;
using System.Globalization;

namespace UnityEngine;

public struct Rect : IEquatable<Rect>
{
    public float x;
    public float y;
    public float width;
    public float height;

    public Rect(float x, float y, float width, float height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }

    public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

    public Vector2 size
    {
        get => new Vector2(width, height);
        set
        {
            width = value.x;
            height = value.y;
        }
    }

    public Vector2 center
    {
        get => new Vector2(x + width / 2f, y + height / 2f);
        set
        {
            x = value.x - width / 2f;
            y = value.y - height / 2f;
        }
    }

    public static bool operator ==(Rect a, Rect b) => a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
    public static bool operator !=(Rect a, Rect b) => !(a == b);

    public bool Equals(Rect other) => this == other;
    public override bool Equals(object other) => other is Rect r && this == r;
    public override int GetHashCode() => x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);

    public override string ToString()
        => "(x:" + x.ToString("F2", CultureInfo.InvariantCulture) + ", y:" + y.ToString("F2", CultureInfo.InvariantCulture)
           + ", width:" + width.ToString("F2", CultureInfo.InvariantCulture) + ", height:" + height.ToString("F2", CultureInfo.InvariantCulture) + ")";
}

public struct Bounds : IEquatable<Bounds>
{
    private Vector3 c;
    private Vector3 e;

    public Bounds(Vector3 center, Vector3 size)
    {
        c = center;
        e = size * 0.5f;
    }

    public Vector3 center
    {
        get => c;
        set => c = value;
    }

    public Vector3 size
    {
        get => e * 2f;
        set => e = value * 0.5f;
    }

    public Vector3 min
    {
        get => c - e;
        set => SetMinMax(value, max);
    }

    public Vector3 max
    {
        get => c + e;
        set => SetMinMax(min, value);
    }

    public void SetMinMax(Vector3 min, Vector3 max)
    {
        e = (max - min) * 0.5f;
        c = min + e;
    }

    public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));

    public void Encapsulate(Bounds bounds)
    {
        Encapsulate(bounds.min);
        Encapsulate(bounds.max);
    }

    public bool Equals(Bounds other) => c.Equals(other.c) && e.Equals(other.e);
    public override bool Equals(object other) => other is Bounds b && Equals(b);
    public override int GetHashCode() => c.GetHashCode() ^ (e.GetHashCode() << 2);
    public override string ToString() => "Center: " + c + ", Extents: " + e;
}
