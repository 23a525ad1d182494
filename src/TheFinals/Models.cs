/*
 * Holds TfText, the string formatters that the THE FINALS cards use for their stat lines, followed
 * by eight more card types built the same way as the others in this namespace. Each card names its
 * art, section, title, description and theme, and builds its stats from TfConfig each time they
 * are requested. Three cards also override Stats to write a config value straight onto the gun or
 * the stat modifiers, with a floor so a bad config can't write zero or negative. Three cards set
 * AllowMultiple so that copies can stack.
 */
using System;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.TheFinals
{
    /// <summary>
    /// Formats with the "0.#" or "0" custom patterns, so at most one decimal survives and a
    /// trailing .0 is dropped.
    /// </summary>
    internal static class TfText
    {
        /// <summary>
        /// Sec(1.5f) gives "1.5s" and Sec(4f) gives "4s".
        /// </summary>
        internal static string Sec(float s) { return s.ToString("0.#") + "s"; }
        internal static string Num(float v) { return v.ToString("0.#"); }
        /// <summary>
        /// Dmg and PerSec round to whole numbers: Dmg(42.4f) gives "42 dmg" and PerSec(10f) gives
        /// "10/s".
        /// </summary>
        internal static string Dmg(float v) { return v.ToString("0") + " dmg"; }
        /// <summary>
        /// Takes a fraction, not a percent: Pct01(0.125f) gives "12.5%". Callers clamp or floor the
        /// value first where the config could be out of range.
        /// </summary>
        internal static string Pct01(float f) { return (f * 100f).ToString("0.#") + "%"; }
        internal static string PerSec(float v) { return v.ToString("0") + "/s"; }
    }

    // Standalone on-block card: charge through walls, ram foes, then slam a crater.
    public class TfChargeSlamCard : ComponentCard<TfChargeSlam> {
        protected override string Art { get { return "tf_chargeslam"; } }
        protected override string Section { get { return "THE FINALS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        /// <summary>
        /// Writes an absolute health value, floored at 0.1 so that a zero or negative config still
        /// leaves a positive number. The Health stat line prints the unfloored config through
        /// S.Pct.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block) { stats.health = Mathf.Max(0.1f, TfConfig.CnsHealth.Value); }
        protected override string GetTitle() { return "Charge N Slam"; }
        protected override string GetDescription() { return "Block: charge through walls, ram foes, then slam a crater."; }
        protected override CardInfoStat[] GetStats() { return new[] { S.Good("Slam", TfText.Dmg(TfConfig.CnsSlamDamage.Value)), S.Good("Health", S.Pct(TfConfig.CnsHealth.Value)), S.Good("Cooldown", TfText.Sec(TfConfig.CnsCooldown.Value)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    // Standalone on-block card: hook a wall, reel in, and hold block to keep hanging.
    public class TfGrappleCard : ComponentCard<TfGrapple> {
        protected override string Art { get { return "tf_grapple"; } }
        protected override string Section { get { return "THE FINALS"; } }
        protected override string GetTitle() { return "Grappling Hook"; }
        protected override string GetDescription() { return "Hold block: hook a wall, reel in and hang there until you let go."; }
        /// <summary>
        /// Range goes through Num, so it keeps at most one decimal: 12.5 stays "12.5" and 12 reads
        /// "12".
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new[] { S.Good("Range", TfText.Num(TfConfig.GhRange.Value)), S.Good("Cooldown", TfText.Sec(TfConfig.GhCooldown.Value)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.TechWhite; }
    }

    // Every copy after the first lengthens the cloak.
    public class TfCloakCard : ComponentCard<TfCloak> {
        protected override string Art { get { return "tf_cloak"; } }
        protected override string Section { get { return "THE FINALS"; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Cloaking Device"; }
        protected override string GetDescription() { return "When hit, vanish. Shots out of the cloak hit much harder."; }
        /// <summary>
        /// Duration and the per-copy bonus are both in seconds. The decloak value is a multiplier
        /// shown through S.Pct.
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new[] { S.Good("Cloak", TfText.Sec(TfConfig.ClDuration.Value)), S.Good("Decloak shot", S.Pct(TfConfig.ClDecloak.Value)), S.Good("Per copy", "+" + TfText.Sec(TfConfig.ClPerCopy.Value)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.ColdBlue; }
    }

    // Additive card: every copy strengthens the beam.
    public class TfHealBeamCard : ComponentCard<TfHealBeam> {
        protected override string Art { get { return "tf_healbeam"; } }
        protected override string Section { get { return "THE FINALS"; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Healing Beam"; }
        protected override string GetDescription() { return "Below half health, a healing beam locks on and patches you up."; }
        /// <summary>
        /// Per copy is floored at 0 before Pct01, so a negative config reads "+0%" instead of
        /// showing a negative bonus.
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new[] { S.Good("Heal", TfText.PerSec(TfConfig.HbHps.Value)), S.Good("Duration", TfText.Sec(TfConfig.HbDuration.Value)), S.Good("Per copy", "+" + TfText.Pct01(Mathf.Max(0f, TfConfig.HbPerCopy.Value))) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.MagicPink; }
    }

    // Stacking: every copy adds ammo and raises the goo-round chance.
    public class TfGooCard : ComponentCard<TfGooRounds> {
        protected override string Art { get { return "tf_goo"; } }
        protected override string Section { get { return "THE FINALS"; } }
        protected override bool AllowMultiple { get { return true; } }
        /// <summary>
        /// Ammo is an absolute assignment floored at 0. The Ammo stat line prints the same floored
        /// value with a plus sign, so a config of 3 reads "+3".
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block) { gun.ammo = Mathf.Max(0, TfConfig.GooAmmo.Value); }
        protected override string GetTitle() { return "Goo Grenade"; }
        protected override string GetDescription() { return "Some bullets burst into goo walls that block shots and slow foes."; }
        /// <summary>
        /// The base chance is clamped to 0..1 but the per-copy step is only floored, so configs of
        /// 0.2 and 0.1 read "20%" and "+10%".
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new[] { S.Good("Goo rounds", TfText.Pct01(Mathf.Clamp01(TfConfig.GooChance.Value))), S.Good("Per copy", "+" + TfText.Pct01(Mathf.Max(0f, TfConfig.GooPerCopy.Value))), S.Good("Ammo", "+" + Mathf.Max(0, TfConfig.GooAmmo.Value)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.PoisonGreen; }
    }

    // Standalone on-block card: a mesh shield; shots through it hit harder.
    public class TfMeshShieldCard : ComponentCard<TfMeshShield> {
        protected override string Art { get { return "tf_mesh"; } }
        protected override string Section { get { return "THE FINALS"; } }
        /// <summary>
        /// As on Charge N Slam, health is set to the config value with a 0.1 floor.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block) { stats.health = Mathf.Max(0.1f, TfConfig.MsHealth.Value); }
        protected override string GetTitle() { return "Mesh Shield"; }
        protected override string GetDescription() { return "Block: raise a mesh shield. Your shots through it hit harder."; }
        protected override CardInfoStat[] GetStats() { return new[] { S.Good("Shield", TfText.Sec(TfConfig.MsDuration.Value)), S.Good("Shot boost", S.Pct(TfConfig.MsEnergize.Value)), S.Good("Health", S.Pct(TfConfig.MsHealth.Value)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DefensiveBlue; }
    }

    // Standalone on-block card: a sticky shot phases a hole through terrain.
    public class TfDematCard : ComponentCard<TfDemat> {
        protected override string Art { get { return "tf_demat"; } }
        protected override string Section { get { return "THE FINALS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Dematerializer"; }
        protected override string GetDescription() { return "Block: a sticky shot phases a hole through the wall or floor it hits."; }
        /// <summary>
        /// Hole size is the diameter, twice DmRadius, so a radius of 2 reads "4".
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new[] { S.Good("Hole size", TfText.Num(TfConfig.DmRadius.Value * 2f)), S.Good("Range", TfText.Num(TfConfig.DmRange.Value)), S.Good("Cooldown", TfText.Sec(TfConfig.DmCooldown.Value)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
    }
}
