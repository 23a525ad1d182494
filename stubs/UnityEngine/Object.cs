// Stand-in for UnityEngine.Object: identity, names, Unity-style null checks, destruction and lookup.
using System;
using System.Collections.Generic;

namespace UnityEngine;

[Flags]
public enum HideFlags
{
    None = 0,
    HideAndDontSave = 61
}

public class Object
{
    private static int nextId;
    private readonly int instanceId = ++nextId;
    private string objectName = "";
    internal bool destroyed;

    public virtual string name
    {
        get => objectName;
        set => objectName = value;
    }

    public HideFlags hideFlags { get; set; }

    public int GetInstanceID() => instanceId;

    public override string ToString() => name + " (" + GetType().FullName + ")";

    public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

    public override int GetHashCode() => instanceId;

    private static bool IsNull(Object o) => o is null || o.destroyed;

    public static bool operator ==(Object a, Object b)
    {
        if (IsNull(a) || IsNull(b))
            return IsNull(a) && IsNull(b);
        return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);

    public static implicit operator bool(Object o) => !IsNull(o);

    public static void Destroy(Object obj, float t = 0f)
    {
        if (IsNull(obj))
            return;
        EngineLoop.ScheduleDestroy(obj, t);
    }

    public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
    {
        if (!IsNull(obj))
            obj.DestroyNow();
    }

    /// <summary>
    /// Does nothing here, while Unity moves the object's root into a scene that is kept across
    /// scene loads.
    /// </summary>
    public static void DontDestroyOnLoad(Object target)
    {
    }

    internal virtual void DestroyNow()
    {
        destroyed = true;
    }

    public static T[] FindObjectsOfType<T>() where T : Object
    {
        var found = new List<T>();
        foreach (Object o in FindAll(typeof(T)))
            found.Add((T)o);
        return found.ToArray();
    }

    private static List<Object> FindAll(Type type)
    {
        var found = new List<Object>();
        foreach (GameObject go in EngineLoop.objects.ToArray())
        {
            if (go.destroyed || !go.activeInHierarchy)
                continue;
            if (type.IsInstanceOfType(go))
                found.Add(go);
            foreach (Component c in go.components)
                if (!c.destroyed && type.IsInstanceOfType(c))
                    found.Add(c);
        }
        return found;
    }
}
