/*
 * Holds the display titles of the ARSENAL cards in one place; each card's GetTitle returns one of
 * these constants, so renaming a card means editing only this class.
 */
using UnityEngine;

namespace ElnoTix.Sections.Arsenal
{
    internal static class ArNames
    {
        internal const string HollowPoint = "Hollow Point";
        internal const string HairTrigger = "Hair Trigger";
        internal const string DrumMag = "Drum Magazine";
        internal const string Mortar = "Mortar Shells";
        internal const string Tungsten = "Tungsten Core";
        internal const string Anvil = "Anvil Rounds";
        internal const string Holster = "Sling Holster";
        internal const string Seeker = "Seeker Rounds";
        internal const string Static = "Static Rounds";
        internal const string LastRound = "Last Round";
        internal const string Volley = "Reload Volley";
        internal const string Opening = "Opening Shot";
        internal const string PointBlank = "Point Blank Choke";
        internal const string Carom = "Carom Rounds";
        internal const string Phase = "Phase Rounds";
        internal const string BeltFeed = "Belt Feed";
        internal const string Splinter = "Splinter Rounds";
        internal const string HotSwap = "Hot Swap";
        internal const string StormSeeker = "Storm Seeker";

        /// <summary>
        /// Five names kept as an array; readonly fixes only the array reference, so code in the
        /// assembly can still overwrite its elements.
        /// </summary>
        internal static readonly string[] VanillaBounce = { "BOUNCY", "MAYHEM", "TRICKSTER", "RICCOCHET", "Target BOUNCE" };
    }
}
