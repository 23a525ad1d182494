using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.Crossplay
{
    // Base for the crossplay fusion cards: shared section and rarity.
    public abstract class CpCard<T> : ComponentCard<T> where T : Component
    {
        /// <summary>
        /// Every crossplay fusion card is listed under this one section.
        /// </summary>
        protected override string Section { get { return "CROSSPLAY"; } }

        /// <summary>
        /// Uncommon is the default rarity for the fusion cards.
        /// </summary>
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
    }
}
