/*
 * Builds the Void Sling card at Uncommon rarity, keeping the base AllowMultiple setting. Its three
 * stat lines read the Sl* config values on each GetStats call. The behaviour comes from the
 * TnVoidSling type given to ComponentCard.
 */
using ElnoTix.Cards;

namespace ElnoTix.Sections.Tenno
{
    public class TnVoidSlingCard : ComponentCard<TnVoidSling>
    {
        protected override string Art => "tn_voidsling";
        protected override string Section => "TENNO";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Void Sling";
        protected override string GetDescription() => "Combo. Block: sling as an untargetable spirit, land in a void burst.";

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Sling", TnText.Num(TnConfig.SlDistance.Value)),
                S.Good("Burst", TnText.Num(TnConfig.SlDamage.Value) + " dmg"),
                S.Good("Cooldown", TnText.Sec(TnConfig.SlCooldown.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    }
}
