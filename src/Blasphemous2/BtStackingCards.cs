/*
 * Declares three stackable cards that write clamped BtConfig values into the gun through the Stats
 * hook. Altarpiece is a plain StatCard. Unwavering and Sisters are ComponentCards that also set
 * one gun field each, so they combine a direct stat with a component. The same config values feed
 * both the gun fields and the displayed stat lines.
 */
using ElnoTix.Cards;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous2
{
    // Stacking cards:
    //   Altarpiece: damage, ammo and reload time per copy.
    //   Unwavering: shot damage per copy and a crit chance.
    //   The Sisters: mid-air shot damage and bullet speed per copy.
    public class BtAltarpieceCard : StatCard
    {
        protected override string Art { get { return "bt_altarpiece"; } }
        protected override string Section { get { return "BLASPHEMOUS II"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected override bool AllowMultiple { get { return true; } }

        /// <summary>
        /// Each gun field gets a clamped config value, so a bad config cannot push a stat out of
        /// range.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Damage is floored at 0.1, so a config of 0 or a negative one still writes 0.1.
            gun.damage = Mathf.Max(0.1f, BtConfig.AlDamage.Value);
            // Ammo is clamped to 0..20, and the stat line below uses the same clamp so the text
            // matches the applied value: a config of 25 gives 20 in both.
            gun.ammo = Mathf.Clamp(BtConfig.AlAmmo.Value, 0, 20);
            // Reload time is clamped to 0.1..3, so a config of 5 writes 3 and 0 writes 0.1.
            gun.reloadTime = Mathf.Clamp(BtConfig.AlReload.Value, 0.1f, 3f);
        }

        protected override string GetTitle() { return "Altarpiece of Favours"; }
        protected override string GetDescription() { return "Carved figures answer your prayers. Unlocks Figures. Stacks."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Damage", S.Pct(BtConfig.AlDamage.Value)),
                S.Good("Ammo", "+" + Mathf.Clamp(BtConfig.AlAmmo.Value, 0, 20)),
                S.Good("Reload time", S.Pct(BtConfig.AlReload.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    public class BtUnwaveringCard : ComponentCard<BtUnwavering>
    {
        protected override string Art { get { return "bt_unwavering"; } }
        protected override string Section { get { return "BLASPHEMOUS II"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected override bool AllowMultiple { get { return true; } }

        /// <summary>
        /// Only damage goes through the gun here; the crit chance and crit multiplier shown below
        /// are not written by Stats.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Floored at 0.1 the same way as Altarpiece damage.
            gun.damage = Mathf.Max(0.1f, BtConfig.UnDamage.Value);
        }

        protected override string GetTitle() { return "The Unwavering One"; }
        protected override string GetDescription() { return "A carved figure of resolve: your shots can crit. Stacks."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Crit chance", "+" + BtText.Pct(BtConfig.UnChance.Value)),
                S.Good("Crit damage", "x" + BtText.Num(BtConfig.UnMult.Value)),
                S.Good("Damage", S.Pct(BtConfig.UnDamage.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    public class BtSistersCard : ComponentCard<BtSisters>
    {
        protected override string Art { get { return "bt_sisters"; } }
        protected override string Section { get { return "BLASPHEMOUS II"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected override bool AllowMultiple { get { return true; } }

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Bullet speed is clamped to 0.2..5, so a config of 10 writes 5.
            gun.projectileSpeed = Mathf.Clamp(BtConfig.SiBulletSpeed.Value, 0.2f, 5f);
        }

        protected override string GetTitle() { return "The Sisters"; }
        protected override string GetDescription() { return "Carved twin figures: shots fired in mid-air hit harder. Stacks."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Mid-air damage", "+" + BtText.Pct(BtConfig.SiAirDamage.Value)),
                S.Good("Bullet speed", S.Pct(BtConfig.SiBulletSpeed.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.ColdBlue; }
    }
}
