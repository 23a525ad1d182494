/*
 * Unity component that holds only a card-name constant and has no behaviour.
 */
namespace ElnoTix.Sections.EldenRing {
    using UnityEngine;
    public class ElMohg : MonoBehaviour
    {
        internal const string CardName = "Mohg's Great Rune";
    }
}
