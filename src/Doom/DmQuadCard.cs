/*
 * Describes the stackable Quad Damage card tied to DmQuadEffect, uncommon and purple-themed, with
 * multiplier, duration and per-copy duration read from DmCfg on each GetStats call.
 */
using ElnoTix.Cards;

namespace ElnoTix.Sections.Doom
{
	public class DmQuadCard : ComponentCard<DmQuadEffect>
	{
		protected override string Art => "dm_quad";
		protected override string Section => "DOOM";
		protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
		protected override bool AllowMultiple => true;
		protected override string GetTitle() { return "Quad Damage"; }
		protected override string GetDescription() { return "Every few seconds your gun overcharges: shots deal double. Stacks."; }
		protected override CardInfoStat[] GetStats()
		{
			// The multiplier shows at most one decimal, so 4 reads x4 and 2.5 reads x2.5, and Per
			// Copy puts a plus sign before the formatted seconds.
			return new[]
			{
				S.Good("Damage", "x" + DmCfg.QdMultiplier.Value.ToString("0.#")),
				S.Good("Duration", DmFmt.Secs(DmCfg.QdDuration.Value)),
				S.Good("Per Copy", "+" + DmFmt.Secs(DmCfg.QdDurationPerCopy.Value))
			};
		}
		protected override CardThemeColor.CardThemeColorType GetTheme()
		{
			return CardThemeColor.CardThemeColorType.EvilPurple;
		}
	}
}
