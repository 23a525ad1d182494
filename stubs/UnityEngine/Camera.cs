// Stand-in for UnityEngine's Camera, Canvas and CanvasGroup: plain values, screen space equals world space.
namespace UnityEngine;

[RequireComponent(typeof(RectTransform))]
public sealed class Canvas : Behaviour
{
}
