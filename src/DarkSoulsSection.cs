/*
 * Registers the DARK SOULS card set: BindConfig binds its config and records the card-name gates,
 * Build registers ten card classes with the card framework, and the two lifecycle hooks wipe its
 * runtime effects. Both hooks route through one Reset, so a battle start and a point end clear
 * exactly the same state.
 */
using BepInEx.Configuration;
using UnboundLib.Cards;
using ElnoTix.Sections.DarkSouls;
using ElnoTix.Core;

namespace ElnoTix.Sections
{
    internal static class DarkSoulsSection
    {
        internal const string Name = "DARK SOULS";

        // ==== Card names (card-select ids). Keep these exact for gates. ====
        internal const string Estus = "Estus Flask";
        internal const string Parry = "Parry Riposte";
        internal const string PowerWithin = "Power Within";
        internal const string SoulArrow = "Soul Arrow";
        internal const string Sunlight = "Sunlight Spear";
        internal const string Havel = "Havel's Ring";
        internal const string ChaosStorm = "Chaos Storm";
        internal const string CrystalSpear = "Crystal Soul Spear";
        internal const string Darkmoon = "Darkmoon Greatsword";
        internal const string ChaosBlade = "Chaos Blade";

        /// <summary>
        /// The gates are recorded here rather than in Build, so they take effect only once
        /// BindConfig has run. Each gate refers to cards only through the name constants above.
        /// </summary>
        internal static void BindConfig(ConfigFile cfg)
        {
            DkConfig.Bind(cfg);

            CardGate.RequireAny(ChaosStorm, PowerWithin);                 // needs Power Within
            CardGate.RequireAny(CrystalSpear, SoulArrow);                 // needs Soul Arrow
            // Darkmoon is given two separate name groups, Crystal Soul Spear and Sunlight Spear,
            // while the RequireAny lines above each take a single prerequisite name.
            CardGate.RequireEach(Darkmoon, new[] { CrystalSpear }, new[] { Sunlight });
            CardGate.RequireEach(ChaosBlade, new[] { Parry }, new[] { PowerWithin });
        }

        internal static void Build()
        {
            CustomCard.BuildCard<DkEstusCard>();
            CustomCard.BuildCard<DkParryCard>();
            CustomCard.BuildCard<DkPowerWithinCard>();
            CustomCard.BuildCard<DkSoulArrowCard>();
            CustomCard.BuildCard<DkSunlightCard>();
            CustomCard.BuildCard<DkHavelCard>();
            CustomCard.BuildCard<DkChaosStormCard>();
            CustomCard.BuildCard<DkCrystalSpearCard>();
            CustomCard.BuildCard<DkDarkmoonCard>();
            CustomCard.BuildCard<DkChaosBladeCard>();
        }

        internal static void OnBattleStart()
        {
            // One try covers all of Reset, so an exception in any clear step skips every later
            // step and is only logged as a warning. Because of Log?, nothing is written while the
            // logger is null.
            try { Reset(); }
            catch (System.Exception e) { Plugin.Log?.LogWarning("[DARK SOULS] battle start: " + e); }
        }

        internal static void OnPointEnd()
        {
            try { Reset(); }
            catch (System.Exception e) { Plugin.Log?.LogWarning("[DARK SOULS] point end: " + e); }
        }

        // Kill every bolt, parry window and DS stat multiplier the instant a battle or round ends.
        private static void Reset()
        {
            DkShots.ClearAll();
            DkParry.ClearAll();
            DkPowerWithin.ClearAll();
            DkChaosStorm.ClearAll();
            DkMoonWave.ClearAll();
            DkEstus.ResetAll();
        }
    }
}
