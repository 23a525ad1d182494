/*
 * Runs each fusion card through a short scripted fight and checks the damage sequence, health,
 * cooldown or stun it produces. Each test names its cards in Game.Point and places players with
 * Game.Place. It takes the target's hit list from Game.Hits before acting, then drives input
 * through Game.Fire, Game.Block or Fly and advances time with EngineLoop.Run or Step before
 * asserting. The last two tests check which fusions Game.Offered reports as cards are given, and
 * what Host.PointEnd clears.
 */
using System.Linq;
using ElnoTix.Example;
using ElnoTix.Sections.Crossplay;
using ElnoTix.Sections.TheFinals;
using UnityEngine;
using Xunit;

namespace ElnoTix.Tests
{
    public class CrossplayTests
    {
        /// <summary>
        /// Damage expected from one plain bullet hit; expected lists scale it by the multipliers
        /// under test, e.g. 55 × 0.6 × 1.25 = 41.25.
        /// </summary>
        private const float Bullet = 55f;

        /// <summary>
        /// Sets jumpWasPressed for exactly one step so the jump registers as a fresh press, then
        /// holds jumpIsPressed for the given seconds and releases it.
        /// </summary>
        private static void Fly(Player p, float seconds)
        {
            p.data.input.jumpWasPressed = true;
            EngineLoop.Step();
            p.data.input.jumpWasPressed = false;
            p.data.input.jumpIsPressed = true;
            EngineLoop.Run(seconds);
            p.data.input.jumpIsPressed = false;
        }

        [Fact]
        public void ShrineOfPenitenceSwingsLooseCutsAndSlashesCleave()
        {
            Game.Point(new[] { "Mea Culpa", "Shrine of Penitence" });
            Game.Place(Game.P2, -5f);
            // Taken before any action, so every hit in the scenario is in the list the final
            // assertion compares in order.
            var hits = Game.Hits(Game.P2);
            Game.Block(Game.P1, Game.P2);
            EngineLoop.Run(0.5f);
            // P2 is put back at -5 after the first half-second so the shot meets it at the same
            // spot; the five expected values span both phases.
            Game.Place(Game.P2, -5f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(0.5f);
            Assert.Equal(new[] { 60f, 41f, 41f, 36f, 50f }, hits);
        }

        [Fact]
        public void AshenBileFlaskDrinksOnePoolThatReloadsAndFrenzies()
        {
            Game.Point(new[] { "Bile Flask", "Estus Flask", "Ashen Bile Flask" }, null, 100f);
            // Read before the damage so the check can compare against the unmodified value; a
            // cooldown of 0.3, for instance, would be expected to become 0.2.
            float cooldown = Game.Gun(Game.P1).usedCooldown;
            // 70 damage is dealt straight through the health handler with P2 as the source, so no
            // bullet is involved; after 0.6 s health must be 65.
            Game.P1.data.healthHandler.CallTakeDamage(Vector2.left * 70f, Game.P1.transform.position, null, Game.P2);
            EngineLoop.Run(0.6f);
            Assert.Equal(65f, Game.P1.data.health, 2);
            Assert.Equal(cooldown / 1.5f, Game.Gun(Game.P1).usedCooldown, 3);
        }

        [Fact]
        public void StormbriarGaleraBoltsEatTheThorns()
        {
            Game.Point(new[] { "Living Briar", "Stormbriar Galera" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.5f);
            EngineLoop.Run(2f);
            // The middle entry is 26 + 12, so the second hit must carry both amounts as one value,
            // between two plain bullet hits.
            Assert.Equal(new[] { Bullet, 26f + 12f, Bullet }, hits);
        }

        [Fact]
        public void DrillNSlamRamsAndSlamsAtTheEndOfABlockDash()
        {
            Game.Point(new[] { "Void Dash", "Drill N Slam" });
            Game.Place(Game.P1, 0f);
            Game.Place(Game.P2, 4f);
            var hits = Game.Hits(Game.P2);
            // Aims P1 right, toward P2 at x = 4, before the block; all three expected hits come
            // from that one block.
            Game.P1.data.input.aimDirection = Vector2.right;
            Game.Block(Game.P1);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { 30f, 30f, 39f }, hits);
        }

        [Fact]
        public void DevilWarheadScattersBombletsAndReloadsFaster()
        {
            Game.Point(new[] { "RPG-7", "Devil Warhead" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            TfRpg rpg = Game.P1.GetComponent<TfRpg>();
            // Checked right after the shot: readyAt minus the current time must equal 70% of the
            // configured RPG cooldown, to one decimal place.
            Assert.Equal(TfConfig.RpgCooldown.Value * 0.7f, rpg.readyAt - Time.time, 1);
            EngineLoop.Run(2f);
            Assert.Equal(3, hits.Count);
        }

        [Fact]
        public void ExaltedExcaliburFiresABeamAndEmpowersTheWaves()
        {
            Game.Point(new[] { "Exalted Blade", "Exalted Excalibur" });
            Game.Place(Game.P2, -2f);
            var hits = Game.Hits(Game.P2);
            Game.Block(Game.P1, Game.P2);
            EngineLoop.Run(0.5f);
            Game.Place(Game.P2, -2f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(0.5f);
            Assert.Equal(new[] { 30f, 32f, Bullet * 0.6f * 1.25f }, hits);
        }

        [Fact]
        public void ArchwingDogfightStrafesWhenFlightOpens()
        {
            Game.Point(new[] { "Archwing", "Archwing Dogfight" });
            Game.Place(Game.P2, 0f);
            var hits = Game.Hits(Game.P2);
            Fly(Game.P1, 1f);
            // Six hits of 9 during one second of held flight.
            Assert.Equal(Enumerable.Repeat(9f, 6), hits);
        }

        [Fact]
        public void CrescentMoonveilWavesHitHarderWithCrescents()
        {
            Game.Point(new[] { "Moonveil", "Crescent Moonveil" });
            Game.Place(Game.P2, -5.5f);
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.7f);
            EngineLoop.Run(1f);
            // Sorted ascending so hits landing together compare regardless of arrival order: 26,
            // 52, then three 55s.
            Assert.Equal(new[] { 26f, 52f, Bullet, Bullet, Bullet }, hits.OrderBy(h => h));
        }

        [Fact]
        public void GlintbladeWorksHoldsMoreBladesAndRainsSwords()
        {
            Game.Point(new[] { "Glintblade Phalanx", "Glintblade Works" });
            var hits = Game.Hits(Game.P2);
            // Four idle seconds before the shot; only the counts of 16 and 9.6 hits are checked,
            // other values are ignored.
            EngineLoop.Run(4f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1.5f);
            Assert.Equal(5, hits.Count(h => h == 16f));
            Assert.Equal(5, hits.Count(h => h == 9.6f));
        }

        [Fact]
        public void SunlightRippleSmitesHarderAndHeals()
        {
            Game.Point(new[] { "Sunlight Spear", "Sunlight Ripple" });
            // Lowered to 500 so a heal can show; 505 after a 55 hit and a 25 smite means a net
            // gain of 5.
            Game.P1.data.health = 500f;
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { Bullet, 25f }, hits);
            Assert.Equal(505f, Game.P1.data.health, 2);
        }

        [Fact]
        public void PistolsPaydayKicksShotsIntoCoinsAndKicksTheRicochetAgain()
        {
            Game.Point(new[] { "Marksman Coin", "Pistols Payday" });
            var hits = Game.Hits(Game.P2);
            // Fired upward for 0.4 s; 118.8 and then 55 × 1.6 × 0.4 = 35.2 must arrive in that
            // order.
            Game.Fire(Game.P1, 0.4f, Vector2.up);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { 118.8f, Bullet * 1.6f * 0.4f }, hits);
        }

        [Fact]
        public void OrbitalRailcannonDropsAColumnOnTheLockedFoe()
        {
            Game.Point(new[] { "Electric Railcannon", "Orbital Railcannon" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(2f);
            // Only the first and last hits are pinned; anything between is not checked.
            Assert.Equal(62f, hits[0]);
            Assert.Equal(45f, hits.Last());
        }

        [Fact]
        public void UnlimitedBfgBurstsOpenAFreezingVoid()
        {
            Game.Point(new[] { "BFG 9000", "Unlimited BFG" });
            var hits = Game.Hits(Game.P2);
            bool frozen = false;
            Game.Fire(Game.P1, 0.02f);
            // Steps at most 150 frames, stopping on the first frame P2's input is stunned, so a
            // run that never freezes ends and fails at the next assert.
            for (int i = 0; i < 150 && !frozen; i++) { EngineLoop.Step(); frozen = Game.P2.data.input.stunnedInput; }
            Assert.True(frozen);
            // Distinct keeps each value at its first appearance, so repeated ticks collapse and
            // the order in which 55, 5, 50 and 15 first occur is what is compared.
            Assert.Equal(new[] { Bullet, 5f, 50f, 15f }, hits.Distinct());
        }

        [Fact]
        public void VibraniumSawThrowsASawOffABlockedShot()
        {
            Game.Point(new[] { "Shield Saw", "Vibranium Saw" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(0.25f);
            Game.Block(Game.P1);
            EngineLoop.Run(1.5f);
            Assert.Equal(new[] { 34f }, hits);
        }

        [Fact]
        public void SmartlinkSeekersLockOnAtOnceAndHitHarder()
        {
            Game.Point(new[] { "Seeker Rounds", "Smartlink Seekers" });
            Game.Place(Game.P1, -16f);
            var hits = Game.Hits(Game.P2);
            // P1 at -16 aims slightly upward, so the single 56.92 hit has to come from a bullet
            // that turns onto P2.
            Game.Fire(Game.P1, 0.02f, new Vector2(1f, 0.2f).normalized);
            EngineLoop.Run(1.5f);
            Assert.Equal(new[] { 56.92f }, hits);
        }
    

        [Fact]
        public void FusionsNeedACardFromEachListAndComeOnce()
        {
            // Starts with no cards, so each Offered result reflects only the cards given since.
            Game.Point(new string[0]);
            Host.Give(Game.P1, "Mea Culpa", "Bile Flask");
            Assert.False(Game.Offered("Shrine of Penitence"));
            Assert.False(Game.Offered("Ashen Bile Flask"));
            // Estus Flask completes the pair for Ashen Bile Flask, which then stops being offered
            // once given.
            Host.Give(Game.P1, "Estus Flask");
            Assert.True(Game.Offered("Ashen Bile Flask"));
            Host.Give(Game.P1, "Ashen Bile Flask");
            Assert.False(Game.Offered("Ashen Bile Flask"));
        }

        [Fact]
        public void WindowShotsAreMarkedAndThePointEndClearsWindowsAndFreezes()
        {
            Game.Point(new[] { "Exalted Blade", "Exalted Excalibur" });
            CpShotMark mark = null;
            // Subscribed before firing so the next projectile's mark is captured; if no projectile
            // is shot, mark stays null and the Has call throws.
            Game.Gun(Game.P1).ShootPojectileAction += b => mark = b.GetComponent<CpShotMark>();
            Game.Block(Game.P1, Game.P2);
            Game.Fire(Game.P1, 0.02f);
            Assert.True(mark.Has(CpShots.Excalibur));
            Assert.False(mark.Has(CpShots.Shrine));
            Host.PointEnd();
            Assert.False(CpShots.Active(Game.P1, CpShots.Excalibur));

            // Second scenario: the freeze must be lifted by PointEnd at once, while the void
            // spheres are only asserted gone after one more step.
            Game.Point(new[] { "BFG 9000", "Unlimited BFG" });
            Game.Fire(Game.P1, 0.02f);
            for (int i = 0; i < 150 && !Game.P2.data.input.stunnedInput; i++) EngineLoop.Step();
            Assert.True(Game.P2.data.input.stunnedInput);
            Assert.NotEmpty(Object.FindObjectsOfType<CpVoidSphere>());
            Host.PointEnd();
            Assert.False(Game.P2.data.input.stunnedInput);
            EngineLoop.Step();
            Assert.Empty(Object.FindObjectsOfType<CpVoidSphere>());
        }
    }
}
