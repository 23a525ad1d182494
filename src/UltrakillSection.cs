/*
 * Binds ULTRAKILL settings, registers its card gates and eleven cards, and resets the section's
 * per-round state. Build adds the gate rules before building the cards. Both round hooks run
 * Clear, and only a battle start then rearms, refills and resets the abilities. Every step goes
 * through Try on its own, so one failing step is logged and the rest still run.
 */
using System;
using BepInEx.Configuration;
using UnboundLib.Cards;
using ElnoTix.Sections.Ultrakill;

namespace ElnoTix.Sections
{
    /// <summary>
    /// ULTRAKILL: gun skillshots and movement advancements.
    /// </summary>
    internal static partial class UltrakillSection
    {
        internal const string Name = "ULTRAKILL";

        internal static void BindConfig(ConfigFile cfg)
        {
            UkCfg.Bind(cfg);
        }

        internal static void Build()
        {
            Core.CardGate.RequireAny("Blood Is Fuel", "Knuckleblaster", "Feedbacker", "Whiplash", "Stamina Dash");
            Core.CardGate.RequireAny("Style Meter", "Marksman Coin", "Electric Railcannon", "Core Eject");
            // Two separate card-name arrays are passed for the same card; how they combine is
            // decided inside CardGate.
            Core.CardGate.RequireEach("Ricoshot", new[] { "Electric Railcannon" }, new[] { "Marksman Coin" });
            Core.CardGate.RequireEach("Fistful of Dollar", new[] { "Marksman Coin" }, new[] { "Feedbacker" });
            CustomCard.BuildCard<UkCoinCard>();
            CustomCard.BuildCard<UkFeedbackerCard>();
            CustomCard.BuildCard<UkKnuckleCard>();
            CustomCard.BuildCard<UkWhiplashCard>();
            CustomCard.BuildCard<UkRailCard>();
            CustomCard.BuildCard<UkCoreCard>();
            CustomCard.BuildCard<UkDashCard>();
            CustomCard.BuildCard<UkBloodCard>();
            CustomCard.BuildCard<UkStyleCard>();
            CustomCard.BuildCard<UkRicoshotCard>();
            CustomCard.BuildCard<UkFistfulCard>();
            // The 11 here is a literal and has to match the BuildCard calls above by hand.
            Plugin.Log?.LogInfo("[ULTRAKILL] Section built: 11 cards.");
        }

        internal static void OnBattleStart()
        {
            // Clear comes first so stale coins, hooks, bolts and movers are gone before the
            // abilities are rearmed.
            Clear();
            Try(UkMarksman.RearmAll);
            Try(UkRailcannon.RearmAll);
            Try(UkKnuckleblaster.RearmAll);
            Try(UkWhiplash.RearmAll);
            Try(UkCoreEject.RearmAll);
            Try(UkDash.RefillAll);
            Try(UkStyle.ResetAll);
        }

        internal static void OnPointEnd()
        {
            // No rearm here, so abilities used during a point stay spent until the next battle
            // start.
            Clear();
        }

        // Drops what nothing else clears; each step has its own guard, so Clear never throws.
        private static void Clear()
        {
            Try(UkCoins.ClearAll);
            Try(UkCore.ClearAll);
            Try(UkHook.ClearAll);
            Try(UkBolt.ClearAll);
            Try(UkFeedbacker.ClearAll);
            Try(UkMover.StopAll);
        }

        /// <summary>
        /// Swallows every exception after logging it; the "round reset" label appears for
        /// battle-start and point-end failures alike.
        /// </summary>
        private static void Try(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning("[ULTRAKILL] round reset: " + e);
            }
        }
    }
}
