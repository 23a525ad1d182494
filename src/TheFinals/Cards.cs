/*
 * Defines five card types for the THE FINALS section, each a ComponentCard bound to its own
 * behaviour component. Every card supplies an art key, a section label, a title, a description, a
 * theme and a stat list. The stat list is built from TfConfig entries through the TfText and S
 * formatters each time it is requested, so the numbers shown follow the current config. Some cards
 * also override rarity, AllowMultiple or Stats; the others keep whatever the base type gives.
 */
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.TheFinals
{
    // Standalone card: revive once per point.
    public class TfDefibCard : ComponentCard<TfDefib> {
        protected override string Art { get { return "tf_defib"; } }
        protected override string Section { get { return "THE FINALS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Rare; } }
        protected override string GetTitle() { return "Defibrillator"; }
        protected override string GetDescription() { return "Once per point, a killing blow shocks you back to life."; }
        /// <summary>
        /// Revive HP is clamped to 0..1 before it becomes a percent, so 0.35 reads "35%" and 1.4
        /// reads "100%". Charges below zero are shown as 0.
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new[] { S.Good("Revive HP", TfText.Pct01(Mathf.Clamp01(TfConfig.DfRevive.Value))), S.Good("Shock", TfText.Dmg(TfConfig.DfShockDamage.Value)), S.Good("Per point", Mathf.Max(0, TfConfig.DfCharges.Value).ToString()) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.ColdBlue; }
    }

    // Passive card: on a cooldown, the next shot also fires a rocket.
    public class TfRpgCard : ComponentCard<TfRpg> {
        protected override string Art { get { return "tf_rpg"; } }
        protected override string Section { get { return "THE FINALS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "RPG-7"; }
        /// <summary>
        /// The cooldown is read when the description is built, so a cooldown of 8 reads "Every 8s
        /// your next shot also fires a rocket...".
        /// </summary>
        protected override string GetDescription() { return "Every " + TfText.Sec(TfConfig.RpgCooldown.Value) + " your next shot also fires a rocket that craters walls."; }
        /// <summary>
        /// Per copy is floored at 0 before formatting, so 0.25 shows "+25%". Crater size shows
        /// twice the configured value, so 1.5 reads "3".
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new[] { S.Good("Blast", TfText.Dmg(TfConfig.RpgDamage.Value)), S.Good("Per copy", "+" + TfText.Pct01(Mathf.Max(0f, TfConfig.RpgPerCopy.Value))), S.Good("Crater size", TfText.Num(TfConfig.RpgCrater.Value * 2f)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    // Passive card: some bullets become thermal charges that blast terrain.
    public class TfThermalBoreCard : ComponentCard<TfThermalBore> {
        protected override string Art { get { return "tf_bore"; } }
        protected override string Section { get { return "THE FINALS"; } }
        protected override bool AllowMultiple { get { return true; } }
        /// <summary>
        /// Assigns an absolute projectile speed rather than scaling the current one, floored at 0.1
        /// so the value written is never zero or negative.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block) { gun.projectileSpeed = Mathf.Max(0.1f, TfConfig.TbBulletSpeed.Value); }
        protected override string GetTitle() { return "Thermal Bore"; }
        protected override string GetDescription() { return "Some bullets are thermal charges that blast chunks out of walls."; }
        /// <summary>
        /// The bore chance is clamped to 0..1 for display, so 1.3 reads "100%". Blast size doubles
        /// the configured radius, the same way crater size does on the RPG card.
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new[] { S.Good("Bore rounds", TfText.Pct01(Mathf.Clamp01(TfConfig.TbChance.Value))), S.Good("Blast size", TfText.Num(TfConfig.TbBlastRadius.Value * 2f)), S.Good("Bullet speed", S.Pct(TfConfig.TbBulletSpeed.Value)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.NatureBrown; }
    }

    // Standalone on-block card: a claw you throw at a foe to slam them, or at a wall to reel through.
    public class TfWinchClawCard : ComponentCard<TfWinchClaw> {
        protected override string Art { get { return "tf_winch"; } }
        protected override string Section { get { return "THE FINALS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Winch Claw"; }
        protected override string GetDescription() { return "Block: claw a foe in for a slam, or winch through a wall."; }
        /// <summary>
        /// Dmg rounds to whole numbers, so a claw damage of 12.4 shows "12 dmg".
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new[] { S.Good("Claw", TfText.Dmg(TfConfig.WcClawDamage.Value)), S.Good("Slam", TfText.Dmg(TfConfig.WcSlamDamage.Value)), S.Good("Cooldown", TfText.Sec(TfConfig.WcCooldown.Value)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.NatureBrown; }
    }

    // Standalone on-block card: a dome that eats bullets around you.
    public class TfDomeCard : ComponentCard<TfDome> {
        protected override string Art { get { return "tf_dome"; } }
        protected override string Section { get { return "THE FINALS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Dome Shield"; }
        protected override string GetDescription() { return "Block: a dome eats bullets, heals you, boosts your shots."; }
        /// <summary>
        /// Dome length uses Sec, heal uses PerSec, and shot boost passes the raw config through
        /// S.Pct. None of the three is clamped here, unlike several stats on the cards above.
        /// </summary>
        protected override CardInfoStat[] GetStats() { return new[] { S.Good("Dome", TfText.Sec(TfConfig.DsDuration.Value)), S.Good("Heal", TfText.PerSec(TfConfig.DsHps.Value)), S.Good("Shot boost", S.Pct(TfConfig.DsEnergize.Value)) }; }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.MagicPink; }
    }
}
