/*
 * Runs each Warframe card through a scripted point and asserts the damage recorded on P1 or P2,
 * positions, stun flags, bullet speed or energy. Cards draw on the pool WaEnergy.Of returns; the
 * Energy helper steps once and then overwrites that value, so a test can start full or empty.
 * Presses go through Game.Block, Game.Jump and Game.Fire. ShootPojectileAction is hooked to count
 * or capture the bullets a gun actually spawns. Expected numbers multiply the 55 bullet by card
 * factors, so a wrong factor fails as an exact mismatch.
 */
using System.Linq;
using ElnoTix.Example;
using ElnoTix.Sections.Warframe;
using UnityEngine;
using Xunit;

namespace ElnoTix.Tests
{
    public class WarframeTests
    {
        private const float Bullet = 55f;

        private static void Energy(Player p, float v) { EngineLoop.Step(); WaEnergy.Of(p).Value = v; }

        [Fact]
        public void ExaltedBladeCutsAndSendsWavesInsteadOfShooting()
        {
            Game.Point(new[] { "Exalted Blade" });
            Game.Place(Game.P2, -6f);
            var hits = Game.Hits(Game.P2);
            int shots = 0;
            Game.Gun(Game.P1).ShootPojectileAction += b => shots++;
            // A short fire spawns one bullet and yields two hits on P2 at x -6: 16, then 55 * 0.6
            // = 33.
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(0.5f);
            Assert.Equal(new[] { 16f, Bullet * 0.6f }, hits);
            Assert.Equal(1, shots);
            // The list is cleared so the block press's hits, 30 then 32, are checked on their own.
            hits.Clear();
            Game.Block(Game.P1);
            EngineLoop.Run(0.5f);
            Assert.Equal(new[] { 30f, 32f }, hits);
        }

        [Fact]
        public void ChromaticBladeSwingsBurnAndHurlFireballs()
        {
            Game.Point(new[] { "Exalted Blade", "World on Fire", "Chromatic Blade" });
            Game.Place(Game.P2, -6f);
            var hits = Game.Hits(Game.P2);
            Game.Block(Game.P1);
            EngineLoop.Run(2f);
            // The first swing hit is 30 * 1.3 = 39. World on Fire adds 14s, for more than four
            // hits in two seconds.
            Assert.Equal(30f * 1.3f, hits[0], 2);
            Assert.Contains(14f, hits);
            Assert.True(hits.Count > 4);
        }

        [Fact]
        public void IronSkinSoaksHitsUnderHalfHealth()
        {
            Game.Point(new[] { "Iron Skin" });
            Game.P1.data.health = 400f;
            // The Step lets the card react to the lowered health before any hits are recorded.
            EngineLoop.Step();
            var hits = Game.Hits(Game.P1);
            Game.Fire(Game.P2, 0.4f);
            EngineLoop.Run(1f);
            // Two bullets arrive. The first is fully soaked (0) and the second lands 110 - 60 =
            // 50, so the skin absorbs 60 in all.
            Assert.Equal(new[] { 0f, Bullet * 2f - 60f }, hits);
        }

        [Fact]
        public void IronShrapnelBurstsWhenTheSkinFades()
        {
            Game.Point(new[] { "Iron Skin", "Iron Shrapnel" });
            Game.Place(Game.P2, -4.5f);
            var hits = Game.Hits(Game.P2);
            Game.P1.data.health = 400f;
            // With P2 at x -4.5 and no shots fired, the fading skin bursts once in 4.5 s for 30 *
            // 0.75 = 22.5.
            EngineLoop.Run(4.5f);
            Assert.Equal(new[] { 30f * 0.75f }, hits);
        }

        [Fact]
        public void SnowGlobeSlowsEnemyBulletsAndFeet()
        {
            Game.Point(new[] { "Snow Globe" });
            Game.Place(Game.P2, -5f);
            EngineLoop.Run(0.6f);
            MoveTransform bullet = null;
            Game.Gun(Game.P2).ShootPojectileAction += b => bullet = b.GetComponent<MoveTransform>();
            Game.Fire(Game.P2, 0.02f);
            // 0.6 s lets the globe form before P2, at x -5, fires. One Step later the captured
            // bullet's speed must be at most 3.01.
            EngineLoop.Step();
            Assert.True(bullet.velocity.magnitude <= 3.01f);
            Game.P2.data.input.direction = Vector3.left;
            EngineLoop.Run(0.2f);
            float x = Game.P2.transform.position.x;
            EngineLoop.Run(0.2f);
            // After 0.2 s to settle, P2's leftward speed over the next 0.2 s must be 4.4 units per
            // second, written as 8 * 0.55.
            Assert.Equal(8f * 0.55f, (x - Game.P2.transform.position.x) / 0.2f, 1);
        }

        [Fact]
        public void ChillingGlobeFreezesEnemiesInside()
        {
            Game.Point(new[] { "Snow Globe", "Chilling Globe" });
            Game.Place(Game.P2, -5f);
            EngineLoop.Run(0.6f);
            // P2 is stunned 0.6 s in and free again 1.2 s later.
            Assert.True(Game.P2.data.input.stunnedInput);
            EngineLoop.Run(1.2f);
            Assert.False(Game.P2.data.input.stunnedInput);
        }

        [Fact]
        public void ElectricShieldErasesEnemyBulletsAndChargesYours()
        {
            Game.Point(new[] { "Electric Shield" });
            Game.Fire(Game.P1, 0.7f);
            EngineLoop.Run(0.5f);
            // The hit lists are taken only after P1's opening 0.7 s of fire, so those shots are
            // not counted.
            var p1Hits = Game.Hits(Game.P1);
            var p2Hits = Game.Hits(Game.P2);
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(1f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Assert.Empty(p1Hits);
            // P2's shot never reaches P1, and P1's next shot hits P2 for 55 * 1.4 = 77.
            Assert.Equal(new[] { Bullet * 1.4f }, p2Hits);
        }

        [Fact]
        public void RiotShieldCarriesTheWallWithPeacemaker()
        {
            Game.Point(new[] { "Peacemaker", "Electric Shield", "Riot Shield" });
            Energy(Game.P1, 100f);
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // The two factors multiply: 55 * 1.2 * 1.4 = 92.4.
            Assert.Equal(new[] { Bullet * 1.2f * 1.4f }, hits);
        }

        [Fact]
        public void PeacemakerFiresFastFreeHomingShots()
        {
            Game.Point(new[] { "Peacemaker" });
            Energy(Game.P1, 100f);
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 1f, Vector2.right);
            EngineLoop.Run(1f);
            Assert.True(hits.Count >= 5);
            Assert.All(hits, h => Assert.Equal(Bullet * 1.2f, h, 2));
            // One second of fire at full energy lands at least five hits, each 55 * 1.2 = 66.
            // Three rounds remain loaded afterwards.
            Assert.Equal(3, Game.Loaded(Game.P1));
        }

        [Fact]
        public void BladestormStrikesMarkedFoesOnAnAirJump()
        {
            Game.Point(new[] { "Bladestorm" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Game.Jump(Game.P1);
            EngineLoop.Run(0.2f);
            Game.Jump(Game.P1);
            EngineLoop.Run(0.2f);
            Game.Jump(Game.P1);
            EngineLoop.Run(0.5f);
            // The first shot lands a plain 55. The three jumps that follow, 0.2 s apart, add two
            // 26 strikes.
            Assert.Equal(new[] { Bullet, 26f, 26f }, hits);
        }

        [Fact]
        public void SeekingShurikenEveryThirdShotMarks()
        {
            Game.Point(new[] { "Bladestorm", "Seeking Shuriken" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.4f);
            EngineLoop.Run(1f);
            // 0.4 s of fire gives no 16 hit; one more shot does, and P1 then holds 3 marks on P2.
            Assert.DoesNotContain(16f, hits);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Assert.Contains(16f, hits);
            Assert.Equal(3, WaMarks.Count(Game.P1, Game.P2));
        }

        [Fact]
        public void SwitchTeleportSwapsPlacesAndEmpowersTheNextShot()
        {
            Game.Point(new[] { "Switch Teleport" });
            var hits = Game.Hits(Game.P2);
            Game.Block(Game.P1);
            EngineLoop.Run(0.1f);
            Game.Block(Game.P1);
            // Two block presses 0.1 s apart put P1 at x 8 and P2 at x -8. The shot after 0.5 s
            // hits for 55 * 1.5 = 82.5.
            Assert.Equal(8f, Game.P1.transform.position.x, 1);
            Assert.Equal(-8f, Game.P2.transform.position.x, 1);
            EngineLoop.Run(0.5f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { Bullet * 1.5f }, hits);
        }

        [Fact]
        public void FatalTeleportStormsTheNearestFoeOnTheSwap()
        {
            Game.Point(new[] { "Bladestorm", "Switch Teleport", "Fatal Teleport" });
            var hits = Game.Hits(Game.P2);
            Game.Block(Game.P1);
            EngineLoop.Run(0.1f);
            Game.Block(Game.P1);
            EngineLoop.Run(0.5f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // The swap's strike also carries the 1.5 factor, 26 * 1.5 = 39, before the 82.5 shot.
            Assert.Equal(new[] { 26f * 1.5f, Bullet * 1.5f }, hits);
        }

        [Fact]
        public void MolecularPrimeRaisesDamageThenDetonates()
        {
            Game.Point(new[] { "Molecular Prime" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(0.5f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(3f);
            // The shots hit for 55 and then 55 * 1.25 = 68.75, and the 30 detonation follows
            // within three seconds.
            Assert.Equal(new[] { Bullet, Bullet * 1.25f, 30f }, hits);
        }

        [Fact]
        public void AntimatterDropFiresASlowOrbThatEatsYourBullets()
        {
            Game.Point(new[] { "Antimatter Drop" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(0.3f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(3f);
            // The second shot is fired 0.3 s after the first. The only hit is the orb's 45 * 1.35
            // = 60.75, with no bullet hits.
            Assert.Equal(new[] { 45f * 1.35f }, hits);
        }

        [Fact]
        public void WorldOnFireDropsFireballsOnNearFoes()
        {
            Game.Point(new[] { "World on Fire" });
            Game.Place(Game.P2, 0f);
            var hits = Game.Hits(Game.P2);
            EngineLoop.Run(2f);
            // P2 stands at x 0 and takes two 14 fireballs in two seconds.
            Assert.Equal(new[] { 14f, 14f }, hits);
        }

        [Fact]
        public void ExtraWorldOnFireCopiesScaleOneFire()
        {
            Game.Point(new[] { "World on Fire", "World on Fire" });
            Game.Place(Game.P2, 0f);
            var hits = Game.Hits(Game.P2);
            EngineLoop.Run(2f);
            Assert.Equal(2, hits.Count);
            // Two copies still give two hits in two seconds, but the first exceeds 14.
            Assert.True(hits[0] > 14f);
        }

        [Fact]
        public void FireballFrenzyBurnsWhatYouHit()
        {
            Game.Point(new[] { "Fireball Frenzy" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(4f);
            Assert.Equal(Bullet, hits[0]);
            // The first hit is the 55 bullet; the later hits sum to between 19.2 and 19.3 over
            // four seconds.
            Assert.InRange(hits.Skip(1).Sum(), 19.2f, 19.3f);
        }

        [Fact]
        public void GatesFollowTheSectionsRules()
        {
            Game.Point(new[] { "Bladestorm" });
            Assert.True(Game.Offered("Seeking Shuriken"));
            Assert.False(Game.Offered("Fatal Teleport"));
            Host.Give(Game.P1, "Switch Teleport");
            Assert.True(Game.Offered("Fatal Teleport"));
            Assert.True(Game.Offered("Exalted Blade"));
            // Adding a CardInfo named Mea Culpa straight to currentCards, without Host.Give, is
            // enough to withdraw the offer of Exalted Blade.
            var meaCulpa = Game.P1.gameObject.AddComponent<CardInfo>();
            meaCulpa.cardName = "Mea Culpa";
            Game.P1.data.currentCards.Add(meaCulpa);
            Assert.False(Game.Offered("Exalted Blade"));
        }

        [Fact]
        public void BladeHoldsTheTriggerOnlyWhileItIsHeld()
        {
            Game.Point(new[] { "Exalted Blade" });
            int shots = 0;
            Game.Gun(Game.P1).ShootPojectileAction += b => shots++;
            Energy(Game.P1, 0f);
            Game.Fire(Game.P1, 0.5f);
            Assert.Equal(0, shots);
            // With zero energy and the blade effect present, 0.5 s of fire spawns no bullet. The
            // Step lets the destroy take effect before the next fire spawns exactly one.
            Object.Destroy(Game.P1.GetComponent<WaExaltedBladeEffect>());
            EngineLoop.Step();
            Game.Fire(Game.P1, 0.1f);
            Assert.Equal(1, shots);
        }

        [Fact]
        public void EnergyCarriesPastPointEndAndRefillsAtBattleStart()
        {
            Game.Point(new[] { "Switch Teleport" });
            Game.Block(Game.P1);
            Game.Block(Game.P1);
            float left = WaEnergy.Of(Game.P1).Value;
            Assert.True(left < 30f);
            Host.PointEnd();
            // Two blocks leave under 30 energy and PointEnd keeps that value. BattleStart refills
            // to 50, enough for another swap that puts P1 back at x -8.
            Assert.Equal(left, WaEnergy.Of(Game.P1).Value);
            Host.BattleStart();
            Assert.Equal(50f, WaEnergy.Of(Game.P1).Value);
            Game.Block(Game.P1);
            Game.Block(Game.P1);
            Assert.Equal(-8f, Game.P1.transform.position.x, 1);
        }

        [Fact]
        public void ExtraCopiesThickenTheIronSkin()
        {
            Game.Point(new[] { "Iron Skin", "Iron Skin" });
            Game.P1.data.health = 400f;
            EngineLoop.Step();
            var hits = Game.Hits(Game.P1);
            Game.Fire(Game.P2, 0.4f);
            EngineLoop.Run(1f);
            // Two copies soak 90: 110 - 90 = 20, so the second copy adds 30 to the one copy's 60.
            Assert.Equal(new[] { 0f, Bullet * 2f - 90f }, hits);
        }

        [Fact]
        public void ShotFlagsStackOnOneShotAndAreSpentByIt()
        {
            Game.Point(new[] { "Peacemaker", "Switch Teleport" });
            Game.Block(Game.P1);
            Game.Block(Game.P1);
            Energy(Game.P1, 100f);
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.3f);
            EngineLoop.Run(1f);
            // The first shot carries both factors, 55 * 1.2 * 1.5 = 99. The second gets only 66,
            // so one shot spends the swap's bonus.
            Assert.Equal(new[] { Bullet * 1.2f * 1.5f, Bullet * 1.2f }, hits);
        }
    }
}
