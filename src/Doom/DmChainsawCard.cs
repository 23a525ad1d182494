/*
 * Describes the common Slayer Chainsaw card tied to DmChainsawEffect, which also sets gun ammo
 * through Stats and shows ammo, saw damage and cooldown from DmCfg.
 */
using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.Doom
{
	public class DmChainsawCard : ComponentCard<DmChainsawEffect>
	{
		protected override string Art => "dm_chainsaw";
		protected override string Section => "DOOM";
		protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;
		protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
		{
			// Assigns gun.ammo the configured value, and the Ammo stat line displays that same
			// number prefixed with a plus sign.
			gun.ammo = DmCfg.ChAmmo.Value;
		}

		protected override string GetTitle() { return "Slayer Chainsaw"; }
		protected override string GetDescription() { return "Empty your mag near a foe: chainsaw them and refill all your ammo."; }
		protected override CardInfoStat[] GetStats()
		{
			// Saw Damage reads as tick count times per-tick damage, with ticks clamped to 1..8, so
			// 12 configured ticks of 5 show as 8x followed by the formatted 5.
			return new[]
			{
				S.Good("Ammo", "+" + DmCfg.ChAmmo.Value),
				S.Good("Saw Damage", Mathf.Clamp(DmCfg.ChTicks.Value, 1, 8) + "x" + DmFmt.Num(DmCfg.ChTickDamage.Value)),
				S.Good("Cooldown", DmFmt.Secs(DmCfg.ChCooldown.Value))
			};
		}
		protected override CardThemeColor.CardThemeColorType GetTheme()
		{
			return CardThemeColor.CardThemeColorType.FirepowerYellow;
		}
	}
}
