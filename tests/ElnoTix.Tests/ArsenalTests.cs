/*
 * Checks each arsenal card in a two-player point. Game.Point deals the named cards to P1 (a second
 * array goes to P2), and Game.Hits lists, in order, every damage value a player takes. Game.Fire
 * holds the trigger while it advances the loop itself, and EngineLoop.Run gives bullets time to
 * land before the list is read. Expected damage is written as a multiple of the 55-point plain
 * shot, and cooldowns against a 0.3 s base, so each figure shows the card's factor. Several tests
 * rely on the 0.75 s arming delay that Game.Point sets and Host.PointEnd cancels.
 */
using System.Linq;
using ElnoTix.Example;
using ElnoTix.Sections;
using ElnoTix.Sections.Arsenal;
using UnityEngine;
using Xunit;

namespace ElnoTix.Tests
{
    public class ArsenalTests
    {
        /// <summary>
        /// The damage of a plain shot as these tests expect it; for example, Hollow Point's 55 ×
        /// 1.3 gives 71.5.
        /// </summary>
        private const float Bullet = 55f;

        [Fact]
        public void HollowPointHitsHarderAndFliesSlower()
        {
            Game.Point(new[] { "Hollow Point" });
            // The list is taken before firing so the hit lands in it; it fills as the loop runs,
            // so it is read only after EngineLoop.Run.
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // A single hit of 71.5 shows that the slower bullet still reaches P2 within the
            // one-second run.
            Assert.Equal(new[] { Bullet * 1.3f }, hits);
            Assert.Equal(0.85f, Game.Gun(Game.P1).projectileSpeed, 3);
        }

        [Fact]
        public void HairTriggerShootsFaster()
        {
            Game.Point(new[] { "Hair Trigger" });
            // 0.3 / 1.3 ≈ 0.231: the cooldown is divided by 1.3 rather than cut by 30%, and damage
            // drops to 0.9.
            Assert.Equal(0.3f / 1.3f, Game.Gun(Game.P1).usedCooldown, 3);
            Assert.Equal(0.9f, Game.Gun(Game.P1).damage, 3);
        }

        [Fact]
        public void DrumMagazineCarriesFourMoreRounds()
        {
            // The empty array deals P1 nothing, and the second array arms P2, which is the player
            // fired here.
            Game.Point(new string[0], new[] { "Drum Magazine" });
            int shots = 0;
            Game.Gun(Game.P2).ShootPojectileAction += b => shots++;
            // The count is final without a Run because Fire advances the loop itself. At 0.3 s per
            // shot, seven rounds leave in about 1.8 s, so stopping at 7 during a 2.5 s hold means
            // the magazine (3 + 4) ran dry and a reload began.
            Game.Fire(Game.P2, 2.5f);
            Assert.Equal(7, shots);
            Assert.True(Game.Gun(Game.P2).isReloading);
        }

        [Fact]
        public void MortarShellsDropHarder()
        {
            Game.Point(new[] { "Mortar Shells" });
            MoveTransform shell = null;
            // The handler gets the bullet object as it is fired, so shell is already set when Fire
            // returns and no Run is needed.
            Game.Gun(Game.P1).ShootPojectileAction += b => shell = b.GetComponent<MoveTransform>();
            Game.Fire(Game.P1, 0.02f);
            // The expected gravity is 20 (2 × 10) and the expected damage is 82.5 (55 × 1.5).
            Assert.Equal(2f * 10f, shell.gravity, 3);
            Assert.Equal(Bullet * 1.5f, shell.GetComponent<ProjectileHit>().damage, 3);
        }

        [Fact]
        public void TungstenCoreDealsAShareOfMaxHealth()
        {
            // A max health of 100 makes the card's share easy to read: the single hit is 55 + 3 =
            // 58.
            Game.Point(new[] { "Tungsten Core" }, health: 100f);
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Assert.Equal(Bullet + 3f, hits.Single(), 3);
        }

        [Fact]
        public void AnvilRoundsKnockHarderAndFireSlower()
        {
            Game.Point(new[] { "Anvil Rounds" });
            // Knockback is 2.2 and the cooldown is 0.3 × 1.15 = 0.345. The check below needs P2 to
            // be pushed more than half a unit toward +x within 0.6 s.
            Assert.Equal(2.2f, Game.Gun(Game.P1).knockback, 3);
            Assert.Equal(0.3f * 1.15f, Game.Gun(Game.P1).usedCooldown, 3);
            float x = Game.P2.transform.position.x;
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(0.6f);
            Assert.True(Game.P2.transform.position.x > x + 0.5f);
        }

        [Fact]
        public void SlingHolsterSpeedsFeet()
        {
            Game.Point(new[] { "Sling Holster" });
            // Both players walk right for 0.5 s. P1, who holds the card, must cover more than 1.05
            // times P2's distance, and its reload time is expected to be 0.9.
            Game.P1.data.input.direction = Vector3.right;
            Game.P2.data.input.direction = Vector3.right;
            float a = Game.P1.transform.position.x, b = Game.P2.transform.position.x;
            EngineLoop.Run(0.5f);
            Assert.True(Game.P1.transform.position.x - a > (Game.P2.transform.position.x - b) * 1.05f);
            Assert.Equal(0.9f, Game.Gun(Game.P1).reloadTime, 3);
        }

        [Fact]
        public void PhaseRoundsPassThroughWalls()
        {
            Game.Point(new[] { "Tungsten Core", "Phase Rounds" });
            var wall = new GameObject("Wall");
            // The 1 × 6 box centred at (0, -4) spans x -0.5 to 0.5 and y -7 to -1. A single
            // recorded hit on P2 means the bullet was not stopped there.
            wall.transform.position = new Vector2(0f, -4f);
            wall.AddComponent<BoxCollider2D>().size = new Vector2(1f, 6f);
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // The wall is destroyed before the assertion, so a failing check does not leave it in
            // the scene.
            Object.Destroy(wall);
            Assert.Single(hits);
        }

        [Fact]
        public void BeltFeedRefillsWithoutReloading()
        {
            Game.Point(new[] { "Drum Magazine", "Belt Feed" });
            Assert.Equal(8, Game.Ammo(Game.P1).maxAmmo);
            Game.Fire(Game.P1, 0.02f);
            Assert.Equal(7, Game.Loaded(Game.P1));
            EngineLoop.Run(1f);
            Assert.Equal(8, Game.Loaded(Game.P1));
        }

        [Fact]
        public void SeekerRoundsHomeOnTheFoe()
        {
            Game.Point(new[] { "Seeker Rounds" });
            // From across the arena, aimed well above the foe.
            Game.Place(Game.P1, -16f);
            var hits = Game.Hits(Game.P2);
            // (1, 0.2) normalised is about (0.981, 0.196), so a straight shot climbs 0.2 units per
            // unit across. A hit therefore means the bullet turned toward P2.
            Game.Fire(Game.P1, 0.02f, new Vector2(1f, 0.2f).normalized);
            EngineLoop.Run(1.5f);
            Assert.Single(hits);
        }

        [Fact]
        public void StaticRoundsZapAFoeTheyPass()
        {
            Game.Point(new[] { "Static Rounds" });
            var hits = Game.Hits(Game.P2);
            // This uses the seeker test's upward aim from the default spot. The bullet itself is
            // expected to miss, so the only entry is the zap of 55 × 0.35 = 19.25.
            Game.Fire(Game.P1, 0.02f, new Vector2(1f, 0.2f).normalized);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { Bullet * 0.35f }, hits);
        }

        [Fact]
        public void LastRoundHitsLikeATruck()
        {
            Game.Point(new[] { "Last Round" });
            var hits = Game.Hits(Game.P2);
            // A 0.7 s hold gives shots at about 0, 0.3 and 0.6 s, emptying the three-round
            // magazine. Only the last one doubles, so the hits are 55, 55 and 110.
            Game.Fire(Game.P1, 0.7f);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { Bullet, Bullet, Bullet * 2f }, hits);
        }

        [Fact]
        public void ReloadVolleyFiresAFreeShotAfterTheReload()
        {
            Game.Point(new[] { "Reload Volley" });
            // Running 0.8 s first passes the 0.75 s arming delay measured in
            // HooksArmAtBattleStartAndDisarmAtPointEnd, so the hook can fire.
            EngineLoop.Run(0.8f);
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.7f);
            EngineLoop.Run(2.5f);
            // Three magazine shots come first, then the free one at 55 × 0.85 = 46.75. Three
            // rounds loaded afterwards shows the free shot took nothing from the fresh magazine.
            Assert.Equal(new[] { Bullet, Bullet, Bullet, Bullet * 0.85f }, hits);
            Assert.Equal(3, Game.Loaded(Game.P1));
        }

        [Fact]
        public void OpeningShotHitsHarderAfterAPause()
        {
            Game.Point(new[] { "Opening Shot" });
            var hits = Game.Hits(Game.P2);
            // A 0.36 s hold fires twice, 0.3 s apart, and only the first shot follows a pause. The
            // 1.5 s wait restores the bonus, so the hits read 88, 55, 88.
            Game.Fire(Game.P1, 0.36f);
            EngineLoop.Run(1.5f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { Bullet * 1.6f, Bullet, Bullet * 1.6f }, hits);
        }

        [Fact]
        public void PointBlankChokeHitsHardUpCloseAndSoftFar()
        {
            Game.Point(new[] { "Point Blank Choke" });
            var hits = Game.Hits(Game.P2);
            // From the default spot the shot counts as far (55 × 0.85 = 46.75). After P1 moves to
            // x = 4, it counts as close (55 × 1.5 = 82.5).
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Game.Place(Game.P1, 4f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { Bullet * 0.85f, Bullet * 1.5f }, hits);
        }

        [Fact]
        public void CaromRoundsBounceAndRefundARound()
        {
            Game.Point(new[] { "Carom Rounds" });
            // The card gives one reflect. The 45-degree downward aim drives the bullet into the
            // floor, and the shot leaves 2 of 3 rounds; 0.2 s later the bounce has put one back.
            Assert.Equal(1, Game.Gun(Game.P1).reflects);
            Game.Fire(Game.P1, 0.02f, new Vector2(1f, -1f).normalized);
            Assert.Equal(2, Game.Loaded(Game.P1));
            EngineLoop.Run(0.2f);
            Assert.Equal(3, Game.Loaded(Game.P1));
        }

        [Fact]
        public void SplinterRoundsSprayAFoeNearTheBounce()
        {
            Game.Point(new[] { "Carom Rounds", "Splinter Rounds" });
            // The bullet meets the floor at 33 degrees; the lower splinter skims along it.
            Game.Place(Game.P1, 4.3f);
            var hits = Game.Hits(Game.P2);
            // (0.839, -0.545) is already about unit length, and atan(0.545 / 0.839) ≈ 33°. The
            // lone entry of 55 × 0.3 = 16.5 means the bullet itself misses and a splinter hits.
            Game.Fire(Game.P1, 0.02f, new Vector2(0.839f, -0.545f));
            EngineLoop.Run(1f);
            Assert.Equal(new[] { Bullet * 0.3f }, hits);
        }

        [Fact]
        public void HotSwapFinishesTheReloadOnTheLastBullet()
        {
            Game.Point(new[] { "Last Round", "Reload Volley", "Hot Swap" });
            EngineLoop.Run(0.8f);
            // The last of three rounds leaves about 0.6 s into the hold. Within 0.2 s after that,
            // the reload is already over with all three rounds loaded.
            Game.Fire(Game.P1, 0.7f);
            EngineLoop.Run(0.2f);
            Assert.False(Game.Gun(Game.P1).isReloading);
            Assert.Equal(3, Game.Loaded(Game.P1));
        }

        [Fact]
        public void StormSeekerZapsTwice()
        {
            Game.Point(new[] { "Static Rounds", "Seeker Rounds", "Storm Seeker" });
            var hits = Game.Hits(Game.P2);
            // Zaps close enough together to both land before the bullet does.
            float gap = ArCfg.SsZapGap.Value;
            ArCfg.SsZapGap.Value = 0.05f;
            try
            {
                Game.Fire(Game.P1, 0.02f, new Vector2(1f, 0.5f).normalized);
                EngineLoop.Run(1.5f);
            }
            finally { ArCfg.SsZapGap.Value = gap; }
            // Only zaps near 55 × 0.9 × 0.35 = 17.325 are counted, within 0.02, instead of
            // matching the whole list, because the bullet's own hit lands as well.
            Assert.Equal(2, hits.Count(h => Mathf.Abs(h - Bullet * 0.9f * 0.35f) < 0.02f));
        }

        [Fact]
        public void HooksArmAtBattleStartAndDisarmAtPointEnd()
        {
            Game.Point(new string[0]);
            // Game.Point arms the section 0.75 s ahead of the current time. PointEnd sets it to
            // float.MaxValue, a time the clock never reaches, so the hooks stay off until they are
            // armed again.
            Assert.Equal(Time.time + 0.75f, ArsenalSection.ArmedAt, 3);
            Host.PointEnd();
            Assert.Equal(float.MaxValue, ArsenalSection.ArmedAt);
        }

        [Fact]
        public void ReloadVolleyHoldsFireUntilArmed()
        {
            Game.Point(new[] { "Reload Volley" });
            var hits = Game.Hits(Game.P2);
            // Ending the point at once disarms the hooks. So only the three magazine hits land,
            // even though 2.5 s leaves time for a reload.
            Host.PointEnd();
            Game.Fire(Game.P1, 0.7f);
            EngineLoop.Run(2.5f);
            Assert.Equal(3, hits.Count);
        }

        [Fact]
        public void HotSwapRearmsOnlyAtBattleStart()
        {
            Game.Point(new[] { "Last Round", "Reload Volley", "Hot Swap" });
            EngineLoop.Run(0.8f);
            Game.Fire(Game.P1, 0.7f);
            EngineLoop.Run(0.3f);
            // This is the second emptying in the same point, and the swap is already spent, so a
            // normal reload is still running 0.2 s later.
            Game.Fire(Game.P1, 0.7f);
            EngineLoop.Run(0.2f);
            Assert.True(Game.Gun(Game.P1).isReloading);
            // Each 1.5 s run lets the normal reload finish before the next hold.
            EngineLoop.Run(1.5f);
            // PointEnd does not restore the swap; only Host.BattleStart does, after which the last
            // bullet again ends the reload.
            Host.PointEnd();
            Game.Fire(Game.P1, 0.7f);
            EngineLoop.Run(0.2f);
            Assert.True(Game.Gun(Game.P1).isReloading);
            EngineLoop.Run(1.5f);
            Host.BattleStart();
            Game.Fire(Game.P1, 0.7f);
            EngineLoop.Run(0.2f);
            Assert.False(Game.Gun(Game.P1).isReloading);
        }
    }
}
