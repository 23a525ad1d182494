/*
 * Describes the stackable Berserk card tied to DmBerserkEffect: art key, DOOM section, uncommon
 * rarity, text, stat lines and red theme, with every stat read from DmCfg each time GetStats runs.
 */
using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.Doom
{
	public class DmBerserkCard : ComponentCard<DmBerserkEffect>
	{
		protected override string Art => "dm_berserk";
		protected override string Section => "DOOM";
		protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
		protected override bool AllowMultiple => true;
		protected override string GetTitle() { return "Berserk"; }
		protected override string GetDescription() { return "Under half HP go Berserk: lunge, rip and tear, shrug off hits. Stacks."; }
		protected override CardInfoStat[] GetStats()
		{
			return new[]
			{
				S.Good("Punch Damage", DmFmt.Num(DmCfg.BsPunchDamage.Value)),
				S.Good("Duration", DmFmt.Secs(DmCfg.BsDuration.Value)),
				S.Good("Damage Taken", "-" + DmFmt.Pct(1f - Mathf.Clamp01(DmCfg.BsDamageTaken.Value)))
			};
		}
		protected override CardThemeColor.CardThemeColorType GetTheme()
		{
			return CardThemeColor.CardThemeColorType.DestructiveRed;
		}
	}
}
