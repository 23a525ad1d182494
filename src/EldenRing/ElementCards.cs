/*
 * Defines seven cards, each binding a ComponentCard to a behaviour component and giving its art
 * key, section, title, description, stat lines and theme. Stat text reads ElConfig each time it is
 * built, so the cards follow the current config. The Moonveil and Rivers cards also set a gun
 * value in Stats, clamped the same way their stat lines are.
 */
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.EldenRing
{
    /// <summary>
    /// No rarity override, so it uses the ComponentCard default.
    /// </summary>
    public class ElStepCard : ComponentCard<ElStep>
    {
        protected override string Art => "el_bloodhound_step";
        protected override string Section => "ELDEN RING";

        protected override string GetTitle() => "Bloodhound Step";
        protected override string GetDescription() => "Block: blur-step along your movement. Bullets pass through you.";
        /// <summary>
        /// Shows distance, evade time and cooldown straight from config.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Step", ElText.Num(ElConfig.StepDistance.Value)),
            S.Good("Evade", ElText.Sec(ElConfig.StepEvade.Value)),
            S.Good("Cooldown", ElText.Sec(ElConfig.StepCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    public class ElCometCard : ComponentCard<ElComet>
    {
        protected override string Art => "el_comet_azur";
        protected override string Section => "ELDEN RING";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Comet Azur";
        protected override string GetDescription() => "Block primes it: your next shot pours out a colossal glintstone beam.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Beam", ElText.Num(ElConfig.CometDps.Value) + "/s"),
            S.Good("Duration", ElText.Sec(ElConfig.CometDuration.Value)),
            S.Good("Cooldown", ElText.Sec(ElConfig.CometCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    public class ElMoonveilCard : ComponentCard<ElMoonveil>
    {
        protected override string Art => "el_moonveil";
        protected override string Section => "ELDEN RING";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Sets projectile speed from config with a floor of 0.1; the stat line shows the raw
            // config value through S.Pct.
            gun.projectileSpeed = Mathf.Max(0.1f, ElConfig.MoonBulletSpeed.Value);
        }

        protected override string GetTitle() => "Moonveil";
        /// <summary>
        /// MoonEvery has a floor of 2 in both the description and the stat line, so a config of 1
        /// still reads "2nd".
        /// </summary>
        protected override string GetDescription() => "Every " + ElCardText.Ordinal(Mathf.Max(2, ElConfig.MoonEvery.Value))
            + " shot looses a piercing wave of transient moonlight.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Wave dmg", ElText.Num(ElConfig.MoonDamage.Value)),
            S.Good("Wave every", ElCardText.Ordinal(Mathf.Max(2, ElConfig.MoonEvery.Value))),
            S.Good("Bullet speed", S.Pct(ElConfig.MoonBulletSpeed.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }

    public class ElBlackFlameCard : ComponentCard<ElBlackFlame>
    {
        protected override string Art => "el_black_flame";
        protected override string Section => "ELDEN RING";

        protected override string GetTitle() => "Black Flame";
        protected override string GetDescription() => "Hits set foes alight with black flame that eats their max health.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Burn", ElText.Pct01(Mathf.Max(0f, ElConfig.FlamePctPerSec.Value)) + "/s"),
            S.Good("Flat burn", "+" + ElText.Num(ElConfig.FlameFlatPerSec.Value) + "/s"),
            S.Good("Duration", ElText.Sec(ElConfig.FlameSeconds.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    public class ElRiversCard : ComponentCard<ElRivers>
    {
        protected override string Art => "el_rivers_of_blood";
        protected override string Section => "ELDEN RING";

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Attack speed is clamped to 0.05–5; the fire-rate line shows its reciprocal, so 0.5
            // passes 2 to S.Pct.
            gun.attackSpeed = Mathf.Clamp(ElConfig.BloodFireRate.Value, 0.05f, 5f);
        }

        protected override string GetTitle() => "Rivers of Blood";
        protected override string GetDescription() => "Hits build bleed. A full bar hemorrhages for a chunk of max health.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Fire rate", S.Pct(1f / Mathf.Clamp(ElConfig.BloodFireRate.Value, 0.05f, 5f))),
            S.Good("Bleed per hit", ElText.Pct01(Mathf.Max(0f, ElConfig.BloodPerHit.Value))),
            S.Good("Hemorrhage", (Mathf.Max(0f, ElConfig.BloodPct.Value) * 100f).ToString("0") + "%HP"),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    public class ElGlintCard : ComponentCard<ElGlintPhalanx>
    {
        protected override string Art => "el_glintblade_phalanx";
        protected override string Section => "ELDEN RING";

        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;
        /// <summary>
        /// Copies may stack, which is why the blade count shows a per-copy bonus.
        /// </summary>
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => "Glintblade Phalanx";
        protected override string GetDescription() => "Glintblades form above you. Your next shot sends them homing in.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Blades", ElCardText.WithPerCopy(ElConfig.GlintMax.Value, ElConfig.GlintPerCopy.Value)),
            S.Good("Blade dmg", ElText.Num(ElConfig.GlintDamage.Value)),
            S.Good("Per blade", ElText.Sec(ElConfig.GlintRegen.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    public class ElLionCard : ComponentCard<ElLion>
    {
        protected override string Art => "el_lions_claw";
        protected override string Section => "ELDEN RING";

        protected override string GetTitle() => "Lion's Claw";
        /// <summary>
        /// Title, description and stats come from the Lion config values.
        /// </summary>
        protected override string GetDescription() => "Jump in mid-air with no jumps left: flip into a launching slam.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Slam dmg", ElText.Num(ElConfig.LionDamage.Value)),
            S.Good("Radius", ElText.Num(ElConfig.LionRadius.Value)),
            S.Good("Cooldown", ElText.Sec(ElConfig.LionCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
