// Stand-in for UnityEngine.MonoBehaviour: script messages found by reflection and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public class MonoBehaviour : Behaviour
{
    internal bool awoken;
    internal bool started;
    internal bool live;

    public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);

    public void StopCoroutine(Coroutine routine)
    {
        if (routine != null && routine.owner == this)
            routine.Stop();
    }

    public void StopAllCoroutines() => EngineLoop.StopCoroutines(this);
}

// The Unity messages of one script type, looked up once (private and inherited methods included).
internal sealed class Messages
{
    private static readonly Dictionary<Type, Messages> Cache = new Dictionary<Type, Messages>();

    public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;

    public static Messages For(Type type)
    {
        if (Cache.TryGetValue(type, out Messages m))
            return m;
        m = new Messages
        {
            Awake = Find(type, "Awake"),
            OnEnable = Find(type, "OnEnable"),
            Start = Find(type, "Start"),
            FixedUpdate = Find(type, "FixedUpdate"),
            Update = Find(type, "Update"),
            LateUpdate = Find(type, "LateUpdate"),
            OnDisable = Find(type, "OnDisable"),
            OnDestroy = Find(type, "OnDestroy")
        };
        Cache[type] = m;
        return m;
    }

    private static MethodInfo Find(Type type, string name)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            MethodInfo m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
            if (m != null && !m.IsAbstract)
                return m;
        }
        return null;
    }
}

// Drives the message order: Awake/OnEnable on activation, OnDisable/OnDestroy on teardown.
internal static class Lifecycle
{
    internal static object Call(MonoBehaviour mb, MethodInfo method)
    {
        if (method == null)
            return null;
        try
        {
            return method.Invoke(mb, null);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException ?? e, mb);
        }
        catch (Exception e)
        {
            Debug.LogException(e, mb);
        }
        return null;
    }

    internal static void Wake(MonoBehaviour mb)
    {
        Messages m = Messages.For(mb.GetType());
        if (!mb.awoken)
        {
            mb.awoken = true;
            Call(mb, m.Awake);
        }
        if (!mb.live && mb.isActiveAndEnabled)
        {
            mb.live = true;
            Call(mb, m.OnEnable);
        }
    }

    internal static void Sleep(MonoBehaviour mb)
    {
        if (!mb.live)
            return;
        mb.live = false;
        Call(mb, Messages.For(mb.GetType()).OnDisable);
    }

    internal static void Begin(MonoBehaviour mb)
    {
        mb.started = true;
        if (Call(mb, Messages.For(mb.GetType()).Start) is IEnumerator routine)
            mb.StartCoroutine(routine);
    }

    internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
    {
        foreach (Component c in go.components.ToArray())
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed)
                continue;
            if (nowActive)
            {
                Wake(mb);
            }
            else
            {
                Sleep(mb);
                EngineLoop.StopCoroutines(mb);
            }
        }
        foreach (Transform child in go.transform.children.ToArray())
            if (child.gameObject.activeSelf)
                HierarchyActiveChanged(child.gameObject, nowActive);
    }

    internal static void EnabledChanged(MonoBehaviour mb, bool value)
    {
        if (mb.go == null || !mb.go.activeInHierarchy || mb.destroyed)
            return;
        if (value)
            Wake(mb);
        else
            Sleep(mb);
    }

    internal static void Teardown(Component c)
    {
        if (c.destroyed)
            return;
        if (c is MonoBehaviour mb)
        {
            Sleep(mb);
            EngineLoop.StopCoroutines(mb);
            if (mb.awoken)
            {
                mb.awoken = false;
                Call(mb, Messages.For(mb.GetType()).OnDestroy);
            }
        }
        c.go?.RemoveComponent(c);
        c.destroyed = true;
    }
}
