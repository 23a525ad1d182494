/*
 * Declares four upgrade cards, each tied to its own marker component through ComponentCard. Each
 * card supplies art key, section label, rarity, title, description, stat lines and theme colour.
 * The description and stat lines read BtConfig values each time they are built, so the card text
 * follows whatever the config currently holds. The only clamps here are in the displayed numbers,
 * and they shape the text alone.
 */
using System;
using ElnoTix.Cards;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous2
{
    public class BtGlaiveCard : ComponentCard<BtGlaiveMarker>
    {
        protected override string Art { get { return "bt_glaive"; } }
        protected override string Section { get { return "BLASPHEMOUS II" ; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Crimson Glaive"; }
        protected override string GetDescription() { return "Ruego al Alba slashes also hurl a crimson glaive that pierces."; }
        protected override CardInfoStat[] GetStats()
        {
            // Glaive damage and range come straight from config, formatted by BtText.Num; the
            // bullet-cutting line is a fixed "Yes" with no config behind it.
            return new[]
            {
                S.Good("Glaive damage", BtText.Num(BtConfig.GlDamage.Value)),
                S.Good("Range", BtText.Num(BtConfig.GlRange.Value)),
                S.Good("Cuts bullets", "Yes"),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    public class BtSilverStormCard : ComponentCard<BtSilverStormMarker>
    {
        protected override string Art { get { return "bt_storm"; } }
        protected override string Section { get { return "BLASPHEMOUS II"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Silver Storm"; }
        protected override string GetDescription() { return "Sacred Lunge ends in a storm of silver thrusts around you."; }
        protected override CardInfoStat[] GetStats()
        {
            // A new array is built on every call, so a config change shows up the next time the
            // card is drawn.
            return new[]
            {
                S.Good("Thrusts", Mathf.Clamp(BtConfig.SsThrusts.Value, 1, 12).ToString()),
                S.Good("Thrust damage", BtText.Num(BtConfig.SsDamage.Value)),
                S.Good("Max Destreza", "+" + Mathf.Max(0, BtConfig.SsExtraStacks.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.TechWhite; }
    }

    public class BtForgeCard : ComponentCard<BtForgeMarker>
    {
        protected override string Art { get { return "bt_forge"; } }
        protected override string Section { get { return "BLASPHEMOUS II"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Forge and Thunder"; }
        /// <summary>
        /// The description embeds the same FtWindow value as the "Charged" stat, so the two always
        /// agree.
        /// </summary>
        protected override string GetDescription() { return "Block: hurl a thunder censer. Then " + BtText.Num(BtConfig.FtWindow.Value) + "s of bolts on every bullet hit."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Blast damage", BtText.Num(BtConfig.FtDamage.Value)),
                S.Good("Charged", BtText.Num(BtConfig.FtWindow.Value) + "s"),
                S.Good("Cooldown", BtText.Num(BtConfig.FtCooldown.Value) + "s"),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.ColdBlue; }
    }

    public class BtBloodPactCard : ComponentCard<BtBloodPactMarker>
    {
        protected override string Art { get { return "bt_pact"; } }
        protected override string Section { get { return "BLASPHEMOUS II"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Blood Pact"; }
        protected override string GetDescription() { return "Ruego slashes cost blood, carve Marks and always arm a riposte."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Bad("Blood price", BtText.Pct(BtConfig.BpCost.Value)),
                S.Good("Riposte/mark", "+" + BtText.Pct(BtConfig.BpRipostePerMark.Value)),
                S.Good("Max marks", "+" + Mathf.Max(0, BtConfig.BpExtraMarks.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
    }
}
