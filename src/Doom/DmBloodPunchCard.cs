/*
 * Describes the Blood Punch card tied to DmBloodPunchEffect, uncommon and red-themed, with three
 * stat lines read from DmCfg each time GetStats runs.
 */
using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.Doom
{
	public class DmBloodPunchCard : ComponentCard<DmBloodPunchEffect>
	{
		protected override string Art => "dm_bloodpunch";
		protected override string Section => "DOOM";
		protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
		protected override string GetTitle() { return "Blood Punch"; }
		protected override string GetDescription() { return "Hits charge a Blood Punch: your next shot hits hard and shockwaves."; }
		protected override CardInfoStat[] GetStats()
		{
			// Hits Needed is clamped to 1..6 before display, so a configured 0 shows 1 and 10
			// shows 6, and the multiplier keeps at most two decimals, e.g. 2.5 as x2.5.
			return new[]
			{
				S.Good("Shot Damage", "x" + DmCfg.BpMultiplier.Value.ToString("0.##")),
				S.Good("Shockwave", DmFmt.Num(DmCfg.BpShockDamage.Value)),
				S.Good("Hits Needed", Mathf.Clamp(DmCfg.BpHits.Value, 1, 6).ToString())
			};
		}
		protected override CardThemeColor.CardThemeColorType GetTheme()
		{
			return CardThemeColor.CardThemeColorType.DestructiveRed;
		}
	}
}
