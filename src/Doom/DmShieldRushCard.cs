/*
 * Describes the Shield Rush combo card tied to DmShieldRushEffect, uncommon and blue-themed, with
 * ram damage and the dash distance multiplier read from DmCfg whenever GetStats runs.
 */
using ElnoTix.Cards;

namespace ElnoTix.Sections.Doom
{
	public class DmShieldRushCard : ComponentCard<DmShieldRushEffect>
	{
		protected override string Art => "dm_shieldrush";
		protected override string Section => "DOOM";
		protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
		protected override string GetTitle() { return "Shield Rush"; }
		protected override string GetDescription() { return "Combo. Slayer Dash becomes a shield ram that launches foes."; }
		protected override CardInfoStat[] GetStats()
		{
			// Ram Refund is fixed text, so only the first two lines follow config.
			return new[]
			{
				S.Good("Ram Damage", DmFmt.Num(DmCfg.ScRamDamage.Value)),
				S.Good("Dash Distance", S.Pct(DmCfg.ScDistanceMult.Value)),
				S.Good("Ram Refund", "1 Dash")
			};
		}
		protected override CardThemeColor.CardThemeColorType GetTheme()
		{
			return CardThemeColor.CardThemeColorType.DefensiveBlue;
		}
	}
}
