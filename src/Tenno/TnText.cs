/*
 * Formats numbers for display text: one optional decimal, a seconds suffix, or a 0..1 share as a
 * whole percent.
 */
namespace ElnoTix.Sections.Tenno
{
    internal static class TnText
    {
        internal static string Sec(float s) { return s.ToString("0.#") + "s"; }
        internal static string Num(float v) { return v.ToString("0.#"); }
        internal static string Pct01(float f) { return (f * 100f).ToString("0") + "%"; }
    }
}
