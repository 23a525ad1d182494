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

    public Vector3 localEulerAngles
    {
        get => localRotationRaw.eulerAngles;
        set => localRotationRaw = Quaternion.Euler(value);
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

    public Vector3 lossyScale => parentTr == null ? localScaleRaw : Vector3.Scale(parentTr.lossyScale, localScaleRaw);

    public Vector3 right
    {
        get => rotation * Vector3.right;
        set => rotation = Quaternion.FromToRotation(Vector3.right, value);
    }

    public Vector3 up
    {
        get => rotation * Vector3.up;
        set => rotation = Quaternion.FromToRotation(Vector3.up, value);
    }

    public Vector3 forward
    {
        get => rotation * Vector3.forward;
        set => rotation = Quaternion.FromToRotation(Vector3.forward, value);
    }

    public Transform parent
    {
        get => parentTr;
        set => SetParent(value, true);
    }

    public Transform root => parentTr == null ? this : parentTr.root;
    public int childCount => children.Count;

    public void SetParent(Transform p) => SetParent(p, true);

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

    public void DetachChildren()
    {
        foreach (Transform c in children.ToArray())
            c.SetParent(null, true);
    }

    public bool IsChildOf(Transform p)
    {
        for (Transform t = this; t != null; t = t.parentTr)
            if (t == p)
                return true;
        return false;
    }

    public int GetSiblingIndex() => parentTr == null ? 0 : parentTr.children.IndexOf(this);

    public void SetSiblingIndex(int index)
    {
        if (parentTr == null)
            return;
        parentTr.children.Remove(this);
        parentTr.children.Insert(Mathf.Clamp(index, 0, parentTr.children.Count), this);
    }

    public void SetAsFirstSibling() => SetSiblingIndex(0);

    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

    public Vector3 TransformPoint(Vector3 p)
    {
        Vector3 v = localPositionRaw + localRotationRaw * Vector3.Scale(localScaleRaw, p);
        return parentTr == null ? v : parentTr.TransformPoint(v);
    }

    public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

    public Vector3 InverseTransformPoint(Vector3 p)
    {
        Vector3 inParent = parentTr == null ? p : parentTr.InverseTransformPoint(p);
        return Divide(Quaternion.Inverse(localRotationRaw) * (inParent - localPositionRaw), localScaleRaw);
    }

    public Vector3 TransformDirection(Vector3 d) => rotation * d;

    public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

    public void Translate(Vector3 translation, Space relativeTo = Space.Self)
    {
        position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
    }

    public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);

    public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
    {
        if (relativeTo == Space.Self)
            localRotation = localRotationRaw * Quaternion.Euler(eulers);
        else
            rotation = Quaternion.Euler(eulers) * rotation;
    }

    public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

    public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
    {
        if (relativeTo == Space.Self)
            localRotation = localRotationRaw * Quaternion.AngleAxis(angle, axis);
        else
            rotation = Quaternion.AngleAxis(angle, axis) * rotation;
    }

    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    private static Vector3 Divide(Vector3 a, Vector3 b)
        => new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
}

public sealed class RectTransform : Transform
{
    public enum Axis
    {
        Horizontal = 0,
        Vertical = 1
    }

    internal RectTransform()
    {
    }

    public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
    public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

    public Vector2 anchoredPosition
    {
        get => localPositionRaw;
        set => localPositionRaw = new Vector3(value.x, value.y, localPositionRaw.z);
    }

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

    public void SetSizeWithCurrentAnchors(Axis axis, float size)
    {
        Vector2 parentSize = parentTr is RectTransform p ? p.rect.size : Vector2.zero;
        Vector2 delta = sizeDelta;
        int i = (int)axis;
        delta[i] = size - parentSize[i] * (anchorMax[i] - anchorMin[i]);
        sizeDelta = delta;
    }
}
