using UnityEngine;
using ElnoTix.Cards;

namespace ElnoTix.Sections.Frames
{
    /// <summary>Base for the frame cards: uncommon unless a card says otherwise.</summary>
    public abstract class FrCard<T> : ComponentCard<T> where T : Component
    {
        /// <summary>
        /// Individual frame cards may override this rarity.
        /// </summary>
        protected override CardInfo.Rarity NormalRarity
        {
            get { return CardInfo.Rarity.Uncommon; }
        }

        protected FrCard() { }
    }
}
