/*
 * Exercises the Doom cards by placing both players, driving fire, block and movement input, and
 * comparing the hits each side takes with expected damage. Place and DoubleTap wrap positioning
 * and a two-tap move; Orbs counts live BFG orbs. Later tests check which finishers Game.Offered
 * reports as cards are given, and that two copies share one orb and one Glory Kill cooldown. They
 * also check that PointEnd and BattleStart clear and rearm card state, and that Blood Punch and
 * Quad Damage flags stack on one shot.
 */
using System.Linq;
using ElnoTix.Example;
using ElnoTix.Sections.Doom;
using UnityEngine;
using Xunit;

namespace ElnoTix.Tests
{
    public class DoomTests
    {
        /// <summary>
        /// Plain bullet damage; Berserk's reduced hit, for example, is expected at 55 × 0.6 = 33.
        /// </summary>
        private const float Bullet = 55f;

        private static void Place(Player p, float x)
        {
            // Puts the player on y = -5.5 at the given x, then calls Host.AimAtEachOther so aim
            // follows the new positions.
            p.transform.position = new Vector3(x, -5.5f, 0f);
            Host.AimAtEachOther();
        }

        private static void DoubleTap(Player p, float x)
        {
            // Each Press gets an action setting direction along x and one zeroing it; two presses
            // 0.02 s apart form the double tap.
            Game.Press(p, i => i.direction = Vector3.right * x, i => i.direction = Vector3.zero);
            EngineLoop.Run(0.02f);
            Game.Press(p, i => i.direction = Vector3.right * x, i => i.direction = Vector3.zero);
        }

        [Fact]
        public void BfgOrbZapsThenBursts()
        {
            Game.Point(new[] { "BFG 9000" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(3f);
            // Distinct keeps first appearances in order: a 55 bullet, 5-damage zaps, then a 50
            // burst.
            Assert.Equal(new[] { Bullet, 5f, 50f }, hits.Distinct());
        }

        [Fact]
        public void MeatHookPullsToTheFoeAndBlasts()
        {
            Game.Point(new[] { "Meat Hook" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // After the hook P2 must be less than 3 units to the right of P1.
            Assert.True(Game.P2.transform.position.x - Game.P1.transform.position.x < 3f);
            Assert.Equal(new[] { Bullet, 25f, Bullet }, hits);

            // Re-run with P2 at x = 0 moving right; hits is fetched again so only this run's hits
            // are compared.
            Game.Point(new[] { "Meat Hook" });
            Place(Game.P2, 0f);
            hits = Game.Hits(Game.P2);
            Game.P2.data.input.direction = Vector3.right;
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { Bullet, 25f, Bullet }, hits);
        }

        [Fact]
        public void CrucibleCleavesFoesAndCutsBullets()
        {
            Game.Point(new[] { "Crucible" });
            Place(Game.P2, -5f);
            var hits = Game.Hits(Game.P2);
            GameObject bullet = null;
            Game.Gun(Game.P2).ShootPojectileAction += b => bullet = b;
            Game.Fire(Game.P2, 0.02f);
            Game.Block(Game.P1);
            // Unity's overloaded == is also true for a destroyed object, so this passes whether
            // P2's bullet was never spawned or was removed.
            Assert.True(bullet == null);
            Assert.Equal(new[] { 55f }, hits);
        }

        [Fact]
        public void BerserkPunchesAndShrugsOffHitsBelowHalfHealth()
        {
            Game.Point(new[] { "Berserk" });
            Game.P1.data.health = 400f;
            Place(Game.P2, -6f);
            var hits = Game.Hits(Game.P2);
            // taken records hits on P1; within 0.1 s P2 at -6 must take one 28 punch.
            var taken = Game.Hits(Game.P1);
            EngineLoop.Run(0.1f);
            Assert.Equal(new[] { 28f }, hits);
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(0.5f);
            // P2's bullet reaches P1 at 33.
            Assert.Equal(new[] { Bullet * 0.6f }, taken);
        }

        [Fact]
        public void SlayerChainsawSawsANearFoeAndRefills()
        {
            Game.Point(new[] { "Slayer Chainsaw" });
            Place(Game.P2, -5f);
            var hits = Game.Hits(Game.P2);
            // Held upward for 1.3 s: three 14 hits, no reload running and 5 rounds loaded
            // afterward.
            Game.Fire(Game.P1, 1.3f, Vector2.up);
            EngineLoop.Run(0.5f);
            Assert.Equal(new[] { 14f, 14f, 14f }, hits);
            Assert.False(Game.Gun(Game.P1).isReloading);
            Assert.Equal(5, Game.Loaded(Game.P1));
        }

        [Fact]
        public void FlameBelchIgnitesAndABurningFoeHeals()
        {
            Game.Point(new[] { "Flame Belch" });
            Game.P1.data.health = 900f;
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(0.6f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(3f);
            // The hit total must be within 0.1 of 130, two bullets plus 20 of burn, and health
            // rises from 900 to 906.
            Assert.Equal(2 * Bullet + 20f, hits.Sum(), 1);
            Assert.Equal(906f, Game.P1.data.health, 2);
        }

        [Fact]
        public void QuadDamageDoublesShotsInItsWindow()
        {
            Game.Point(new[] { "Quad Damage" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(2.1f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(3f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // Shots at about 0, 2.1 and 5.1 s give 55, 110 and 55.
            Assert.Equal(new[] { Bullet, Bullet * 2f, Bullet }, hits);
        }

        [Fact]
        public void ShieldSawFliesBackAtTheShooter()
        {
            Game.Point(new[] { "Shield Saw" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(0.25f);
            Game.Block(Game.P1);
            EngineLoop.Run(1.5f);
            // P2's own shot, blocked 0.25 s in, comes back to P2 as a single 45 hit.
            Assert.Equal(new[] { 45f }, hits);
        }

        [Fact]
        public void SlayerDashDashesThroughBullets()
        {
            Game.Point(new[] { "Slayer Dash" });
            var taken = Game.Hits(Game.P1);
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(0.3f);
            DoubleTap(Game.P1, 1f);
            EngineLoop.Run(0.5f);
            // The double tap right carries P1 past x = -1 and nothing from P2's shot lands on P1.
            Assert.True(Game.P1.transform.position.x > -1f);
            Assert.Empty(taken);
        }

        [Fact]
        public void GloryKillExecutesAStaggeredFoe()
        {
            Game.Point(new[] { "Glory Kill" });
            Game.P1.data.health = 900f;
            Game.P2.data.health = 200f;
            Place(Game.P2, -5f);
            EngineLoop.Run(0.2f);
            Assert.True(Game.P2.data.dead);
            // P2 at 200 health dies within 0.2 s; P1 gains 30 to 930 and ends less than 1.5 units
            // from P2.
            Assert.Equal(930f, Game.P1.data.health, 2);
            Assert.True(Game.P2.transform.position.x - Game.P1.transform.position.x < 1.5f);
        }

        [Fact]
        public void BloodPunchChargesOnThreeHitsAndShockwaves()
        {
            Game.Point(new[] { "Blood Punch" });
            var hits = Game.Hits(Game.P2);
            for (int i = 0; i < 3; i++)
            {
                Game.Fire(Game.P1, 0.02f);
                EngineLoop.Run(0.6f);
            }
            EngineLoop.Run(1.5f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // Three plain hits, 1.5 s idle, then the fourth shot hits for 55 × 1.75 = 96.25
            // followed by a 30 shockwave.
            Assert.Equal(new[] { Bullet, Bullet, Bullet, Bullet * 1.75f, 30f }, hits);
        }

        [Fact]
        public void FlamingHookBurstsOnArrival()
        {
            Game.Point(new[] { "Meat Hook", "Flame Belch", "Flaming Hook" });
            Game.P1.data.health = 900f;
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Assert.Contains(35f, hits);
            // Only a 35 hit and health of at least 915 are required; other hits are not checked.
            Assert.True(Game.P1.data.health >= 915f);
        }

        [Fact]
        public void ShieldRushRamsWithTheDash()
        {
            Game.Point(new[] { "Shield Saw", "Slayer Dash", "Shield Rush" });
            Place(Game.P2, -2f);
            var hits = Game.Hits(Game.P2);
            DoubleTap(Game.P1, 1f);
            EngineLoop.Run(0.5f);
            // Dashing at P2 two units away gives one 40 hit.
            Assert.Equal(new[] { 40f }, hits);
        }

        /// <summary>
        /// Counts DmBfgOrb objects present in the scene.
        /// </summary>
        private static int Orbs() { return Object.FindObjectsOfType<DmBfgOrb>().Length; }

        [Fact]
        public void FinishersWaitForTheirCombos()
        {
            Game.Point(new string[0]);
            Assert.False(Game.Offered("Glory Kill"));
            Assert.False(Game.Offered("Blood Punch"));
            Host.Give(Game.P1, "Berserk", "Meat Hook", "Shield Saw");
            // Berserk, Meat Hook and Shield Saw open Glory Kill and Blood Punch, but Flaming Hook
            // and Shield Rush wait for Flame Belch and Slayer Dash.
            Assert.True(Game.Offered("Glory Kill"));
            Assert.True(Game.Offered("Blood Punch"));
            Assert.False(Game.Offered("Flaming Hook"));
            Assert.False(Game.Offered("Shield Rush"));
            Host.Give(Game.P1, "Flame Belch", "Slayer Dash");
            Assert.True(Game.Offered("Flaming Hook"));
            Assert.True(Game.Offered("Shield Rush"));
        }

        [Fact]
        public void CopiesShareOneBfgOrbAndOneGloryKillCooldown()
        {
            Game.Point(new[] { "BFG 9000", "BFG 9000" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            // Two copies still spawn one orb, and zap and burst rise to 6.25 and 62.5, 1.25 times
            // the single-copy 5 and 50.
            Assert.Equal(1, Orbs());
            EngineLoop.Run(3f);
            Assert.Equal(new[] { Bullet, 6.25f, 62.5f }, hits.Distinct());

            Game.Point(new[] { "Glory Kill", "Glory Kill" });
            Place(Game.P2, -5f);
            Game.P2.data.health = 200f;
            EngineLoop.Run(0.2f);
            Assert.True(Game.P2.data.dead);
            // P2 is revived by hand; with one shared cooldown the second Glory Kill must not land
            // within 1 s.
            Game.P2.data.dead = false;
            Game.P2.data.isPlaying = true;
            Game.P2.data.health = 200f;
            EngineLoop.Run(1f);
            Assert.False(Game.P2.data.dead);
        }

        [Fact]
        public void BattleStartRearmsAndPointEndClears()
        {
            Game.Point(new[] { "BFG 9000", "Quad Damage" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(2.2f);
            Host.PointEnd();
            // PointEnd removes the orb; firing afterward spawns none and deals a plain 55 until
            // BattleStart rearms it.
            Assert.Equal(0, Orbs());
            Game.Fire(Game.P1, 0.02f);
            Assert.Equal(0, Orbs());
            EngineLoop.Run(0.6f);
            Assert.Equal(Bullet, hits.Last());
            Host.BattleStart();
            Game.Fire(Game.P1, 0.02f);
            Assert.Equal(1, Orbs());
        }

        [Fact]
        public void ShotFlagsStackAndWaitForAShotThatFires()
        {
            Game.Point(new[] { "Blood Punch", "Quad Damage" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.7f);
            EngineLoop.Run(0.5f);
            Game.Fire(Game.P1, 0.3f);
            // Charged is checked before the shot that spends it; that hit is 55 × 2 × 1.75 =
            // 192.5, followed by a 30 shockwave.
            Assert.True(Game.P1.GetComponent<DmBloodPunchEffect>().Charged);
            EngineLoop.Run(0.8f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { Bullet, Bullet, Bullet, Bullet * 2f * 1.75f, 30f }, hits);
        }
    }
}
