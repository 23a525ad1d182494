/*
 * Exercises each The Finals card in a scripted point. A test deals cards with Game.Point and
 * places players, then drives input by setting flags on the player's input and advancing
 * EngineLoop for set times. It then checks the damage lists from Game.Hits, positions, health or
 * component state. Block raises the press for a single Step and then lowers it, so one call is one
 * press; a held block is set on playerActions.Block separately. Tests that force TfConfig chances
 * to 1 restore them in finally blocks, because those static values would otherwise carry into
 * later tests.
 */
using System.Linq;
using ElnoTix.Core;
using ElnoTix.Example;
using ElnoTix.Sections.TheFinals;
using UnityEngine;
using Xunit;

namespace ElnoTix.Tests
{
    public class TheFinalsTests
    {
        /// <summary>
        /// Base damage of one unmodified shot. Expected values are written as multiples of it, for
        /// example Bullet * 1.6f = 88 for the shot that breaks the cloak.
        /// </summary>
        private const float Bullet = 55f;

        // One press of block with the given aim.
        private static void Block(Player p, Vector2 aim)
        {
            // Aim is normalized here, so callers may pass a raw offset. The press is lowered after
            // one Step so it does not stay raised on later frames.
            p.data.input.aimDirection = aim.normalized;
            p.data.input.shieldWasPressed = true;
            EngineLoop.Step();
            p.data.input.shieldWasPressed = false;
        }

        private static Vector2 Toward(Player from, Player to)
        {
            // Unit vector from one player to the other, used as block aim so a card points at the
            // foe wherever the point placed them.
            return (to.transform.position - from.transform.position).normalized;
        }

        [Fact]
        public void ChargeNSlamRamsAndSlams()
        {
            Game.Point(new[] { "Charge N Slam" });
            Game.Place(Game.P2, -2f);
            var hits = Game.Hits(Game.P2);
            Block(Game.P1, Vector2.right);
            // The assertions expect a 35 damage hit first and exactly two hits in all, with P1
            // ending right of x 0, so the charge carries P1 past the origin.
            EngineLoop.Run(0.5f);
            Assert.Equal(35f, hits[0], 2);
            Assert.Equal(2, hits.Count);
            Assert.True(Game.P1.transform.position.x > 0f);
        }

        [Fact]
        public void GrapplingHookReelsInAndHangsWhileHeld()
        {
            Game.Point(new[] { "Grappling Hook" });
            // The block action is held before the press and stays held through the first 1.5 s,
            // which keeps P1 above y 12; releasing it lets P1 drop below y 0.
            Game.P1.data.playerActions.Block.IsPressed = true;
            Block(Game.P1, Vector2.up);
            EngineLoop.Run(1.5f);
            Assert.True(Game.P1.transform.position.y > 12f);
            Game.P1.data.playerActions.Block.IsPressed = false;
            EngineLoop.Run(1.5f);
            Assert.True(Game.P1.transform.position.y < 0f);
        }

        [Fact]
        public void WinchClawYanksAFoeAndSlams()
        {
            // Winch Claw is dealt together with Charge N Slam, the base card the unlock test below
            // requires for it.
            Game.Point(new[] { "Charge N Slam", "Winch Claw" });
            Game.Place(Game.P2, -2f);
            var hits = Game.Hits(Game.P2);
            Block(Game.P1, Toward(Game.P1, Game.P2));
            EngineLoop.Run(0.25f);
            // After a quarter second P2 has been pulled from x -2 to beyond x -5, before the 0.5 s
            // in which the slam lands.
            Assert.True(Game.P2.transform.position.x < -5f);
            EngineLoop.Run(0.5f);
            Assert.Equal(new[] { 35f }, hits.Take(1));
            Assert.Equal(2, hits.Count);
            // P1 ends at x -8 to one decimal, the spot the swap assertions in WarframeTests also
            // give for P1, so the yank and slam do not move P1.
            Assert.Equal(-8f, Game.P1.transform.position.x, 1);
        }

        [Fact]
        public void DematerializerOpensTheFloor()
        {
            Game.Point(new[] { "Dematerializer" });
            Block(Game.P1, Vector2.down);
            EngineLoop.Run(2f);
            // Blocking with aim straight down lets P1 fall below y -10 within two seconds.
            Assert.True(Game.P1.transform.position.y < -10f);
        }

        [Fact]
        public void CloakingDeviceHidesAfterAHitAndTheNextShotHitsHarder()
        {
            Game.Point(new[] { "Cloaking Device" });
            var hits = Game.Hits(Game.P2);
            // P2 fires briefly; the hit on P1 triggers the cloak, which BodyVisibility then
            // reports as hidden.
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(0.6f);
            Assert.False(BodyVisibility.Visible(Game.P1));
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(0.6f);
            // Only P1's single shot reaches P2, at 55 * 1.6 = 88, and that shot also makes P1
            // visible again.
            Assert.Equal(new[] { Bullet * 1.6f }, hits);
            Assert.True(BodyVisibility.Visible(Game.P1));
        }

        [Fact]
        public void HealingBeamHealsBelowHalfHealth()
        {
            Game.Point(new[] { "Healing Beam" }, health: 200f);
            // P1 starts at 80 of 200, below half. Three seconds later health must be between 153
            // and 156, so 73 to 76 is healed, roughly 25 per second.
            Game.P1.data.health = 80f;
            EngineLoop.Run(3f);
            Assert.InRange(Game.P1.data.health, 153f, 156f);
        }

        [Fact]
        public void MeshShieldErasesEnemyShotsAndBoostsYours()
        {
            Game.Point(new[] { "Mesh Shield" });
            var mine = Game.Hits(Game.P1);
            var theirs = Game.Hits(Game.P2);
            Block(Game.P1, Toward(Game.P1, Game.P2));
            EngineLoop.Run(0.4f);
            // P2 holds the trigger while P1 fires for 1.5 s, so both sides shoot with the shield
            // up.
            Game.P2.data.input.shootIsPressed = true;
            Game.Fire(Game.P1, 1.5f);
            Game.P2.data.input.shootIsPressed = false;
            EngineLoop.Run(0.5f);
            // mine holds hits on P1 and theirs hits on P2. None of P2's shots get through, and
            // every P1 shot that lands carries 55 * 1.35 = 74.25.
            Assert.Empty(mine);
            Assert.NotEmpty(theirs);
            Assert.All(theirs, h => Assert.Equal(Bullet * 1.35f, h, 2));
        }

        [Fact]
        public void DomeShieldHealsAndErasesEnemyShots()
        {
            Game.Point(new[] { "Mesh Shield", "Dome Shield" }, health: 400f);
            Game.P1.data.health = 300f;
            var mine = Game.Hits(Game.P1);
            Block(Game.P1, Vector2.right);
            // No Run follows because the 2.5 s that Game.Fire takes already advance the point.
            // Over that time P1 takes no hits and heals from 300 to over 350.
            Game.Fire(Game.P2, 2.5f);
            Assert.Empty(mine);
            Assert.True(Game.P1.data.health > 350f);
        }

        [Fact]
        public void DefibrillatorCancelsALethalHitOnce()
        {
            Game.Point(new[] { "Defibrillator" }, health: 100f);
            // At 50 health, a 55 hit would be lethal. The defibrillator cancels it and leaves P1
            // at 40.
            Game.P1.data.health = 50f;
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(0.6f);
            Assert.False(Game.P1.data.dead);
            Assert.Equal(40f, Game.P1.data.health, 2);
            EngineLoop.Run(1f);
            // After one more second a second lethal hit kills, because the single charge is spent.
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(0.6f);
            Assert.True(Game.P1.data.dead);
        }

        [Fact]
        public void RpgLaunchesARocketWithTheShot()
        {
            Game.Point(new[] { "RPG-7" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1.5f);
            // One short burst gives two hits on P2, the bullet and the rocket.
            Assert.Equal(2, hits.Count);
        }

        [Fact]
        public void ThermalBoreBlastsTheWall()
        {
            Game.Point(new[] { "Thermal Bore" });
            // Distance to terrain on P1's left, capped at 30. Once the blast removes terrain the
            // same ray travels further, so after must exceed before by more than 1.
            float before = Technique.CastTerrain(Game.P1.transform.position, Vector2.left, 30f, out _);
            float chance = TfConfig.TbChance.Value, max = TfConfig.TbChanceMax.Value;
            // Setting both the chance and its cap to 1 makes the bore trigger on this one shot.
            TfConfig.TbChance.Value = TfConfig.TbChanceMax.Value = 1f;
            try
            {
                Game.Fire(Game.P1, 0.02f, Vector2.left);
                EngineLoop.Run(1f);
            }
            finally { TfConfig.TbChance.Value = chance; TfConfig.TbChanceMax.Value = max; }
            float after = Technique.CastTerrain(Game.P1.transform.position, Vector2.left, 30f, out _);
            Assert.True(after > before + 1f);
        }

        [Fact]
        public void GooGrenadeSlowsFoesInTheGoo()
        {
            Game.Point(new[] { "Goo Grenade" });
            float chance = TfConfig.GooChance.Value, max = TfConfig.GooChanceMax.Value;
            TfConfig.GooChance.Value = TfConfig.GooChanceMax.Value = 1f;
            try
            {
                // The shot aims right and slightly down, with the goo chance forced to 1.
                Game.Fire(Game.P1, 0.02f, new Vector2(1f, -0.3f).normalized);
                EngineLoop.Run(1f);
            }
            finally { TfConfig.GooChance.Value = chance; TfConfig.GooChanceMax.Value = max; }
            // P2 walks left for two seconds while Watch keeps the lowest movementSpeed seen in any
            // frame. That minimum must be 0.55.
            Game.P2.data.input.direction = Vector3.left;
            float slowest = 1f;
            EngineLoop.OnFrame += Watch;
            try { EngineLoop.Run(2f); }
            finally { EngineLoop.OnFrame -= Watch; Game.P2.data.input.direction = Vector3.zero; }
            Assert.Equal(0.55f, slowest, 2);
            // A local function may be declared after the line that subscribes it. It captures
            // slowest, so every frame updates the outer variable.
            void Watch() { slowest = Mathf.Min(slowest, Game.P2.data.stats.movementSpeed); }
        }

        [Fact]
        public void UnlocksAreOfferedOnlyWithTheirBaseCard()
        {
            // Each pair is an unlock and its base card. A fresh point with no cards must not offer
            // the unlock; once P1 is given the base card it must be offered.
            foreach (var (unlock, needs) in new[] { ("Winch Claw", "Charge N Slam"), ("Dome Shield", "Mesh Shield") })
            {
                Game.Point(new string[0]);
                Assert.False(Game.Offered(unlock));
                Host.Give(Game.P1, needs);
                Assert.True(Game.Offered(unlock));
            }
        }

        [Fact]
        public void WinchClawHeldStandsTheChargeDown()
        {
            Game.Point(new[] { "Charge N Slam", "Winch Claw" });
            Block(Game.P1, Toward(Game.P1, Game.P2));
            EngineLoop.Run(1.2f);
            // Before the second press, aimed right, block.counter is set to 10. P1 must still be
            // at x -8 afterwards, so that press starts no charge.
            Game.P1.data.block.counter = 10f;
            Block(Game.P1, Vector2.right);
            EngineLoop.Run(0.5f);
            Assert.Equal(-8f, Game.P1.transform.position.x, 1);
        }

        [Fact]
        public void CarvedHolesLetLaterTerrainQueriesThrough()
        {
            Game.Point(new[] { "Charge N Slam" });
            Game.Place(Game.P1, -14f);
            Vector2 probe = new Vector2(-15f, -5f);
            // With P1 at x -14, the probe at (-15, -5) hits terrain 3 units to its left.
            Assert.Equal(3f, Technique.CastTerrain(probe, Vector2.left, 10f, out _), 2);
            Block(Game.P1, Vector2.left);
            EngineLoop.Run(0.5f);
            // After the leftward charge the same ray passes more than 7, so CastTerrain sees the
            // carved hole. A small circle at (-20, -5) no longer overlaps terrain, while one at
            // (-20, 5) still does.
            Assert.True(Technique.CastTerrain(probe, Vector2.left, 10f, out _) > 7f);
            Assert.False(Technique.OverlapsTerrain(new Vector2(-20f, -5f), 0.3f));
            Assert.True(Technique.OverlapsTerrain(new Vector2(-20f, 5f), 0.3f));
        }

        [Fact]
        public void BattleStartRefillsTheDefibrillatorAndRearmsCooldowns()
        {
            Game.Point(new[] { "Defibrillator", "Mesh Shield" }, health: 100f);
            Block(Game.P1, Vector2.right);
            EngineLoop.Run(0.4f);
            Game.P1.data.health = 10f;
            // At 10 health a 50 hit is lethal, so the one defibrillator charge is spent. The mesh
            // shield used 0.4 s earlier is still on cooldown.
            Game.P1.data.healthHandler.CallTakeDamage(Vector2.up * 50f, Vector2.zero);
            Assert.Equal(0, Game.P1.GetComponent<TfDefib>().Charges);
            Assert.True(Game.P1.GetComponent<TfMeshShield>().readyAt > Time.time);
            // BattleStart restores one charge and sets readyAt to 0, which is never after
            // Time.time, so the shield is ready at once.
            Host.BattleStart();
            Assert.Equal(1, Game.P1.GetComponent<TfDefib>().Charges);
            Assert.Equal(0f, Game.P1.GetComponent<TfMeshShield>().readyAt);
        }

        [Fact]
        public void PointEndTearsDownShieldsAndRearmsTheCloak()
        {
            Game.Point(new[] { "Mesh Shield", "Cloaking Device" });
            Block(Game.P1, Vector2.left);
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(0.5f);
            Assert.True(Game.P1.GetComponent<TfCloak>().Cloaked);
            Host.PointEnd();
            // The Step is needed after PointEnd before FindObjectsOfType finds no barriers. The
            // cloak must also be off and its cooldown cleared.
            EngineLoop.Step();
            Assert.Empty(Object.FindObjectsOfType<TfBarrier>());
            Assert.False(Game.P1.GetComponent<TfCloak>().Cloaked);
            Assert.Equal(0f, Game.P1.GetComponent<TfCloak>().readyAt);
        }

        [Fact]
        public void ExtraCopiesHealFasterAndCloakLonger()
        {
            // After P2's 55 hit P1 is at 45 of 400. Over the next 3.7 s health must rise by 110 to
            // 114, faster than one copy's rate. The doubled cloak still holds at 3.3 s and is gone
            // by 3.7 s.
            Game.Point(new[] { "Healing Beam", "Healing Beam", "Cloaking Device", "Cloaking Device" }, health: 400f);
            Game.P1.data.health = 100f;
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(3.3f);
            Assert.True(Game.P1.GetComponent<TfCloak>().Cloaked);
            EngineLoop.Run(0.4f);
            Assert.False(Game.P1.GetComponent<TfCloak>().Cloaked);
            Assert.InRange(Game.P1.data.health, 100f - Bullet + 110f, 100f - Bullet + 114f);
        }

        [Fact]
        public void OnlyTheShotThatBreaksTheCloakHitsHarder()
        {
            Game.Point(new[] { "Cloaking Device" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(0.6f);
            Game.Fire(Game.P1, 0.4f);
            EngineLoop.Run(0.6f);
            // P1 fires for 0.4 s. Only the first shot, which breaks the cloak, gets the 1.6 factor
            // (88); the next is a plain 55, and there are exactly two hits.
            Assert.Equal(new[] { Bullet * 1.6f, Bullet }, hits);
        }
    }
}
