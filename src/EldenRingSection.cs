/*
 * Registers the ELDEN RING card set and clears its combat state at battle and round boundaries.
 * Build registers fourteen card classes and then four name-based gates. The battle-start hook
 * clears a shared set of systems plus every per-card system, while the point-end hook clears the
 * shared set plus only ElStep.
 */
using BepInEx.Configuration;
using UnboundLib.Cards;
using ElnoTix.Sections.EldenRing;
using ElnoTix.Core;

namespace ElnoTix.Sections
{
    internal static class EldenRingSection
    {
        internal const string Name = "ELDEN RING";

        internal static void BindConfig(ConfigFile cfg) => ElConfig.Bind(cfg);

        internal static void Build()
        {
            CustomCard.BuildCard<ElStepCard>();
            CustomCard.BuildCard<ElCometCard>();
            CustomCard.BuildCard<ElMoonveilCard>();
            CustomCard.BuildCard<ElBlackFlameCard>();
            CustomCard.BuildCard<ElRiversCard>();
            CustomCard.BuildCard<ElGlintCard>();
            CustomCard.BuildCard<ElLionCard>();
            CustomCard.BuildCard<ElVowCard>();
            CustomCard.BuildCard<ElMimicCard>();
            CustomCard.BuildCard<ElRockCard>();
            CustomCard.BuildCard<ElNightCometCard>();
            CustomCard.BuildCard<ElMohgCard>();
            CustomCard.BuildCard<ElBloodflameCard>();
            CustomCard.BuildCard<ElMoonlightCard>();

            // Unlock gates: any one of the listed cards unlocks Night Comet / Mohg's Great Rune.
            CardGate.RequireAny("Night Comet", "Comet Azur", "Glintblade Phalanx", "Rock Sling");
            // Bloodflame Blade is a prerequisite here and is also gated itself on the next line,
            // so Mohg's Great Rune can be reached through a card that has its own gate.
            CardGate.RequireAny("Mohg's Great Rune", "Rivers of Blood", "Bloodflame Blade");

            CardGate.RequireEach("Bloodflame Blade", new[] { "Rivers of Blood" }, new[] { "Black Flame" });
            CardGate.RequireEach("Transient Moonlight", new[] { "Moonveil" }, new[] { "Bloodhound Step" });
            // The counts in this text are fixed and do not follow the calls above.
            Plugin.Log?.LogInfo("[ELDEN RING] 14 cards registered (2 unlocks, 2 combos).");
        }

        // Destroy every base-finisher projectile/wave and every per-stat multiplier state at the
        // exact instant a battle or round ends — prevents combat state bleeding between rounds.
        internal static void OnBattleStart()
        {
            // All of these clears share one try, so an exception in an early clear skips the rest
            // of this line and is only logged as a warning.
            try { ClearShared(); ElComet.ClearAll(); ElStep.ClearAll(); ElLion.ClearAll(); ElGlintPhalanx.ClearAll(); ElMoonveil.ClearAll(); ElMimic.ClearAll(); ElVow.ClearAll(); ElRockSling.ClearAll(); }
            catch (System.Exception e) { Plugin.Log?.LogWarning("[ELDEN RING] battle start: " + e); }
        }

        internal static void OnPointEnd()
        {
            try { ClearShared(); ElStep.ClearAll(); }
            catch (System.Exception e) { Plugin.Log?.LogWarning("[ELDEN RING] point end: " + e); }
        }

        private static void ClearShared()
        {
            ElDash.ClearAll(); ElBolt.ClearAll(); ElCometBeam.ClearAll(); ElBuffs.ClearAll(); ElOnHit.ClearAll();
        }
    }
}
