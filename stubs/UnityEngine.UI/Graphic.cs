// Stand-in for UnityEngine.UI's graphics: Graphic and MaskableGraphic hold their values; nothing is drawn.
namespace UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public abstract class Graphic : MonoBehaviour
{
    public RectTransform rectTransform => transform as RectTransform;
}

public abstract class MaskableGraphic : Graphic
{
}
