/*
 * Binds THE FINALS settings, registers its cards and card gates, and resets its per-round state.
 * BindConfig passes the config file to TfConfig, and Build builds twelve cards before adding two
 * CardGate rules. Both round hooks start with the shared Cleanup and then rearm abilities. Each
 * hook runs everything inside one try, so an exception in any step skips the steps after it and is
 * logged as a warning instead of propagating.
 */
using System;
using BepInEx.Configuration;
using UnboundLib.Cards;
using ElnoTix.Sections.TheFinals;

namespace ElnoTix.Sections
{
    /// <summary>
    /// THE FINALS: movement cards plus playful support specials.
    /// </summary>
    internal static class TheFinalsSection
    {
        internal const string Name = "THE FINALS";

        internal static void BindConfig(ConfigFile cfg)
        {
            TfConfig.Bind(cfg);
        }

        internal static void Build()
        {
            CustomCard.BuildCard<TfChargeSlamCard>();
            CustomCard.BuildCard<TfGrappleCard>();
            CustomCard.BuildCard<TfCloakCard>();
            CustomCard.BuildCard<TfHealBeamCard>();
            CustomCard.BuildCard<TfGooCard>();
            CustomCard.BuildCard<TfMeshShieldCard>();
            CustomCard.BuildCard<TfDematCard>();
            CustomCard.BuildCard<TfDefibCard>();
            CustomCard.BuildCard<TfRpgCard>();
            CustomCard.BuildCard<TfThermalBoreCard>();
            CustomCard.BuildCard<TfWinchClawCard>();
            CustomCard.BuildCard<TfDomeCard>();
            Core.CardGate.RequireAny("Winch Claw", "Charge N Slam");
            Core.CardGate.RequireAny("Dome Shield", "Mesh Shield");
            // The count in this message is a literal and must be edited by hand whenever a
            // BuildCard line is added or removed above.
            Plugin.Log?.LogInfo("[THE FINALS] 12 cards registered (10 base, 2 unlocks).");
        }

        internal static void OnBattleStart()
        {
            try
            {
                // Leftover state from the last round is cleared before anything is rearmed, so
                // rearmed abilities start from empty state.
                Cleanup(false);
                TfChargeSlam.RearmAll();
                TfGrapple.RearmAll();
                TfWinchClaw.RearmAll();
                TfCloak.RearmAll();
                TfHealBeam.RearmAll();
                TfMeshShield.RearmAll();
                TfDome.RearmAll();
                TfDemat.RearmAll();
                TfDefib.RearmAll();
                TfRpg.RearmAll();
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning("[THE FINALS] battle start: " + e);
            }
        }

        internal static void OnPointEnd()
        {
            try
            {
                // Only the cloak is rearmed between points; every other ability is rearmed only at
                // the next battle start.
                Cleanup(true);
                TfCloak.RearmAll();
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning("[THE FINALS] point end: " + e);
            }
        }

        /// <summary>
        /// Shared by both hooks; the flag only reaches TfTunnel and TfDemat, and every other step
        /// runs the same way in both cases.
        /// </summary>
        private static void Cleanup(bool pointEnd)
        {
            TfGrapple.ClearAll();
            TfDash.ClearAll();
            TfHang.ClearAll();
            TfTunnel.ClearAll(pointEnd);
            TfMoveMods.ClearAll();
            TfRope.ClearAll();
            TfBarrier.ClearAll();
            TfHealing.StopAll();
            TfDemat.ClearAll(pointEnd);
            TfRocket.ClearAll();
            TfGoo.ClearAll();
            TfThermalBore.ClearAll();
        }
    }
}
