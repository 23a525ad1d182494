/*
 * Declares two components with empty bodies and one component whose Start hands its GameObject's
 * Player to BlFervour.EnsureBar.
 */
using UnityEngine;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using Networking = UnboundLib.Networking;

namespace ElnoTix.Sections.Blasphemous
{
    public class BlLunge : MonoBehaviour
    {
    }

    public class BlThrow : MonoBehaviour
    {
    }

    /// Makes sure the holder has a Fervour bar.
    public class BlApodictic : MonoBehaviour
    {
        /// <summary>
        /// Start runs once, before the component's first frame update.
        /// </summary>
        void Start()
        {
            BlFervour.EnsureBar(GetComponent<Player>());
        }
    }
}
