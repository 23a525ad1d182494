/*
 * Describes the stackable common Flame Belch card tied to DmFlameBelchEffect, yellow-themed, with
 * burn damage, armor heal and per-copy burn bonus read from DmCfg on each GetStats call.
 */
using ElnoTix.Cards;

namespace ElnoTix.Sections.Doom
{
	public class DmFlameBelchCard : ComponentCard<DmFlameBelchEffect>
	{
		protected override string Art => "dm_flamebelch";
		protected override string Section => "DOOM";
		protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;
		/// <summary>
		/// AllowMultiple lets the card be taken repeatedly, and the Per Copy line formats the
		/// configured per-copy value with DmFmt.PlusPct.
		/// </summary>
		protected override bool AllowMultiple => true;
		protected override string GetTitle() { return "Flame Belch"; }
		protected override string GetDescription() { return "Shots ignite foes. Hitting a burning foe drops armor: heal. Stacks."; }
		protected override CardInfoStat[] GetStats()
		{
			return new[]
			{
				S.Good("Burn Damage", DmFmt.Num(DmCfg.FbBurn.Value)),
				S.Good("Armor Heal", "+" + DmFmt.Num(DmCfg.FbArmorHeal.Value)),
				S.Good("Per Copy", DmFmt.PlusPct(DmCfg.FbBurnPerCopy.Value))
			};
		}
		protected override CardThemeColor.CardThemeColorType GetTheme()
		{
			return CardThemeColor.CardThemeColorType.FirepowerYellow;
		}
	}
}
