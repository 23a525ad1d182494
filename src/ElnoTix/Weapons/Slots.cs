using System.Collections.Generic;

namespace ElnoTix.Weapons
{
    // The titles of the cards that replace the gun, bar Mea Culpa and Exalted Blade, which each
    // section checks by name.
    internal static class Slots
    {
        internal static IEnumerable<string> GunReplacers { get; } = new[] { "Atlas" };
    }
}
