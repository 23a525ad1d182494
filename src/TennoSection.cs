/*
 * Registers the TENNO card set. Build registers eleven card classes and then records the name
 * gates, including one exclusive pair. The lifecycle hooks share Clear, and a battle start also
 * advances TnRound.Epoch and re-arms lifetime abilities. Every reset step runs through Try, so one
 * failure is logged without stopping the others.
 */
using BepInEx.Configuration;
using UnboundLib.Cards;
using ElnoTix.Sections.Tenno;
using ElnoTix.Core;

namespace ElnoTix.Sections
{
    internal static partial class TennoSection
    {
        internal const string Name = "TENNO";

        internal static void BindConfig(ConfigFile cfg) => TnConfig.Bind(cfg);

        internal static void Build()
        {
            CustomCard.BuildCard<TnVoidDashCard>();
            CustomCard.BuildCard<TnTransferenceCard>();
            CustomCard.BuildCard<TnArchwingCard>();
            CustomCard.BuildCard<TnRivenCard>();
            CustomCard.BuildCard<TnEnergizeCard>();
            CustomCard.BuildCard<TnSerrationCard>();
            CustomCard.BuildCard<TnSplitChamberCard>();
            CustomCard.BuildCard<TnOverloadCard>();
            CustomCard.BuildCard<TnVoidBlastCard>();
            CustomCard.BuildCard<TnVoidSlingCard>();
            CustomCard.BuildCard<TnLauncherCard>();

            CardGate.RequireAny("Split Chamber", "Serration", "Riven Mod");
            // Split Chamber is a prerequisite here and is also gated on the line above, so
            // Condition Overload can be reached through Serration or Riven Mod directly or through
            // Split Chamber.
            CardGate.RequireAny("Condition Overload", "Serration", "Split Chamber", "Riven Mod");
            CardGate.RequireAny("Void Blast", "Void Dash", "Transference");
            CardGate.RequireEach("Void Sling", new[] { "Void Dash" }, new[] { "Transference" });
            CardGate.RequireEach("Archwing Launcher", new[] { "Archwing" }, new[] { "Void Dash" });
            // Both cards marked exclusive here also require Void Dash through their RequireEach
            // gates above.
            CardGate.Exclusive("Void Sling", "Archwing Launcher");
            Plugin.Log?.LogInfo("[TENNO] Section built: 11 cards.");
        }

        // Clear round state at the instant a battle or a round ends,
        // and re-arm lifetime abilities on a battle start.
        internal static void OnBattleStart()
        {
            // The epoch advances first, before Clear and the re-arm steps, and only at a battle
            // start; a point end leaves it unchanged.
            TnRound.Epoch++;
            Clear();
            Try(TnVoidDash.RearmAll);
            Try(TnVoidSling.RearmAll);
            Try(TnLauncher.RearmAll);
            Try(TnArchwing.ResetAll);
        }

        internal static void OnPointEnd() => Clear();

        private static void Clear()
        {
            Try(TnDash.ClearAll);
            Try(TnFlight.ClearAll);
            Try(TnSpirit.ClearAll);
            Try(TnShell.ClearAll);
            Try(TnFireRate.ClearAll);
            Try(TnStatus.ClearAll);
            // This passes the Clear method of the current Pending collection, so that collection
            // is emptied inside the same wrapped call as the other steps.
            Try(TnVoidBlast.Pending.Clear);
        }

        private static void Try(System.Action a)
        {
            try { a(); }
            catch (System.Exception e) { Plugin.Log?.LogWarning("[TENNO] round reset: " + e); }
        }
    }
}
