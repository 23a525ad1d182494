/*
 * Builds the Void Dash card for the TENNO section. It keeps the base rarity and AllowMultiple
 * setting, and its text and stats come from the Dash* config values. The behaviour comes from the
 * TnVoidDash type given to ComponentCard.
 */
using ElnoTix.Cards;

namespace ElnoTix.Sections.Tenno
{
    public class TnVoidDashCard : ComponentCard<TnVoidDash>
    {
        protected override string Art => "tn_voiddash";
        protected override string Section => "TENNO";

        protected override string GetTitle() => "Void Dash";
        protected override string GetDescription() =>
            "Block: void-dash along your aim, cutting foes and erasing bullets.";

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Dash", TnText.Num(TnConfig.DashDistance.Value)),
                S.Good("Damage", TnText.Num(TnConfig.DashDamage.Value)),
                S.Good("Cooldown", TnText.Sec(TnConfig.DashCooldown.Value)),
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }
}
