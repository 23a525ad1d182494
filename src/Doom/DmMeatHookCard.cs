/*
 * Describes the Meat Hook card tied to DmMeatHookEffect, which also changes gun projectile speed
 * in Stats; it is uncommon, red-themed and reads every stat from DmCfg.
 */
using ElnoTix.Cards;

namespace ElnoTix.Sections.Doom
{
	public class DmMeatHookCard : ComponentCard<DmMeatHookEffect>
	{
		protected override string Art => "dm_meathook";
		protected override string Section => "DOOM";
		protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
		protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
		{
			// Assigns projectileSpeed the configured HookBulletSpeed, which is the same value the
			// Bullet Speed stat line shows through S.Pct.
			gun.projectileSpeed = DmCfg.HookBulletSpeed.Value;
		}

		protected override string GetTitle() { return "Meat Hook"; }
		protected override string GetDescription() { return "Hits hook you to the foe for a point-blank blast and a free volley."; }
		protected override CardInfoStat[] GetStats()
		{
			return new[]
			{
				S.Good("Bullet Speed", S.Pct(DmCfg.HookBulletSpeed.Value)),
				S.Good("Blast Damage", DmFmt.Num(DmCfg.HookBlastDamage.Value)),
				S.Good("Cooldown", DmFmt.Secs(DmCfg.HookCooldown.Value))
			};
		}
		protected override CardThemeColor.CardThemeColorType GetTheme()
		{
			return CardThemeColor.CardThemeColorType.DestructiveRed;
		}
	}
}
