using UnityEngine;

namespace ElnoTix.Sections.Blasphemous2
{
    /// <summary>
    /// Marker component: a Verdadera Destreza holder carrying it gets extra stack capacity, and a
    /// finished Sacred Lunge opens a Silver Storm.
    /// </summary>
    public class BtSilverStormMarker : MonoBehaviour
    {
    }
}
