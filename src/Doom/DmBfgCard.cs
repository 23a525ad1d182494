/*
 * Describes the stackable BFG 9000 card tied to DmBfgEffect, with uncommon rarity, green theme and
 * stat lines pulled from DmCfg whenever GetStats runs.
 */
using ElnoTix.Cards;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.Doom
{
	public class DmBfgCard : ComponentCard<DmBfgEffect>
	{
		protected override string Art => "dm_bfg";
		protected override string Section => "DOOM";
		protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
		/// <summary>
		/// AllowMultiple lets the card be held more than once, which is what the Per Copy stat line
		/// refers to.
		/// </summary>
		protected override bool AllowMultiple => true;

		protected override string GetTitle() { return "BFG 9000"; }
		protected override string GetDescription() { return "A shot launches a slow BFG orb: it zaps foes nearby, then bursts."; }
		protected override CardInfoStat[] GetStats()
		{
			return new[]
			{
				S.Good("Burst Damage", DmFmt.Num(DmCfg.BfgBurstDamage.Value)),
				S.Good("Cooldown", DmFmt.Secs(DmCfg.BfgCooldown.Value)),
				S.Good("Per Copy", DmFmt.PlusPct(DmCfg.BfgDamagePerCopy.Value))
			};
		}
		protected override CardThemeColor.CardThemeColorType GetTheme()
		{
			return CardThemeColor.CardThemeColorType.PoisonGreen;
		}
	}
}
