// Stand-in for UnboundLib's CustomCard: the base of a mod card. BuildCard<T>() makes the card
// object with its stat template (Gun, CharacterStatModifiers, Block), lets the card set itself up,
// fills its CardInfo and registers it where the game's card offer (CardChoice) sees it.
using UnityEngine;

namespace UnboundLib.Cards
{
    public abstract class CustomCard : MonoBehaviour
    {
        public CardInfo cardInfo;
        public Gun gun;
        public ApplyCardStats cardStats;
        public CharacterStatModifiers statModifiers;
        public Block block;

        protected abstract string GetTitle();
        protected abstract string GetDescription();
        protected abstract CardInfoStat[] GetStats();
        protected abstract CardInfo.Rarity GetRarity();
        protected abstract CardThemeColor.CardThemeColorType GetTheme();
        protected abstract GameObject GetCardArt();
        public virtual string GetModName() { return "Modded"; }
        public virtual void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) { }
        public abstract void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats);
        public virtual void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        public static void BuildCard<T>() where T : CustomCard
        {
            var go = new GameObject("__" + typeof(T).Name);
            go.SetActive(false);
            Object.DontDestroyOnLoad(go);
            var card = go.AddComponent<T>();
            card.cardInfo = go.AddComponent<CardInfo>();
            card.gun = go.AddComponent<Gun>();
            card.cardStats = go.AddComponent<ApplyCardStats>();
            card.statModifiers = go.AddComponent<CharacterStatModifiers>();
            card.block = go.AddComponent<Block>();
            card.SetupCard(card.cardInfo, card.gun, card.cardStats, card.statModifiers, card.block);
            card.cardInfo.cardName = card.GetTitle();
            card.cardInfo.cardDestription = card.GetDescription();
            card.cardInfo.cardStats = card.GetStats() ?? new CardInfoStat[0];
            card.cardInfo.rarity = card.GetRarity();
            card.cardInfo.colorTheme = card.GetTheme();
            card.cardInfo.cardArt = card.GetCardArt();
            CardChoice choice = CardChoice.instance;
            var all = new CardInfo[choice.cards.Length + 1];
            choice.cards.CopyTo(all, 0);
            all[all.Length - 1] = card.cardInfo;
            choice.cards = all;
        }
    }
}
