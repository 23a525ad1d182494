/*
 * Registers the DOOM card set and resets its runtime state between rounds. Build records four
 * name-based gates before it registers thirteen card classes. Both lifecycle hooks share Clear:
 * every call tears down live effects, and only a battle start then re-arms per-card abilities.
 * Each step runs through Try, so a step that fails is logged and the remaining steps still run.
 */
using BepInEx.Configuration;
using UnboundLib.Cards;
using ElnoTix.Sections.Doom;
using ElnoTix.Core;

namespace ElnoTix.Sections
{
    internal static class DoomSection
    {
        internal const string Name = "DOOM";

        internal static void BindConfig(ConfigFile cfg) => DmCfg.Bind(cfg);

        internal static void Build()
        {
            // Finishers gate:  Glory Kill   = Crucible    OR  Berserk OR Slayer Chainsaw
            //                  Blood Punch  = Glory Kill  OR  Berserk OR Crucible
            //                  Flaming Hook = Meat Hook   AND Flame Belch (both needed)
            //                  Shield Rush  = Shield Saw  AND Slayer Dash (both needed)
            CardGate.RequireAny("Glory Kill", new[] { "Crucible", "Berserk", "Slayer Chainsaw" });
            CardGate.RequireAny("Blood Punch", new[] { "Glory Kill", "Berserk", "Crucible" });
            CardGate.RequireEach("Flaming Hook", new[] { "Meat Hook" }, new[] { "Flame Belch" });
            CardGate.RequireEach("Shield Rush", new[] { "Shield Saw" }, new[] { "Slayer Dash" });

            CustomCard.BuildCard<DmBfgCard>();
            CustomCard.BuildCard<DmMeatHookCard>();
            CustomCard.BuildCard<DmCrucibleCard>();
            CustomCard.BuildCard<DmBerserkCard>();
            CustomCard.BuildCard<DmChainsawCard>();
            CustomCard.BuildCard<DmFlameBelchCard>();
            CustomCard.BuildCard<DmQuadCard>();
            CustomCard.BuildCard<DmShieldSawCard>();
            CustomCard.BuildCard<DmSlayerDashCard>();
            CustomCard.BuildCard<DmGloryKillCard>();
            CustomCard.BuildCard<DmBloodPunchCard>();
            CustomCard.BuildCard<DmFlamingHookCard>();
            CustomCard.BuildCard<DmShieldRushCard>();
            // The card count in this message is fixed text and is not derived from the BuildCard
            // calls above.
            Plugin.Log?.LogInfo("[DOOM] Section built: 13 cards.");
        }

        internal static void OnBattleStart() => Clear(battleStart: true);
        internal static void OnPointEnd() => Clear(battleStart: false);

        private static void Clear(bool battleStart)
        {
            Try(DmState.Clear);
            Try(DmDasher.StopAll);
            Try(DmBfgOrb.ClearAll);
            Try(DmHookChain.ClearAll);
            Try(DmSaw.ClearAll);
            Try(DmBerserkEffect.ResetAll);
            Try(DmBloodPunchEffect.ResetAll);
            Try(DmFlameBelchEffect.ClearAll);
            // A point end returns here, so the Rearm steps below run only for a battle start and
            // never at a point end.
            if (!battleStart) return;
            Try(DmBfgEffect.RearmAll);
            Try(DmMeatHookEffect.RearmAll);
            Try(DmGloryKillEffect.RearmAll);
            Try(DmChainsawEffect.RearmAll);
            Try(DmQuadEffect.RearmAll);
            Try(DmShieldSawEffect.RearmAll);
            Try(DmSlayerDashEffect.RearmAll);
        }

        /// <summary>
        /// Each step is wrapped on its own, so an exception in one step does not skip the resets
        /// after it. Because of Log?, the failure goes unrecorded when no logger is set.
        /// </summary>
        private static void Try(System.Action a)
        {
            try { a(); }
            catch (System.Exception e) { Plugin.Log?.LogWarning("[DOOM] round reset: " + e); }
        }
    }
}
