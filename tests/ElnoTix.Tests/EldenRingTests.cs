/*
 * Tests the Elden Ring cards by scripting fights and asserting hits on each player, health, gun
 * stats and spawned ElBolt objects. Tests that raise ElConfig.StepEvade restore it in finally.
 * Some tests hook ShootPojectileAction to alter P2's bullets or create a third player to receive
 * splash. The last tests cover card offers, stacking of copies, one count per shot, Unstoppable
 * bullets, and what PointEnd and BattleStart each reset.
 */
using System.Linq;
using ElnoTix.Core;
using ElnoTix.Example;
using ElnoTix.Sections.EldenRing;
using UnityEngine;
using Xunit;

namespace ElnoTix.Tests
{
    public class EldenRingTests
    {
        /// <summary>
        /// Plain bullet damage; Golden Vow's boosted hit, for example, is 55 × 1.25 = 68.75.
        /// </summary>
        private const float Bullet = 55f;

        [Fact]
        public void BloodhoundStepDashesAndLetsBulletsThrough()
        {
            Game.Point(new[] { "Bloodhound Step" });
            float evade = ElConfig.StepEvade.Value;
            // Raised to 2 for this test and restored in finally.
            ElConfig.StepEvade.Value = 2f;
            try
            {
                var hits = Game.Hits(Game.P1);
                float x = Game.P1.transform.position.x;
                // Left is held only during the Block call and zeroed after, yet P1 must end at
                // least 7 units left of where it started.
                Game.P1.data.input.direction = Vector3.left;
                Game.Block(Game.P1);
                Game.P1.data.input.direction = Vector3.zero;
                EngineLoop.Run(0.4f);
                Assert.True(x - Game.P1.transform.position.x >= 7f);
                Game.Fire(Game.P2, 0.02f);
                EngineLoop.Run(1f);
                Assert.Empty(hits);
            }
            finally { ElConfig.StepEvade.Value = evade; }
        }

        [Fact]
        public void CometAzurPrimedByABlockPoursABeam()
        {
            Game.Point(new[] { "Comet Azur" });
            var hits = Game.Hits(Game.P2);
            Game.Block(Game.P1);
            EngineLoop.Run(0.5f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(2f);
            // At least ten 9-damage ticks, and through Assert.Single with a value, exactly one 55
            // hit.
            Assert.True(hits.Count(h => h == 9f) >= 10);
            Assert.Single(hits, Bullet);
        }

        [Fact]
        public void MoonveilLoosesAWaveEveryThirdShot()
        {
            Game.Point(new[] { "Moonveil" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.7f);
            EngineLoop.Run(1f);
            // Sorted: one 40 wave and three 55 bullets from 0.7 s of fire; projectile speed ends
            // at 1.2.
            Assert.Equal(new[] { 40f, Bullet, Bullet, Bullet }, hits.OrderBy(h => h));
            Assert.Equal(1.2f, Game.Gun(Game.P1).projectileSpeed, 3);
        }

        [Fact]
        public void BlackFlameBurnsAShareOfMaxHealth()
        {
            Game.Point(new[] { "Black Flame" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(3.5f);
            // A 55 hit, then exactly ten 9.75 ticks in order.
            Assert.Equal(new[] { Bullet }.Concat(Enumerable.Repeat(9.75f, 10)), hits);
        }

        [Fact]
        public void RiversOfBloodHemorrhagesOnAFullBar()
        {
            Game.Point(new[] { "Rivers of Blood" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.6f);
            EngineLoop.Run(1f);
            // The fourth hit is 0.14 × 1000 + 18 = 158, and the cooldown becomes 0.3 × 0.85 =
            // 0.255.
            Assert.Equal(new[] { Bullet, Bullet, Bullet, 0.14f * 1000f + 18f }, hits);
            Assert.Equal(0.3f * 0.85f, Game.Gun(Game.P1).usedCooldown, 3);
        }

        [Fact]
        public void GlintbladePhalanxLaunchesItsBladesWithTheNextShot()
        {
            Game.Point(new[] { "Glintblade Phalanx" });
            var hits = Game.Hits(Game.P2);
            // Four idle seconds, then one shot: sorted hits are three 16 blades and a 55.
            EngineLoop.Run(4f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1.5f);
            Assert.Equal(new[] { 16f, 16f, 16f, Bullet }, hits.OrderBy(h => h));
        }

        [Fact]
        public void LionsClawDivesFromAMidAirJumpAndSlams()
        {
            Game.Point(new[] { "Lion's Claw" });
            Game.Place(Game.P2, -5f);
            var hits = Game.Hits(Game.P2);
            // The second jump comes 0.15 s after the first, while airborne; one 40 hit must land
            // and P2 must end above y = -4.5.
            Game.Jump(Game.P1);
            EngineLoop.Run(0.15f);
            Game.Jump(Game.P1);
            EngineLoop.Run(0.3f);
            Assert.Equal(new[] { 40f }, hits);
            Assert.True(Game.P2.transform.position.y > -4.5f);
        }

        [Fact]
        public void GoldenVowHitsHarderAndTakesLessOnceHurt()
        {
            Game.Point(new[] { "Golden Vow" });
            var taken = Game.Hits(Game.P1);
            var dealt = Game.Hits(Game.P2);
            Game.Fire(Game.P2, 0.4f);
            EngineLoop.Run(0.6f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(0.6f);
            // P2's two shots hit P1 for 55, then 44 (55 × 0.8); P1's shot deals 68.75.
            Assert.Equal(new[] { Bullet, Bullet * 0.8f }, taken);
            Assert.Equal(new[] { Bullet * 1.25f }, dealt);
        }

        [Fact]
        public void MimicTearMirrorsAShotAtHalfDamage()
        {
            Game.Point(new[] { "Mimic Tear" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // Sorted: the 27.5 mirror below the 55 original.
            Assert.Equal(new[] { Bullet * 0.5f, Bullet }, hits.OrderBy(h => h));
        }

        [Fact]
        public void RockSlingFlingsRocksWhenTheReloadEnds()
        {
            Game.Point(new[] { "Rock Sling" });
            Game.Place(Game.P2, 0f);
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.7f);
            // No bolts right after firing; three exist 1.5 s later, and a 24 hit lands within 1.5
            // s more.
            Assert.Empty(Object.FindObjectsOfType<ElBolt>());
            EngineLoop.Run(1.5f);
            Assert.Equal(3, Object.FindObjectsOfType<ElBolt>().Length);
            EngineLoop.Run(1.5f);
            Assert.Contains(24f, hits);
        }

        [Fact]
        public void NightCometBulletsHomeOnTheFoe()
        {
            Game.Point(new[] { "Night Comet" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f, new Vector2(1f, 0.2f).normalized);
            EngineLoop.Run(1.5f);
            // Aimed 0.2 upward; one homing 60.5 hit.
            Assert.Equal(new[] { Bullet * 1.1f }, hits);
        }

        [Fact]
        public void MohgsGreatRuneBlessesAHemorrhageWithAHealAndMoreDamage()
        {
            Game.Point(new[] { "Rivers of Blood", "Mohg's Great Rune" });
            // Max health 1250; a hemorrhage moves health from 1000 to 1100, then a plain shot hits
            // for 55 × 1.3 = 71.5.
            Assert.Equal(1250f, Game.P1.data.maxHealth, 3);
            Game.P1.data.health = 1000f;
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.6f);
            EngineLoop.Run(2f);
            Assert.Equal(1100f, Game.P1.data.health, 3);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(0.5f);
            Assert.Equal(Bullet * 1.3f, hits.Last(), 2);
        }

        [Fact]
        public void BloodflameBladeBleedsAndBurnsHarderAndItsHemorrhageBlasts()
        {
            Game.Point(new[] { "Bloodflame Blade" });
            // A third player at x = 10 with 1000 health receives the splash.
            Player p3 = PlayerManager.instance.CreatePlayer(new Vector2(10f, -5.5f));
            p3.data.health = p3.data.maxHealth = 1000f;
            var hits = Game.Hits(Game.P2);
            var splash = Game.Hits(p3);
            Game.Fire(Game.P1, 0.4f);
            EngineLoop.Run(0.6f);
            // 158 boosted by 1.25 gives 197.5; the splash's first hit must be half, 98.75, and
            // 14.62 must appear on both players.
            float hemorrhage = (0.14f * 1000f + 18f) * 1.25f;
            Assert.Contains(hemorrhage, hits);
            Assert.Contains(14.62f, hits);
            Assert.Equal(hemorrhage * 0.5f, splash[0], 2);
            Assert.Contains(14.62f, splash);
        }

        [Fact]
        public void TransientMoonlightStepCutsAndEndsWithAWave()
        {
            Game.Point(new[] { "Bloodhound Step", "Transient Moonlight" });
            Game.Place(Game.P2, -4f);
            var hits = Game.Hits(Game.P2);
            Game.P1.data.input.direction = Vector3.right;
            Game.P1.data.input.aimDirection = Vector3.left;
            Game.Block(Game.P1);
            EngineLoop.Run(0.5f);
            // Moving right while aiming left: a 25 cut, then a 40 × 1.5 = 60 wave.
            Assert.Equal(new[] { 25f, 40f * 1.5f }, hits);
        }

        [Fact]
        public void GatesOfferTheUnlocksAndCombosOnlyWithTheirCards()
        {
            Game.Point(new string[0]);
            Assert.False(Game.Offered("Night Comet"));
            Assert.False(Game.Offered("Mohg's Great Rune"));
            // Rock Sling, Rivers of Blood and Moonveil open Night Comet and Mohg's Great Rune;
            // Bloodflame Blade and Transient Moonlight also need Black Flame and Bloodhound Step.
            Host.Give(Game.P1, "Rock Sling", "Rivers of Blood", "Moonveil");
            Assert.True(Game.Offered("Night Comet"));
            Assert.True(Game.Offered("Mohg's Great Rune"));
            Assert.False(Game.Offered("Bloodflame Blade"));
            Assert.False(Game.Offered("Transient Moonlight"));
            Host.Give(Game.P1, "Black Flame", "Bloodhound Step");
            Assert.True(Game.Offered("Bloodflame Blade"));
            Assert.True(Game.Offered("Transient Moonlight"));
        }

        [Fact]
        public void ExtraCopiesAddBladesUpToTheCapAndVowCopiesStopCounting()
        {
            // Two Phalanx copies and five Golden Vow copies.
            Game.Point(Enumerable.Repeat("Glintblade Phalanx", 2).Concat(Enumerable.Repeat("Golden Vow", 5)).ToArray());
            var dealt = Game.Hits(Game.P2);
            var taken = Game.Hits(Game.P1);
            EngineLoop.Run(6f);
            Game.Fire(Game.P2, 0.4f);
            EngineLoop.Run(0.6f);
            // The second hit on P1 is 38.5 (55 × 0.7), and four of P1's hits must be 16 × 1.45 =
            // 23.2.
            Assert.Equal(new[] { Bullet, Bullet * 0.7f }, taken);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1.5f);
            Assert.Equal(4, dealt.Count(h => h == 16f * 1.45f));
        }

        [Fact]
        public void VolleysKeepTheirOwnIdsSoOtherBoltsHitOnlyThemselves()
        {
            Game.Point(new[] { "Glintblade Phalanx", "Mimic Tear" });
            var hits = Game.Hits(Game.P2);
            EngineLoop.Run(4f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1.5f);
            // Sorted: three 16 blades, a 27.5 mirror and a 55 original, each landing once.
            Assert.Equal(new[] { 16f, 16f, 16f, Bullet * 0.5f, Bullet }, hits.OrderBy(h => h));
        }

        [Fact]
        public void ShotsCountOnceHoweverManyBulletsAndUnstoppableOnesAreNotEvaded()
        {
            Game.Point(new[] { "Moonveil", "Bloodhound Step" });
            // Two projectiles per shot, yet exactly one 40 wave.
            Game.Gun(Game.P1).numberOfProjectiles = 2;
            var dealt = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.7f);
            EngineLoop.Run(1f);
            Assert.Single(dealt, 40f);

            var taken = Game.Hits(Game.P1);
            // Every later P2 bullet gets Unstoppable and must still hit P1 once for 55, despite
            // the step.
            Game.Gun(Game.P2).ShootPojectileAction += b => b.AddComponent<Unstoppable>();
            float evade = ElConfig.StepEvade.Value;
            ElConfig.StepEvade.Value = 2f;
            try
            {
                Game.P1.data.input.direction = Vector3.left;
                Game.Block(Game.P1);
                Game.P1.data.input.direction = Vector3.zero;
                EngineLoop.Run(0.4f);
                Game.Fire(Game.P2, 0.02f);
                EngineLoop.Run(1f);
            }
            finally { ElConfig.StepEvade.Value = evade; }
            Assert.Equal(new[] { Bullet }, taken);
        }

        [Fact]
        public void PointEndEndsBuffsAndBoltsButOnlyBattleStartUnprimesTheComet()
        {
            Game.Point(new[] { "Golden Vow", "Moonveil", "Comet Azur" });
            var taken = Game.Hits(Game.P1);
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(0.6f);
            Game.Block(Game.P1);
            // A bolt spawned by hand so PointEnd has one to clear; after one 0.02 s run none
            // remain, while the comet stays primed.
            ElBolt.Fire(Game.P1, ElBolt.Moon, Vector2.zero, Vector2.up, 40f, 1f, 1f);
            Host.PointEnd();
            EngineLoop.Run(0.02f);
            Assert.Empty(Object.FindObjectsOfType<ElBolt>());
            Assert.True(Game.P1.GetComponent<ElComet>().primed);
            EngineLoop.Run(0.5f);
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(0.6f);
            // Both P2 shots hit for a plain 55, so the second gets no Golden Vow reduction after
            // PointEnd; only BattleStart unprimes the comet.
            Assert.Equal(new[] { Bullet, Bullet }, taken);
            Host.BattleStart();
            Assert.False(Game.P1.GetComponent<ElComet>().primed);
        }
    }
}
