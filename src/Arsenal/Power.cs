/*
 * Computes per-player effect strength from config and copy counts, and declares the ARSENAL cards
 * that attach marker components. ArPower turns a player's copies of a marker type into a number:
 * each curve adds a per-copy step to a base value for every copy past the first, then floors or
 * clamps the result. Each card subclasses ComponentCard with a marker type, may set gun fields in
 * Stats, and builds its text from ArCfg base values. So a card shows one copy's numbers, while
 * ArPower supplies the stacked ones.
 */
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Sections.Arsenal
{
    // ---------------------------------------------------------------- shared curve readers

    internal static class ArPower
    {
        /// <summary>Copies of T on this player, capped at <paramref name="max"/>.</summary>
        private static int N<T>(Player p, int max) where T : Component => Copies.Capped<T>(p, max);

        /// <summary>
        /// Turn rate multiplies the base by one plus the per-copy step for each extra capped copy;
        /// e.g. SkTurn 2, SkTurnPerCopy 0.5 and three copies give 2 × (1 + 0.5 × 2) = 4. Both
        /// config values are floored at zero before use.
        /// </summary>
        internal static float SeekTurn(Player p) => Mathf.Max(0f, ArCfg.SkTurn.Value) * (1f + Mathf.Max(0f, ArCfg.SkTurnPerCopy.Value) * (N<ArSeeker>(p, ArCfg.SkMaxCopies.Value) - 1));
        /// <summary>
        /// Range grows additively rather than multiplicatively: StRange 3, StRangePerCopy 1 and two
        /// copies give 3 + 1 × 1 = 4. The whole result is floored at zero.
        /// </summary>
        internal static float ZapRange(Player p) => Mathf.Max(0f, ArCfg.StRange.Value + Mathf.Max(0f, ArCfg.StRangePerCopy.Value) * (N<ArStatic>(p, ArCfg.StMaxCopies.Value) - 1));
        /// <summary>
        /// Same shape as ZapRange but reads the share values; it counts ArStatic copies with the
        /// same StMaxCopies cap, so range and share stop growing at the same copy count.
        /// </summary>
        internal static float ZapShare(Player p) => Mathf.Max(0f, ArCfg.StShare.Value + Mathf.Max(0f, ArCfg.StSharePerCopy.Value) * (N<ArStatic>(p, ArCfg.StMaxCopies.Value) - 1));
        /// <summary>
        /// Floored at 1 so the final-shot multiplier never weakens a bullet; e.g. LrDamage 1.5,
        /// per-copy 0.25 and three copies give 1.5 + 0.25 × 2 = 2.
        /// </summary>
        internal static float LastRoundMult(Player p) => Mathf.Max(1f, ArCfg.LrDamage.Value + Mathf.Max(0f, ArCfg.LrDamagePerCopy.Value) * (N<ArLastRound>(p, ArCfg.LrMaxCopies.Value) - 1));
        /// <summary>
        /// Unlike the float curves, copies here come from Copies.Of with no per-player cap, and the
        /// total is clamped to 1..4 instead; e.g. RvShots 1, per-copy 1 and five copies give 5,
        /// clamped to 4.
        /// </summary>
        internal static int VolleyShots(Player p) => Mathf.Clamp(ArCfg.RvShots.Value + Mathf.Max(0, ArCfg.RvShotsPerCopy.Value) * (Copies.Of<ArReloadVolley>(p) - 1), 1, 4);
        /// <summary>
        /// Floored at 1 like LastRoundMult, with copies capped by OsMaxCopies.
        /// </summary>
        internal static float OpenerMult(Player p) => Mathf.Max(1f, ArCfg.OsDamage.Value + Mathf.Max(0f, ArCfg.OsDamagePerCopy.Value) * (N<ArOpening>(p, ArCfg.OsMaxCopies.Value) - 1));
        /// <summary>
        /// Floored at 1. Only the close-range bonus scales with copies; the far value PbFar shown
        /// on the card takes no part here.
        /// </summary>
        internal static float CloseMult(Player p) => Mathf.Max(1f, ArCfg.PbClose.Value + Mathf.Max(0f, ArCfg.PbClosePerCopy.Value) * (N<ArPointBlank>(p, ArCfg.PbMaxCopies.Value) - 1));
        /// <summary>
        /// Refunds per bullet are clamped to 1..4, the same bounds the Carom card applies when it
        /// shows the base count.
        /// </summary>
        internal static int CaromRefunds(Player p) => Mathf.Clamp(ArCfg.CrRefunds.Value + Mathf.Max(0, ArCfg.CrRefundsPerCopy.Value) * (Copies.Of<ArCarom>(p) - 1), 1, 4);
        /// <summary>
        /// Splinter count is clamped to 1..6, the same bounds the Splinter card uses for its
        /// display.
        /// </summary>
        internal static int Splinters(Player p) => Mathf.Clamp(ArCfg.SpCount.Value + Mathf.Max(0, ArCfg.SpCountPerCopy.Value) * (Copies.Of<ArSplinter>(p) - 1), 1, 6);
    }

    // ---------------------------------------------------------------- cards

    /// <summary>Bullets home in on the nearest foe after a short delay, at a damage cost.</summary>
    public class ArSeekerRoundsCard : ComponentCard<ArSeeker>
    {
        protected override string Art => "ar_seeker";
        protected override string Section => "ARSENAL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Seeker copies stack; ArPower.SeekTurn counts how many this player holds, up to
        /// SkMaxCopies.
        /// </summary>
        protected override bool AllowMultiple => true;

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Damage is assigned the SkDamage config value, the cost the card lists as a bad stat.
            gun.damage = ArCfg.SkDamage.Value;
        }

        protected override string GetTitle() => ArNames.Seeker;
        protected override string GetDescription() => "After a moment in flight, bullets steer at the nearest foe.";
        /// <summary>
        /// The text shows the base delay and the per-copy turn step, not the turn rate itself; the
        /// stacked rate is computed by SeekTurn.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Homes After", ArFmt.Secs(ArCfg.SkDelay.Value)),
            S.Good("Turn Per Copy", ArFmt.Bonus(ArCfg.SkTurnPerCopy.Value)),
            S.Bad("Damage", S.Pct(ArCfg.SkDamage.Value))
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    }

    /// <summary>Bullets zap foes they fly past.</summary>
    public class ArStaticRoundsCard : ComponentCard<ArStatic>
    {
        protected override string Art => "ar_static";
        protected override string Section => "ARSENAL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Static sets no gun field in this class; its zap range and share come from ZapRange and
        /// ZapShare, keyed to copies of ArStatic, the type this card is built on.
        /// </summary>
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => ArNames.Static;
        protected override string GetDescription() => "Bullets zap foes they fly past, once per bullet. Stacks.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Zap Damage", ArFmt.Share(ArCfg.StShare.Value)),
            S.Good("Zap Range", ArFmt.Num(ArCfg.StRange.Value)),
            S.Good("Per Copy", ArFmt.Bonus(ArCfg.StSharePerCopy.Value))
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    /// <summary>The last bullet in the magazine deals bonus damage.</summary>
    public class ArLastRoundCard : ComponentCard<ArLastRound>
    {
        protected override string Art => "ar_lastround";
        protected override string Section => "ARSENAL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => ArNames.LastRound;
        protected override string GetDescription() => "The last bullet in your magazine hits like a truck.";
        /// <summary>
        /// Multipliers are shown as bonuses by subtracting 1, so LrDamage 1.5 reads "+50%".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Final Shot", ArFmt.Bonus(ArCfg.LrDamage.Value - 1f)),
            S.Good("Per Copy", ArFmt.Bonus(ArCfg.LrDamagePerCopy.Value))
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    // ---------------------------------------------------------------- volley

    /// <summary>Finishing a reload fires free shots at the shooter's aim.</summary>
    public class ArReloadVolleyCard : ComponentCard<ArReloadVolley>
    {
        protected override string Art => "ar_volley";
        protected override string Section => "ARSENAL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => ArNames.Volley;

        protected override string GetDescription() => "Finishing a reload fires a free shot at your aim. Stacks.";

        /// <summary>
        /// PerCopy shows the clamped base and the per-copy step, e.g. "1 +1"; the real total from
        /// VolleyShots is clamped again to 1..4 after stacking.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Free Shots", ArFmt.PerCopy(Mathf.Clamp(ArCfg.RvShots.Value, 1, 4), Mathf.Max(0, ArCfg.RvShotsPerCopy.Value))),
            S.Good("Shot Damage", ArFmt.Share(ArCfg.RvDamage.Value))
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    // ---------------------------------------------------------------- opening shot

    /// <summary>After a pause in firing, the next bullet hits heavy and flies fast.</summary>
    public class ArOpeningShotCard : ComponentCard<ArOpening>
    {
        protected override string Art => "ar_opening";
        protected override string Section => "ARSENAL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => ArNames.Opening;
        protected override string GetDescription() => "Your first shot after a pause is a heavy, fast opener.";
        /// <summary>
        /// OsDamage is shown as a bonus over 1, while OsSpeed is shown as a plain percent through
        /// S.Pct.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("After Idle", ArFmt.Secs(ArCfg.OsIdle.Value)),
            S.Good("Damage", ArFmt.Bonus(ArCfg.OsDamage.Value - 1f)),
            S.Good("Bullet Speed", S.Pct(ArCfg.OsSpeed.Value))
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    // ---------------------------------------------------------------- point-blank choke

    /// <summary>Hits close to the barrel deal bonus damage, far hits deal less.</summary>
    public class ArPointBlankCard : ComponentCard<ArPointBlank>
    {
        protected override string Art => "ar_pointblank";
        protected override string Section => "ARSENAL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => ArNames.PointBlank;
        /// <summary>
        /// The range appears in the description itself with at most one decimal, e.g. PbRange 4.5
        /// reads "4.5m" and 6 reads "6m".
        /// </summary>
        protected override string GetDescription()
            => $"Bullets hit hardest in the first {ArFmt.Num(ArCfg.PbRange.Value)}m of flight.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Close Damage", ArFmt.Bonus(ArCfg.PbClose.Value - 1f)),
            S.Good("Per Copy", ArFmt.Bonus(ArCfg.PbClosePerCopy.Value)),
            S.Bad("Far Damage", S.Pct(ArCfg.PbFar.Value))
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    // ---------------------------------------------------------------- carom rounds

    /// <summary>Bullets bounce, and every bounce refunds a bullet to the magazine.</summary>
    public class ArCaromRoundsCard : ComponentCard<ArCarom>
    {
        protected override string Art => "ar_carom";
        protected override string Section => "ARSENAL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;
        protected override bool AllowMultiple => true;

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Bounces are floored at zero and assigned to gun.reflects, overwriting the value the
            // field held at this point rather than adding to it.
            gun.reflects = Mathf.Max(0, ArCfg.CrBounces.Value);
        }

        protected override string GetTitle() => ArNames.Carom;
        protected override string GetDescription()
            => "Every bounce kicks a bullet back into your magazine.";
        /// <summary>
        /// "Refund/Bounce" is fixed text; the per-bullet cap comes from CaromRefunds and is shown
        /// here as a base plus a per-copy step.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Bounces", ArFmt.Plus(ArCfg.CrBounces.Value)),
            S.Good("Refund/Bounce", "+1"),
            S.Good("Max / Bullet", ArFmt.PerCopy(Mathf.Clamp(ArCfg.CrRefunds.Value, 1, 4), Mathf.Max(0, ArCfg.CrRefundsPerCopy.Value)))
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    }

    // ---------------------------------------------------------------- splinter rounds

    /// <summary>Bullets bounce, and every bounce sprays splinters off the surface.</summary>
    public class ArSplinterRoundsCard : ComponentCard<ArSplinter>
    {
        protected override string Art => "ar_splinter";
        protected override string Section => "ARSENAL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override bool AllowMultiple => true;

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Floors SpBounces at zero and assigns it to gun.reflects, the same write Carom Rounds
            // makes with CrBounces.
            gun.reflects = Mathf.Max(0, ArCfg.SpBounces.Value);
        }

        protected override string GetTitle() => ArNames.Splinter;
        protected override string GetDescription() => "Each bounce sprays sharp splinters off the wall.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Bounces", ArFmt.Plus(ArCfg.SpBounces.Value)),
            S.Good("Splinters", ArFmt.PerCopy(Mathf.Clamp(ArCfg.SpCount.Value, 1, 6), Mathf.Max(0, ArCfg.SpCountPerCopy.Value))),
            S.Good("Splinter Dmg", ArFmt.Share(ArCfg.SpShare.Value))
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
    }

    // ---------------------------------------------------------------- hot swap

    /// <summary>Firing the last bullet reloads instantly, on a cooldown; volleys crit.</summary>
    public class ArHotSwapCard : ComponentCard<ArHotSwap>
    {
        protected override string Art => "ar_hotswap";
        protected override string Section => "ARSENAL";
        /// <summary>
        /// This is the only component card in this file with no AllowMultiple override, and ArPower
        /// has no Hot Swap curve.
        /// </summary>
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => ArNames.HotSwap;
        protected override string GetDescription()
            => "Firing your last bullet reloads you instantly. Volleys crit.";
        /// <summary>
        /// Volley Damage is read from LrDamage, the same value the Last Round card shows as Final
        /// Shot, and is formatted as a bonus over 1.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Cooldown", ArFmt.Secs(ArCfg.HsCooldown.Value)),
            S.Good("Volley Damage", ArFmt.Bonus(ArCfg.LrDamage.Value - 1f))
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }
}
