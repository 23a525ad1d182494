namespace ElnoTix.Terrain
{
    // Which map pieces a carve may cut.
    internal enum CarveFilter
    {
        All
    }
}
