/*
 * A stackable card that attaches TfRecon and sets the gun's projectile speed from RcBulletSpeed,
 * with a floor of 0.1; its stat lines show the homing label, the per-copy turn bonus and that
 * speed.
 */
using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.TheFinals
{
    public class TfReconCard : ComponentCard<TfRecon>
    {
        protected override string Art => "tf_recon";

        protected override string Section => "THE FINALS";

        protected override bool AllowMultiple => true;

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Assigns the configured value directly, not a multiple of the current speed.
            gun.projectileSpeed = Mathf.Max(0.1f, TfConfig.RcBulletSpeed.Value);
        }

        protected override string GetTitle() => "Recon Senses";

        protected override string GetDescription() =>
            "Bullets curve toward foes, and hidden foes get pinged for you.";

        protected override CardInfoStat[] GetStats() =>
            new[]
            {
            S.Good("Homing", "Seek"),
            S.Good("Turn per copy", "+" + TfText.Pct01(Mathf.Max(0f, TfConfig.RcPerCopy.Value))),
                S.Good("Bullet speed", S.Pct(TfConfig.RcBulletSpeed.Value))
            };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }
}
