/*
 * Checks each frame card and its abilities by driving two players through simulated input and
 * comparing the damage P2 takes with the config values. Near deals the cards, puts P2 a chosen
 * distance from P1 and turns them toward each other. It returns a list that fills as damage lands,
 * rounded to the hundredth. Input helpers set GeneralInput flags for one frame and advance
 * EngineLoop. The block-casts test shows what each press casts: a tap casts the first ability, two
 * taps 0.1 s apart the second, shoot with block the ultimate, and a third jump in mid-air the
 * last.
 */
using System.Linq;
using ElnoTix.Core;
using ElnoTix.Sections.Frames;
using ElnoTix.Sections.Frames.Ash;
using ElnoTix.Sections.Frames.Atlas;
using ElnoTix.Sections.Frames.Grendel;
using ElnoTix.Sections.Frames.Mesa;
using ElnoTix.Sections.Frames.Revenant;
using ElnoTix.Sections.Frames.Rhino;
using ElnoTix.Sections.Frames.Styanax;
using UnityEngine;
using Xunit;

namespace ElnoTix.Tests
{
    public class FramesTests
    {
        /// <summary>
        /// Damage of one plain shot as Hits records it; several tests expect it as the first hit or
        /// scale it by a card's share.
        /// </summary>
        private const float Bullet = 55f;

        /// <summary>
        /// Block is flagged for exactly one frame, so the cast code sees a single press.
        /// </summary>
        private static void Tap(Player p) { Game.Press(p, i => i.shieldWasPressed = true, i => i.shieldWasPressed = false); }

        /// <summary>
        /// The first tap is a real press too: in the block-casts test it spends the tap ability
        /// before the second tap casts the double one.
        /// </summary>
        private static void Double(Player p) { Tap(p); EngineLoop.Run(0.1f); Tap(p); }

        /// <summary>
        /// Shoot held and block pressed in the same frame is what casts the ultimate.
        /// </summary>
        private static void Ult(Player p)
        {
            Game.Press(p, i => { i.shootIsPressed = true; i.shieldWasPressed = true; }, i => { i.shootIsPressed = false; i.shieldWasPressed = false; });
        }

        /// <summary>
        /// The jumps are 0.2 s apart, so the third comes while P1 is airborne.
        /// </summary>
        private static void AirJump(Player p) { Game.Jump(p); EngineLoop.Run(0.2f); Game.Jump(p); EngineLoop.Run(0.2f); Game.Jump(p); }

        // A point with P2 standing `gap` to the right of P1, each aiming at the other.
        private static System.Collections.Generic.List<float> Near(string[] cards, float gap = 3f, string[] theirs = null)
        {
            Game.Point(cards, theirs);
            // P2's x is -8 + gap. For example, gap 6 puts P2 at x = -2 at the height Place uses.
            Game.Place(Game.P2, -8f + gap);
            // One frame runs so the aim below is taken from the placed positions.
            EngineLoop.Step();
            Example.Host.AimAtEachOther();
            // The handler is attached here, so the list holds only hits dealt after setup.
            return Game.Hits(Game.P2);
        }

        // ---- ASH

        [Fact]
        public void AshBulletHitsBleed()
        {
            var hits = Near(new[] { "Ash" }, 6f);
            // A 0.02 s hold fires a single shot.
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(3.5f);
            Assert.Equal(Bullet, hits[0]);
            // Every hit after the first is a bleed tick, and the ticks must add up to BleedShare
            // of one bullet. The precision 0 allows for rounding on each tick.
            Assert.Equal(Bullet * AhCfg.BleedShare.Value, hits.Skip(1).Sum(), 0);
        }

        [Fact]
        public void SmokeHidesAshAndStaggersFoesNearby()
        {
            // The default gap of 3 keeps P2 close enough to be staggered by the smoke.
            Near(new[] { "Ash", "Smoke & Teleport" });
            Double(Game.P1);
            Assert.True(FrHide.Hidden(Game.P1, "smoke"));
            Assert.True(FrInputLock.Locked(Game.P2));
            // Once SmSeconds have run, the smoke's hiding must have ended.
            EngineLoop.Run(AhCfg.SmSeconds.Value);
            Assert.False(FrHide.Hidden(Game.P1, "smoke"));
        }

        [Fact]
        public void ShadowBladeStormStrikesTheFoe()
        {
            // A 12 unit gap checks that the storm reaches a distant foe.
            var hits = Near(new[] { "Ash", "Shadow Blade Storm" }, 12f);
            Ult(Game.P1);
            EngineLoop.Run(2f);
            int n = AhCfg.BsStrikes.Value;
            // Exactly BsStrikes hits equal BsDamage; the final strike is checked separately.
            Assert.Equal(n, hits.Count(h => h == AhCfg.BsDamage.Value));
            Assert.Contains(AhCfg.BsFinal.Value, hits);
        }

        // ---- ATLAS

        [Fact]
        public void AtlasPunchesInsteadOfShootingAndShrugsOffKnockback()
        {
            var hits = Near(new[] { "Atlas" });
            int shots = 0;
            Game.Gun(Game.P1).ShootPojectileAction += b => shots++;
            // 1.2 s of held fire is enough for a three-punch combo, and no projectile may be
            // fired.
            Game.Fire(Game.P1, 1.2f);
            Assert.Equal(0, shots);
            // The first three hits are PunchDamage times 1, Combo2 and Combo3, in combo order.
            Assert.Equal(new[] { 1f, AtCfg.Combo2.Value, AtCfg.Combo3.Value }.Select(m => AtCfg.PunchDamage.Value * m), hits.Take(3));
            // Knockback taken on the ground is scaled to KbGround, compared to three decimals.
            Assert.Equal(AtCfg.KbGround.Value, FrHooks.ForceMult(Game.P1), 3);
        }

        [Fact]
        public void PetrifyHoldsAFoeAndTectonicsRaisesThenRollsAWall()
        {
            var hits = Near(new[] { "Atlas", "Petrify & Tectonics" }, 6f);
            Tap(Game.P1);
            // The first tap petrifies P2 at once, with no frames run.
            Assert.True(FrStatus.Has(Game.P2, FrStatus.Hold));
            EngineLoop.Run(0.2f);
            Tap(Game.P1);
            // After the second tap, 0.2 s later, P1 owns a wall.
            Assert.NotNull(AtWall.Of(Game.P1));
            EngineLoop.Run(0.4f);
            Double(Game.P1);
            // A double press removes the wall from P1. Within a second its BdDamage reaches P2.
            Assert.Null(AtWall.Of(Game.P1));
            EngineLoop.Run(1f);
            Assert.Contains(AtCfg.BdDamage.Value, hits);
        }

        [Fact]
        public void APetrifiedFoeFiresNoShotUntilTheStoneWearsOff()
        {
            Near(new[] { "Atlas", "Petrify & Tectonics" }, 6f);
            int shots = 0;
            Game.Gun(Game.P2).ShootPojectileAction += b => shots++;
            Tap(Game.P1);
            // P2 holds fire until 0.1 s before the stone ends, and no shot may leave.
            Game.Fire(Game.P2, AtCfg.PtSeconds.Value - 0.1f);
            Assert.Equal(0, shots);
            EngineLoop.Run(0.2f);
            // After 0.2 s more the stone has worn off, so a 0.02 s hold fires exactly one shot.
            Game.Fire(Game.P2, 0.02f);
            Assert.Equal(1, shots);
        }

        [Fact]
        public void RumblersSummonTwoGolemsThatQuake()
        {
            var hits = Near(new[] { "Atlas", "Rumblers" }, 5f);
            Ult(Game.P1);
            EngineLoop.Step();
            // One frame after the ultimate, the scene holds two golems.
            Assert.Equal(2, Object.FindObjectsOfType<AtGolem>().Length);
            EngineLoop.Run(3f);
            Assert.Contains(AtCfg.RmDamage.Value, hits);
        }

        // ---- GRENDEL

        [Fact]
        public void GrendelSwallowsAFoeAndEatsBullets()
        {
            var hits = Near(new[] { "Grendel" }, 2f);
            // P2 presses shoot for one frame before being swallowed.
            Game.P2.data.input.shootIsPressed = true;
            EngineLoop.Step();
            Game.P2.data.input.shootIsPressed = false;
            Tap(Game.P1);
            Assert.True(GdBelly.IsInside(Game.P2));
            Assert.Equal(1, GdGrendel.Of(Game.P1).morsels);
            EngineLoop.Run(GdCfg.Swallow.Value + 0.5f);
            Assert.False(GdBelly.IsInside(Game.P2));
            // Digestion must deal at least four hits. Each must equal Digest raised by NrBuff:
            // with Digest 10 and NrBuff 0.25, each would be 12.5.
            Assert.True(hits.Count >= 4);
            Assert.All(hits, h => Assert.Equal(GdCfg.Digest.Value * (1f + GdCfg.NrBuff.Value), h, 2));
        }

        [Fact]
        public void RegurgitateSpitsABileGlob()
        {
            var hits = Near(new[] { "Grendel", "Regurgitate" }, 7f);
            Double(Game.P1);
            EngineLoop.Run(1f);
            // With nothing swallowed, the glob deals RgDamage scaled by RgEmpty.
            Assert.Equal(GdCfg.RgDamage.Value * GdCfg.RgEmpty.Value, hits[0], 2);
            Assert.True(FrStatus.Has(Game.P2, FrStatus.Slow));
        }

        [Fact]
        public void PulverizeRollsABallThatRamsAndCannotShoot()
        {
            var hits = Near(new[] { "Grendel", "Pulverize" }, 5f);
            Ult(Game.P1);
            // The rolling ball jams P1's gun.
            Assert.True(FrStatus.Has(Game.P1, FrStatus.Jam));
            // Steering right for 2 s rolls the ball into P2, who is 5 units away.
            Game.P1.data.input.direction = Vector3.right;
            EngineLoop.Run(2f);
            Game.P1.data.input.direction = Vector3.zero;
            Assert.Contains(GdCfg.PvRam.Value, hits);
        }

        // ---- MESA

        [Fact]
        public void MesaBanksBulletDamageAndUnloadsItOnTheNextHit()
        {
            var hits = Near(new[] { "Mesa" }, 6f);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(0.5f);
            Tap(Game.P1);
            Game.Fire(Game.P1, 0.02f);
            EngineLoop.Run(0.5f);
            // There are exactly two hits. The first is plain; the second adds the banked BbShare:
            // with BbShare 0.5 it would be 55 and 82.5.
            Assert.Equal(new[] { Bullet, Bullet * (1f + MsCfg.BbShare.Value) }, hits);
        }

        [Fact]
        public void GalleryJamsTheFoeAndShatterCutsBullets()
        {
            Near(new[] { "Mesa", "Gallery & Shatter" }, 6f);
            // Tracks hits on P1 to measure what Shatter cuts.
            var taken = Game.Hits(Game.P1);
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(0.5f);
            // The cut applies before any press, so Shatter is already in effect once the point
            // starts.
            Assert.Equal(Bullet * (1f - MsCfg.ShReduce.Value), taken[0], 2);
            Double(Game.P1);
            Assert.True(FrStatus.Has(Game.P2, FrStatus.Jam));
            Game.Fire(Game.P2, 1f);
            EngineLoop.Run(0.5f);
            // During the jam, 1 s of P2's held fire adds no hit to the single one recorded
            // earlier.
            Assert.Single(taken);
        }

        [Fact]
        public void PeacemakerFiresAimedShotsOnItsOwn()
        {
            var hits = Near(new[] { "Mesa", "Mesa's Peacemaker" }, 6f);
            Ult(Game.P1);
            EngineLoop.Run(1f);
            // The expected value gets the same hundredth rounding as Hits, so Marker-scaled shots
            // compare equal. At least three must land within a second.
            Assert.True(hits.Count(h => h == Mathf.Round(Bullet * MsPeacemaker.Marker * 100f) / 100f) >= 3);
        }

        // ---- REVENANT

        [Fact]
        public void RevenantShieldSoaksAndEnthrallStunsAFoe()
        {
            Near(new[] { "Revenant" }, 6f);
            // An extra frame fills the Revenant shield to its full pool.
            EngineLoop.Step();
            Assert.Equal(RvCfg.ShPool.Value, FrShields.Get(Game.P1, FrShields.Revenant));
            Tap(Game.P1);
            Assert.True(FrInputLock.Locked(Game.P2));
        }

        [Fact]
        public void MesmerSkinNegatesHitsAndReaveDrains()
        {
            var hits = Near(new[] { "Revenant", "Mesmer Skin & Reave" }, 5f);
            var taken = Game.Hits(Game.P1);
            Game.Fire(Game.P2, 0.02f);
            EngineLoop.Run(0.5f);
            // Mesmer Skin negates P2's shot, so P1 records no hit.
            Assert.Empty(taken);
            Double(Game.P1);
            EngineLoop.Run(0.5f);
            // Reave lands as one hit of RvDamage plus RvDrain times 1000, the default health from
            // Game.Point. For example, RvDrain 0.05 would add 50.
            Assert.Equal(new[] { RvCfg.RvDamage.Value + 1000f * RvCfg.RvDrain.Value }, hits);
        }

        [Fact]
        public void DanseMacabreBeamsHurtTheFoe()
        {
            var hits = Near(new[] { "Revenant", "Danse Macabre" }, 6f);
            Ult(Game.P1);
            EngineLoop.Run(1f);
            // At least one beam hit must equal DmAimedDamage.
            Assert.Contains(RvCfg.DmAimedDamage.Value, hits);
        }

        // ---- RHINO

        [Fact]
        public void RhinoChargesIntoAFoe()
        {
            var hits = Near(new[] { "Rhino" }, 6f);
            Tap(Game.P1);
            // Half a second covers the charge across the 6 unit gap.
            EngineLoop.Run(0.5f);
            Assert.Contains(RhCfg.ChDamage.Value, hits);
        }

        [Fact]
        public void IronSkinAbsorbsAndRoarBuffsDamage()
        {
            // A 12 unit gap keeps P2 out of the way; only P1's shield and buff are checked.
            Near(new[] { "Rhino", "Iron Skin & Roar" }, 12f);
            Double(Game.P1);
            Assert.Equal(RhCfg.IsPool.Value, FrShields.Get(Game.P1, FrShields.IronSkin));
            Assert.Equal(RhCfg.RoBuff.Value, FrStatus.Value(Game.P1, FrStatus.Buff));
        }

        [Fact]
        public void RhinoStompLiftsAndSlowsFoes()
        {
            var hits = Near(new[] { "Rhino", "Rhino Stomp" }, 6f);
            Ult(Game.P1);
            // The stomp damages within the ultimate's one frame, with no further time run.
            Assert.Contains(RhCfg.StDamage.Value, hits);
            Assert.True(FrStatus.Has(Game.P2, FrStatus.Float));
        }

        // ---- STYANAX

        [Fact]
        public void StyanaxJavelinPinsAFoe()
        {
            var hits = Near(new[] { "Styanax" }, 8f);
            Tap(Game.P1);
            // 0.4 s is enough for the javelin to cross 8 units and pin P2.
            EngineLoop.Run(0.4f);
            Assert.Contains(SxCfg.JvDamage.Value, hits);
            Assert.True(FrStatus.Has(Game.P2, FrStatus.Hold));
        }

        [Fact]
        public void TharrosWallStrikesAndRallyShortensCooldowns()
        {
            var hits = Near(new[] { "Styanax", "Tharros & Rally" }, 5f);
            Double(Game.P1);
            EngineLoop.Run(0.6f);
            Assert.Contains(SxCfg.ThDamage.Value, hits);
            Assert.True(FrShields.Get(Game.P1, FrShields.Rally) > 0f);
            // Rally sets P1's cooldown multiplier to RpCooldownMult.
            Assert.Equal(SxCfg.RpCooldownMult.Value, FrHooks.CooldownMult(Game.P1), 3);
        }

        [Fact]
        public void FinalStandRisesAndRainsJavelins()
        {
            var hits = Near(new[] { "Styanax", "Final Stand" }, 6f);
            float y = Game.P1.transform.position.y;
            Ult(Game.P1);
            EngineLoop.Run(0.4f);
            // Within 0.4 s the ultimate lifts P1 more than 2 units above where it stood.
            Assert.True(Game.P1.transform.position.y > y + 2f);
            EngineLoop.Run(1.6f);
            Assert.Contains(SxCfg.FsDamage.Value, hits);
        }

        // ---- rules

        [Fact]
        public void OneFramePerPlayerAndAbilitiesOnlyForTheirFramesHolder()
        {
            string[] frames = { "Ash", "Atlas", "Grendel", "Mesa", "Revenant", "Rhino", "Styanax" };
            // P1 holds Rhino. P2 holds no card from the frame list below.
            Game.Point(new[] { "Rhino" }, new[] { "Exalted Blade" });
            // A frame holder may take no second frame.
            Assert.All(frames.Where(f => f != "Rhino"), f => Assert.False(CardGate.Allowed(Game.P1, f)));
            Assert.True(CardGate.Allowed(Game.P1, "Iron Skin & Roar"));
            Assert.True(CardGate.Allowed(Game.P1, "Rhino Stomp"));
            Assert.False(CardGate.Allowed(Game.P1, "Smoke & Teleport"));
            // Rhino's abilities go only to Rhino's holder. P2, holding no frame, may take Rhino
            // but not Atlas.
            Assert.False(CardGate.Allowed(Game.P2, "Rhino Stomp"));
            Assert.True(CardGate.Allowed(Game.P2, "Rhino"));
            Assert.False(CardGate.Allowed(Game.P2, "Atlas"));
            // Besides the gate, no other frame card may appear in P1's dealt hand.
            Assert.DoesNotContain(Example.Host.Hand(Game.P1), c => frames.Contains(c.cardName) && c.cardName != "Rhino");
        }

        [Fact]
        public void BlockCastsTapDoubleUltAndAMidAirJumpCastsAirJump()
        {
            var hits = Near(new[] { "Ash", "Smoke & Teleport", "Shadow Blade Storm" }, 12f);
            Tap(Game.P1);
            // A single tap spends only the tap ability.
            Assert.False(Game.P1.GetComponent<AhAsh>().Ready);
            Assert.True(Game.P1.GetComponent<AhSmoke>().Ready);
            EngineLoop.Run(0.1f);
            // This tap comes 0.1 s after the last, so it counts as a double and spends Smoke.
            Tap(Game.P1);
            Assert.False(Game.P1.GetComponent<AhSmoke>().Ready);
            Assert.True(Game.P1.GetComponent<AhBladeStorm>().Ready);
            EngineLoop.Run(0.5f);
            Ult(Game.P1);
            Assert.False(Game.P1.GetComponent<AhBladeStorm>().Ready);
            EngineLoop.Run(2f);
            Assert.True(Game.P1.GetComponent<AhTeleport>().Ready);
            AirJump(Game.P1);
            // The air jump teleports P1 across the 12 unit gap to within 3 units of P2.
            Assert.False(Game.P1.GetComponent<AhTeleport>().Ready);
            Assert.True(Vector2.Distance(Game.P1.transform.position, Game.P2.transform.position) < 3f);
        }

        [Fact]
        public void CooldownsShowAsPipsAndRearmOnlyAtBattleStart()
        {
            var hits = Near(new[] { "Styanax" }, 8f);
            EngineLoop.Step();
            // The scene must hold exactly one pip fill, which Single enforces. Its alpha is 1
            // while the ability is ready.
            SpriteRenderer pip = Object.FindObjectsOfType<SpriteRenderer>().Single(r => r.name == "GV_FrPipFill");
            Assert.Equal(1f, pip.color.a);
            Tap(Game.P1);
            EngineLoop.Run(0.5f);
            Tap(Game.P1);
            EngineLoop.Run(0.5f);
            // The second tap comes 0.5 s after the first, still inside the cooldown, so only one
            // javelin hits.
            Assert.Single(hits, SxCfg.JvDamage.Value);
            Assert.True(pip.color.a < 1f);
            EngineLoop.Run(SxCfg.JvCooldown.Value);
            Assert.Equal(1f, pip.color.a);
            Tap(Game.P1);
            var javelin = Game.P1.GetComponent<SxStyanax>();
            Assert.False(javelin.Ready);
            Example.Host.PointEnd();
            // Ending the point neither rearms the javelin nor leaves its projectile alive. Only
            // BattleStart restores it.
            Assert.False(javelin.Ready);
            Assert.Empty(FrProj.Live);
            Example.Host.BattleStart();
            Assert.True(javelin.Ready);
        }
    }
}
