namespace ElnoTix.Sections.Crossplay
{
    /// <summary>A named crossplay fusion: its title, the Elnotix and the partner cards it joins.</summary>
    internal sealed class CpFusion
    {
        internal readonly string Title;
        /// <summary>
        /// The two name lists are kept as given, not copied, so callers must not change them
        /// afterward.
        /// </summary>
        internal readonly string[] Fenvodex, Partner;

        internal CpFusion(string title, string[] fenvodex, string[] partner)
        {
            Title = title;
            Fenvodex = fenvodex;
            Partner = partner;
        }
    }
}
