// Stand-in for UnityEngine's Camera, Canvas and CanvasGroup: plain values, screen space equals world space.
namespace UnityEngine;

public enum RenderMode
{
    ScreenSpaceOverlay = 0,
    ScreenSpaceCamera = 1,
    WorldSpace = 2
}

public sealed class Camera : Behaviour
{
    public static Camera main
    {
        get
        {
            foreach (Camera c in FindObjectsOfType<Camera>())
                if (c.enabled && c.CompareTag("MainCamera"))
                    return c;
            return null;
        }
    }

    public bool orthographic { get; set; } = true;
    public float orthographicSize { get; set; } = 5f;
    public float fieldOfView { get; set; } = 60f;
    public float aspect { get; set; } = 16f / 9f;
    public Color backgroundColor { get; set; } = Color.black;
    public int cullingMask { get; set; } = -1;

    public Vector3 WorldToScreenPoint(Vector3 position) => position;
    public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    public Vector3 WorldToViewportPoint(Vector3 position) => position;
    public Vector3 ViewportToWorldPoint(Vector3 position) => position;
}

[RequireComponent(typeof(RectTransform))]
public sealed class Canvas : Behaviour
{
    public RenderMode renderMode { get; set; }
    public int sortingOrder { get; set; }
    public int sortingLayerID { get; set; }
    public bool overrideSorting { get; set; }
    public Camera worldCamera { get; set; }
    public float scaleFactor { get; set; } = 1f;
    public bool pixelPerfect { get; set; }

    public string sortingLayerName
    {
        get => SortingLayer.IDToName(sortingLayerID);
        set => sortingLayerID = SortingLayer.NameToID(value);
    }

    public static void ForceUpdateCanvases()
    {
    }
}

public sealed class CanvasGroup : Behaviour
{
    public float alpha { get; set; } = 1f;
    public bool interactable { get; set; } = true;
    public bool blocksRaycasts { get; set; } = true;
    public bool ignoreParentGroups { get; set; }
}
