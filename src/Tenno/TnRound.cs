namespace ElnoTix.Sections.Tenno
{
    // Counts battles: bumped at each battle start, so state tagged with an older epoch is stale.
    internal static class TnRound
    {
        internal static int Epoch;
    }
}
