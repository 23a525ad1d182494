/*
 * Defines the Arsenal section's stat cards and the per-bullet behaviour behind Swelling Rounds.
 * Each StatCard subclass writes configured values onto the gun, character stats and block passed
 * to Stats. Its GetStats reads the same config entries, so the card text follows the settings.
 * ArSwellBullet runs on a single projectile. Init must be called before it does anything. Its
 * first Update records the starting trail size and child scales, and later frames grow the bullet
 * along an eased curve until a one-time damage boost fires at full size.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using ElnoTix;
using ElnoTix.Cards;
using ElnoTix.Core;
using UnityEngine;

namespace ElnoTix.Sections.Arsenal
{
    /// <summary>Swelling Rounds snowballs as the bullet flies: it steadily grows bigger
    /// and harder-hitting, reaching full power (and full size) after a short flight.</summary>
    public class ArSwellBullet : MonoBehaviour
    {
        private RayCastTrail trail;
        private ProjectileHit hit;
        private ArBulletGlow glow;
        /// <summary>
        /// A negative value means the starting size has not been captured yet; Update calls Capture
        /// once when it sees this.
        /// </summary>
        private float baseSize = -1f;
        /// <summary>
        /// Child transforms paired with the local scale they had at capture, so each frame rescales
        /// from the original instead of compounding on the previous frame's scale.
        /// </summary>
        private readonly List<KeyValuePair<Transform, Vector3>> visuals = new List<KeyValuePair<Transform, Vector3>>();
        private float extra;
        private float seconds;
        private float fullMult;
        private float age;
        /// <summary>
        /// Set once the damage multiplier has been applied, so hit.damage is multiplied a single
        /// time per bullet.
        /// </summary>
        private bool full;

        /// <summary>
        /// Stores the tuning values and looks up the trail on the same object. Update does nothing
        /// until both the projectile and the trail are non-null, so a bullet without a RayCastTrail
        /// never swells.
        /// </summary>
        internal void Init(ProjectileHit projectile, float extraRadius, float swellSeconds, float fullDamageMult)
        {
            hit = projectile;
            extra = extraRadius;
            seconds = swellSeconds;
            fullMult = fullDamageMult;
            trail = GetComponent<RayCastTrail>();
            glow = ArBulletGlow.Attach(gameObject, ArColors.Swell, 0.8f, 0f);
        }

        private void Update()
        {
            if (trail == null || hit == null) return;
            if (baseSize < 0f) Capture();

            age += TimeHandler.deltaTime;
            float p = Mathf.Clamp01(age / seconds);
            // Smoothstep easing, so growth starts and ends slowly. With seconds = 1, an age of
            // 0.25 gives p = 0.0625 * 2.5 ≈ 0.156, and an age of 0.5 gives exactly 0.5.
            p = p * p * (3f - 2f * p);

            // Example: base size 0.5, extra 1 and p = 0.5 give size 1.0. The ratio is then 2, so
            // every captured child doubles its original scale.
            float size = baseSize + extra * p;
            trail.size = size;
            float ratio = size / Mathf.Max(0.05f, baseSize);
            foreach (KeyValuePair<Transform, Vector3> kv in visuals)
                if (kv.Key != null) kv.Key.localScale = kv.Value * ratio;
            // The glow stays at 2.2 times the current size, so it grows with the bullet.
            if (glow != null) glow.SetSize(size * 2.2f);

            // Runs on the first frame the eased progress reaches 1, that is once age is at least
            // seconds. Later frames keep the final size but skip this block.
            if (!full && p >= 1f)
            {
                full = true;
                // Scales whatever damage the projectile carries at that moment, so changes made to
                // hit.damage before full size are multiplied too.
                hit.damage *= fullMult;
                Fx.Ring(transform.position, size, size * 3f, ArColors.A(ArColors.Swell, 0.8f), 0.2f);
            }
        }

        private void Capture()
        {
            // Floored at 0.05, so the ratio division in Update never divides by a tiny or zero
            // base.
            baseSize = Mathf.Max(0.05f, trail.size);
            // Only children carrying SetScaleFromSizeAndExtraSize are rescaled; other child
            // visuals keep their own scale.
            foreach (SetScaleFromSizeAndExtraSize s in GetComponentsInChildren<SetScaleFromSizeAndExtraSize>())
                if (s != null) visuals.Add(new KeyValuePair<Transform, Vector3>(s.transform, s.transform.localScale));
        }
    }

    /// <summary>Rifled Barrel: faster, tighter and flatter bullets.</summary>
    public class ArRifledBarrelCard : ElnoTix.Cards.StatCard
    {
        protected override string Art { get { return "ar_rifled"; } }
        protected override string Section { get { return "ARSENAL"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected override bool AllowMultiple { get { return true; } }
        /// <summary>
        /// Assigns rather than adds: each configured value is written straight into the gun field,
        /// and GetStats shows the same values as percentages.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.projectileSpeed = ArCfg.RbSpeed.Value;
            gun.multiplySpread = ArCfg.RbSpread.Value;
            gun.gravity = ArCfg.RbDrop.Value;
        }
        protected override string GetTitle() { return "Rifled Barrel"; }
        protected override string GetDescription() { return "Spin-stabilised bullets fly fast, flat and true."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Bullet Speed", S.Pct(ArCfg.RbSpeed.Value)),
                S.Good("Spread", S.Pct(ArCfg.RbSpread.Value)),
                S.Good("Bullet Drop", S.Pct(ArCfg.RbDrop.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.ColdBlue; }
    }

    public class ArRubberRoundsCard : ElnoTix.Cards.StatCard
    {
        protected override string Art { get { return "ar_rubber"; } }
        protected override string Section { get { return "ARSENAL"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // A negative setting is floored to zero bounces.
            gun.reflects = Mathf.Max(0, ArCfg.RrBounces.Value);
            gun.speedMOnBounce = ArCfg.RrBounceSpeed.Value;
        }
        protected override string GetTitle() { return "Rubber Rounds"; }
        protected override string GetDescription() { return "Bullets bounce and pick up speed on every bounce."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Bounces", ArFmt.Plus(ArCfg.RrBounces.Value)),
                S.Good("Bounce Speed", S.Pct(ArCfg.RrBounceSpeed.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.MagicPink; }
    }

    public class ArMarksmanScopeCard : ElnoTix.Cards.StatCard
    {
        protected override string Art { get { return "ar_scope"; } }
        protected override string Section { get { return "ARSENAL"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.damageAfterDistanceMultiplier = ArCfg.ScFarDamage.Value;
            gun.projectileSpeed = ArCfg.ScSpeed.Value;
        }
        protected override string GetTitle() { return "Marksman Scope"; }
        protected override string GetDescription() { return "Bullets hit harder once they have flown 10m."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Far Damage", S.Pct(ArCfg.ScFarDamage.Value)),
                S.Good("Bullet Speed", S.Pct(ArCfg.ScSpeed.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.ColdBlue; }
    }

    public class ArTwinBarrelCard : ElnoTix.Cards.StatCard
    {
        protected override string Art { get { return "ar_twinbarrel"; } }
        protected override string Section { get { return "ARSENAL"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Clamped to 0..4 extra projectiles. GetStats applies the same clamp, so the shown
            // count matches what is assigned.
            gun.numberOfProjectiles = Mathf.Clamp(ArCfg.TbBullets.Value, 0, 4);
            gun.damage = ArCfg.TbDamage.Value;
            // A negative spread setting becomes 0.
            gun.spread = Mathf.Max(0f, ArCfg.TbSpread.Value);
        }
        protected override string GetTitle() { return "Twin Barrel"; }
        protected override string GetDescription() { return "Fire an extra bullet with every shot."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Bullets", ArFmt.Plus(Mathf.Clamp(ArCfg.TbBullets.Value, 0, 4))),
                S.Bad("Damage", S.Pct(ArCfg.TbDamage.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    public class ArHotLoadsCard : ElnoTix.Cards.StatCard
    {
        protected override string Art { get { return "ar_hotloads"; } }
        protected override string Section { get { return "ARSENAL"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Common; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.damage = ArCfg.HlDamage.Value;
            gun.projectileSpeed = ArCfg.HlSpeed.Value;
            gun.reloadTime = ArCfg.HlReload.Value;
        }
        protected override string GetTitle() { return "Hot Loads"; }
        protected override string GetDescription() { return "Overcharged powder: harder, faster bullets."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Damage", S.Pct(ArCfg.HlDamage.Value)),
                S.Good("Bullet Speed", S.Pct(ArCfg.HlSpeed.Value)),
                S.Bad("Reload Time", S.Pct(ArCfg.HlReload.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    /// <summary>
    /// Empty component that serves as the type argument of ArSwellingRoundsCard; it holds no state
    /// or logic.
    /// </summary>
    public class ArSwelling : MonoBehaviour { }

    public class ArSwellingRoundsCard : ElnoTix.Cards.ComponentCard<ArSwelling>
    {
        protected override string Art { get { return "ar_swelling"; } }
        protected override string Section { get { return "ARSENAL"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override bool AllowMultiple { get { return true; } }
        protected override string GetTitle() { return "Swelling Rounds"; }
        protected override string GetDescription() { return "Bullets swell as they fly: bigger and harder hitting."; }
        /// <summary>
        /// Shows the configured extra size, full-size damage multiplier and swell duration,
        /// formatted through ArPower.SizeBonus, S.Pct and ArFmt.Secs.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Max Size", ArPower.SizeBonus(ArCfg.SwExtra.Value)),
                S.Good("Full Damage", S.Pct(ArCfg.SwFullDamage.Value)),
                S.Good("Swell Time", ArFmt.Secs(ArCfg.SwSeconds.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.PoisonGreen; }
    }
}
