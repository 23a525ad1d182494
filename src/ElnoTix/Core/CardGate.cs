using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Core
{
    // Which cards the game may offer a player, by card title. The rules bite through the patch
    // below on the game's card draw.
    internal static class CardGate
    {
        private static readonly Dictionary<string, List<Func<Player, bool>>> Rules = new Dictionary<string, List<Func<Player, bool>>>();

        internal static void RequireAny(string title, params string[] anyOf)
        {
            RequireRule(title, p => HasAny(p, anyOf));
        }

        internal static void RequireEach(string title, params string[][] groups)
        {
            RequireRule(title, p => Array.TrueForAll(groups, g => HasAny(p, g)));
        }

        internal static void RequireRule(string title, Func<Player, bool> rule)
        {
            if (!Rules.TryGetValue(title, out var list)) Rules[title] = list = new List<Func<Player, bool>>();
            list.Add(rule);
        }

        // At most one of these titles per player.
        internal static void Exclusive(params string[] titles)
        {
            foreach (string t in titles)
            {
                string self = t;
                RequireRule(self, p => !Array.Exists(titles, o => o != self && Has(p, o)));
            }
        }

        internal static bool Has(Player p, string title)
        {
            return p != null && p.data != null && p.data.currentCards.Exists(c => c != null && c.cardName == title);
        }

        internal static bool Allowed(Player p, string title)
        {
            if (p == null || !Rules.TryGetValue(title, out var list)) return true;
            return list.TrueForAll(rule => rule(p));
        }

        private static bool HasAny(Player p, string[] titles)
        {
            return Array.Exists(titles, t => Has(p, t));
        }
    }

    // A drawn card that the picking player may not have is put back; the game draws again.
    [HarmonyPatch(typeof(CardChoice), "GetRanomCard")]
    internal static class CardGateOfferPatch
    {
        private static void Postfix(CardChoice __instance, ref GameObject __result)
        {
            if (__result == null || PlayerManager.instance == null) return;
            Player picker = PlayerManager.instance.players.Find(p => p.playerID == __instance.pickrID);
            CardInfo card = __result.GetComponent<CardInfo>();
            if (card != null && !CardGate.Allowed(picker, card.cardName)) __result = null;
        }
    }
}
