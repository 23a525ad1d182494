using System.Collections.Generic;
using ElnoTix.Example;
using UnityEngine;
using Xunit;

// The engine and the plug-in are process-wide, as in the game: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElnoTix.Tests
{
    // Starts the plug-in the way the example does and sets up a point with the given cards.
    internal static class Game
    {
        internal static Player P1 { get { return Host.P1; } }
        internal static Player P2 { get { return Host.P2; } }

        internal static void Point(string[] p1Cards, string[] p2Cards = null, float health = 1000f)
        {
            Host.Start();
            Host.NewPoint(health);
            Host.Give(P1, p1Cards);
            Host.Give(P2, p2Cards ?? new string[0]);
            Host.BattleStart();
        }

        // Every damage the player takes, in order, to the hundredth.
        internal static List<float> Hits(Player p)
        {
            var hits = new List<float>();
            p.data.stats.WasDealtDamageAction += (damage, self) => hits.Add(Mathf.Round(damage.magnitude * 100f) / 100f);
            return hits;
        }

        // Holds fire with the given aim (at the other player when none) for the given time.
        internal static void Fire(Player p, float seconds, Vector2? aim = null)
        {
            Player other = p == P1 ? P2 : P1;
            if (aim.HasValue) p.data.input.aimDirection = aim.Value;
            else Host.Aim(p, other);
            p.data.input.shootIsPressed = true;
            EngineLoop.Run(seconds);
            p.data.input.shootIsPressed = false;
        }

        // Deals player 1 a hand from a pool of this card alone: the card the game's offer lets
        // through, or null when it holds the card back.
        internal static GameObject Offer(string title)
        {
            CardChoice choice = CardChoice.instance;
            CardInfo[] all = choice.cards;
            choice.cards = new[] { Host.Card(title) };
            try { choice.StartPick(1, P1.playerID); }
            finally { choice.cards = all; }
            return choice.spawnedCards.Count > 0 ? choice.spawnedCards[0] : null;
        }

        internal static bool Offered(string title) { return Offer(title) != null; }

        internal static void Place(Player p, float x) { p.transform.position = new Vector2(x, -5.5f); }

        // Holds an input for one frame.
        internal static void Press(Player p, System.Action<GeneralInput> down, System.Action<GeneralInput> up)
        {
            down(p.data.input);
            EngineLoop.Step();
            up(p.data.input);
        }

        // One press of block, aimed at the given player if any.
        internal static void Block(Player p, Player at = null)
        {
            if (at != null) Host.Aim(p, at);
            Press(p, i => i.shieldWasPressed = true, i => i.shieldWasPressed = false);
        }

        internal static void Jump(Player p) { Press(p, i => i.jumpWasPressed = true, i => i.jumpWasPressed = false); }

        internal static Gun Gun(Player p) { return p.data.weaponHandler.gun; }

        internal static GunAmmo Ammo(Player p) { return Gun(p).GetComponentInChildren<GunAmmo>(); }

        internal static int Loaded(Player p) { return ElnoTix.Sections.Arsenal.ArAmmo.Current(Ammo(p)); }
    }
}
