// Stand-in for UnityEngine's UI value types: RectOffset paddings.
namespace UnityEngine;

public class RectOffset
{
    public RectOffset()
    {
    }

    public int left { get; set; }
    public int right { get; set; }
    public int top { get; set; }
    public int bottom { get; set; }
    public int horizontal => left + right;

    public override string ToString() => "RectOffset (l:" + left + " r:" + right + " t:" + top + " b:" + bottom + ")";
}
