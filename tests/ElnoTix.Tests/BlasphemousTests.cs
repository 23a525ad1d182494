/*
 * Checks the first card set with the two-player harness. It covers a sword card whose shots cut
 * and whose Block swings heavy and primes a slash, flasks that heal below a health threshold, and
 * cards that spend fervour on bolts, lances and thorns. Fervour is read through BlFervour.Get and
 * is back at 40 after Host.BattleStart, so spending checks are written as 40 minus a cost. One
 * test calls Game.Point three times to deal fresh hands in turn.
 */
using System.Linq;
using ElnoTix.Core;
using ElnoTix.Example;
using ElnoTix.Sections.Blasphemous;
using UnityEngine;
using Xunit;

namespace ElnoTix.Tests
{
    public class BlasphemousTests
    {
        private const float Bullet = 55f;

        private static float R(float v) { return Mathf.Round(v * 100f) / 100f; }

        [Fact]
        public void MeaCulpaCutsOnFireAndAHeavySwingPrimesABloodSlash()
        {
            Game.Point(new[] { "Mea Culpa" });
            // P2 is put back at x = -5 before each attack, so every swing starts from the same
            // range.
            Game.Place(Game.P2, -5f);
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1.5f);
            Game.Place(Game.P2, -5f);
            Game.Block(Game.P1, Game.P2);
            EngineLoop.Run(0.5f);
            Game.Place(Game.P2, -5f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(0.5f);
            // The cut on firing is 24, the heavy swing is 60, and the primed blood slash on the
            // next shot is 36.
            Assert.Equal(new[] { 24f, 60f, 36f }, hits);
        }

        [Fact]
        public void MeaCulpaLungeCutsThroughOnTheWay()
        {
            Game.Point(new[] { "Mea Culpa", "Mea Culpa Lunge" });
            // From x = -4, the lunge's first hit is 28, and P1 ends to the right of x = -2.
            Game.Place(Game.P2, -4f);
            var hits = Game.Hits(Game.P2);
            Game.Block(Game.P1, Game.P2);
            EngineLoop.Run(0.5f);
            Assert.Equal(28f, hits[0]);
            Assert.True(Game.P1.transform.position.x > -2f);
        }

        [Fact]
        public void MeaCulpaThrowThrowsAPrimedSwordThatCutsBullets()
        {
            Game.Point(new[] { "Mea Culpa", "Mea Culpa Throw" });
            var hits = Game.Hits(Game.P2);
            var own = Game.Hits(Game.P1);
            // The heavy swing primes the throw. 0.3 s later, P2 is aimed at P1 and holds fire only
            // across P1's 0.02 s shot, so both fire together.
            Game.Block(Game.P1, Game.P2);
            EngineLoop.Run(0.3f);
            Host.Aim(Game.P2, Game.P1);
            Game.P2.data.input.shootIsPressed = true;
            Game.Fire(Game.P1, 0.02f);
            Game.P2.data.input.shootIsPressed = false;
            EngineLoop.Run(1f);
            // The sword cuts P2's bullet, so P1 takes nothing, while P2 takes 55 × 1.5 = 82.5.
            Assert.Equal(new[] { R(Bullet * 1.5f) }, hits);
            Assert.Empty(own);
        }

        [Fact]
        public void BileFlaskDrinksUnderTheThreshold()
        {
            // null deals P2 no cards, and max health is 100.
            Game.Point(new[] { "Bile Flask" }, null, 100f);
            // A 70-point hit drops P1 to 30; within 0.1 s the flask brings it to 70, a drink of
            // 40.
            Game.P1.data.healthHandler.CallTakeDamage(Vector2.left * 70f, Game.P1.transform.position, null, Game.P2);
            EngineLoop.Run(0.1f);
            Assert.Equal(70f, Game.P1.data.health, 2);
        }

        [Fact]
        public void EmptyBileVesselAddsAFlaskThatReloadsAndSpeedsFire()
        {
            Game.Point(new[] { "Bile Flask", "Empty Bile Vessel" }, null, 100f);
            // A one-second hold straight up empties the magazine without hitting P2, so the refill
            // from drinking can be seen.
            Game.Fire(Game.P1, 1f, Vector2.up);
            // One base charge plus the vessel's one makes 2.
            Assert.Equal(2, Game.P1.GetComponent<BlFlask>().MaxCharges());
            Game.P1.data.healthHandler.CallTakeDamage(Vector2.left * 70f, Game.P1.transform.position, null, Game.P2);
            EngineLoop.Run(0.1f);
            // The drink reloads all 3 rounds and sets the cooldown to 0.2.
            Assert.Equal(3, Game.Loaded(Game.P1));
            Assert.Equal(0.2f, Game.Gun(Game.P1).usedCooldown, 3);
        }

        [Fact]
        public void TarantoCallsAVolleyOfBoltsOnceFervourIsHigh()
        {
            Game.Point(new[] { "Taranto to My Sister" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            // Two shots 0.6 s apart build enough fervour for a volley of three 24-point bolts.
            EngineLoop.Run(0.6f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(2f);
            Assert.Equal(new[] { Bullet, Bullet, 24f, 24f, 24f }, hits);
        }

        [Fact]
        public void GuardiansAubadeAnswersTheAttacker()
        {
            Game.Point(new[] { "Guardian's Aubade" });
            // P2 at x = 0 shoots P1 twice, 0.6 s apart, and only one 55-point answer is expected.
            Game.Place(Game.P2, 0f);
            var hits = Game.Hits(Game.P2);
            for (int i = 0; i < 2; i++)
            {
                Game.Fire(Game.P2, 0.02f);
                EngineLoop.Run(0.6f);
            }
            Assert.Equal(new[] { 55f }, hits);
        }

        [Fact]
        public void DeblaOfTheLightsFiresLancesWhileFervourLasts()
        {
            Game.Point(new[] { "Debla of the Lights" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { R(Bullet * 1.375f) }, hits);
            // Fervour starts at 40, and the lance costs 12. Then 35% of the lance's damage (55 ×
            // 1.375 = 75.625 before R) is gained back.
            Assert.Equal(40f - 12f + R(Bullet * 1.375f) * 0.35f, BlFervour.Get(Game.P1), 2);
        }

        [Fact]
        public void CanteJondoLaunchesThornsAtANearFoe()
        {
            Game.Point(new[] { "Cante Jondo" });
            Game.Place(Game.P2, -4f);
            var hits = Game.Hits(Game.P2);
            EngineLoop.Run(1f);
            // In 1 s, three thorns go out at 8 fervour each, leaving 40 - 24 = 16, and every thorn
            // that lands hits for 20.
            Assert.Equal(40f - 3 * 8f, BlFervour.Get(Game.P1), 2);
            Assert.True(hits.Count >= 2);
            Assert.All(hits, h => Assert.Equal(20f, h));
        }

        [Fact]
        public void SaetaDolorosaLancesCallBolts()
        {
            Game.Point(new[] { "Debla of the Lights", "Saeta Dolorosa" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // The lance is followed by one called bolt of 30.
            Assert.Equal(new[] { R(Bullet * 1.375f), 30f }, hits);
        }

        [Fact]
        public void ApodicticHeartCleavesAfterAHeavySwing()
        {
            Game.Point(new[] { "Mea Culpa", "Guardian's Aubade", "Apodictic Heart" });
            Game.Place(Game.P2, -5f);
            var hits = Game.Hits(Game.P2);
            Game.Block(Game.P1, Game.P2);
            EngineLoop.Run(0.5f);
            // The heavy swing hits for 60, followed by a cleave of 50.
            Assert.Equal(new[] { 60f, 50f }, hits);
        }

        [Fact]
        public void CopiesAddBoltsThornsAndFlasksOnce()
        {
            // Two copies give four 24-point bolts instead of three.
            Game.Point(new[] { "Taranto to My Sister", "Taranto to My Sister" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(0.6f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(2f);
            Assert.Equal(4, hits.Count(h => h == 24f));

            // Game.Point deals a fresh hand with fervour back at 40. Four thorns instead of three
            // leave 40 - 32 = 8.
            Game.Point(new[] { "Cante Jondo", "Cante Jondo" });
            Game.Place(Game.P2, -4f);
            EngineLoop.Run(1f);
            Assert.Equal(40f - 4 * 8f, BlFervour.Get(Game.P1), 2);

            Game.Point(new[] { "Bile Flask", "Bile Flask" }, null, 100f);
            int drinks = 0;
            for (int i = 0; i < 4; i++)
            {
                // Each round drops health to 30 and waits 2 s, and a rise above 30 counts as a
                // drink. Two copies give two charges, so two of the four rounds find the flask
                // empty.
                Game.P1.data.health = 30f;
                EngineLoop.Run(2f);
                if (Game.P1.data.health > 30f) drinks++;
            }
            Assert.Equal(2, drinks);
        }

        [Fact]
        public void GatesFollowTheBaseCardsAndOneWeapon()
        {
            // P2 holds Exalted Blade, and with that card it may not take Mea Culpa as well.
            Game.Point(new string[0], new[] { "Exalted Blade" });
            string[] gated = { "Mea Culpa Lunge", "Mea Culpa Throw", "Empty Bile Vessel", "Cante Jondo", "Saeta Dolorosa", "Apodictic Heart" };
            Assert.DoesNotContain(gated, t => CardGate.Allowed(Game.P1, t));
            Assert.False(CardGate.Allowed(Game.P2, "Mea Culpa"));
            Host.Give(Game.P1, "Mea Culpa", "Taranto to My Sister");
            // Mea Culpa and Taranto open the lunge and Cante Jondo, but not Saeta Dolorosa or
            // Apodictic Heart.
            Assert.True(CardGate.Allowed(Game.P1, "Mea Culpa Lunge") && CardGate.Allowed(Game.P1, "Cante Jondo"));
            Assert.False(CardGate.Allowed(Game.P1, "Saeta Dolorosa") || CardGate.Allowed(Game.P1, "Apodictic Heart"));
            Host.Give(Game.P1, "Debla of the Lights", "Guardian's Aubade", "Bile Flask");
            Assert.All(gated, t => Assert.True(CardGate.Allowed(Game.P1, t)));
        }

        [Fact]
        public void LancesKeepTheirIntervalAndForcedShotsStayPlain()
        {
            Game.Point(new[] { "Debla of the Lights" });
            var hits = Game.Hits(Game.P2);
            // A 0.7 s hold fires at about 0, 0.3 and 0.6 s, giving lance, plain, lance.
            Game.Fire(Game.P1, 0.7f);
            EngineLoop.Run(1f);
            float fervour = BlFervour.Get(Game.P1);
            // The forced Attack spends no fervour, and its shot comes out plain: the final 55.
            Game.Gun(Game.P1).Attack(0f, true);
            Assert.Equal(fervour, BlFervour.Get(Game.P1));
            EngineLoop.Run(1f);
            float lance = R(Bullet * 1.375f);
            Assert.Equal(new[] { lance, Bullet, lance, Bullet }, hits);
        }

        [Fact]
        public void PointEndDropsThePrimeAndANewPointRefillsFervourAndFlasks()
        {
            // Block primes the sword, health at 30 makes the single flask drink, and Cante Jondo
            // with P2 at -4 spends fervour so the later refill shows.
            Game.Point(new[] { "Mea Culpa", "Mea Culpa Throw", "Bile Flask", "Cante Jondo" }, null, 100f);
            Game.Block(Game.P1);
            Game.P1.data.health = 30f;
            Game.Place(Game.P2, -4f);
            EngineLoop.Run(1f);
            Assert.True(BlShots.IsPrimed(Game.P1));
            Assert.Equal(70f, Game.P1.data.health, 2);
            float fervour = BlFervour.Get(Game.P1);
            // PointEnd drops the prime but leaves fervour as it was.
            Host.PointEnd();
            Assert.False(BlShots.IsPrimed(Game.P1));
            Assert.Equal(fervour, BlFervour.Get(Game.P1));
            // BattleStart resets fervour to 40 and refills the flask, so a second drop to 30
            // drinks back up to 70.
            Host.BattleStart();
            Assert.Equal(40f, BlFervour.Get(Game.P1));
            Game.P1.data.health = 30f;
            EngineLoop.Run(0.1f);
            Assert.Equal(70f, Game.P1.data.health, 2);
        }
    }
}
