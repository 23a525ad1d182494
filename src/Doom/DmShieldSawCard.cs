/*
 * Describes the Shield Saw card tied to DmShieldSawEffect, whose Stats also sets the block
 * cooldown multiplier; the card is uncommon and white-themed, with stats read from DmCfg.
 */
using ElnoTix.Cards;

namespace ElnoTix.Sections.Doom
{
	public class DmShieldSawCard : ComponentCard<DmShieldSawEffect>
	{
		protected override string Art => "dm_shieldsaw";
		protected override string Section => "DOOM";
		protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
		protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
		{
			// block.cdMultiplier takes the configured SsBlockCd, which the Block Cooldown line
			// also shows, so the applied value and the displayed value stay in step.
			block.cdMultiplier = DmCfg.SsBlockCd.Value;
		}

		protected override string GetTitle() { return "Shield Saw"; }
		protected override string GetDescription() { return "Blocking a bullet hurls your spinning Shield Saw at the shooter."; }
		protected override CardInfoStat[] GetStats()
		{
			return new[]
			{
				S.Good("Saw Damage", DmFmt.Num(DmCfg.SsDamage.Value)),
				S.Good("Block Cooldown", S.Pct(DmCfg.SsBlockCd.Value)),
				S.Good("Cooldown", DmFmt.Secs(DmCfg.SsCooldown.Value))
			};
		}
		protected override CardThemeColor.CardThemeColorType GetTheme()
		{
			return CardThemeColor.CardThemeColorType.TechWhite;
		}
	}
}
