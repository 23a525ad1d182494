/*
 * Four card classes each tie a ComponentCard base to one Bl component type and only supply what
 * the player sees: art key, section, rarity, title, description, stat lines and theme colour. Stat
 * values are read from BlConfig whenever GetStats builds its array, so the card text follows the
 * current settings and is formatted through BlText.
 */
using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous;

/// <summary>
///     The section's cards. Art, colours and text only: the behaviour is the Bl*
///     components.
/// </summary>
public class BlDeblaCard : ComponentCard<BlDebla>
{
    protected override string Art => "bl_debla";
    /// <summary>
    /// All four cards share this section string and Uncommon rarity, so changing one card's section
    /// splits it from the rest.
    /// </summary>
    protected override string Section => "BLASPHEMOUS";
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

    protected override string GetTitle() => "Debla of the Lights";

    protected override string GetDescription() =>
        "Prayer: shots spend Fervour to fly as lances of light through walls.";

    /// <summary>
    /// Damage and speed are shown as multipliers through BlText.Mult, while the Fervour cost is a
    /// plain number through BlText.Num.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        S.Good("Lance damage", BlText.Mult(BlConfig.DeblaDamage.Value)),
        S.Good("Lance speed", BlText.Mult(BlConfig.DeblaSpeed.Value)),
        S.Bad("Fervour/lance", BlText.Num(BlConfig.DeblaCost.Value))
    };

    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
}

public class BlCanteCard : ComponentCard<BlCante>
{
    protected override string Art => "bl_cante";
    protected override string Section => "BLASPHEMOUS";
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
    /// <summary>
    /// Only this card of the four sets AllowMultiple, which matches the per-copy thorn named in its
    /// description.
    /// </summary>
    protected override bool AllowMultiple => true;

    protected override string GetTitle() => "Cante Jondo";

    protected override string GetDescription() =>
        "Prayer: thorns orbit you and fly at nearby foes. +1 thorn per copy.";

    /// <summary>
    /// The thorn count is floored at 1 before the literal " +1" is appended, so a setting of 0
    /// reads "1 +1" and a setting of 3 reads "3 +1".
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        S.Good("Thorns", Mathf.Max(1, BlConfig.CanteThorns.Value) + " +1"),
        S.Good("Thorn damage", BlText.Num(BlConfig.CanteDamage.Value)),
        S.Bad("Fervour/thorn", BlText.Num(BlConfig.CanteCost.Value))
    };

    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
}

public class BlSaetaCard : ComponentCard<BlSaeta>
{
    protected override string Art => "bl_saeta";
    protected override string Section => "BLASPHEMOUS";
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

    protected override string GetTitle() => "Saeta Dolorosa";

    protected override string GetDescription() =>
        "Combo: lances call lightning where they land. Taranto stops casting.";

    protected override CardInfoStat[] GetStats() => new[]
    {
        S.Good("Bolt damage", BlText.Num(BlConfig.SaetaBoltDamage.Value)),
        S.Bad("Fervour/lance", BlText.Num(BlConfig.SaetaCost.Value))
    };

    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
}

public class BlApodicticCard : ComponentCard<BlApodictic>
{
    protected override string Art => "bl_apodictic";
    protected override string Section => "BLASPHEMOUS";
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

    protected override string GetTitle() => "Apodictic Heart";

    protected override string GetDescription() =>
        "Combo: the Guardian cleaves after every swing, not when you're hurt.";

    /// <summary>
    /// Reach is written as a multiplier by putting "x" in front of BlText.Num, not through
    /// BlText.Mult as the Debla card does.
    /// </summary>
    protected override CardInfoStat[] GetStats() => new[]
    {
        S.Good("Cleave damage", BlText.Num(BlConfig.ApoDamage.Value)),
        S.Good("Cleave reach", "x" + BlText.Num(BlConfig.ApoReach.Value)),
        S.Bad("Fervour/swing", BlText.Num(BlConfig.ApoCost.Value))
    };

    protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
}
