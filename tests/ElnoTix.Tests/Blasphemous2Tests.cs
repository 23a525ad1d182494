/*
 * Checks a second card set with the same two-player harness. These cards are set off by Game.Block
 * (which can take a target player), by shots, by parries, by jumps and by nearness. Game.Place
 * puts a player at a given x to set the range an attack must reach, and EngineLoop.Run advances
 * time until the listed damage settles. Expected values are built from the 55-point bullet times
 * card factors and rounded by R, because whole lists are compared with no tolerance. The later
 * tests check that copies merge, that follow-up cards unlock only after their base cards, and that
 * Host.PointEnd clears stacks, marks and the riposte.
 */
using System.Linq;
using ElnoTix.Core;
using ElnoTix.Example;
using ElnoTix.Sections;
using ElnoTix.Sections.Blasphemous2;
using UnityEngine;
using Xunit;

namespace ElnoTix.Tests
{
    public class Blasphemous2Tests
    {
        private const float Bullet = 55f;

        /// <summary>
        /// Rounds to hundredths. 55 × 1.08 = 59.4 stays as it is, while a product such as 55 × 1.1
        /// × 1.9 = 114.95 is pinned to two places, so float error in the factors cannot break an
        /// exact match.
        /// </summary>
        private static float R(float v) { return Mathf.Round(v * 100f) / 100f; }

        [Fact]
        public void RuegoSlashesAndAParryArmsARiposte()
        {
            Game.Point(new[] { "Ruego al Alba" });
            // At x = -5, P2 is within reach of the slash that Block(P1, P2) aims at it, which
            // gives the 42.
            Game.Place(Game.P2, -5f);
            var hits = Game.Hits(Game.P2);
            Game.Block(Game.P1, Game.P2);
            // P2 then moves to x = 8, beyond the slash, so its next entry can only come from P1's
            // bullet.
            Game.Place(Game.P2, 8f);
            EngineLoop.Run(4f);
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(0.3f);
            // P1 blocks 0.3 s after P2 fires, while that bullet is still in flight. The parry arms
            // the riposte that doubles P1's next shot to 110.
            Game.Block(Game.P1);
            EngineLoop.Run(0.3f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { 42f, Bullet * 2f }, hits);
        }

        [Fact]
        public void VeredictoSmashesAndBurns()
        {
            Game.Point(new[] { "Veredicto" });
            Game.Place(Game.P2, -5f);
            var hits = Game.Hits(Game.P2);
            // One smash of 36 is followed by more than two burn ticks, which together add up to 18
            // within the 2.5 s run.
            Game.Block(Game.P1);
            EngineLoop.Run(2.5f);
            Assert.Equal(36f, hits[0]);
            Assert.True(hits.Count > 2);
            Assert.Equal(18f, hits.Skip(1).Sum(), 2);
        }

        [Fact]
        public void SarmientoBuildsDestrezaAndLungesThroughFoes()
        {
            Game.Point(new[] { "Sarmiento & Centella" });
            var hits = Game.Hits(Game.P2);
            // Three shots go out half a second apart. Each hit after the first carries one more
            // stack at 8% apiece, giving 55, 59.4 and 63.8.
            for (int i = 0; i < 3; i++)
            {
                Game.Fire(Game.P1, 0.02f);
                EngineLoop.Run(0.5f);
            }
            Game.Place(Game.P1, 3f);
            // With three stacks, the lunge hits for 26 + 7 × 3 = 47 and carries P1 from x = 3 to
            // beyond x = 9.
            Game.Block(Game.P1, Game.P2);
            EngineLoop.Run(0.3f);
            Assert.Equal(new[] { Bullet, R(Bullet * 1.08f), R(Bullet * 1.16f), 26f + 7f * 3f }, hits);
            Assert.True(Game.P1.transform.position.x > 9f);
        }

        [Fact]
        public void AltarpieceRaisesDamageAmmoAndReload()
        {
            Game.Point(new[] { "Altarpiece of Favours" });
            var hits = Game.Hits(Game.P2);
            // 55 × 1.15 = 63.25. The same card raises max ammo to 5 and sets the reload time to
            // 0.85.
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { R(Bullet * 1.15f) }, hits);
            Assert.Equal(5, Game.Ammo(Game.P1).maxAmmo);
            Assert.Equal(0.85f, Game.Gun(Game.P1).reloadTime, 3);
        }

        [Fact]
        public void LivingBriarCallsABoltOnACooldown()
        {
            Game.Point(new[] { "Living Briar" });
            var hits = Game.Hits(Game.P2);
            // A 0.5 s hold fires at about 0 and 0.3 s. The 28-point bolt follows only the first
            // shot, because its cooldown has not run out by the second.
            Game.Fire(Game.P1, 0.5f);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { Bullet, 28f, Bullet }, hits);
        }

        [Fact]
        public void MarksOfMartyrdomHitHarderAndFireFaster()
        {
            Game.Point(new[] { "Marks of Martyrdom" });
            var hits = Game.Hits(Game.P2);
            // P2's shot lands on P1, so it is not in P2's list and carves a mark. hits[0] is
            // therefore P1's first shot, 55 × 1.1 = 60.5.
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(1f);
            int shots = 0;
            Game.Gun(Game.P1).ShootPojectileAction += b => shots++;
            // At the 0.3 s base cooldown, a 0.58 s hold would give two shots (at 0 and 0.3 s).
            // Three shots means the mark brought the cooldown below 0.29 s.
            Game.Fire(Game.P1, 0.58f);
            EngineLoop.Run(1f);
            Assert.Equal(R(Bullet * 1.1f), hits[0]);
            Assert.Equal(3, shots);
        }

        [Fact]
        public void PollutedHeartHurtsFoesInsideTheAura()
        {
            Game.Point(new[] { "Polluted Heart" });
            Game.Place(Game.P2, -5f);
            var hits = Game.Hits(Game.P2);
            // Two aura ticks of 7 reach P2 at x = -5 within 0.9 s.
            EngineLoop.Run(0.9f);
            Assert.Equal(new[] { 7f, 7f }, hits);
        }

        [Fact]
        public void TheUnwaveringOneCrits()
        {
            // Both values are static config. They are forced to 1 so the crit is certain,
            // Game.Point runs after the change, and the finally block restores both for other
            // tests.
            float chance = BtConfig.UnChance.Value, max = BtConfig.UnChanceMax.Value;
            BtConfig.UnChance.Value = BtConfig.UnChanceMax.Value = 1f;
            try
            {
                Game.Point(new[] { "The Unwavering One" });
                var hits = Game.Hits(Game.P2);
                Game.Fire(Game.P1, 0.02f);
                EngineLoop.Run(1f);
                // 55 × 1.1 × 1.9 = 114.95: the shot carries a 1.1 factor on top of the 1.9 crit.
                Assert.Equal(new[] { R(Bullet * 1.1f * 1.9f) }, hits);
            }
            finally
            {
                BtConfig.UnChance.Value = chance;
                BtConfig.UnChanceMax.Value = max;
            }
        }

        [Fact]
        public void TheSistersHitHarderFromMidAir()
        {
            Game.Point(new[] { "The Sisters" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // Jump is held for one 0.02 s step and then released, so that P1 is in mid-air when it
            // fires 0.2 s later.
            Game.P1.data.input.jumpWasPressed = true;
            EngineLoop.Run(0.02f);
            Game.P1.data.input.jumpWasPressed = false;
            EngineLoop.Run(0.2f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // The ground shot is 55 and the air shot is 55 × 1.3 = 71.5; the projectile speed is
            // expected to be 1.15.
            Assert.Equal(new[] { Bullet, R(Bullet * 1.3f) }, hits);
            Assert.Equal(1.15f, Game.Gun(Game.P1).projectileSpeed, 3);
        }

        [Fact]
        public void CrimsonGlaiveFliesPastTheSlash()
        {
            Game.Point(new[] { "Ruego al Alba", "Crimson Glaive" });
            // P2 stands at x = 2, and only the glaive's 24 is expected, with no 42 from the slash.
            Game.Place(Game.P2, 2f);
            var hits = Game.Hits(Game.P2);
            Game.Block(Game.P1, Game.P2);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { 24f }, hits);
        }

        [Fact]
        public void SilverStormEndsTheLungeInThrusts()
        {
            Game.Point(new[] { "Sarmiento & Centella", "Silver Storm" });
            Game.Place(Game.P2, -3f);
            var hits = Game.Hits(Game.P2);
            Game.Block(Game.P1, Game.P2);
            EngineLoop.Run(1f);
            // The lunge hits for 26 with no stacks, followed by five thrusts of 9.
            Assert.Equal(new[] { 26f, 9f, 9f, 9f, 9f, 9f }, hits);
        }

        [Fact]
        public void ForgeAndThunderThrowsACenserThenChargesBolts()
        {
            Game.Point(new[] { "Veredicto", "Living Briar", "Forge and Thunder" });
            Game.Place(Game.P2, -2f);
            var hits = Game.Hits(Game.P2);
            Game.Block(Game.P1, Game.P2);
            // The censer's 50 must land somewhere in the 2.4 s, so Contains is used rather than an
            // exact list. The list is then cleared before the shot.
            EngineLoop.Run(2.4f);
            Assert.Contains(50f, hits);
            hits.Clear();
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(0.3f);
            // Within 0.3 s of one shot, both the 55-point bullet and a 28-point bolt land.
            Assert.Equal(new[] { Bullet, 28f }, hits);
        }

        [Fact]
        public void BloodPactSlashCostsHealthCarvesAMarkAndArmsTheRiposte()
        {
            Game.Point(new[] { "Ruego al Alba", "Marks of Martyrdom", "Blood Pact" });
            // own lists the damage P1 takes, and the slash's health cost shows there as one entry
            // of 60.
            var own = Game.Hits(Game.P1);
            var hits = Game.Hits(Game.P2);
            Game.Block(Game.P1);
            EngineLoop.Run(0.5f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { 60f }, own);
            // 55 × 1.1 × 2.15 combines the mark's 1.1 and the 2.15 riposte on the next shot,
            // rounded by R.
            Assert.Equal(new[] { R(Bullet * 1.1f * 2.15f) }, hits);
        }

        [Fact]
        public void GatesFollowTheBaseCards()
        {
            Game.Point(new string[0]);
            string[] gated = { "Crimson Glaive", "Silver Storm", "The Unwavering One", "The Sisters", "Forge and Thunder", "Blood Pact" };
            // With no cards dealt, none of the six follow-ups may be taken.
            Assert.DoesNotContain(gated, t => CardGate.Allowed(Game.P1, t));
            Host.Give(Game.P1, "Ruego al Alba", "Veredicto");
            // These two base cards are enough for Crimson Glaive but not for Blood Pact or Forge
            // and Thunder.
            Assert.True(CardGate.Allowed(Game.P1, "Crimson Glaive"));
            Assert.False(CardGate.Allowed(Game.P1, "Blood Pact"));
            Assert.False(CardGate.Allowed(Game.P1, "Forge and Thunder"));
            Host.Give(Game.P1, "Marks of Martyrdom", "Living Briar", "Sarmiento & Centella", "Altarpiece of Favours");
            // Once all six base cards are held, every follow-up is allowed.
            Assert.All(gated, t => Assert.True(CardGate.Allowed(Game.P1, t)));
        }

        [Fact]
        public void PollutedHeartCopiesGrowOneAura()
        {
            // Two copies make one stronger aura: two ticks of 9.5 in 0.9 s, rather than two auras
            // each ticking 7.
            Game.Point(new[] { "Polluted Heart", "Polluted Heart" });
            Game.Place(Game.P2, -5f);
            var hits = Game.Hits(Game.P2);
            EngineLoop.Run(0.9f);
            Assert.Equal(new[] { 9.5f, 9.5f }, hits);
        }

        [Fact]
        public void DestrezaCapsDropsWhenHitAndFades()
        {
            Game.Point(new[] { "Sarmiento & Centella", "Silver Storm" });
            var sarmiento = Game.P1.GetComponent<BtSarmiento>();
            // Every third shot is followed by 1.5 s instead of 0.5 s, which leaves time to reload
            // the three-round magazine.
            for (int i = 0; i < 8; i++)
            {
                Game.Fire(Game.P1, 0.02f);
                EngineLoop.Run(i % 3 == 2 ? 1.5f : 0.5f);
            }
            // Eight shots leave only 7 stacks, so 7 is the cap.
            Assert.Equal(7, sarmiento.Stacks);
            // One hit from P2 costs two stacks; after that, 5 s without shooting lets the rest
            // fade to 0.
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(1f);
            Assert.Equal(5, sarmiento.Stacks);
            EngineLoop.Run(5f);
            Assert.Equal(0, sarmiento.Stacks);
        }

        [Fact]
        public void PointEndClearsMarksStacksAndRiposte()
        {
            Game.Point(new[] { "Ruego al Alba", "Sarmiento & Centella", "Marks of Martyrdom" });
            // P2 hits P1 once, carving a mark, and P1 shoots once, gaining a stack. Then P1
            // parries P2's second bullet, arming the riposte, so that bullet leaves no second
            // mark.
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(1f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(0.3f);
            Game.Block(Game.P1);
            EngineLoop.Run(0.3f);
            var ruego = Game.P1.GetComponent<BtRuego>();
            var sarmiento = Game.P1.GetComponent<BtSarmiento>();
            var marks = Game.P1.GetComponent<BtMarks>();
            Assert.True(ruego.Armed && sarmiento.Stacks == 1 && marks.Count == 1);
            // PointEnd alone clears all three, with no new Game.Point.
            Host.PointEnd();
            Assert.False(ruego.Armed);
            Assert.Equal(0, sarmiento.Stacks);
            Assert.Equal(0, marks.Count);
        }
    }
}
