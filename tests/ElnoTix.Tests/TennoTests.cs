/*
 * Checks each Tenno card against literal expected numbers, with 55 as a plain shot. The local
 * Block helper sets the aim a frame ahead of the block press. ShotTimes timestamps every fired
 * projectile. Tests that change a TnConfig value call Host.Start first and restore the value in
 * finally, because the config outlives the test.
 */
using System.Collections.Generic;
using System.Linq;
using ElnoTix.Core;
using ElnoTix.Example;
using ElnoTix.Sections.Tenno;
using UnityEngine;
using Xunit;

namespace ElnoTix.Tests
{
    public class TennoTests
    {
        /// <summary>
        /// The aim holds for a frame before block is pressed.
        /// </summary>
        private static void Block(Player p, Vector2 aim)
        {
            p.data.input.aimDirection = aim;
            EngineLoop.Step();
            p.data.input.shieldWasPressed = true;
            EngineLoop.Step();
            p.data.input.shieldWasPressed = false;
        }

        private static List<float> ShotTimes(Player p)
        {
            var times = new List<float>();
            // Records Time.time for each projectile the gun fires.
            Game.Gun(p).ShootPojectileAction += b => times.Add(Time.time);
            return times;
        }

        [Fact]
        public void VoidDashCutsTheFoeAndErasesItsBullet()
        {
            Game.Point(new[] { "Void Dash" });
            Game.Place(Game.P1, 4.8f);
            var cut = Game.Hits(Game.P2);
            Game.Fire(Game.P2, 0.02f, Vector2.left);
            // An upward dash from x 4.8 crosses P2's leftward bullet. Two frames later no
            // projectile is left.
            Block(Game.P1, Vector2.up);
            EngineLoop.Step();
            EngineLoop.Step();
            Assert.Empty(Object.FindObjectsOfType<ProjectileHit>());
            // Waits out the dash cooldown before the second dash.
            EngineLoop.Run(4f);
            Game.Place(Game.P1, 0f);
            Block(Game.P1, Vector2.right);
            EngineLoop.Run(0.5f);
            // Only the rightward dash cuts P2, once for 30, and it carries P1 past x 6.5.
            Assert.Equal(new[] { 30f }, cut);
            Assert.True(Game.P1.transform.position.x > 6.5f);
        }

        [Fact]
        public void TransferenceHealsAndLetsBulletsPass()
        {
            Game.Point(new[] { "Transference" }, health: 150f);
            var hits = Game.Hits(Game.P1);
            Game.Fire(Game.P2, 1.2f);
            EngineLoop.Run(0.4f);
            Assert.Equal(new[] { 55f, 55f }, hits);
            // 150 - 2 × 55 + 30 = 70: both shots land and Transference heals 30.
            Assert.Equal(150f - 110f + 30f, Game.P1.data.health, 2);
        }

        [Fact]
        public void ArchwingFliesOnAHeldJumpAndFiresFaster()
        {
            Game.Point(new[] { "Archwing" });
            var shots = ShotTimes(Game.P1);
            Game.P1.data.input.jumpWasPressed = true;
            EngineLoop.Step();
            Game.P1.data.input.jumpWasPressed = false;
            Game.P1.data.input.jumpIsPressed = true;
            EngineLoop.Run(0.5f);
            Game.Fire(Game.P1, 1f);
            Game.P1.data.input.jumpIsPressed = false;
            // While jump is held, P1 rises above y -2; Place stands players at -5.5.
            Assert.True(Game.P1.transform.position.y > -2f);
            // Shots must come less than 0.25 s apart.
            Assert.True(shots[1] - shots[0] < 0.25f);
        }

        [Fact]
        public void RivenModRollsTheSameBuffsEveryTime()
        {
            // Each roll starts a new point and reads the gun and ammo stats into one string.
            string Roll()
            {
                Game.Point(new[] { "Riven Mod" });
                Gun g = Game.Gun(Game.P1);
                GunAmmo a = Game.Ammo(Game.P1);
                return $"{g.damage} {g.attackSpeed} {g.projectileSpeed} {g.reflects} {g.numberOfProjectiles} {a.maxAmmo} {a.reloadTimeMultiplier}";
            }
            string first = Roll();
            Assert.Equal(first, Roll());
            // The roll must change at least one stat from the listed values.
            Assert.NotEqual("1 0.3 1 0 1 3 1", first);
        }

        [Fact]
        public void ArcaneEnergizeRefillsAnEmptyMagazineAndSpeedsFire()
        {
            Host.Start();
            float chance = TnConfig.EnChance.Value;
            // A chance of 1 makes every empty magazine refill.
            TnConfig.EnChance.Value = 1f;
            try
            {
                Game.Point(new[] { "Arcane Energize" });
                var shots = ShotTimes(Game.P1);
                Game.Fire(Game.P1, 1.2f);
                // 1.2 s of fire yields five shots. The fourth-to-fifth gap must be under 0.28 s.
                Assert.Equal(5, shots.Count);
                Assert.True(shots[4] - shots[3] < 0.28f);
            }
            finally { TnConfig.EnChance.Value = chance; }
        }

        [Fact]
        public void SerrationHitsHarder()
        {
            Game.Point(new[] { "Serration" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // 55 × 1.3 = 71.5.
            Assert.Equal(new[] { 55f * 1.3f }, hits);
        }

        [Fact]
        public void SplitChamberFiresOneMoreBullet()
        {
            Game.Point(new[] { "Split Chamber" });
            var shots = ShotTimes(Game.P1);
            Game.Fire(Game.P1, 0.02f);
            Assert.Equal(2, shots.Count);
        }

        [Fact]
        public void ConditionOverloadAddsDamagePerStatus()
        {
            Game.Point(new[] { "Condition Overload" });
            var hits = Game.Hits(Game.P2);
            Game.P2.data.silenceHandler.RPCA_AddSilence(5f);
            Game.P2.data.healthHandler.flyingFor = 5f;
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // Two statuses, silence and flight, add a separate hit of 55 × 0.25 × 2 = 27.5.
            Assert.Equal(new[] { 55f, 55f * 0.25f * 2f }, hits);
        }

        [Fact]
        public void VoidBlastChargesAShotThatThrowsAndJams()
        {
            Game.Point(new[] { "Void Blast" });
            var hits = Game.Hits(Game.P2);
            bool jammed = false;
            // Each damage event adds a per-frame check, so P2 counts as jammed if it is silenced
            // on any later frame.
            Game.P2.data.stats.WasDealtDamageAction += (d, self) => EngineLoop.OnFrame += () => jammed |= Game.P2.data.isSilenced;
            float x = Game.P2.transform.position.x;
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Assert.True(jammed);
            Assert.True(Game.P2.transform.position.x > x + 1f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // The charged shot deals 55 × 1.6 = 88. The next shot is back to plain 55.
            Assert.Equal(new[] { 55f * 1.6f, 55f }, hits);
        }

        [Fact]
        public void AJammedFoeFiresNoShotDuringTheJam()
        {
            Game.Point(new[] { "Void Blast" });
            var hits = Game.Hits(Game.P2);
            int shots = 0;
            Game.Gun(Game.P2).ShootPojectileAction += b => shots++;
            Game.Fire(Game.P1, 0.02f);
            // Steps at most 100 frames until the charged shot lands, so the jam has begun.
            for (int i = 0; i < 100 && hits.Count == 0; i++) EngineLoop.Step();
            Game.Fire(Game.P2, TnConfig.VbSilence.Value - 0.1f);
            Assert.Equal(0, shots);
            EngineLoop.Run(0.2f);
            Game.Fire(Game.P2, 0.02f);
            Assert.Equal(1, shots);
        }

        [Fact]
        public void VoidSlingLandsInABurstAsASpirit()
        {
            Game.Point(new[] { "Void Sling" });
            Game.Place(Game.P1, 0f);
            Game.Place(Game.P2, 10f);
            var burst = Game.Hits(Game.P2);
            var shot = Game.Hits(Game.P1);
            Block(Game.P1, Vector2.right);
            EngineLoop.Run(0.4f);
            Assert.Equal(new[] { 40f }, burst);
            Assert.True(Game.P2.data.isSilenced);
            Game.Fire(Game.P2, 0.02f, Vector2.right);
            EngineLoop.Run(0.3f);
            // P1 landed as a spirit, so P2's shot deals it nothing.
            Assert.Empty(shot);
        }

        [Fact]
        public void ArchwingLauncherLaunchesIntoForcedFlight()
        {
            Game.Point(new[] { "Archwing", "Void Dash", "Archwing Launcher" });
            Game.Place(Game.P1, 0f);
            Game.Place(Game.P2, 4f);
            var cut = Game.Hits(Game.P2);
            Block(Game.P1, Vector2.right);
            EngineLoop.Run(1.5f);
            // With Archwing and Launcher, the dash cuts for 25 instead of 30.
            Assert.Equal(new[] { 25f }, cut);
            Assert.True(Game.P1.transform.position.y > -2f);
        }

        [Fact]
        public void VoidSlingBelowTheThresholdHealsAndRechargesOncePerTransference()
        {
            Host.Start();
            float cooldown = TnConfig.SlCooldown.Value;
            // A 10 s cooldown is longer than one loop's 4.3 s, so only a recharge can allow the
            // second sling.
            TnConfig.SlCooldown.Value = 10f;
            try
            {
                Game.Point(new[] { "Void Sling", "Transference" }, health: 100f);
                var moved = new List<float>();
                var health = new List<float>();
                for (int i = 0; i < 3; i++)
                {
                    Game.Place(Game.P1, -10f);
                    Game.P1.data.health = 20f;
                    Block(Game.P1, Vector2.right);
                    EngineLoop.Run(0.3f);
                    moved.Add(Game.P1.transform.position.x + 10f);
                    health.Add(Game.P1.data.health);
                    EngineLoop.Run(4f);
                }
                Assert.Equal(new[] { true, true, false }, moved.Select(d => d > 10f));
                // Round one heals 20 to 35 and moves. Round two moves on the recharge without
                // healing. Round three does neither.
                Assert.Equal(new[] { 35f, 20f, 20f }, health);
            }
            finally { TnConfig.SlCooldown.Value = cooldown; }
        }

        [Fact]
        public void GatesFollowTheBuiltCombos()
        {
            Game.Point(new string[0]);
            // Both cards stay closed until their combo cards are held.
            Assert.False(CardGate.Allowed(Game.P1, "Split Chamber"));
            Assert.False(CardGate.Allowed(Game.P1, "Void Blast"));
            Host.Give(Game.P1, "Void Dash", "Archwing");
            Assert.True(CardGate.Allowed(Game.P1, "Void Blast"));
            Assert.True(CardGate.Allowed(Game.P1, "Archwing Launcher"));
            Assert.False(CardGate.Allowed(Game.P1, "Void Sling"));
            Host.Give(Game.P1, "Transference");
            Assert.True(CardGate.Allowed(Game.P1, "Void Sling"));
            Host.Give(Game.P1, "Void Sling");
            // Once Void Sling is held, Archwing Launcher closes again.
            Assert.False(CardGate.Allowed(Game.P1, "Archwing Launcher"));
        }

        [Fact]
        public void CopiesStackUpToTheirCaps()
        {
            Game.Point(new[] { "Void Blast", "Void Blast", "Arcane Energize", "Arcane Energize", "Condition Overload", "Condition Overload" });
            Host.Give(Game.P1, "Transference", "Transference", "Transference", "Transference");
            // Four copies cap at 4 × 0.8 = 3.2, 0.75 chance, 0.35 per status and three charges.
            Assert.Equal(4f * 0.8f, TnVoidBlast.Cooldown(Game.P1), 3);
            Assert.Equal(0.75f, TnEnergize.Chance(Game.P1), 3);
            Assert.Equal(0.35f, TnOverload.PerStatus(Game.P1), 3);
            Assert.Equal(3, TnTransference.ChargesFor(Game.P1));

            // Two copies act as one effect: one x1.6 shot, a 75 % refill, two transfers.
            Game.Point(new[] { "Void Blast", "Void Blast", "Arcane Energize", "Arcane Energize", "Transference", "Transference" }, health: 100f);
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // Two Void Blast copies still give one ×1.6 shot.
            Assert.Equal(new[] { 55f * 1.6f }, hits);
            int refills = 0;
            for (int i = 0; i < 400; i++)
            {
                Game.Ammo(Game.P1).ReloadAmmo();
                for (int shot = 0; shot < 3; shot++) Game.Ammo(Game.P1).Shoot(null);
                EngineLoop.Run(0.1f);
                if (!Game.Gun(Game.P1).isReloading) refills++;
            }
            // Each trial empties the magazine and counts a refill when no reload follows. At a
            // 0.75 chance about 300 of 400 refill; 260 to 340 allows for chance.
            Assert.InRange(refills, 260, 340);
            int transfers = 0;
            for (int i = 0; i < 4; i++)
            {
                Game.P1.data.health = 20f;
                EngineLoop.Step();
                if (Game.P1.data.health > 20f) transfers++;
                Game.P1.data.health = 100f;
                EngineLoop.Step();
            }
            // Only two of the four drops to 20 health transfer, one per Transference copy.
            Assert.Equal(2, transfers);
        }

        [Fact]
        public void AChargedShotMarksOneBulletOnly()
        {
            Game.Point(new[] { "Void Blast", "Split Chamber" });
            var bullets = new List<GameObject>();
            Game.Gun(Game.P1).ShootPojectileAction += bullets.Add;
            Game.Fire(Game.P1, 0.02f);
            Assert.Equal(2, bullets.Count);
            // Split Chamber doubles the bullets, but only one carries TnVoidRound.
            Assert.Single(bullets, b => b.GetComponent<TnVoidRound>() != null);
        }

        [Fact]
        public void BattleStartRearmsTheDashAndPointEndClearsTheSpirit()
        {
            Host.Start();
            float cooldown = TnConfig.DashCooldown.Value;
            TnConfig.DashCooldown.Value = 10f;
            try
            {
                Game.Point(new[] { "Void Dash", "Transference" }, health: 150f);
                Game.Place(Game.P1, -10f);
                Block(Game.P1, Vector2.right);
                // After 4.5 s the 10 s dash cooldown is still running.
                EngineLoop.Run(4.5f);
                float x = Game.P1.transform.position.x;
                Host.BattleStart();
                Block(Game.P1, Vector2.right);
                EngineLoop.Run(0.3f);
                // BattleStart rearms the dash, which then carries P1 more than 6 units.
                Assert.True(Game.P1.transform.position.x > x + 6f);
            }
            finally { TnConfig.DashCooldown.Value = cooldown; }
            // This runs after config is restored. Falling to 40 health makes P1 a spirit, and
            // PointEnd clears it.
            Game.P1.data.health = 40f;
            EngineLoop.Step();
            Assert.True(TnSpirit.Active(Game.P1));
            Host.PointEnd();
            Assert.False(TnSpirit.Active(Game.P1));
        }
    }
}
