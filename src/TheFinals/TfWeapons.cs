/*
 * Two stat-only weapon cards, each stackable and common. Stats writes config values straight into
 * the gun's fields with floors or a clamp, and GetStats shows the same bounded values, so the card
 * text matches what is applied.
 */
using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.TheFinals
{
    // ===== weapons (pure stats) ===========================================================

    public class TfLewisGunCard : StatCard
    {
        internal const string CardName = "Lewis Gun";

        protected override string Art => "tf_lewis";

        protected override string Section => "THE FINALS";

        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;

        protected override bool AllowMultiple => true;

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Ammo has a floor of 0, damage of 0.25 and reload time of 0.1.
            gun.ammo = Mathf.Max(0, TfConfig.LgAmmo.Value);
            gun.damage = Mathf.Max(0.25f, TfConfig.LgDamage.Value);
            gun.reloadTime = Mathf.Max(0.1f, TfConfig.LgReload.Value);
        }

        protected override string GetTitle() => CardName;

        protected override string GetDescription() =>
            "Heavy LMG: a deep drum of hard-hitting rounds, slow to reload.";

        protected override CardInfoStat[] GetStats() =>
            new[]
            {
                S.Good("Ammo", "+" + Mathf.Max(0, TfConfig.LgAmmo.Value)),
                S.Good("Damage", S.Pct(TfConfig.LgDamage.Value)),
                S.Bad("Reload time", S.Pct(TfConfig.LgReload.Value))
            };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    }

    public class TfBurstPistolCard : StatCard
    {
        internal const string CardName = "93R";

        protected override string Art => "tf_93r";

        protected override string Section => "THE FINALS";

        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;

        protected override bool AllowMultiple => true;

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Bursts and the gap between bullets are floored at 0, and damage at 0.25.
            gun.bursts = Mathf.Max(0, TfConfig.BrBursts.Value);
            gun.timeBetweenBullets = Mathf.Max(0f, TfConfig.BrBetween.Value);
            gun.damage = Mathf.Max(0.25f, TfConfig.BrDamage.Value);
            // The attack speed is clamped to between 0.1 and 5.
            gun.attackSpeed = Mathf.Clamp(TfConfig.BrCooldown.Value, 0.1f, 5f);
        }

        protected override string GetTitle() => CardName;

        protected override string GetDescription() =>
            "Light burst pistol: every trigger pull is a quick burst.";

        protected override CardInfoStat[] GetStats() =>
            new[]
            {
                S.Good("Bursts", "+" + Mathf.Max(0, TfConfig.BrBursts.Value)),
                S.Good("Fire rate", S.Pct(1f / Mathf.Clamp(TfConfig.BrCooldown.Value, 0.1f, 5f))),
                S.Bad("Damage", S.Pct(TfConfig.BrDamage.Value))
            };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }
}
