/*
 * Builds the stackable Riven Mod card. Its text shows the clamped RivenBuffs and RivenCurseChance
 * values. When a copy is added, it runs the base OnAddCard and then TnRiven.Roll, which applies
 * that copy's buffs straight to the player's gun and ammo.
 */
using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.Tenno
{
    public class TnRivenCard : ComponentCard<TnRiven>
    {
        protected override string Art => "tn_riven";
        protected override string Section => "TENNO";
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => "Riven Mod";
        protected override string GetDescription() =>
            $"Rolls {Mathf.Clamp(TnConfig.RivenBuffs.Value, 1, 4)} random gun buffs and maybe a curse. Each copy rolls anew.";

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Random buffs", Mathf.Clamp(TnConfig.RivenBuffs.Value, 1, 4).ToString()),
                S.Bad("Curse chance", TnText.Pct01(Mathf.Clamp01(TnConfig.RivenCurseChance.Value)))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            base.OnAddCard(player, gun, gunAmmo, data, health, gravity, block, characterStats);
            if (player == null) return;
            // The count from Copies.Of<TnRiven> is passed as the copy index into the seed, so a
            // different count gives a different roll.
            try { TnRiven.Roll(player, Copies.Of<TnRiven>(player), gun, gunAmmo); }
            catch (System.Exception e) { TnLog.Warn("riven", "Riven Mod roll failed: " + e); }
        }
    }
}
