/*
 * Describes the Crucible card tied to DmCrucibleEffect, uncommon and red-themed, with blade damage
 * and reach read from DmCfg whenever GetStats runs.
 */
using ElnoTix.Cards;

namespace ElnoTix.Sections.Doom
{
	public class DmCrucibleCard : ComponentCard<DmCrucibleEffect>
	{
		protected override string Art => "dm_crucible";
		protected override string Section => "DOOM";
		protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
		protected override string GetTitle() { return "Crucible"; }
		protected override string GetDescription() { return "Block: a crimson energy blade cleaves foes and cuts bullets down."; }
		protected override CardInfoStat[] GetStats()
		{
			// Reach is shown with at most one decimal, e.g. 4.24 as 4.2, while Knockback is fixed
			// text rather than a config value.
			return new[]
			{
				S.Good("Blade Damage", DmFmt.Num(DmCfg.CrDamage.Value)),
				S.Good("Reach", DmCfg.CrReach.Value.ToString("0.#")),
				S.Good("Knockback", "Big")
			};
		}
		protected override CardThemeColor.CardThemeColorType GetTheme()
		{
			return CardThemeColor.CardThemeColorType.DestructiveRed;
		}
	}
}
