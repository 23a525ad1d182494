using ElnoTix.Cards;
using ElnoTix.Util;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Sections.Arsenal
{
    // ---------------------------------------------------------------- tags

    /// <summary>Marker component for Seeker Rounds.</summary>
    public class ArSeeker : MonoBehaviour
    {
    }

    /// <summary>Marker component for Static Rounds.</summary>
    public class ArStatic : MonoBehaviour
    {
    }

    /// <summary>Marker component for Last Round.</summary>
    public class ArLastRound : MonoBehaviour
    {
    }

    /// <summary>Marker component for Opening Shot.</summary>
    public class ArOpening : MonoBehaviour
    {
    }

    /// <summary>Marker component for Point Blank Choke.</summary>
    public class ArPointBlank : MonoBehaviour
    {
    }

    /// <summary>Marker component for Carom Rounds.</summary>
    public class ArCarom : MonoBehaviour
    {
    }

    /// <summary>Marker component for Splinter Rounds.</summary>
    public class ArSplinter : MonoBehaviour
    {
    }

    /// <summary>Marker component for Storm Seeker.</summary>
    public class ArStormSeeker : MonoBehaviour
    {
    }

    /// <summary>Seeking bullets get wider and more frequent zaps with no homing delay.</summary>
    public class ArStormSeekerCard : ComponentCard<ArStormSeeker>
    {
        /// <summary>
        /// This card does not override AllowMultiple, unlike the stacking Arsenal cards.
        /// </summary>
        protected override string Art => "ar_stormseeker";
        protected override string Section => "ARSENAL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => ArNames.StormSeeker;
        protected override string GetDescription() => "Seeking bullets crackle: wider zaps, twice per bullet.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Zap Range", S.Pct(ArCfg.SsRangeMult.Value)),
            S.Good("Zaps / Bullet", Mathf.Clamp(ArCfg.SsZaps.Value, 1, 4).ToString()),
            S.Good("Homing Delay", "0s")
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }
}
