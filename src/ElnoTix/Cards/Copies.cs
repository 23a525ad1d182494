using UnityEngine;

namespace ElnoTix.Cards
{
    // How many copies of a card the player holds: one component per copy.
    internal static class Copies
    {
        internal static int Of<T>(Player p) where T : Component
        {
            return p != null ? p.GetComponents<T>().Length : 0;
        }

        internal static int Capped<T>(Player p, int max) where T : Component
        {
            return Mathf.Clamp(Of<T>(p), 1, Mathf.Max(1, max));
        }
    }
}
