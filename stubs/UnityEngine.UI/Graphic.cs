// Stand-in for UnityEngine.UI's graphics: Graphic, MaskableGraphic, Image and Text hold their values; nothing is drawn.
namespace UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public abstract class Graphic : MonoBehaviour
{
    public virtual Color color { get; set; } = Color.white;
    public virtual bool raycastTarget { get; set; } = true;
    public virtual Material material { get; set; }
    public RectTransform rectTransform => transform as RectTransform;
    public Canvas canvas => GetComponentInParent<Canvas>();

    public virtual void SetAllDirty()
    {
    }

    public virtual void SetVerticesDirty()
    {
    }

    public virtual void SetLayoutDirty()
    {
    }
}

public abstract class MaskableGraphic : Graphic
{
    public bool maskable { get; set; } = true;
}

public class Image : MaskableGraphic
{
    public enum Type
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2,
        Filled = 3
    }

    public enum FillMethod
    {
        Horizontal = 0,
        Vertical = 1,
        Radial90 = 2,
        Radial180 = 3,
        Radial360 = 4
    }

    private float fill = 1f;

    public Sprite sprite { get; set; }
    public Sprite overrideSprite { get; set; }
    public Type type { get; set; }
    public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
    public int fillOrigin { get; set; }
    public bool fillClockwise { get; set; } = true;
    public bool fillCenter { get; set; } = true;
    public bool preserveAspect { get; set; }

    public float fillAmount
    {
        get => fill;
        set => fill = Mathf.Clamp01(value);
    }

    public void SetNativeSize()
    {
        if (sprite != null && rectTransform != null)
            rectTransform.sizeDelta = sprite.rect.size;
    }
}

public class Text : MaskableGraphic
{
    public virtual string text { get; set; } = "";
    public int fontSize { get; set; } = 14;
    public TextAnchor alignment { get; set; }
    public bool supportRichText { get; set; } = true;
    public bool resizeTextForBestFit { get; set; }
    public int resizeTextMinSize { get; set; } = 10;
    public int resizeTextMaxSize { get; set; } = 40;
    public float lineSpacing { get; set; } = 1f;
}
