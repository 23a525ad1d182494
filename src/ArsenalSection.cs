/*
 * Registers the ARSENAL cards and resets their shared per-round state. Build first passes each
 * card title and its prerequisite lists to CardGate, then builds the nineteen card types through
 * CustomCard.BuildCard. The two round hooks differ. OnBattleStart sets ArmedAt to a short delay
 * ahead and runs Clear(true), which also rearms Hot Swap. OnPointEnd pushes ArmedAt back to
 * float.MaxValue and runs Clear(false). Each reset step inside Clear is wrapped on its own, so one
 * throwing helper does not stop the rest.
 */
using UnboundLib.Cards;

namespace ElnoTix.Sections
{
    internal static class ArsenalSection
    {
        internal const string Name = "ARSENAL";

        internal static void BindConfig(BepInEx.Configuration.ConfigFile cfg)
        {
            ElnoTix.Sections.Arsenal.ArCfg.Bind(cfg);
        }

        internal static void Build()
        {
            ElnoTix.Core.CardGate.RequireAny("Phase Rounds", "Tungsten Core");
            ElnoTix.Core.CardGate.RequireAny("Belt Feed", "Drum Magazine");
            // Splinter Rounds gets one list: the Carom Rounds title first, then every name in
            // ArNames.VanillaBounce, flattened into an array for the params argument.
            var bounceNames = new System.Collections.Generic.List<string>();
            bounceNames.Add("Carom Rounds");
            bounceNames.AddRange(ElnoTix.Sections.Arsenal.ArNames.VanillaBounce);
            ElnoTix.Core.CardGate.RequireAny("Splinter Rounds", bounceNames.ToArray());
            // Hot Swap and Storm Seeker each pass two one-title lists to RequireEach rather than a
            // single list to RequireAny.
            ElnoTix.Core.CardGate.RequireEach("Hot Swap",
                new[] { "Last Round" }, new[] { "Reload Volley" });
            ElnoTix.Core.CardGate.RequireEach("Storm Seeker",
                new[] { "Static Rounds" }, new[] { "Seeker Rounds" });

            CustomCard.BuildCard<ElnoTix.Sections.Arsenal.ArHollowPointCard>();
            CustomCard.BuildCard<ElnoTix.Sections.Arsenal.ArHairTriggerCard>();
            CustomCard.BuildCard<ElnoTix.Sections.Arsenal.ArDrumMagazineCard>();
            CustomCard.BuildCard<ElnoTix.Sections.Arsenal.ArMortarShellsCard>();
            CustomCard.BuildCard<ElnoTix.Sections.Arsenal.ArTungstenCoreCard>();
            CustomCard.BuildCard<ElnoTix.Sections.Arsenal.ArAnvilRoundsCard>();
            CustomCard.BuildCard<ElnoTix.Sections.Arsenal.ArSlingHolsterCard>();
            CustomCard.BuildCard<ElnoTix.Sections.Arsenal.ArPhaseRoundsCard>();
            CustomCard.BuildCard<ElnoTix.Sections.Arsenal.ArBeltFeedCard>();
            CustomCard.BuildCard<ElnoTix.Sections.Arsenal.ArSeekerRoundsCard>();
            CustomCard.BuildCard<ElnoTix.Sections.Arsenal.ArStaticRoundsCard>();
            CustomCard.BuildCard<ElnoTix.Sections.Arsenal.ArLastRoundCard>();
            CustomCard.BuildCard<ElnoTix.Sections.Arsenal.ArReloadVolleyCard>();
            CustomCard.BuildCard<ElnoTix.Sections.Arsenal.ArOpeningShotCard>();
            CustomCard.BuildCard<ElnoTix.Sections.Arsenal.ArPointBlankCard>();
            CustomCard.BuildCard<ElnoTix.Sections.Arsenal.ArCaromRoundsCard>();
            CustomCard.BuildCard<ElnoTix.Sections.Arsenal.ArSplinterRoundsCard>();
            CustomCard.BuildCard<ElnoTix.Sections.Arsenal.ArHotSwapCard>();
            CustomCard.BuildCard<ElnoTix.Sections.Arsenal.ArStormSeekerCard>();
            // The count is literal text, so it only matches the nineteen BuildCard calls above
            // while both are edited together.
            Plugin.Log?.LogInfo("[ARSENAL] Section built: 19 cards.");
        }

        internal static void OnBattleStart()
        {
            try {
                // ArmedAt becomes a time 0.75 s past now; for example, a Time.time of 12.0 gives
                // 12.75. It is set before Clear runs.
                ArmedAt = UnityEngine.Time.time + 0.75f;
                Clear(true);
            }
            catch (System.Exception e) { Plugin.Log?.LogWarning("[ARSENAL] battle start: " + e); }
        }

        internal static void OnPointEnd()
        {
            // float.MaxValue is also the field's starting value, and it is a time that
            // UnityEngine.Time.time cannot reach.
            try { ArmedAt = float.MaxValue; Clear(false); }
            catch (System.Exception e) { Plugin.Log?.LogWarning("[ARSENAL] point end: " + e); }
        }

        private static void Clear(bool battleStart)
        {
            Try(ElnoTix.Sections.Arsenal.ArReloadVolley.StopAll);
            Try(ElnoTix.Sections.Arsenal.ArShots.ClearAll);
            Try(ElnoTix.Sections.Arsenal.ArAmmo.ClearCache);
            // At point end the method stops after the three clears, so rearming Hot Swap happens
            // only at battle start.
            if (!battleStart) return;
            Try(ElnoTix.Sections.Arsenal.ArHotSwap.RearmAll);
        }

        /// <summary>
        /// Swallows the exception and logs only its message, without the stack trace, unlike the
        /// outer handlers, which log the whole exception.
        /// </summary>
        private static void Try(System.Action a)
        {
            try { a(); } catch (System.Exception e) { Plugin.Log?.LogWarning("[ARSENAL] round reset: " + e.Message); }
        }

        /// <summary>
        /// Stays at float.MaxValue until the first OnBattleStart.
        /// </summary>
        internal static float ArmedAt = float.MaxValue;
    }
}
