/*
 * Drives each Ultrakill card through a scripted point and checks the damage recorded on P2 or P1.
 * It also checks health, positions, or static state such as UkCoins.All and UkRailcannon.Cooldown.
 * Tap raises a button passed by ref for one 0.02 s run and then lowers it, and that is how block
 * and jump presses are made. Shots go through Game.Fire with a duration and an optional aim.
 * Expected numbers are built from a 55 bullet, a 62 rail and the cards' multipliers.
 */
using System.Linq;
using ElnoTix.Example;
using ElnoTix.Sections.Ultrakill;
using UnityEngine;
using Xunit;

namespace ElnoTix.Tests
{
    public class UltrakillTests
    {
        private const float Bullet = 55f;

        // Holds a button for one frame.
        private static void Tap(ref bool button)
        {
            // Because the field is passed by ref, one helper can tap any bool input. It stays
            // raised for exactly one 0.02 s run.
            button = true;
            EngineLoop.Run(0.02f);
            button = false;
        }

        [Fact]
        public void MarksmanCoinRicochetsAShotIntoTheFoe()
        {
            Game.Point(new[] { "Marksman Coin" });
            var hits = Game.Hits(Game.P2);
            // The first shot tosses a coin straight up; the second catches it.
            Game.Fire(Game.P1, 0.4f, Vector2.up);
            EngineLoop.Run(1f);
            // The caught shot reaches P2 at 55 * 1.6 = 88 and is the only hit.
            Assert.Equal(new[] { Bullet * 1.6f }, hits);
        }

        [Fact]
        public void FeedbackerParriesABulletBackAndHeals()
        {
            Game.Point(new[] { "Feedbacker" });
            Game.P1.data.health = 500f;
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P2, 0.02f);
            // P2's bullet has flown for 0.25 s when P1 taps block. The parried bullet comes back
            // to P2 at 55 * 1.75 = 96.25, and P1 goes from 500 to 520.
            EngineLoop.Run(0.25f);
            Tap(ref Game.P1.data.input.shieldWasPressed);
            EngineLoop.Run(1.5f);
            Assert.Equal(new[] { Bullet * 1.75f }, hits);
            Assert.Equal(520f, Game.P1.data.health, 3);
        }

        [Fact]
        public void KnuckleblasterBlastsTheFoeAhead()
        {
            Game.Point(new[] { "Knuckleblaster" });
            Game.Place(Game.P2, -5.5f);
            // P1 is aimed at P2, who is placed at x -5.5, and one frame runs before the tap.
            Host.Aim(Game.P1, Game.P2);
            var hits = Game.Hits(Game.P2);
            EngineLoop.Run(0.02f);
            Tap(ref Game.P1.data.input.shieldWasPressed);
            EngineLoop.Run(0.3f);
            // A single 38 blast, and P2 is pushed from x -5.5 to the right of x 0.
            Assert.Equal(new[] { 38f }, hits);
            Assert.True(Game.P2.transform.position.x > 0f);
        }

        [Fact]
        public void WhiplashDragsAFoeOnAJumpWithNoneLeft()
        {
            Game.Point(new[] { "Whiplash" });
            var hits = Game.Hits(Game.P2);
            Tap(ref Game.P1.data.input.jumpWasPressed);
            EngineLoop.Run(0.2f);
            Game.P1.data.input.aimDirection = (Game.P2.transform.position - Game.P1.transform.position).normalized;
            // The first tap uses the normal jump. The second, aimed at P2 0.2 s later, finds no
            // jump left; it must land one 12 hit and pull P2 left of x 0.
            Tap(ref Game.P1.data.input.jumpWasPressed);
            EngineLoop.Run(0.8f);
            Assert.Equal(new[] { 12f }, hits);
            Assert.True(Game.P2.transform.position.x < 0f);
        }

        [Fact]
        public void ElectricRailcannonFiresARailThroughWalls()
        {
            Game.Point(new[] { "Electric Railcannon" });
            var wall = new GameObject("Wall");
            wall.transform.position = new Vector2(0f, -4f);
            // A 1 by 6 box at (0, -4) stands in the way. P2 still takes exactly one hit of 62, the
            // rail's damage.
            wall.AddComponent<BoxCollider2D>().size = new Vector2(1f, 6f);
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // The wall is destroyed before the assert, so it does not stay in the scene for later
            // tests if the check fails.
            Object.Destroy(wall);
            Assert.Equal(new[] { 62f }, hits);
        }

        [Fact]
        public void CoreEjectLobsACoreWhenTheMagazineEmpties()
        {
            Game.Point(new[] { "Core Eject" });
            Game.Place(Game.P2, -5f);
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.7f, new Vector2(1f, 1.7f).normalized);
            EngineLoop.Run(1.5f);
            float hit = Assert.Single(hits);
            // After 0.7 s of fire up and to the right, exactly one hit must land, between 20 and
            // 67.5. P2's lastSourceOfDamage must be P1, so the core's damage is counted as P1's.
            Assert.True(hit > 20f && hit < 45f * 1.5f);
            Assert.Same(Game.P1, Game.P2.data.lastSourceOfDamage);
        }

        [Fact]
        public void StaminaDashDashesAndBulletsPass()
        {
            Game.Point(new[] { "Stamina Dash" });
            var hits = Game.Hits(Game.P1);
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(0.2f);
            // 0.2 s after P2 fires, P1 holds down-right for one frame. P1 takes no hits and ends
            // right of x -2.
            Game.P1.data.input.direction = new Vector3(1f, -1f, 0f);
            EngineLoop.Run(0.02f);
            Game.P1.data.input.direction = Vector3.zero;
            EngineLoop.Run(1f);
            Assert.Empty(hits);
            Assert.True(Game.P1.transform.position.x > -2f);
        }

        [Fact]
        public void BloodIsFuelHealsMoreUpClose()
        {
            Game.Point(new[] { "Blood Is Fuel" });
            Game.P1.data.health = 500f;
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // The first shot heals 55 * 0.08 = 4.4, giving 504.4. The second assert is cumulative,
            // so the shot from x 4 heals 16.5 (55 * 0.30) to reach 500 + 55 * 0.38 = 520.9.
            Assert.Equal(500f + Bullet * 0.08f, Game.P1.data.health, 3);
            Game.Place(Game.P1, 4f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Assert.Equal(500f + Bullet * 0.38f, Game.P1.data.health, 3);
        }

        [Fact]
        public void StyleMeterRanksRaiseDamage()
        {
            Game.Point(new[] { "Style Meter" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // The expected second hit is rounded to two decimals the same way the damage is, so 55
            // * 1.06 is compared as 58.3.
            Assert.Equal(new[] { Bullet, Mathf.Round(Bullet * 1.06f * 100f) / 100f }, hits);
        }

        [Fact]
        public void RicoshotChainsTheRailThroughCoins()
        {
            Game.Point(new[] { "Marksman Coin", "Electric Railcannon", "Ricoshot" });
            var hits = Game.Hits(Game.P2);
            // Sorting descending makes the check independent of which hit lands first; the rail
            // leg comes to 139.5.
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // Two coins (Ricoshot adds one), each leg after a coin x1.5.
            Assert.Equal(new[] { 62f * 1.5f * 1.5f, Bullet }, hits.OrderByDescending(h => h));
        }

        [Fact]
        public void FistfulOfDollarPunchesTheCoin()
        {
            Game.Point(new[] { "Marksman Coin", "Feedbacker", "Fistful of Dollar" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f, Vector2.up);
            EngineLoop.Run(0.2f);
            // 0.2 s after the coin is tossed up, a block tap punches it. The one 45 hit shows that
            // neither the bullet nor the coin reaches P2 any other way.
            Tap(ref Game.P1.data.input.shieldWasPressed);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { 45f }, hits);
        }

        [Fact]
        public void GatesFollowTheCardsHeld()
        {
            Game.Point(new[] { "Marksman Coin" });
            // With only Marksman Coin held, Ricoshot and Blood Is Fuel are withheld while Style
            // Meter is offered. Giving Railcannon and Whiplash opens both.
            Assert.False(Game.Offered("Ricoshot"));
            Assert.False(Game.Offered("Blood Is Fuel"));
            Assert.True(Game.Offered("Style Meter"));
            Host.Give(Game.P1, "Electric Railcannon", "Whiplash");
            Assert.True(Game.Offered("Ricoshot"));
            Assert.True(Game.Offered("Blood Is Fuel"));
        }

        [Fact]
        public void CopiesAddCoinsAndShortenTheRail()
        {
            Game.Point(new[] { "Marksman Coin", "Marksman Coin", "Electric Railcannon", "Electric Railcannon" });
            Game.Fire(Game.P1, 0.02f, Vector2.up);
            EngineLoop.Run(0.02f);
            // Two Marksman Coin copies toss two coins from one shot. Two Railcannon copies cut the
            // 5 s cooldown to 5 * 0.8 = 4.
            Assert.Equal(2, UkCoins.All.Count);
            Assert.Equal(5f * 0.8f, UkRailcannon.Cooldown(Game.P1), 3);
        }

        [Fact]
        public void PointEndClearsAndBattleStartRearms()
        {
            Game.Point(new[] { "Marksman Coin", "Electric Railcannon" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f, Vector2.up);
            EngineLoop.Run(0.1f);
            Host.PointEnd();
            EngineLoop.Run(0.3f);
            // 0.3 s after PointEnd no coins remain. After BattleStart a plain shot again delivers
            // a 62 hit.
            Assert.Empty(UkCoins.All);
            Host.BattleStart();
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Assert.Contains(62f, hits);
        }

        [Fact]
        public void UnblockableBulletsAreNotParried()
        {
            Game.Point(new[] { "Feedbacker" });
            var hits = Game.Hits(Game.P1);
            // Each bullet P2 fires is flagged unblockable as it is spawned. The Feedbacker tap
            // then does not parry, and P1 takes a plain 55.
            Game.Gun(Game.P2).ShootPojectileAction += b => b.GetComponent<ProjectileHit>().unblockable = true;
            // The block is over when the bullet lands, the parry window is not.
            Game.Fire(Game.P2, 0.02f);
            Tap(ref Game.P1.data.input.shieldWasPressed);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { Bullet }, hits);
        }
    }
}
