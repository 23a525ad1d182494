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

    public string tag
    {
        get => go.tag;
        set => go.tag = value;
    }

    public bool CompareTag(string tag) => go.tag == tag;

    public T GetComponent<T>() => go.GetComponent<T>();
    public Component GetComponent(Type type) => go.GetComponent(type);
    public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
    public T[] GetComponents<T>() => go.GetComponents<T>();
    public Component[] GetComponents(Type type) => go.GetComponents(type);
    public void GetComponents<T>(System.Collections.Generic.List<T> results) => go.GetComponents(results);
    public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
    public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
    public Component GetComponentInChildren(Type type, bool includeInactive = false) => go.GetComponentInChildren(type, includeInactive);
    public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
    public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => go.GetComponentsInChildren(type, includeInactive);
    public T GetComponentInParent<T>() => go.GetComponentInParent<T>(false);
    public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
    public Component GetComponentInParent(Type type, bool includeInactive = false) => go.GetComponentInParent(type, includeInactive);
    public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);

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
