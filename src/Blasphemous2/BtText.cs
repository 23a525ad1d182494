namespace ElnoTix.Sections.Blasphemous2
{
    /// <summary>Small text helpers for the card blurbs.</summary>
    internal static class BtText
    {
        /// <summary>0.07 -> "7%".</summary>
        internal static string Pct(float share)
        {
            // Rounds to whole percent, so 0.125 prints as "13%" (or "12%" under banker's-style
            // float rounding edges).
            return (share * 100f).ToString("0") + "%";
        }

        internal static string Num(float v)
        {
            // At most one decimal: 4.25 shows as "4.3", 2 as "2".
            return v.ToString("0.#");
        }
    }
}
