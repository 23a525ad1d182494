// Stand-in for UnityEngine.GameObject and RequireComponent: components, activation, layers and tags, component lookup.
using System;
using System.Collections.Generic;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
    public Type m_Type0;
    public Type m_Type1;
    public Type m_Type2;

    /// <summary>
    /// Only the one-type constructor exists here, so m_Type1 and m_Type2 stay null, while Unity
    /// also has two- and three-type constructors.
    /// </summary>
    public RequireComponent(Type requiredComponent)
    {
        m_Type0 = requiredComponent;
    }
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    private Transform tr;
    private bool active = true;

    public GameObject(string name) : this(name, Type.EmptyTypes)
    {
    }

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        tr = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
        tr.go = this;
        this.components.Add(tr);
        EngineLoop.objects.Add(this);
        foreach (Type t in components)
            if (!typeof(Transform).IsAssignableFrom(t))
                AddComponent(t);
    }

    public Transform transform => tr;
    /// <summary>
    /// Any int is accepted here, whereas Unity rejects layers outside 0 to 31 with a logged error.
    /// </summary>
    public int layer { get; set; }
    public bool activeSelf => active;
    public bool activeInHierarchy => active && !destroyed && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (active == value || destroyed)
            return;
        bool was = activeInHierarchy;
        active = value;
        bool now = activeInHierarchy;
        if (was != now)
            Lifecycle.HierarchyActiveChanged(this, now);
    }

    // ---- components ----

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type componentType)
    {
        if (componentType == typeof(RectTransform))
        {
            UpgradeToRect();
            return tr;
        }
        if (typeof(Transform).IsAssignableFrom(componentType))
            return tr;
        foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            foreach (Type need in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                if (need != null && GetComponent(need) == null)
                    AddComponent(need);
        var c = (Component)Activator.CreateInstance(componentType, true);
        c.go = this;
        components.Add(c);
        if (c is MonoBehaviour mb)
        {
            EngineLoop.Register(mb);
            if (activeInHierarchy)
                Lifecycle.Wake(mb);
        }
        return c;
    }

    // Swaps the plain Transform for a RectTransform, keeping parent, sibling slot, children and pose.
    internal void UpgradeToRect()
    {
        if (tr is RectTransform)
            return;
        Transform old = tr;
        var rt = new RectTransform { go = this };
        rt.localPositionRaw = old.localPositionRaw;
        rt.localRotationRaw = old.localRotationRaw;
        rt.localScaleRaw = old.localScaleRaw;
        rt.parentTr = old.parentTr;
        if (old.parentTr != null)
            old.parentTr.children[old.parentTr.children.IndexOf(old)] = rt;
        rt.children.AddRange(old.children);
        foreach (Transform child in rt.children)
            child.parentTr = rt;
        old.children.Clear();
        old.parentTr = null;
        components[components.IndexOf(old)] = rt;
        old.destroyed = true;
        tr = rt;
    }

    public T GetComponent<T>()
    {
        foreach (Component c in components)
            if (c is T t)
                return t;
        return default;
    }

    public Component GetComponent(Type type)
    {
        foreach (Component c in components)
            if (type.IsInstanceOfType(c))
                return c;
        return null;
    }

    public T[] GetComponents<T>()
    {
        var list = new List<T>();
        foreach (Component c in components)
            if (c is T t)
                list.Add(t);
        return list.ToArray();
    }

    public void GetComponents<T>(List<T> results)
    {
        results.Clear();
        results.AddRange(GetComponents<T>());
    }

    public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

    public T GetComponentInChildren<T>(bool includeInactive)
    {
        Component c = FindInChildren(typeof(T), includeInactive);
        return c is T t ? t : default;
    }

    public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
        var list = new List<T>();
        foreach (Component c in Collect(typeof(T), true, includeInactive))
            list.Add((T)(object)c);
        return list.ToArray();
    }

    public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Collect(type, true, includeInactive).ToArray();

    public T GetComponentInParent<T>(bool includeInactive)
    {
        for (Transform t = tr; t != null; t = t.parent)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
                continue;
            T found = t.gameObject.GetComponent<T>();
            if (found != null)
                return found;
        }
        return default;
    }

    private Component FindInChildren(Type type, bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy)
            return null;
        Component own = GetComponent(type);
        if (own != null)
            return own;
        foreach (Transform child in tr.children)
        {
            Component found = child.gameObject.FindInChildren(type, includeInactive);
            if (found != null)
                return found;
        }
        return null;
    }

    private List<Component> Collect(Type type, bool recurse, bool includeInactive, List<Component> into = null)
    {
        into ??= new List<Component>();
        if (recurse && !includeInactive && !activeInHierarchy)
            return into;
        foreach (Component c in components)
            if (type.IsInstanceOfType(c))
                into.Add(c);
        if (recurse)
            foreach (Transform child in tr.children)
                child.gameObject.Collect(type, true, includeInactive, into);
        return into;
    }

    // ---- destruction ----

    internal override void DestroyNow()
    {
        if (destroyed)
            return;
        foreach (Transform child in tr.children.ToArray())
            child.gameObject.DestroyNow();
        foreach (Component c in components.ToArray())
            if (!(c is Transform))
                Lifecycle.Teardown(c);
        if (tr.parentTr != null)
            tr.parentTr.children.Remove(tr);
        tr.parentTr = null;
        tr.destroyed = true;
        components.Clear();
        destroyed = true;
        EngineLoop.objects.Remove(this);
    }

    internal void RemoveComponent(Component c)
    {
        components.Remove(c);
    }
}
