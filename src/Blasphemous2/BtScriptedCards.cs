/*
 * Declares three stackable cards, each bound to a scripted component that carries the actual
 * effect. Every card allows multiple copies and builds its text from BtConfig on each call. The
 * per-copy stats show how an extra copy changes the base value.
 */
using ElnoTix.Cards;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous2
{
    // Scripted permanent cards:
    //   Living Briar (Galera verse): on a cooldown, a bullet hit calls a briar-lightning bolt.
    //   Cooldown shortens per stacked copy.
    //   Marks of Martyrdom: every hit you take carves a mark that raises damage and fire rate (stacks).
    //   Polluted Heart (Cante Jondo): a miasma aura beside you that poisons every foe within range.
    public class BtBriarCard : ComponentCard<BtBriar>
    {
        protected override string Art { get { return "bt_briar"; } }
        protected override string Section { get { return "BLASPHEMOUS II"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        /// <summary>
        /// Multiple copies are allowed because the cooldown is meant to shorten with each copy
        /// held.
        /// </summary>
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Living Briar"; }
        /// <summary>
        /// The description quotes the base BrCooldown without the per-copy reduction, so it reads
        /// the same no matter how many copies are owned.
        /// </summary>
        protected override string GetDescription() { return "Galera verse: every " + BtText.Num(BtConfig.BrCooldown.Value) + "s a bullet hit calls a briar-lightning bolt."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Bolt damage", BtText.Num(BtConfig.BrDamage.Value)),
                S.Good("Cooldown", BtText.Num(BtConfig.BrCooldown.Value) + "s"),
                S.Good("Per copy", "-" + BtText.Num(BtConfig.BrCooldownPerCopy.Value) + "s"),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.ColdBlue; }
    }

    public class BtMarksCard : ComponentCard<BtMarks>
    {
        protected override string Art { get { return "bt_marks"; } }
        protected override string Section { get { return "BLASPHEMOUS II"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Marks of Martyrdom"; }
        protected override string GetDescription() { return "Each hit you take carves a mark: hit harder, fire faster. Stacks."; }
        protected override CardInfoStat[] GetStats()
        { return new[] { S.Good("Damage/mark", "+" + BtText.Pct(BtConfig.MaDamagePerMark.Value)), S.Good("Fire rate/mark", "+" + BtText.Pct(BtConfig.MaFireRatePerMark.Value)), S.Good("Max marks", Mathf.Max(1, BtConfig.MaMaxMarks.Value) + " +" + Mathf.Max(0, BtConfig.MaMarksPerCopy.Value)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    public class BtMiasmaCard : ComponentCard<BtMiasma>
    {
        protected override string Art { get { return "bt_miasma"; } }
        protected override string Section { get { return "BLASPHEMOUS II"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        /// <summary>
        /// Copies are allowed so the aura's damage per second can grow by MiDpsPerCopy with each
        /// extra copy.
        /// </summary>
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Polluted Heart"; }
        protected override string GetDescription() { return "Cante Jondo: a miasma aura poisons every foe near you. Stacks."; }
        protected override CardInfoStat[] GetStats()
        { return new[] { S.Good("Damage/sec", BtText.Num(BtConfig.MiDps.Value)), S.Good("Radius", BtText.Num(BtConfig.MiRadius.Value)), S.Good("Per copy", "+" + BtText.Num(BtConfig.MiDpsPerCopy.Value) + "/s") }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.PoisonGreen; }
    }
}
