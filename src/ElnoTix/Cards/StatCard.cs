using UnboundLib.Cards;
using UnityEngine;

namespace ElnoTix.Cards
{
    // What every card of the plug-in shares: its art, section and rarity, and the stat template
    // that Stats writes when the card is built.
    public abstract class StatCard : CustomCard
    {
        protected abstract string Art { get; }
        protected abstract string Section { get; }
        protected virtual CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected virtual bool AllowMultiple { get { return false; } }

        protected virtual void Stats(Gun gun, CharacterStatModifiers stats, Block block) { }

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            Stats(gun, statModifiers, block);
            cardInfo.allowMultiple = AllowMultiple;
        }

        protected override CardInfo.Rarity GetRarity() { return NormalRarity; }
        public override string GetModName() { return Section; }

        // The card's picture from its named art; absent art gives a blank placeholder.
        protected override GameObject GetCardArt()
        {
            var art = new GameObject("Art_" + Art);
            art.SetActive(false);
            art.AddComponent<SpriteRenderer>().sprite = Core.Fx.Sprite(Art);
            return art;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
    }
}
