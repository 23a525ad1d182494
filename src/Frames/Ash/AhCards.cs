/*
 * Defines Ash's colour palette, its config entries and three card classes. Bind creates the
 * entries under three sections that FrFmt.Cfg names from the "ASH" tag. Each card's GetStats reads
 * the current entry values when it is called, so Bind must run before any stats are shown. Each
 * card also names the ability class it grants through its FrCard generic argument.
 */
using ElnoTix.Cards;
using ElnoTix.Util;

namespace ElnoTix.Sections.Frames.Ash
{
    /// <summary>
    /// Shared palette used by Ash's pips, projectiles, trails and cut effects.
    /// </summary>
    internal static class AhColors
    {
        internal static readonly UnityEngine.Color Crimson = FrColors.Hex("#ff2a44");
        internal static readonly UnityEngine.Color Ember = FrColors.Hex("#ff7a2a");
        internal static readonly UnityEngine.Color Steel = FrColors.Hex("#bcd6ff");
        internal static readonly UnityEngine.Color Smoke = FrColors.Hex("#5a4cc8");
        internal static readonly UnityEngine.Color Shadow = FrColors.Hex("#2a1d66");
        internal static readonly UnityEngine.Color Blood = FrColors.Hex("#d0102c");
    }

    internal static class AhCfg
    {
        /// <summary>
        /// These entries stay null until Bind runs. Any read of .Value before that, such as a
        /// card's GetStats, would throw.
        /// </summary>
        internal static BepInEx.Configuration.ConfigEntry<float> BleedShare, BleedSeconds;
        internal static BepInEx.Configuration.ConfigEntry<float> ShDamage, ShSpeed, ShTurn, ShRange, ShCooldown;
        internal static BepInEx.Configuration.ConfigEntry<int> ShCount;
        internal static BepInEx.Configuration.ConfigEntry<float> SmSeconds, SmRadius, SmStagger, SmPush, SmCooldown;
        internal static BepInEx.Configuration.ConfigEntry<float> TpRange, TpDamage, TpLaunch, TpCooldown;
        internal static BepInEx.Configuration.ConfigEntry<float> BsRange, BsDamage, BsGap, BsFinal, BsCooldown;
        internal static BepInEx.Configuration.ConfigEntry<int> BsStrikes;

        /// <summary>
        /// Registers every Ash setting on the given config file under three sections: Ash, Smoke
        /// &amp; Teleport, and Shadow Blade Storm.
        /// </summary>
        internal static void Bind(BepInEx.Configuration.ConfigFile c)
        {
            string an = FrFmt.Cfg("ASH", "Ash");
            // With the defaults, a 20-damage bullet hit bleeds for 0.30 × 20 = 6 over 3 seconds.
            // AhUtil.Bleed clamps the share to 0–2 and the duration to at least 0.5 seconds.
            BleedShare = c.Bind(an, "BleedShare", 0.30f, "Passive: your bullet hits bleed the foe for this share of the hit ...");
            BleedSeconds = c.Bind(an, "BleedSeconds", 3f, "... over this many seconds (canon: Ash's bleeds hit harder and last longer).");
            // The throw clamps this count to 1–6, but the card shows the raw value.
            ShCount = c.Bind(an, "ShurikenCount", 2, "Block: throw this many seeking shurikens.");
            ShDamage = c.Bind(an, "ShurikenDamage", 20f, "Per shuriken (x gun damage), plus a bleed.");
            ShSpeed = c.Bind(an, "ShurikenSpeed", 30f, "Flight speed.");
            // A projectile's turn rate is floored at 0, so a negative entry gives no seeking.
            ShTurn = c.Bind(an, "ShurikenTurn", 380f, "Degrees per second they turn toward their foe.");
            ShRange = c.Bind(an, "ShurikenSeekRange", 18f, "They seek the nearest foe within this range.");
            ShCooldown = c.Bind(an, "ShurikenCooldown", 3f, "Seconds.");
            // The smoke and teleport entries share one section because a single card grants both
            // techniques.
            string sm = FrFmt.Cfg("ASH", "Smoke & Teleport");
            SmSeconds = c.Bind(sm, "SmokeSeconds", 2.5f, "Double-tap block: Smoke Screen hides you from foes this long.");
            SmRadius = c.Bind(sm, "SmokeRadius", 4f, "Foes this close to the smoke bomb stagger.");
            SmStagger = c.Bind(sm, "SmokeStagger", 0.5f, "Stagger (stun) seconds.");
            SmPush = c.Bind(sm, "SmokePush", 9f, "Stagger knockback speed.");
            SmCooldown = c.Bind(sm, "SmokeCooldown", 6f, "Seconds.");
            TpRange = c.Bind(sm, "TeleportRange", 22f, "Air-jump with no jumps left: Teleport behind the nearest foe within this range ...");
            TpDamage = c.Bind(sm, "FinisherDamage", 26f, "... and strike (x gun damage), plus a bleed.");
            TpLaunch = c.Bind(sm, "FinisherLaunch", 12f, "Finisher knockback speed.");
            TpCooldown = c.Bind(sm, "TeleportCooldown", 4f, "Seconds.");
            // The Blade Storm entries live in their own section, so these plain keys (Range,
            // Cooldown) don't clash with the shuriken ones.
            string bs = FrFmt.Cfg("ASH", "Shadow Blade Storm");
            BsRange = c.Bind(bs, "Range", 20f, "Fire + block: shadow clones Blade Storm the nearest foe within this range.");
            BsStrikes = c.Bind(bs, "Strikes", 4, "Clone strikes.");
            BsDamage = c.Bind(bs, "StrikeDamage", 13f, "Per clone strike (x gun damage), plus a bleed.");
            BsGap = c.Bind(bs, "StrikeGap", 0.28f, "Seconds between strikes.");
            BsFinal = c.Bind(bs, "FinalDamage", 22f, "The closing cross-cut (x gun damage).");
            BsCooldown = c.Bind(bs, "Cooldown", 5f, "Seconds after the storm.");
        }
    }

    /// <summary>
    /// Grants AhAsh: shurikens thrown on block, plus the bleed passive that is applied through
    /// AhAsh.Dealt.
    /// </summary>
    public class AhAshCard : FrCard<AhAsh>
    {
        protected override string Art { get { return "fr_ah_frame"; } }
        protected override string Section { get { return "ASH"; } }
        protected override string GetTitle() { return "Ash"; }
        protected override string GetDescription() { return "Block: throw seeking shurikens. Your hits make foes bleed."; }
        /// <summary>
        /// Shuriken stats combine count and damage, e.g. "2x" followed by FrFmt.Num(20) with the
        /// defaults. Damage is shown as the config multiplier, before gun scaling.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Shurikens", AhCfg.ShCount.Value + "x" + FrFmt.Num(AhCfg.ShDamage.Value)),
                S.Good("Bleed", FrFmt.Pct0(AhCfg.BleedShare.Value)),
                S.Good("Cooldown", FrFmt.Secs(AhCfg.ShCooldown.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    /// <summary>
    /// Grants AhSmoke. Its stats show the smoke's hiding time, the finisher damage and the teleport
    /// cooldown, not the smoke cooldown.
    /// </summary>
    public class AhSmokeTeleportCard : FrCard<AhSmoke>
    {
        protected override string Art { get { return "fr_ah_smoke"; } }
        protected override string Section { get { return "ASH"; } }
        protected override string GetTitle() { return "Smoke & Teleport"; }
        protected override string GetDescription() { return "Double-tap block: Smoke Screen. Air-jump: Teleport and strike a foe."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Unseen", FrFmt.Secs(AhCfg.SmSeconds.Value)),
                S.Good("Finisher", FrFmt.Num(AhCfg.TpDamage.Value)),
                S.Good("Teleport CD", FrFmt.Secs(AhCfg.TpCooldown.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    /// <summary>
    /// Grants AhBladeStorm. It shows strike count × per-strike damage, then the separate closing
    /// cut.
    /// </summary>
    public class AhBladeStormCard : FrCard<AhBladeStorm>
    {
        protected override string Art { get { return "fr_ah_storm"; } }
        protected override string Section { get { return "ASH"; } }
        protected override string GetTitle() { return "Shadow Blade Storm"; }
        protected override string GetDescription() { return "Fire + block: shadow clones Blade Storm the nearest foe."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Strikes", AhCfg.BsStrikes.Value + "x" + FrFmt.Num(AhCfg.BsDamage.Value)),
                S.Good("Final Cut", FrFmt.Num(AhCfg.BsFinal.Value)),
                S.Good("Cooldown", FrFmt.Secs(AhCfg.BsCooldown.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }
}
