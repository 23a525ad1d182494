/*
 * Registers the BLASPHEMOUS II cards and resets their state between rounds. Card titles live in
 * constants, so the prerequisite rules given to CardGate in BindConfig use the same strings
 * everywhere. Battle start and point end both call the same ResetAll. It first clears the static
 * Glaive and Forge censer state. It then resets whichever per-card components each player from
 * BtPlayers.All carries, and finally empties the shared Sarmiento Dashing collection. Each hook
 * catches its own exception and logs its full text.
 */
using System;
using BepInEx.Configuration;
using ElnoTix.Core;
using ElnoTix.Sections.Blasphemous2;
using UnboundLib.Cards;
using UnityEngine;

namespace ElnoTix.Sections
{
    internal static class Blasphemous2Section
    {
        internal const string Name = "BLASPHEMOUS II";

        // Cards.
        internal const string Ruego        = "Ruego al Alba";
        internal const string Veredicto    = "Veredicto";
        internal const string Sarmiento    = "Sarmiento & Centella";
        internal const string Altarpiece   = "Altarpiece of Favours";
        internal const string Briar        = "Living Briar";
        internal const string Marks        = "Marks of Martyrdom";
        internal const string Miasma       = "Polluted Heart";
        internal const string Unwavering   = "The Unwavering One";
        internal const string Sisters      = "The Sisters";
        internal const string Glaive       = "Crimson Glaive";
        internal const string SilverStorm  = "Silver Storm";
        internal const string Forge        = "Forge and Thunder";
        internal const string BloodPact    = "Blood Pact";

        internal static void BindConfig(ConfigFile cfg)
        {
            // Unlike the ARSENAL section, prerequisites here are registered during config binding,
            // right after BtConfig.Bind.
            BtConfig.Bind(cfg);

            // Enhancements need their base cards.
            CardGate.RequireAny(Glaive, Ruego);
            CardGate.RequireAny(SilverStorm, Sarmiento);
            CardGate.RequireAny(Unwavering, Altarpiece);
            CardGate.RequireAny(Sisters, Altarpiece);
            // Forge pairs Veredicto from one list with Living Briar from the other, and Blood Pact
            // pairs Ruego with Marks the same way.
            CardGate.RequireEach(Forge, new[] { Veredicto }, new[] { Briar });
            CardGate.RequireEach(BloodPact, new[] { Ruego }, new[] { Marks });
        }

        internal static void Build()
        {
            // Two builds per line; the calls still run in left-to-right, top-to-bottom order.
            CustomCard.BuildCard<BtRuegoCard>();       CustomCard.BuildCard<BtVeredictoCard>();
            CustomCard.BuildCard<BtSarmientoCard>();   CustomCard.BuildCard<BtAltarpieceCard>();
            CustomCard.BuildCard<BtBriarCard>();       CustomCard.BuildCard<BtMarksCard>();
            CustomCard.BuildCard<BtMiasmaCard>();      CustomCard.BuildCard<BtUnwaveringCard>();
            CustomCard.BuildCard<BtSistersCard>();     CustomCard.BuildCard<BtGlaiveCard>();
            CustomCard.BuildCard<BtSilverStormCard>(); CustomCard.BuildCard<BtForgeCard>();
            CustomCard.BuildCard<BtBloodPactCard>();
            // Literal count that matches the thirteen BuildCard calls above.
            Plugin.Log?.LogInfo("[BLASPHEMOUS II] 13 cards registered.");
        }

        internal static void OnBattleStart()
        {
            try { ResetAll(); } catch (Exception e) { Plugin.Log?.LogWarning("[BLASPHEMOUS II] battle start: " + e); }
        }

        internal static void OnPointEnd()
        {
            try { ResetAll(); } catch (Exception e) { Plugin.Log?.LogWarning("[BLASPHEMOUS II] point end: " + e); }
        }

        private static void ResetAll()
        {
            // Static section state is cleared before any player's components are touched.
            BtGlaive.ClearAll();
            BtForgeCenser.ClearAll();
            foreach (var p in BtPlayers.All())
            {
                // The player is held as a Component so that GetComponent<T> can be called on it.
                // Each lookup returns null when the player lacks that card's behaviour, and the
                // null checks skip those.
                Component c = p;
                var r = c.GetComponent<BtRuego>();
                if (r != null) r.ResetForBattle();
                var v = c.GetComponent<BtVeredicto>();
                if (v != null) v.ResetForBattle();
                var s = c.GetComponent<BtSarmiento>();
                if (s != null) s.ResetForBattle();
                var b = c.GetComponent<BtBriar>();
                if (b != null) b.ResetForBattle();
                var m = c.GetComponent<BtMarks>();
                if (m != null) m.ResetForBattle();
                var f = c.GetComponent<BtForgeMarker>();
                if (f != null) f.ResetForBattle();
            }
            // The static Dashing collection is emptied last, after every player has been reset.
            BtSarmiento.Dashing.Clear();
        }
    }
}
