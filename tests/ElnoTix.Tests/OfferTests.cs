/*
 * Checks the card gates through the game's own offer, and checks card title fitting. Game.Offer
 * narrows the pool to one card and reports whether it was dealt to P1. The three gate cards and
 * their gates are registered once, guarded by a static flag; every test still starts a fresh point
 * first.
 */
using System.Linq;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Example;
using TMPro;
using UnboundLib.Cards;
using Xunit;

namespace ElnoTix.Tests
{
    // The card gates as the game's offer applies them, and the card text fitted as it is drawn.
    public class OfferTests
    {
        /// <summary>
        /// The test cards differ only by title, so each gate is tested on its own.
        /// </summary>
        public abstract class GateCard : StatCard
        {
            protected override string Art => "none";
            protected override string Section => "TESTS";
            protected override string GetDescription() => "";
            protected override CardInfoStat[] GetStats() => new CardInfoStat[0];
            protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        }

        public class LeftCard : GateCard { protected override string GetTitle() => "Gate Left"; }
        public class RightCard : GateCard { protected override string GetTitle() => "Gate Right"; }
        public class RuleCard : GateCard { protected override string GetTitle() => "Gate Rule"; }

        /// <summary>
        /// Keeps the test cards from being registered and built twice when several tests call
        /// Start.
        /// </summary>
        private static bool built;

        private static void Start(string[] cards)
        {
            // The point starts before the guard, so Host.Start has run before the first
            // registration.
            Game.Point(cards);
            if (built) return;
            built = true;
            CardGate.Exclusive("Gate Left", "Gate Right");
            // The rule reads live health, so RuleDecidesPerPlayer can block the card by dropping
            // P1 to 10.
            CardGate.RequireRule("Gate Rule", p => p.data.health > 50f);
            CustomCard.BuildCard<LeftCard>();
            CustomCard.BuildCard<RightCard>();
            CustomCard.BuildCard<RuleCard>();
        }

        [Fact]
        public void RequireAnyWaitsForOneOfItsCards()
        {
            Start(new[] { "Hollow Point" });
            // Phase Rounds waits until P1 holds one of its required cards; Tungsten Core satisfies
            // it.
            Assert.False(Game.Offered("Phase Rounds"));
            Host.Give(Game.P1, "Tungsten Core");
            Assert.True(Game.Offered("Phase Rounds"));
        }

        [Fact]
        public void RequireEachWaitsForEveryGroup()
        {
            Start(new[] { "Last Round" });
            Assert.False(Game.Offered("Hot Swap"));
            Host.Give(Game.P1, "Reload Volley");
            Assert.True(Game.Offered("Hot Swap"));
        }

        [Fact]
        public void ExclusiveOffersOneOfTheSet()
        {
            Start(new string[0]);
            Assert.True(Game.Offered("Gate Right"));
            Host.Give(Game.P1, "Gate Left");
            // Once P1 holds Gate Left, Gate Right is no longer offered.
            Assert.False(Game.Offered("Gate Right"));
        }

        [Fact]
        public void RuleDecidesPerPlayer()
        {
            Start(new string[0]);
            Assert.True(Game.Offered("Gate Rule"));
            Game.P1.data.health = 10f;
            Assert.False(Game.Offered("Gate Rule"));
        }

        [Fact]
        public void CardHeldWithoutCopiesIsNotOfferedAgain()
        {
            Start(new[] { "Last Round", "Reload Volley", "Hot Swap" });
            // P1 already holds Hot Swap and its prerequisites, yet it is not offered again.
            Assert.False(Game.Offered("Hot Swap"));
        }

        [Fact]
        public void LongTitleShrinksToFitItsCard()
        {
            Start(new string[0]);
            TextMeshProUGUI title = Game.Offer("Point Blank Choke").GetComponentInChildren<CardInfoDisplayer>().nameText;
            Assert.True(title.fontSize < 30f);
            // The title must shrink below size 30 and its unbounded preferred width must fit
            // within 200.
            Assert.True(title.GetPreferredValues(title.text, float.PositiveInfinity, float.PositiveInfinity).x <= 200f);
        }
    }
}
