/*
 * Registers the BLASPHEMOUS cards and resets their state each point. BindConfig binds BlConfig and
 * then gives CardGate two kinds of rule: title-list prerequisites, and one predicate that refuses
 * Mea Culpa to a player while BlWeapon reports another weapon owned. Build creates eleven card
 * types and then calls BlRunner.Ensure. Both hooks share ResetAll and differ only in the newPoint
 * flag: true at battle start, false at point end. Only BlFervour.ResetFor receives that flag.
 * AllPlayers feeds the loop a filtered snapshot of the player list.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using ElnoTix.Core;
using ElnoTix.Sections.Blasphemous;
using UnboundLib.Cards;
using UnityEngine;

namespace ElnoTix.Sections
{
    internal static class BlasphemousSection
    {
        internal const string Name = "BLASPHEMOUS";

        // Cards.
        internal const string MeaCulpa   = "Mea Culpa";
        internal const string BileFlask  = "Bile Flask";
        internal const string Taranto    = "Taranto to My Sister";
        internal const string Aubade     = "Guardian's Aubade";
        internal const string Debla      = "Debla of the Lights";
        internal const string Lunge      = "Mea Culpa Lunge";
        internal const string Throw      = "Mea Culpa Throw";
        internal const string Vessel     = "Empty Bile Vessel";
        internal const string Cante      = "Cante Jondo";
        internal const string Saeta      = "Saeta Dolorosa";
        internal const string Apodictic  = "Apodictic Heart";

        internal static void BindConfig(ConfigFile cfg)
        {
            BlConfig.Bind(cfg);

            // Enhancements need their base cards.
            CardGate.RequireAny(Lunge, MeaCulpa);
            CardGate.RequireAny(Throw, MeaCulpa);
            CardGate.RequireAny(Vessel, BileFlask);
            // Cante Jondo lists three alternative base cards in one call.
            CardGate.RequireAny(Cante, Taranto, Aubade, Debla);
            CardGate.RequireEach(Saeta, new[] { Taranto }, new[] { Debla });
            // Apodictic Heart pairs Mea Culpa from one list with Guardian's Aubade from the other.
            CardGate.RequireEach(Apodictic, new[] { MeaCulpa }, new[] { Aubade });

            // One weapon title per player, across every section.
            CardGate.RequireRule(MeaCulpa, p => !BlWeapon.OwnsOtherWeapon(p, MeaCulpa));
        }

        internal static void Build()
        {
            CustomCard.BuildCard<BlMeaCulpaCard>();    CustomCard.BuildCard<BlBileFlaskCard>();
            CustomCard.BuildCard<BlTarantoCard>();     CustomCard.BuildCard<BlAubadeCard>();
            CustomCard.BuildCard<BlDeblaCard>();       CustomCard.BuildCard<BlLungeCard>();
            CustomCard.BuildCard<BlThrowCard>();       CustomCard.BuildCard<BlVesselCard>();
            CustomCard.BuildCard<BlCanteCard>();       CustomCard.BuildCard<BlSaetaCard>();
            CustomCard.BuildCard<BlApodicticCard>();
            // Called once all cards are built.
            BlRunner.Ensure();
            Plugin.Log?.LogInfo("[BLASPHEMOUS] 11 cards registered.");
        }

        internal static void OnBattleStart()
        {
            try { ResetAll(true); } catch (Exception e) { Plugin.Log?.LogWarning("[BLASPHEMOUS] battle start: " + e); }
        }

        internal static void OnPointEnd()
        {
            try { ResetAll(false); } catch (Exception e) { Plugin.Log?.LogWarning("[BLASPHEMOUS] point end: " + e); }
        }

        private static void ResetAll(bool newPoint)
        {
            // Four static clears run before the per-player loop.
            BlDash.ClearAll();
            BlStrikes.ClearAll();
            BlCanteThorn.ClearAll();
            BlShots.ClearAll();
            foreach (var p in AllPlayers())
            {
                // Fervour is reset for every player, whether or not they hold any of this
                // section's cards. The component resets below apply only where GetComponent finds
                // one.
                BlFervour.ResetFor(p, newPoint);
                var f = p.GetComponent<BlFlask>();
                if (f != null) f.ResetForPoint();
                var m = p.GetComponent<BlMeaCulpa>();
                if (m != null) m.ResetForPoint();
                var t = p.GetComponent<BlTaranto>();
                if (t != null) t.ResetForPoint();
                var a = p.GetComponent<BlAubade>();
                if (a != null) a.ResetForPoint();
                var c = p.GetComponent<BlCante>();
                if (c != null) c.ResetForPoint();
            }
        }

        // Skips null entries in the player list.
        internal static IEnumerable<Player> AllPlayers()
        {
            var pm = PlayerManager.instance;
            // A missing PlayerManager or player list yields an empty sequence rather than
            // throwing.
            if (pm == null || pm.players == null) yield break;
            // Iterates over a copy taken on first enumeration, so players added or removed during
            // the loop do not invalidate the enumerator.
            foreach (var p in new List<Player>(pm.players))
                if (p != null) yield return p;
        }
    }
}
