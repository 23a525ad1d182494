/*
 * Defines the cards for this section's techniques, each bound through ComponentCard to the
 * component it grants. The cards supply art key, section label, rarity, title, description, stat
 * lines and colour theme. Descriptions and stats are built from BlConfig values each time they are
 * requested, so they show the config as it stands at that moment. BlText formats those numbers for
 * display.
 */
#region Usings

using ElnoTix.Cards;
using UnityEngine;

#endregion

namespace ElnoTix.Sections.Blasphemous
{
    internal static class BlText
    {
        /// <summary>
        /// Formats a fraction as a whole percentage: 0.35 gives "35%".
        /// </summary>
        internal static string Pct(float share) { return (share * 100f).ToString("0") + "%"; }
        /// <summary>
        /// Shows at most one decimal and drops a trailing zero: 3 gives "3" and 2.5 gives "2.5".
        /// </summary>
        internal static string Num(float v) { return v.ToString("0.#"); }
        /// <summary>
        /// Turns a multiplier into a signed percent bonus: 1.25 gives "+25%".
        /// </summary>
        internal static string Mult(float m) { return "+" + ((m - 1f) * 100f).ToString("0") + "%"; }
    }

    /// <summary>
    /// Grants BlMeaCulpa. Without AllowMultiple it takes the base card's default for duplicates.
    /// The stats show both damage values and flag the gun becoming a sword as a drawback.
    /// </summary>
    public class BlMeaCulpaCard : ComponentCard<BlMeaCulpa>
    {
        protected override string Art { get { return "bl_mea_culpa"; } }
        protected override string Section { get { return "BLASPHEMOUS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Mea Culpa"; }
        protected override string GetDescription() { return "Fire: sword combo. Block: heavy swing. A hit primes a blood slash."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[] { S.Good("Combo cut", BlText.Num(BlConfig.ComboDamage.Value)), S.Good("Heavy swing", BlText.Num(BlConfig.MeaDamage.Value)), S.Bad("Your gun", "Sword") };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    /// <summary>
    /// Grants BlLunge and shows the configured lunge distance and path damage as raw numbers.
    /// </summary>
    public class BlLungeCard : ComponentCard<BlLunge>
    {
        protected override string Art { get { return "bl_lunge"; } }
        protected override string Section { get { return "BLASPHEMOUS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Mea Culpa Lunge"; }
        protected override string GetDescription() { return "Mea Culpa lunges along your aim first, cutting through foes."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[] { S.Good("Lunge distance", BlText.Num(BlConfig.LungeDistance.Value)), S.Good("Path damage", BlText.Num(BlConfig.LungeDamage.Value)) };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    /// <summary>
    /// Grants BlThrow; both stats are multipliers, so they use Mult and read as percentage bonuses.
    /// </summary>
    public class BlThrowCard : ComponentCard<BlThrow>
    {
        protected override string Art { get { return "bl_throw"; } }
        protected override string Section { get { return "BLASPHEMOUS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Mea Culpa Throw"; }
        protected override string GetDescription() { return "Every swing primes. A primed slash throws the sword, cutting bullets."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[] { S.Good("Blade speed", BlText.Mult(BlConfig.ThrowSpeed.Value)), S.Good("Knockback", BlText.Mult(BlConfig.ThrowKnockback.Value)) };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    /// <summary>
    /// Grants BlFlask. AllowMultiple lets players take it more than once, matching the "Stacks"
    /// text. The HP threshold in the description is a fraction shown through Pct.
    /// </summary>
    public class BlBileFlaskCard : ComponentCard<BlFlask>
    {
        protected override string Art { get { return "bl_bile_flask"; } }
        protected override string Section { get { return "BLASPHEMOUS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Bile Flask"; }
        protected override string GetDescription() { return "Under " + BlText.Pct(BlConfig.FlaskBelow.Value) + " HP, drink a flask. Refills each point. Stacks."; }
        protected override CardInfoStat[] GetStats()
        {
            // The per-copy count is floored at 0 for display and followed by "/copy".
            return new[] { S.Good("Heal", BlText.Pct(BlConfig.FlaskHeal.Value)), S.Good("Flasks a point", Mathf.Max(0, BlConfig.FlaskPerCopy.Value) + "/copy") };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.PoisonGreen; }
    }

    /// <summary>
    /// Grants BlVessel and can be taken repeatedly. The fire-rate stat combines a literal "+" with
    /// Pct, so 0.5 shows as "+50%".
    /// </summary>
    public class BlVesselCard : ComponentCard<BlVessel>
    {
        protected override string Art { get { return "bl_vessel"; } }
        protected override string Section { get { return "BLASPHEMOUS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Empty Bile Vessel"; }
        protected override string GetDescription() { return "+1 flask per copy. Drinking reloads and frenzies your gun. Stacks."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[] { S.Good("Flasks", "+" + Mathf.Max(0, BlConfig.VesselPerCopy.Value)), S.Good("Frenzy fire", "+" + BlText.Pct(BlConfig.VesselFireRate.Value)), S.Good("Frenzy", BlText.Num(BlConfig.VesselFrenzySeconds.Value) + "s") };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.PoisonGreen; }
    }

    /// <summary>
    /// Grants BlTaranto and can be taken repeatedly; the Fervour cost appears in both the
    /// description and a drawback stat.
    /// </summary>
    public class BlTarantoCard : ComponentCard<BlTaranto>
    {
        protected override string Art { get { return "bl_taranto"; } }
        protected override string Section { get { return "BLASPHEMOUS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Taranto to My Sister"; }
        protected override string GetDescription() { return "Prayer: at " + BlText.Num(BlConfig.TarCost.Value) + " Fervour, lightning strikes your foe. Hits earn Fervour."; }
        protected override CardInfoStat[] GetStats()
        {
            // The bolt line shows the base count, floored at 1, then the per-copy bonus, floored
            // at 0; base 2 and bonus 1 read "2 +1".
            return new[] { S.Good("Bolts", Mathf.Max(1, BlConfig.TarBolts.Value) + " +" + Mathf.Max(0, BlConfig.TarBoltsPerCopy.Value)), S.Good("Bolt damage", BlText.Num(BlConfig.TarDamage.Value)), S.Bad("Fervour cost", BlText.Num(BlConfig.TarCost.Value)) };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    /// <summary>
    /// Grants BlAubade. It shows the cleave damage and its cooldown in seconds, and lists the
    /// Fervour cost as a drawback.
    /// </summary>
    public class BlAubadeCard : ComponentCard<BlAubade>
    {
        protected override string Art { get { return "bl_aubade"; } }
        protected override string Section { get { return "BLASPHEMOUS"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override string GetTitle() { return "Guardian's Aubade"; }
        protected override string GetDescription() { return "Prayer: when hurt, the Guardian's blade falls on your attacker."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[] { S.Good("Cleave damage", BlText.Num(BlConfig.AubDamage.Value)), S.Good("Cooldown", BlText.Num(BlConfig.AubCooldown.Value) + "s"), S.Bad("Fervour cost", BlText.Num(BlConfig.AubCost.Value)) };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }
}
