// Stand-in for UnityEngine.Component and Behaviour: the owning GameObject, lookup forwarding, enabled state.
using System;

namespace UnityEngine;

public class Component : Object
{
    internal GameObject go;

    public GameObject gameObject => go;
    public Transform transform => go?.transform;

    public override string name
    {
        get => go?.name;
        set
        {
            if (go != null)
                go.name = value;
        }
    }

    public T GetComponent<T>() => go.GetComponent<T>();
    public T[] GetComponents<T>() => go.GetComponents<T>();
    public void GetComponents<T>(System.Collections.Generic.List<T> results) => go.GetComponents(results);
    public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
    public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => go.GetComponentInParent<T>(false);

    internal override void DestroyNow()
    {
        if (destroyed)
            return;
        if (this is Transform)
        {
            Debug.LogError("Destroying the transform component is not allowed.");
            return;
        }
        Lifecycle.Teardown(this);
    }
}

public class Behaviour : Component
{
    internal bool isEnabled = true;

    public bool enabled
    {
        get => isEnabled;
        set
        {
            if (isEnabled == value)
                return;
            isEnabled = value;
            if (this is MonoBehaviour mb)
                Lifecycle.EnabledChanged(mb, value);
        }
    }

    public bool isActiveAndEnabled => isEnabled && !destroyed && go != null && go.activeInHierarchy;
}
