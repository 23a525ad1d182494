/*
 * Describes the Slayer Dash card tied to DmSlayerDashEffect, uncommon and green-themed, with
 * charges, recharge time and distance read from DmCfg on each GetStats call.
 */
using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.Doom
{
	public class DmSlayerDashCard : ComponentCard<DmSlayerDashEffect>
	{
		protected override string Art => "dm_slayerdash";
		protected override string Section => "DOOM";
		protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
		protected override string GetTitle() { return "Slayer Dash"; }
		protected override string GetDescription() { return "Double-tap left or right: dash, and bullets pass through you."; }
		protected override CardInfoStat[] GetStats()
		{
			// Charges are clamped to 1..4 for display, so a configured 6 shows 4, and distance
			// keeps at most one decimal, e.g. 7.5.
			return new[]
			{
				S.Good("Charges", Mathf.Clamp(DmCfg.SdCharges.Value, 1, 4).ToString()),
				S.Good("Recharge", DmFmt.Secs(DmCfg.SdRecharge.Value)),
				S.Good("Distance", DmCfg.SdDistance.Value.ToString("0.#"))
			};
		}
		protected override CardThemeColor.CardThemeColorType GetTheme()
		{
			return CardThemeColor.CardThemeColorType.PoisonGreen;
		}
	}
}
