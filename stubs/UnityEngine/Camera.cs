// Stand-in for UnityEngine's Canvas: a plain component, nothing is drawn.
namespace UnityEngine;

[RequireComponent(typeof(RectTransform))]
public sealed class Canvas : Behaviour
{
}
