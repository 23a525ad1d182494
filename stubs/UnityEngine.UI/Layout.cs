// Stand-in for UnityEngine.UI's layout components: layout groups and ContentSizeFitter hold settings only.
namespace UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public abstract class LayoutGroup : MonoBehaviour
{
    public RectOffset padding { get; set; } = new RectOffset();
}

public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
{
    public float spacing { get; set; }
    public bool childControlWidth { get; set; } = true;
    public bool childControlHeight { get; set; } = true;
}

public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
{
}

public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
{
}

public class GridLayoutGroup : LayoutGroup
{
    public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
}

[RequireComponent(typeof(RectTransform))]
public class ContentSizeFitter : MonoBehaviour
{
    public enum FitMode
    {
        /// <summary>
        /// Unity's ContentSizeFitter.FitMode also has MinSize and PreferredSize, which this stub's
        /// FitMode lacks.
        /// </summary>
        Unconstrained = 0
    }

    public FitMode horizontalFit { get; set; }
    public FitMode verticalFit { get; set; }
}
