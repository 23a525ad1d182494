/*
 * Describes the stackable Glory Kill card tied to DmGloryKillEffect, uncommon and yellow-themed,
 * with stats read from DmCfg whenever GetStats runs.
 */
using ElnoTix.Cards;

namespace ElnoTix.Sections.Doom
{
	public class DmGloryKillCard : ComponentCard<DmGloryKillEffect>
	{
		protected override string Art => "dm_glorykill";
		protected override string Section => "DOOM";
		protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
		protected override bool AllowMultiple => true;
		protected override string GetTitle() { return "Glory Kill"; }
		protected override string GetDescription() { return "Low-HP foes stagger. Get close: snap in, execute them, heal. Stacks."; }
		protected override CardInfoStat[] GetStats()
		{
			// Execute Under shows the configured threshold as a percentage and Per Copy shows its
			// configured per-copy increase, and both go through DmFmt, so their exact text depends
			// on it.
			return new[]
			{
				S.Good("Execute Under", DmFmt.Pct(DmCfg.GkThreshold.Value)),
				S.Good("Heal", "+" + DmFmt.Num(DmCfg.GkHeal.Value)),
				S.Good("Per Copy", DmFmt.PlusPct(DmCfg.GkThresholdPerCopy.Value))
			};
		}
		protected override CardThemeColor.CardThemeColorType GetTheme()
		{
			return CardThemeColor.CardThemeColorType.FirepowerYellow;
		}
	}
}
