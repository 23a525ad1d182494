/*
 * Describes the Flaming Hook combo card tied to DmFlamingHookEffect, uncommon and yellow-themed,
 * whose stat lines come from DmCfg at each GetStats call.
 */
using ElnoTix.Cards;

namespace ElnoTix.Sections.Doom
{
	public class DmFlamingHookCard : ComponentCard<DmFlamingHookEffect>
	{
		protected override string Art => "dm_flaminghook";
		protected override string Section => "DOOM";
		protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
		protected override string GetTitle() { return "Flaming Hook"; }
		protected override string GetDescription() { return "Combo. Meat Hook ignites, lands in a flame burst and gives armor."; }
		protected override CardInfoStat[] GetStats()
		{
			// Hook Cooldown is a multiplier shown through S.Pct, unlike the burst damage and armor
			// heal values, which go through DmFmt.Num.
			return new[]
			{
				S.Good("Hook Cooldown", S.Pct(DmCfg.FhCooldownMult.Value)),
				S.Good("Flame Burst", DmFmt.Num(DmCfg.FhBurstDamage.Value)),
				S.Good("Armor Heal", "+" + DmFmt.Num(DmCfg.FhArmorHeal.Value))
			};
		}
		protected override CardThemeColor.CardThemeColorType GetTheme()
		{
			return CardThemeColor.CardThemeColorType.FirepowerYellow;
		}
	}
}
