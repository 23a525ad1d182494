/*
 * Defines the crossplay fusion cards, each tying a CpCard to the effect component given as its
 * type argument. Each card takes its title from the matching CpFusions entry, keeps a fixed
 * description, art key and theme colour, and builds its stat lines from CpCfg values every time
 * GetStats runs. Several stats are clamped or floored before display, so out-of-range settings
 * still show bounded numbers.
 */
using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.Crossplay
{
    // Sacred Withdrawal + Mea Culpa.
    public class CpShrineCard : CpCard<CpShrineEffect>
    {
        protected override string Art { get { return "cp_shrine"; } }

        /// <summary>
        /// The title comes from the shared fusion entry, so a rename there also changes the card.
        /// </summary>
        protected override string GetTitle()
        {
            return CpFusions.Shrine.Title;
        }

        protected override string GetDescription()
        {
            // A fixed string that does not follow the configured numbers, unlike the stats.
            return "Mea Culpa swings loose Dismantle cuts. Slashes after a swing Cleave.";
        }

        /// <summary>
        /// Cuts per swing show clamped to 0..9, so a setting of 12 reads 9.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Cuts/Swing", Mathf.Clamp(CpCfg.SpCuts.Value, 0, 9).ToString()),
                S.Good("Cleave", CpText.Share(CpCfg.SpShotCleave.Value) + "HP"),
                S.Good("Cleave Time", CpText.Sec(CpCfg.SpShotSeconds.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DestructiveRed;
        }
    }

    // Alchemist's Flask + Flask Of Eternity Estus.
    public class CpFlaskCard : CpCard<CpFlaskEffect>
    {
        protected override string Art { get { return "cp_flask"; } }

        protected override string GetTitle()
        {
            return CpFusions.Flask.Title;
        }

        protected override string GetDescription()
        {
            return "Bile and Estus as one flask: drink standing still or when low.";
        }

        /// <summary>
        /// Swigs show the bonus floored at zero, so a negative setting reads Both+0.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Swigs", "Both+" + Mathf.Max(0, CpCfg.AfBonusSwigs.Value)),
                S.Good("Heal", CpText.Share(CpCfg.AfHeal.Value)),
                S.Good("Swig Frenzy", CpText.Bonus(CpCfg.AfFireRate.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.PoisonGreen;
        }
    }

    // Stormstone Staff + Stormveiled Briar.
    public class CpStormbriarCard : CpCard<CpStormbriarEffect>
    {
        protected override string Art { get { return "cp_stormbriar"; } }

        protected override string GetTitle()
        {
            return CpFusions.Stormbriar.Title;
        }

        protected override string GetDescription()
        {
            return "Hits grow storm thorns; every few seconds a bolt strikes, eating them.";
        }

        /// <summary>
        /// Bolt damage shows base and per-thorn amounts joined by a plus; Full Thorns is fixed
        /// text, not a config value.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Bolt Damage", CpText.Num(CpCfg.SgBoltDamage.Value) + "+" + CpText.Num(CpCfg.SgPerThorn.Value)),
                S.Good("Cooldown", CpText.Sec(CpCfg.SgCooldown.Value)),
                S.Good("Full Thorns", "Mute")
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.ColdBlue;
        }
    }

    // Infinite Drill + Drill Slam.
    public class CpDrillSlamCard : CpCard<CpDrillSlamEffect>
    {
        protected override string Art { get { return "cp_drillslam"; } }

        protected override string GetTitle()
        {
            return CpFusions.DrillSlam.Title;
        }

        protected override string GetDescription()
        {
            return "Your drill dash rams foes and ends in a slam that reloads your gun.";
        }

        /// <summary>
        /// All three stats pass their config values through without clamping.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Ram Damage", CpText.Num(CpCfg.DsRamDamage.Value)),
                S.Good("Slam Damage", CpText.Num(CpCfg.DsSlamDamage.Value)),
                S.Good("Next Volley", CpText.Bonus(CpCfg.DsVolleyDamage.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.FirepowerYellow;
        }
    }

    // Suzaku/Vermillion + Warhead.
    public class CpWarheadCard : CpCard<CpWarheadEffect>
    {
        protected override string Art { get { return "cp_warhead"; } }

        protected override string GetTitle()
        {
            return CpFusions.Warhead.Title;
        }

        protected override string GetDescription()
        {
            return "RPG-7 rockets carry a devil's payload: each blast scatters bomblets.";
        }

        /// <summary>
        /// Bomblets show clamped to 0..8. RPG reload shows the saved share: the cooldown factor is
        /// clamped to 0.2..1 and subtracted from 1, so 0.7 gives 0.3 and anything at or below 0.2
        /// gives 0.8.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Bomblets", Mathf.Clamp(CpCfg.DwBomblets.Value, 0, 8).ToString()),
                S.Good("Bomb Damage", CpText.Num(CpCfg.DwBombDamage.Value)),
                S.Good("RPG Reload", "-" + CpText.Share(1f - Mathf.Clamp(CpCfg.DwRpgCooldown.Value, 0.2f, 1f)))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DestructiveRed;
        }
    }

    // Plasma/Ex-Machina + Excalibur.
    public class CpExcaliburCard : CpCard<CpExcaliburEffect>
    {
        protected override string Art { get { return "cp_excalibur"; } }

        protected override string GetTitle()
        {
            return CpFusions.Excalibur.Title;
        }

        protected override string GetDescription()
        {
            return "Heavy Exalted swings fire a golden beam, then your waves hit harder.";
        }

        /// <summary>
        /// Beam damage goes through Num and wave damage through Bonus; the empowered time is in
        /// seconds.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Beam Damage", CpText.Num(CpCfg.ExBeamDamage.Value)),
                S.Good("Wave Damage", CpText.Bonus(CpCfg.ExShotDamage.Value)),
                S.Good("Empowered", CpText.Sec(CpCfg.ExShotSeconds.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.FirepowerYellow;
        }
    }

    // Photon Array/Tonitruus + Dogfight/Escort Jet.
    public class CpDogfightCard : CpCard<CpDogfightEffect>
    {
        protected override string Art { get { return "cp_dogfight"; } }

        protected override string GetTitle()
        {
            return CpFusions.Dogfight.Title;
        }

        protected override string GetDescription()
        {
            return "On Archwing, an escort plane strafes foes and fires as you shoot.";
        }

        /// <summary>
        /// Tracers per shot are clamped to 0..6 and the strafe run to 0..12 for display.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Tracers/Shot", Mathf.Clamp(CpCfg.AdTracersPerShot.Value, 0, 6).ToString()),
                S.Good("Strafe Run", Mathf.Clamp(CpCfg.AdStrafeTracers.Value, 0, 12).ToString()),
                S.Good("Tracer Dmg", CpText.Num(CpCfg.AdTracerDamage.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }
    }

    // Zenith/Dethcord + Blade.
    public class CpMoonCard : CpCard<CpMoonEffect>
    {
        protected override string Art { get { return "cp_moonveil"; } }

        protected override string GetTitle()
        {
            return CpFusions.Moon.Title;
        }

        protected override string GetDescription()
        {
            // The interval is raised to at least 1 before it reaches CpText.Ordinal, so zero or
            // negative settings read as every first shot.
            return "Every " + CpText.Ordinal(Mathf.Max(1, CpCfg.CmEvery.Value)) + " shot looses a moonlight wave flanked by two crescents.";
        }

        protected override CardInfoStat[] GetStats()
        {
            // Wave power prints with up to two decimals; the crescent count is fixed text, not a
            // config value.
            return new CardInfoStat[]
            {
                S.Good("Wave Power", "x" + CpCfg.CmWaveMult.Value.ToString("0.##")),
                S.Good("Crescents", "2"),
                S.Good("Crescent Dmg", CpText.Share(CpCfg.CmCrescentShare.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.EvilPurple;
        }
    }

    // Glintworks + Glintweaver.
    public class CpGlintWorksCard : CpCard<CpGlintWorksEffect>
    {
        protected override string Art { get { return "cp_glintworks"; } }

        protected override string GetTitle()
        {
            return CpFusions.GlintWorks.Title;
        }

        protected override string GetDescription()
        {
            return "Glintblades trace faster, you hold more, and each launch rains swords.";
        }

        protected override CardInfoStat[] GetStats()
        {
            // Trace speed prints with one decimal, and extra blades are clamped to 0..6.
            return new CardInfoStat[]
            {
                S.Good("Trace Speed", "x" + CpCfg.GwRegenMult.Value.ToString("0.#")),
                S.Good("Max Blades", "+" + Mathf.Clamp(CpCfg.GwExtraBlades.Value, 0, 6)),
                S.Good("Sword Rain", CpText.Share(CpCfg.GwRainShare.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.ColdBlue;
        }
    }
}
