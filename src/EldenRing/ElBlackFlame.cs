/*
 * Unity component that holds only a card-name constant and has no behaviour.
 */
namespace ElnoTix.Sections.EldenRing {
    using UnityEngine;
    public class ElBlackFlame : MonoBehaviour
    {
        internal const string CardName = "Black Flame";
    }
}
