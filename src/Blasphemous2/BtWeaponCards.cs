/*
 * Declares three weapon cards for blocking actions, each bound to a component named after the
 * weapon. Each card gives title, description and three stat lines built from BtConfig every time
 * they are requested. None overrides AllowMultiple, so the copy rule comes from ComponentCard.
 */
using ElnoTix.Cards;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous2
{
    public class BtRuegoCard : ComponentCard<BtRuego>
    {
        protected override string Art { get { return "bt_ruego"; } }
        protected override string Section { get { return "BLASPHEMOUS II"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Ruego al Alba"; }
        /// <summary>
        /// The riposte multiplier appears in both the description and the "Riposte shot" stat from
        /// one config value, so the two cannot disagree.
        /// </summary>
        protected override string GetDescription() { return "Block: a dawn-gold sword slash. Parry a bullet: next shot hits x" + BtText.Num(BtConfig.RuRiposteMult.Value) + "."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Slash damage", BtText.Num(BtConfig.RuDamage.Value)),
                S.Good("Riposte shot", "x" + BtText.Num(BtConfig.RuRiposteMult.Value)),
                S.Good("Cooldown", BtText.Num(BtConfig.RuCooldown.Value) + "s"),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    public class BtVeredictoCard : ComponentCard<BtVeredicto>
    {
        protected override string Art { get { return "bt_veredicto"; } }
        protected override string Section { get { return "BLASPHEMOUS II"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Veredicto"; }
        /// <summary>
        /// The description is fixed text; the burn strength and radius below come from config.
        /// </summary>
        protected override string GetDescription() { return "Block: swing the burning censer around you. Every foe hit burns."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Smash damage", BtText.Num(BtConfig.VeDamage.Value)),
                S.Good("Burn", BtText.Num(BtConfig.VeBurn.Value)),
                S.Good("Radius", BtText.Num(BtConfig.VeRadius.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    public class BtSarmientoCard : ComponentCard<BtSarmiento>
    {
        protected override string Art { get { return "bt_sarmiento"; } }
        protected override string Section { get { return "BLASPHEMOUS II"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Sarmiento & Centella"; }
        /// <summary>
        /// Destreza stacks build from bullet hits, while the lunge fires on block, so the card
        /// spans both actions.
        /// </summary>
        protected override string GetDescription() { return "Bullet hits build Destreza. Block: Sacred Lunge pierces foes."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Per stack", "+" + BtText.Pct(BtConfig.ScPerStack.Value)),
                S.Good("Max stacks", Mathf.Clamp(BtConfig.ScMaxStacks.Value, 1, 20).ToString()),
                S.Good("Lunge damage", BtText.Num(BtConfig.ScLungeDamage.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.TechWhite; }
    }
}
