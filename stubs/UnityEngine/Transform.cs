// Stand-in for UnityEngine.Transform and RectTransform: the parent/child tree and composed position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public enum Space
{
    World = 0,
    Self = 1
}

public class Transform : Component, IEnumerable
{
    internal Vector3 localPositionRaw;
    internal Quaternion localRotationRaw = Quaternion.identity;
    internal Vector3 localScaleRaw = Vector3.one;
    internal Transform parentTr;
    internal readonly List<Transform> children = new List<Transform>();

    internal Transform()
    {
    }

    public Vector3 localPosition
    {
        get => localPositionRaw;
        set => localPositionRaw = value;
    }

    public Quaternion localRotation
    {
        get => localRotationRaw;
        set => localRotationRaw = value.normalized;
    }

    public Vector3 localScale
    {
        get => localScaleRaw;
        set => localScaleRaw = value;
    }

    public Vector3 position
    {
        get => parentTr == null ? localPositionRaw : parentTr.TransformPoint(localPositionRaw);
        set => localPositionRaw = parentTr == null ? value : parentTr.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => parentTr == null ? localRotationRaw : parentTr.rotation * localRotationRaw;
        set => localRotationRaw = (parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value).normalized;
    }

    public Vector3 eulerAngles
    {
        get => rotation.eulerAngles;
        set => rotation = Quaternion.Euler(value);
    }

    /// <summary>
    /// Multiplies scales component by component and ignores rotation; Unity derives lossyScale from
    /// the world matrix, so under a rotated, non-uniformly scaled parent the two can differ.
    /// </summary>
    public Vector3 lossyScale => parentTr == null ? localScaleRaw : Vector3.Scale(parentTr.lossyScale, localScaleRaw);

    public Transform parent
    {
        get => parentTr;
        set => SetParent(value, true);
    }

    public int childCount => children.Count;

    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (p == parentTr)
            return;
        bool wasActive = go.activeInHierarchy;
        Vector3 wp = position;
        Quaternion wr = rotation;
        Vector3 ws = lossyScale;
        parentTr?.children.Remove(this);
        parentTr = p;
        p?.children.Add(this);
        if (worldPositionStays)
        {
            position = wp;
            rotation = wr;
            localScaleRaw = p == null ? ws : Divide(ws, p.lossyScale);
        }
        bool nowActive = go.activeInHierarchy;
        if (wasActive != nowActive)
            Lifecycle.HierarchyActiveChanged(go, nowActive);
    }

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
    {
        this.position = position;
        this.rotation = rotation;
    }

    public Transform GetChild(int index) => children[index];

    public Transform Find(string n)
    {
        Transform at = this;
        foreach (string part in n.Split('/'))
        {
            Transform next = null;
            foreach (Transform c in at.children)
            {
                if (c.go.name == part)
                {
                    next = c;
                    break;
                }
            }
            if (next == null)
                return null;
            at = next;
        }
        return at;
    }

    public bool IsChildOf(Transform p)
    {
        for (Transform t = this; t != null; t = t.parentTr)
            if (t == p)
                return true;
        return false;
    }

    public Vector3 TransformPoint(Vector3 p)
    {
        Vector3 v = localPositionRaw + localRotationRaw * Vector3.Scale(localScaleRaw, p);
        return parentTr == null ? v : parentTr.TransformPoint(v);
    }

    public Vector3 InverseTransformPoint(Vector3 p)
    {
        Vector3 inParent = parentTr == null ? p : parentTr.InverseTransformPoint(p);
        return Divide(Quaternion.Inverse(localRotationRaw) * (inParent - localPositionRaw), localScaleRaw);
    }

    public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
    {
        if (relativeTo == Space.Self)
            localRotation = localRotationRaw * Quaternion.Euler(eulers);
        else
            rotation = Quaternion.Euler(eulers) * rotation;
    }

    public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    private static Vector3 Divide(Vector3 a, Vector3 b)
        => new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
}

public sealed class RectTransform : Transform
{
    internal RectTransform()
    {
    }

    public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
    public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

    // Size is sizeDelta plus the parent's size times the anchor spread, as in Unity.
    public Rect rect
    {
        get
        {
            Vector2 size = sizeDelta;
            if (parentTr is RectTransform p)
                size += Vector2.Scale(anchorMax - anchorMin, p.rect.size);
            return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
        }
    }
}
