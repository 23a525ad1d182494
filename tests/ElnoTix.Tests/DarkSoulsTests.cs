/*
 * Checks each Dark Souls card by scripting a short fight and asserting the hits P2 takes, P1's
 * health, the gun cooldown or stun state. Tap and Parry build one-frame presses and a timed block
 * on top of Game.Fire and EngineLoop. Tests that change DkConfig values or hook EngineLoop.OnFrame
 * undo it in finally, so later tests start from defaults. The last tests cover CardGate unlock
 * rules, flask refill and riposte reset on Host.PointEnd, and the DkShots encode/decode round
 * trip.
 */
using System;
using System.Linq;
using ElnoTix.Core;
using ElnoTix.Example;
using ElnoTix.Sections.DarkSouls;
using UnityEngine;
using Xunit;

namespace ElnoTix.Tests
{
    public class DarkSoulsTests
    {
        /// <summary>
        /// Plain bullet damage; a riposte, for example, is expected at 55 × 2.5 = 137.5.
        /// </summary>
        private const float Bullet = 55f;

        /// <summary>
        /// Sets the chosen press flags for one EngineLoop.Step and then clears both, so each call
        /// is a single-frame press; with both defaults false it is one idle step.
        /// </summary>
        private static void Tap(Player p, bool block = false, bool jump = false)
        {
            p.data.input.shieldWasPressed = block;
            p.data.input.jumpWasPressed = jump;
            EngineLoop.Step();
            p.data.input.shieldWasPressed = p.data.input.jumpWasPressed = false;
        }

        // Player 2 shoots once; player 1 blocks just before the bullet lands.
        private static void Parry()
        {
            // The block comes 0.26 s after the shot and lasts one frame, then 0.3 s more lets the
            // outcome settle before callers assert.
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(0.26f);
            Tap(Game.P1, block: true);
            EngineLoop.Run(0.3f);
        }

        [Fact]
        public void EstusFlaskHealsWhenStandingStillHurt()
        {
            Game.Point(new[] { "Estus Flask" });
            Game.P1.data.health = 500f;
            EngineLoop.Run(0.6f);
            // From 500 to 800 after 0.6 s standing still: a 300 gain.
            Assert.Equal(800f, Game.P1.data.health, 2);
        }

        [Fact]
        public void ParryRiposteStunsTheShooterAndArmsARiposte()
        {
            Game.Point(new[] { "Parry Riposte" });
            var hits = Game.Hits(Game.P2);
            Parry();
            // P2 must be stunned right after the parry; of the next two shots, the first hits for
            // 137.5 and the second for a plain 55.
            Assert.True(Game.P2.data.isStunned);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { Bullet * 2.5f, Bullet }, hits);
        }

        [Fact]
        public void PowerWithinIgnitesOnAJumpWithNoJumpsLeft()
        {
            Game.Point(new[] { "Power Within" });
            var hits = Game.Hits(Game.P2);
            Tap(Game.P1, jump: true);
            EngineLoop.Run(0.2f);
            // After one jump the cooldown is still the base 0.3; the second jump, with none left,
            // divides it by 1.3 to about 0.231.
            Assert.Equal(0.3f, Game.Gun(Game.P1).usedCooldown, 3);
            Tap(Game.P1, jump: true);
            Assert.Equal(0.3f / 1.3f, Game.Gun(Game.P1).usedCooldown, 3);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // One hit of 55 × 1.4 = 77, and health must fall below 960, a loss of more than 4% of
            // 1000.
            Assert.Equal(new[] { Bullet * 1.4f }, hits);
            Assert.True(Game.P1.data.health < 1000f - 0.04f * 1000f);
        }

        [Fact]
        public void SoulArrowBulletsHomeOnTheFoe()
        {
            Game.Point(new[] { "Soul Arrow" });
            var hits = Game.Hits(Game.P2);
            // Aimed 0.15 above level, so only a bullet that bends onto P2 gives the single 60.5
            // hit.
            Game.Fire(Game.P1, 0.02f, new Vector2(1f, 0.15f).normalized);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { Bullet * 1.1f }, hits);
        }

        [Fact]
        public void SunlightSpearSmitesAFoeItHits()
        {
            Game.Point(new[] { "Sunlight Spear" });
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            Assert.Equal(new[] { Bullet, 20f }, hits);
        }

        [Fact]
        public void HavelsRingAddsHealthAndShrugsOffKnockback()
        {
            Game.Point(new[] { "Havel's Ring" });
            // 1450 max health is checked straight after the card is applied.
            Assert.Equal(1450f, Game.P1.data.maxHealth, 2);
            bool hit = false;
            float? kick = null;
            Game.P1.data.stats.WasDealtDamageAction += (d, self) => hit = true;
            // Records the velocity magnitude, read through DkNet.VelocityField, on the first frame
            // after damage is dealt, and never overwrites it.
            Action watch = () => { if (hit && kick == null) kick = ((Vector2)DkNet.VelocityField.GetValue(Game.P1.data.playerVel)).magnitude; };
            EngineLoop.OnFrame += watch;
            try
            {
                Game.Fire(Game.P2, 0.02f);
                EngineLoop.Run(1f);
            }
            finally { EngineLoop.OnFrame -= watch; }
            // Knockback speed 10 × 0.65 = 6.5.
            Assert.Equal(10f * 0.65f, kick.Value, 2);
        }

        [Fact]
        public void ChaosStormRaisesPillarsAndLavaOnReload()
        {
            Game.Point(new[] { "Power Within", "Chaos Storm" });
            Game.Place(Game.P2, -4f);
            // Fixed seed so random placement repeats each run; 20 and 5 only need to appear
            // somewhere among the hits.
            UnityEngine.Random.InitState(7);
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.7f, Vector2.left);
            EngineLoop.Run(3f);
            Assert.Contains(20f, hits);
            Assert.Contains(5f, hits);
        }

        [Fact]
        public void CrystalSoulSpearEveryFourthShotPassesWalls()
        {
            Game.Point(new[] { "Soul Arrow", "Crystal Soul Spear" });
            // A 1 × 6 box at (0, -4) stands between the players and is destroyed in finally.
            var wall = new GameObject("Wall");
            wall.transform.position = new Vector2(0f, -4f);
            wall.AddComponent<BoxCollider2D>().size = new Vector2(1f, 6f);
            var hits = Game.Hits(Game.P2);
            try
            {
                Game.Fire(Game.P1, 2.2f);
                EngineLoop.Run(1f);
            }
            finally { UnityEngine.Object.Destroy(wall); }
            // Exactly one hit lands, of 55 × 1.1 × 2.2 = 133.1.
            Assert.Equal(new[] { Bullet * 1.1f * 2.2f }, hits);
        }

        [Fact]
        public void DarkmoonGreatswordLoosesACrescentEveryThirdShot()
        {
            Game.Point(new[] { "Soul Arrow", "Sunlight Spear", "Crystal Soul Spear", "Darkmoon Greatsword" });
            Game.Place(Game.P2, 4f);
            var hits = Game.Hits(Game.P2);
            Game.Fire(Game.P1, 0.7f);
            // Sorted ascending the hits must be 16.5, 38.5, 60.5, 60.5 and 90.75.
            EngineLoop.Run(1f);
            // Crescent and smite scale with gun damage; Darkmoon outranks the spear.
            Assert.Equal(new[] { 15f * 1.1f, 35f * 1.1f, Bullet * 1.1f, Bullet * 1.1f, Bullet * 1.1f * 1.5f }, hits.OrderBy(h => h));
        }

        [Fact]
        public void ChaosBladeParryIgnitesFreelyAndTheRiposteErupts()
        {
            Game.Point(new[] { "Parry Riposte", "Power Within", "Chaos Blade" });
            var hits = Game.Hits(Game.P2);
            Parry();
            Assert.True(DkPowerWithin.Burning(Game.P1));
            EngineLoop.Run(0.5f);
            // Burning after the parry, yet health stays at 1000 half a second later, so this
            // ignition is expected to cost nothing.
            Assert.Equal(1000f, Game.P1.data.health, 2);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(1f);
            // Riposte 55 × 3 × 1.4 = 231, then eruption 30 × 1.4 = 42.
            Assert.Equal(new[] { Bullet * 3f * 1.4f, 30f * 1.4f }, hits);
        }

        [Fact]
        public void GatesWaitForTheCardsTheyName()
        {
            Game.Point(new[] { "Power Within" });
            // Power Within alone meets Chaos Storm's gate but not those of Crystal Soul Spear or
            // Chaos Blade.
            Assert.True(CardGate.Allowed(Game.P1, "Chaos Storm"));
            Assert.False(CardGate.Allowed(Game.P1, "Crystal Soul Spear"));
            Assert.False(CardGate.Allowed(Game.P1, "Chaos Blade"));
            Host.Give(Game.P1, "Parry Riposte", "Soul Arrow", "Crystal Soul Spear");
            Assert.True(CardGate.Allowed(Game.P1, "Chaos Blade"));
            Assert.False(CardGate.Allowed(Game.P1, "Darkmoon Greatsword"));
            Host.Give(Game.P1, "Sunlight Spear");
            Assert.True(CardGate.Allowed(Game.P1, "Darkmoon Greatsword"));
        }

        [Fact]
        public void ExtraEstusCopiesAddSwigs()
        {
            float heal = DkConfig.EstusHeal.Value;
            // Changed for this test only and restored in finally; two copies must then take health
            // from 100 to 400 in 3 s.
            DkConfig.EstusHeal.Value = 0.1f;
            try
            {
                Game.Point(new[] { "Estus Flask", "Estus Flask" });
                Game.P1.data.health = 100f;
                EngineLoop.Run(3f);
            }
            finally { DkConfig.EstusHeal.Value = heal; }
            Assert.Equal(400f, Game.P1.data.health, 2);
        }

        [Fact]
        public void PointEndRefillsTheFlaskAndDropsTheRiposte()
        {
            Game.Point(new[] { "Estus Flask", "Parry Riposte" });
            Parry();
            Game.P1.data.health = 100f;
            EngineLoop.Run(2f);
            // Healed from 100 to 700 in 2 s with the riposte still armed; after PointEnd the
            // riposte is dropped and health returns to 1000 within 0.6 s.
            Assert.Equal(700f, Game.P1.data.health, 2);
            Assert.True(DkShots.RiposteArmed(Game.P1));
            Host.PointEnd();
            Assert.False(DkShots.RiposteArmed(Game.P1));
            EngineLoop.Run(0.6f);
            Assert.Equal(1000f, Game.P1.data.health, 2);
        }

        [Fact]
        public void ShotFlagsRideOnlyOnTheirOwnCarrier()
        {
            // Every flag set from 1 to 7 must survive Encode then Decode, while the raw values 1,
            // 1.004 and 1.5 decode to no flags.
            for (int flags = 1; flags <= 7; flags++) Assert.Equal(flags, DkShots.Decode(DkShots.Encode(flags)));
            Assert.Equal(0, DkShots.Decode(1f));
            Assert.Equal(0, DkShots.Decode(1.004f));
            Assert.Equal(0, DkShots.Decode(1.5f));
        }
    }
}
