using UnityEngine;

namespace ElnoTix.Core
{
    // Marks a bullet that blocks and bullet erasers leave alone.
    public class Unstoppable : MonoBehaviour
    {
        // Set while unstoppable damage is being applied.
        internal static bool Damaging;

        internal static bool Is(GameObject bullet) { return bullet != null && bullet.GetComponent<Unstoppable>() != null; }

        internal static bool Is(ProjectileHit hit) { return hit != null && Is(hit.gameObject); }
    }
}
