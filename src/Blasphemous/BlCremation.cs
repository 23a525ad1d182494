/*
 * Defines the three Blasphemous cards, each tied through ComponentCard to its own behaviour type.
 * Stats writes only plain values: Thorned Symbol sets bullet bounces, Consecrated Amethyst sets
 * life steal, and Holy Cremation Ember overrides no Stats at all. The burn, slow and homing
 * figures on the cards are read from BlConfig here for display only.
 */
using BepInEx;
using BepInEx.Configuration;
using ElnoTix;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous
{
    /// <summary>
    /// There is no Stats override, so taking this card changes no gun or character stat directly.
    /// </summary>
    public class BlCremationCard : ComponentCard<BlCremation>
    {
        protected override string Art { get { return "bl_cremation"; } }
        protected override string Section { get { return "BLASPHEMOUS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Holy Cremation Ember"; }
        protected override string GetDescription() { return "Bullets trail holy embers and set foes alight. Stacks."; }
        /// <summary>
        /// Burn damage and time are shown as raw numbers, with an s suffix for time. The per-copy
        /// bonus is shown as a percentage with a leading plus.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Burn damage", BlText.Num(BlConfig.EmberDamage.Value)),
                S.Good("Burn time", BlText.Num(BlConfig.EmberSeconds.Value) + "s"),
                S.Good("Per copy", "+" + BlText.Pct(BlConfig.EmberPerCopy.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    public class BlThornedCard : ComponentCard<BlThorned>
    {
        protected override string Art { get { return "bl_thorned"; } }
        protected override string Section { get { return "BLASPHEMOUS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // The bounce count is floored at zero. GetStats applies the same floor, so the card
            // never shows a negative bounce count.
            gun.reflects = Mathf.Max(0, BlConfig.ThornBounces.Value);
        }
        protected override string GetTitle() { return "Thorned Symbol"; }
        protected override string GetDescription() { return "Thorned bullets bounce and snag foes, slowing them. Stacks."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Bounces", "+" + Mathf.Max(0, BlConfig.ThornBounces.Value)),
                S.Good("Slow", BlText.Pct(BlConfig.ThornSlow.Value)),
                S.Good("Slow time", BlText.Num(BlConfig.ThornSeconds.Value) + "s"),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    public class BlAmethystCard : ComponentCard<BlAmethyst>
    {
        protected override string Art { get { return "bl_amethyst"; } }
        protected override string Section { get { return "BLASPHEMOUS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Life steal is assigned, not added, and floored at zero.
            stats.lifeSteal = Mathf.Max(0f, BlConfig.AmeLifeSteal.Value);
        }
        protected override string GetTitle() { return "Consecrated Amethyst"; }
        protected override string GetDescription() { return "Blessed bullets seek out foes and heal you. Stacks: sharper turns."; }
        protected override CardInfoStat[] GetStats()
        {
            // Homing is shown as AmeTurn per second, the same degrees-per-second rate that
            // BlBlessedBullet multiplies by frame time.
            return new[]
            {
                S.Good("Homing", BlText.Num(BlConfig.AmeTurn.Value) + "/s"),
                S.Good("Life steal", "+" + BlText.Pct(BlConfig.AmeLifeSteal.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.MagicPink; }
    }
}
