using ElnoTix.Core;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous
{
    /// <summary>Debla of the lights — makes sure its holder has the fervour bar.</summary>
    public class BlDebla : MonoBehaviour
    {
        /// <summary>
        /// Runs once when the component starts; it assumes a Player is on the same object.
        /// </summary>
        void Start() { BlFervour.EnsureBar(GetComponent<Player>()); }
    }

    /// <summary>Doctor's Saeta — a marker with no behaviour of its own.</summary>
    public class BlSaeta : MonoBehaviour { }
}
