/*
 * Implements the Rhino frame: three cards each grant one ability component, and their tunables
 * come from a config file bound once through RhCfg.Bind. RhRhino casts Rhino Charge on a block
 * tap: it dashes along the aim, damages and launches foes on the path, and after a ram arms one
 * harder chained charge. It also watches the local player's fall height and fires a landing
 * shockwave. A charge calls RhIronRoar.Roar when the player also holds that component, while
 * RhIronRoar's own double-tap cast fills a shield pool. Effects run locally and reach other
 * clients through Unbound RPCs, and RhChargeTrail draws the horn and clears bullets during a
 * charge.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnboundLib;
using UnboundLib.Networking;
using UnboundLib.Cards;
using ElnoTix;
using ElnoTix.Core;
using ElnoTix.Util;
using ElnoTix.Cards;

namespace ElnoTix.Sections.Frames.Rhino
{
    internal static class RhColors
    {
        internal static readonly Color Steel = FrColors.Hex("#7a9cff");
        internal static readonly Color Iron = FrColors.Hex("#ffbe3a");
        internal static readonly Color Amber = FrColors.Hex("#ff8a2a");
        internal static readonly Color Bronze = FrColors.Hex("#c0722a");
        internal static readonly Color Time = FrColors.Hex("#7ae0ff");
        internal static readonly Color Red = FrColors.Hex("#ff3a3a");
    }

    internal static class RhCfg
    {
        /// <summary>
        /// Each entry is assigned only in Bind, so reading Value before Bind runs would hit a null
        /// entry.
        /// </summary>
        internal static ConfigEntry<float> LdDrop, LdRadius, LdDamage, LdLaunch,
            ChDistance, ChSpeed, ChDamage, ChLaunch, ChWidth, ChWindow, ChBonus, ChCooldown,
            IsPool, IsSeconds, IsCooldown, RoBuff, RoSeconds,
            StRadius, StDamage, StLift, StSeconds, StSlow, StDrift, StCooldown;

        /// <summary>
        /// Binds the Rhino tunables under three config sections, and the default given here applies
        /// when no saved value exists. Many use sites clamp the value again: ChargeDistance is
        /// floored at 1 and ChargeSpeed at 5, for example.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            string L = FrFmt.Cfg("RHINO", "Rhino");
            LdDrop = c.Bind(L, "LandingDrop", 7f, "Passive: landing after falling this far sends out a shockwave (canon: heavy landing) ...");
            LdRadius = c.Bind(L, "LandingRadius", 4.5f, "... this wide ...");
            LdDamage = c.Bind(L, "LandingDamage", 18f, "... dealing this (x gun damage) ...");
            LdLaunch = c.Bind(L, "LandingLaunch", 14f, "... and throwing foes up.");
            ChDistance = c.Bind(L, "ChargeDistance", 8f, "Block: Rhino Charge rushes this far along your aim ...");
            ChSpeed = c.Bind(L, "ChargeSpeed", 42f, "... at this speed, erasing enemy bullets in the way ...");
            ChDamage = c.Bind(L, "ChargeDamage", 26f, "... ramming foes for this (x gun damage) ...");
            ChLaunch = c.Bind(L, "ChargeLaunch", 24f, "... and this much knockback.");
            ChWidth = c.Bind(L, "ChargeWidth", 1.1f, "Ram half width.");
            ChWindow = c.Bind(L, "ChainWindow", 1.5f, "A charge that rams a foe can be chained once within this many seconds ...");
            ChBonus = c.Bind(L, "ChainBonus", 0.5f, "... and the chained charge hits this much harder.");
            ChCooldown = c.Bind(L, "ChargeCooldown", 3.5f, "Seconds.");
            string I = FrFmt.Cfg("RHINO", "Iron Skin & Roar");
            IsPool = c.Bind(I, "IronSkinAbsorb", 60f, "Double-tap block: Iron Skin absorbs this much damage (and you can't be knocked back) ...");
            IsSeconds = c.Bind(I, "IronSkinSeconds", 5f, "... for up to this long.");
            IsCooldown = c.Bind(I, "IronSkinCooldown", 6f, "Seconds.");
            RoBuff = c.Bind(I, "RoarDamage", 0.25f, "Roar: every Rhino Charge roars: you deal this much more damage ...");
            RoSeconds = c.Bind(I, "RoarSeconds", 4f, "... for this long.");
            string S = FrFmt.Cfg("RHINO", "Rhino Stomp");
            StRadius = c.Bind(S, "Radius", 10f, "Fire + block: Rhino Stomp hits every foe this close ...");
            StDamage = c.Bind(S, "Damage", 20f, "... for this (x gun damage) ...");
            StLift = c.Bind(S, "Lift", 12f, "... lifts them ...");
            StSeconds = c.Bind(S, "Seconds", 2.5f, "... and they float in slowed time this long ...");
            StSlow = c.Bind(S, "Slow", 0.65f, "... moving this much slower ...");
            StDrift = c.Bind(S, "Drift", 0.6f, "... drifting up at this speed.");
            StCooldown = c.Bind(S, "Cooldown", 6f, "Seconds.");
        }
    }

    // ---------- cards ----------

    public class RhRhinoCard : FrCard<RhRhino>
    {
        protected override string Art => "fr_rh_frame";
        protected override string Section => "RHINO";
        protected override string GetTitle() => "Rhino";
        protected override string GetDescription() => "Block: Rhino Charge rams foes. Hard landings send out a shockwave.";
        /// <summary>
        /// The card text shows whatever config values are current when the stats are built.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Charge", FrFmt.Num(RhCfg.ChDamage.Value)), S.Good("Landing", FrFmt.Num(RhCfg.LdDamage.Value)), S.Good("Cooldown", FrFmt.Secs(RhCfg.ChCooldown.Value)) };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }

    public class RhIronRoarCard : FrCard<RhIronRoar>
    {
        protected override string Art => "fr_rh_ironskin";
        protected override string Section => "RHINO";
        protected override string GetTitle() => "Iron Skin & Roar";
        protected override string GetDescription() => "Double-tap block: Iron Skin. Each Rhino Charge Roars: more damage.";
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Iron Skin", FrFmt.Num(RhCfg.IsPool.Value)), S.Good("Roar Damage", FrFmt.Pct(RhCfg.RoBuff.Value)), S.Good("Roar", FrFmt.Secs(RhCfg.RoSeconds.Value)) };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }

    public class RhStompCard : FrCard<RhStomp>
    {
        protected override string Art => "fr_rh_stomp";
        protected override string Section => "RHINO";
        protected override string GetTitle() => "Rhino Stomp";
        protected override string GetDescription() => "Fire + block: Rhino Stomp lifts every foe near you into slowed time.";
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Stomp", FrFmt.Num(RhCfg.StDamage.Value)), S.Good("Slowed", FrFmt.Secs(RhCfg.StSeconds.Value)), S.Good("Radius", FrFmt.Num(RhCfg.StRadius.Value)) };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }

    // ---------- abilities ----------

    public class RhRhino : FrAbility
    {
        /// <summary>
        /// peak holds the highest y seen during the current airborne stretch, and nextLand limits
        /// shockwaves to one per second.
        /// </summary>
        private float peak;
        private float nextLand;
        private bool airborne;
        /// <summary>
        /// chainArmed opens a window until chainUntil after a charge that dealt damage. chainUsed
        /// marks the current charge as the chained one so it cannot arm another. hitThisCharge
        /// records whether the current dash damaged anyone.
        /// </summary>
        private bool chainArmed;
        private bool chainUsed;
        private bool hitThisCharge;
        private float chainUntil;
        internal override FrSlot Slot => FrSlot.Tap;
        protected override float Cooldown => RhCfg.ChCooldown.Value;
        internal override Color PipColor => RhColors.Steel;

        protected override void Awake()
        {
            base.Awake();
            FrRegistry<RhRhino>.All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            FrRegistry<RhRhino>.All.Remove(this);
        }

        /// <summary>
        /// Clears a fall in progress and any pending chain on every registered instance. peak,
        /// nextLand and cooldowns are left as they are.
        /// </summary>
        internal static void ResetAll()
        {
            FrRegistry<RhRhino>.ForEach(r => { r.airborne = false; r.chainArmed = false; });
        }

        // landing tracker: the most reliable airborne detector is IsGrounded itself (Rhino's
        // definition is exactly "fell far, then landed", so that's all we need)

        private void Update()
        {
            // Only the owning client tracks landings and chain expiry; the landing's damage is
            // then sent out through FrNet.
            if (!IsLocal || data == null) return;
            if (chainArmed && Time.time > chainUntil)
            {
                // the chain ran out before the second charge: the block comes back, sooner (canon)
                chainArmed = false;
                // With the defaults, a 3.5 s cooldown minus the 1.5 s window gives a 2 s cooldown,
                // and the result is never below 0.5 s.
                StartCooldown(Mathf.Max(0.5f, Cooldown - Mathf.Max(0f, RhCfg.ChWindow.Value)));
            }
            // Being dead ends the airborne stretch, so a fall is not counted across death.
            if (!Alive) { airborne = false; return; }
            float y = transform.position.y;
            if (!data.isGrounded)
            {
                // The first airborne frame seeds peak with the current height.
                if (!airborne) { airborne = true; peak = y; }
                peak = Mathf.Max(peak, y);
                return;
            }
            if (!airborne) return;
            airborne = false;
            float drop = peak - y;
            // Example: a peak of 12 and a landing at y 4 give a drop of 8, which passes the
            // default threshold of 7 (the threshold is never below 1). A qualifying landing within
            // 1 s of the last shockwave is ignored.
            if (drop < Mathf.Max(1f, RhCfg.LdDrop.Value) || Time.time < nextLand) return;
            nextLand = Time.time + 1f;
            Landing(drop);
        }

        /// <summary>
        /// Draws the shockwave here and on other clients, then hits each enemy whose centre is
        /// within r plus that enemy's own body radius.
        /// </summary>
        private void Landing(float drop)
        {
            Vector2 c = transform.position;
            float r = Mathf.Max(0.5f, RhCfg.LdRadius.Value);
            RhLandFx(c.x, c.y, r);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(RhRhino), nameof(RhLandFx), new object[] { c.x, c.y, r });
            foreach (var e in FrAim.Enemies(player))
            {
                var d = (Vector2)e.transform.position - c;
                if (d.magnitude > r + Players.Radius(e)) continue;
                // A foe is launched only if FrNet.Damage returned true.
                if (!FrNet.Damage(e, player, Vector2.up, Dmg(RhCfg.LdDamage.Value))) continue;
                // The launch direction adds 0.4 of the outward direction to straight up. A foe
                // directly to the right gets (0.4, 1) normalised, about (0.37, 0.93), times
                // LdLaunch (14 by default). A foe exactly at the centre goes straight up.
                FrNet.Launch(e, (d.normalized * 0.4f + Vector2.up).normalized * Mathf.Max(0f, RhCfg.LdLaunch.Value), 0.35f);
            }
            FrLog.Once("RHINO", "landing", $"Rhino heavy landing ({drop:0.0} drop): shockwave.");
        }

        protected override bool Cast()
        {
            // a Charge that rams a foe is chained (canon): once, on the very next press, and that one hits harder
            bool chained = chainArmed && Time.time <= chainUntil;
            // Disarming at once means the window is spent by this press, chained or not.
            chainArmed = false;
            chainUsed = chained;
            hitThisCharge = false;

            Vector2 dir = Aim;
            float distance = Mathf.Max(1f, RhCfg.ChDistance.Value);
            float speed = Mathf.Max(5f, RhCfg.ChSpeed.Value);
            // With the default bonus of 0.5, a chained charge deals 1.5 times damage.
            float mult = chained ? 1f + Mathf.Max(0f, RhCfg.ChBonus.Value) : 1f;
            // Each foe is struck at most once per charge. It is marked before damage is attempted,
            // so a failed hit is not retried later in the same dash.
            var hitIds = new HashSet<int>();
            float width = Mathf.Max(0.3f, RhCfg.ChWidth.Value);
            // If FrMove.Dash returns false, the cast fails and no effects, roar or log follow.
            if (!FrMove.Dash(player, dir, distance, speed, 0.30f, "Rhino Charge",
                    (a, b) => { foreach (var e in FrAim.Enemies(player))
                        {
                            // The first callback receives a path segment from a to b. A foe is
                            // touched when its distance to that segment is at most width plus its
                            // body radius.
                            if (hitIds.Contains(e.playerID) || Bullets.DistanceToSegment(e.transform.position, a, b) > width + Players.Radius(e)) continue;
                            hitIds.Add(e.playerID);
                            if (!FrNet.Damage(e, player, dir, Dmg(RhCfg.ChDamage.Value) * mult)) continue;
                            hitThisCharge = true;
                            FrNet.Launch(e, (dir + Vector2.up * 0.3f).normalized * Mathf.Max(0f, RhCfg.ChLaunch.Value), 0.45f);
                            Vector2 q = e.transform.position;
                            RhRamFx(q.x, q.y);
                            if (Players.Networked) NetworkingManager.RPC_Others(typeof(RhRhino), nameof(RhRamFx), q.x, q.y);
                        } },
                    () => { if (hitThisCharge && !chainUsed)
                        {
                            chainArmed = true;
                            chainUntil = Time.time + Mathf.Max(0.2f, RhCfg.ChWindow.Value);
                            readyAt = 0f;
                        } })) return false;

            // With the defaults, 8 / 42 + 0.1 gives about 0.29 s of trail.
            float seconds = distance / speed + 0.1f;
            RhChargeFx(player.playerID, dir.x, dir.y, seconds, chained);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(RhRhino), nameof(RhChargeFx), player.playerID, dir.x, dir.y, seconds, chained);
            // canon: every Rhino Charge Roars (a passive, not a separate press)
            if (GetComponent<RhIronRoar>() != null) RhIronRoar.Roar(player);
            FrLog.Once("RHINO", chained ? "chain" : "charge", chained ? "Rhino Charge chained." : "Rhino Charge.");
            return true;
        }

        /// <summary>
        /// Runs on the caster's client directly and on the others through RPC; an unknown player id
        /// is ignored.
        /// </summary>
        [UnboundRPC]
        public static void RhChargeFx(int playerID, float dx, float dy, float seconds, bool chained)
        {
            Player player = Players.ById(playerID);
            if (player == null) return;
            RhChargeTrail.Show(player, new Vector2(dx, dy), seconds, chained);
            Sfx.Play("fr_rh_charge", 0.9f, chained ? 0.85f : 1f);
        }

        [UnboundRPC]
        public static void RhRamFx(float x, float y)
        {
            Vector2 c = new Vector2(x, y);
            Fx.Ring(c, 0.3f, 2.6f, RhColors.Iron.A(0.85f), 0.22f);
            Fx.Star(c, 1.8f, RhColors.Amber, 0.2f);
            Fx.Sparks(c, Vector2.up, 300f, 12, 5f, 13f, RhColors.Iron, 0.3f, 0.13f);
            Fx.Shake(Vector2.right * 0.5f);
            Sfx.Play("fr_rh_ram", 0.85f, 1f);
        }

        [UnboundRPC]
        public static void RhLandFx(float x, float y, float r)
        {
            // The shockwave is centred half a unit below the reported position.
            Vector2 c = new Vector2(x, y - 0.5f);
            FrFx.Quake(c, r, RhColors.Bronze, RhColors.Iron);
            FrFx.Shock(c, r, RhColors.Steel, RhColors.Iron, 0.35f);
            Fx.Shake(Vector2.down * 0.8f);
            Sfx.Play("fr_rh_stomp", 0.75f, 1.15f);
        }
    }

    /// <summary>
    /// A per-player component that lasts for one charge. It keeps a horn sprite ahead of the
    /// player, erases bullets just ahead, and emits streaks behind.
    /// </summary>
    public class RhChargeTrail : MonoBehaviour
    {
        private Player player;
        private Vector2 dir;
        private float until;
        private float timer;
        private bool chained;
        private SpriteRenderer horn;

        internal static void Show(Player p, Vector2 dir, float seconds, bool chained)
        {
            // An existing component is reused, so a new charge refreshes its direction and end
            // time instead of adding a second trail.
            var t = p.GetComponent<RhChargeTrail>() ?? p.gameObject.AddComponent<RhChargeTrail>();
            t.player = p;
            // A near-zero aim falls back to pointing right.
            t.dir = dir.sqrMagnitude > 0.01f ? dir.normalized : Vector2.right;
            t.until = Time.time + seconds;
            t.chained = chained;
        }

        private void Update()
        {
            // The trail removes itself on expiry, a lost player or death, and OnDestroy then
            // removes the horn.
            if (player == null || Time.time >= until || player.data == null || player.data.dead) { Destroy(this); return; }
            Vector2 c = player.transform.position;
            if (horn == null) horn = FrFx.Make("RhHorn", FrFx.Get("rh_horn", Visuals.GlowSprite), Color.white, 19, null);
            horn.enabled = BodyVisibility.Visible(player);
            horn.transform.position = c + dir * 0.8f;
            horn.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
            float hs = chained ? 1.6f : 1.3f;
            horn.transform.localScale = new Vector3(hs, hs, 1f);
            // Bullets are erased in a capsule from the player's centre to 1.2 units along the
            // charge, with radius 1.
            Bullets.EraseInCapsule(c, c + dir * 1.2f, 1f, player, RhColors.Iron.A(0.8f));
            timer -= Time.deltaTime;
            // timer starts at zero, so the first frame emits a streak. After that a streak comes
            // at most every 0.02 s, and never more than one per frame.
            if (timer > 0f) return;
            timer = 0.02f;
            Vector2 side = new Vector2(-dir.y, dir.x);
            // Each streak starts up to 0.6 units to either side and runs 1.5 to 3 units backwards.
            Vector2 p = c + side * Random.Range(-0.6f, 0.6f);
            Fx.Beam(p, p - dir * Random.Range(1.5f, 3f), 0.12f, (chained ? RhColors.Amber : RhColors.Steel).A(0.7f), 0.15f);
        }

        private void OnDestroy()
        {
            if (horn != null) Destroy(horn.gameObject);
        }
    }

    /// <summary>
    /// A double-tap ability: Iron Skin fills shield slot 2, and ForceMult reports 0 while that pool
    /// is above 0.5. The class also hosts the static Roar that RhRhino calls.
    /// </summary>
    public class RhIronRoar : FrAbility, IFrForce
    {
        private const int RhShieldSlot = 2;
        private const int RhDamageStatus = 1;
        private float ironUntil;
        private SpriteRenderer plates;
        private SpriteRenderer glow;
        internal override FrSlot Slot => FrSlot.Double;
        protected override float Cooldown => RhCfg.IsCooldown.Value;
        internal override Color PipColor => RhColors.Iron;

        public float ForceMult => player != null && FrShields.Get(player, RhShieldSlot) > 0.5f ? 0f : 1f;

        protected override void Awake()
        {
            base.Awake();
            FrRegistry<RhIronRoar>.All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            FrRegistry<RhIronRoar>.All.Remove(this);
            if (plates != null) Destroy(plates.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }

        internal static void ResetAll()
        {
            // Only the timer is reset here; the shield pool itself is not cleared.
            FrRegistry<RhIronRoar>.ForEach(r => r.ironUntil = 0f);
        }

        protected override bool Cast()
        {
            float seconds = Mathf.Clamp(RhCfg.IsSeconds.Value, 0.5f, 10f);
            // The cast overwrites the pool rather than adding to it, so recasting refills it to
            // IsPool (at least 1).
            FrShields.Set(player, RhShieldSlot, Mathf.Max(1f, RhCfg.IsPool.Value));
            ironUntil = Time.time + seconds;
            RhIronOn(player.playerID);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(RhIronRoar), nameof(RhIronOn), player.playerID);
            FrLog.Once("RHINO", "ironskin", "Iron Skin cast.");
            return true;
        }

        private void Update()
        {
            // An ironUntil of zero means no timer is running, and only the owner clears the pool
            // on expiry.
            if (!IsLocal || ironUntil <= 0f || Time.time < ironUntil) return;
            // the skin has run out: clear whatever is left of the pool
            ironUntil = 0f;
            if (FrShields.Get(player, RhShieldSlot) > 0f) FrShields.Set(player, RhShieldSlot, 0f);
        }

        internal static void Roar(Player p)
        {
            if (p == null) return;
            float seconds = Mathf.Max(0.5f, RhCfg.RoSeconds.Value);
            // Applies status 1 with the buff clamped to 0–2: by default +0.25 for 4 s (never under
            // 0.5 s).
            FrStatus.Apply(p, RhDamageStatus, Mathf.Clamp(RhCfg.RoBuff.Value, 0f, 2f), seconds);
            RhRoarFx(p.playerID, seconds);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(RhIronRoar), nameof(RhRoarFx), p.playerID, seconds);
            FrLog.Once("RHINO", "roar", "Roar: damage up.");
        }

        [UnboundRPC]
        public static void RhIronOn(int playerID)
        {
            // replicated visuals
            Player player = Players.ById(playerID);
            if (player == null) return;
            // The burst is drawn only when the body is visible, but the sound always plays.
            if (BodyVisibility.Visible(player))
            {
                Vector2 c = player.transform.position;
                Fx.Ring(c, 2.6f, 1.2f, RhColors.Iron.A(0.9f), 0.25f);
                Fx.Sparks(c, Vector2.up, 360f, 14, 3f, 8f, RhColors.Iron, 0.35f, 0.12f);
            }
            Sfx.Play("fr_rh_iron", 0.85f, 1f);
        }

        [UnboundRPC]
        public static void RhRoarFx(int playerID, float seconds)
        {
            Player player = Players.ById(playerID);
            if (player == null) return;
            FrAura.Show(player, "roar", RhColors.Red.A(0.85f), seconds, 2.4f);
            if (BodyVisibility.Visible(player))
            {
                Vector2 c = (Vector2)player.transform.position + Vector2.up * 0.4f;
                // Three rings with growing size and lifetime; the middle one is red and the others
                // amber.
                for (int i = 0; i < 3; i++) Fx.Ring(c, 0.5f + i * 0.4f, 3.5f + i * 1.2f, (i == 1 ? RhColors.Red : RhColors.Amber).A(0.75f), 0.3f + i * 0.08f);
            }
            Sfx.Play("fr_rh_roar", 0.8f, 1f);
        }

        /// <summary>
        /// There is no local-only check here, so every client draws the plates from the pool value
        /// it reads for that player.
        /// </summary>
        private void LateUpdate()
        {
            float pool = player != null ? FrShields.Get(player, RhShieldSlot) : 0f;
            bool show = pool > 0.5f && Alive && BodyVisibility.Visible(player);
            // The sprites are made the first time they are needed and reused after that.
            if (plates == null)
            {
                if (!show) return;
                glow = FrFx.Make("RhIronGlow", Visuals.GlowSprite, RhColors.Iron.A(0.35f), 20, null);
                plates = FrFx.Make("RhIron", FrFx.Get("rh_iron", Fx.RingSprite), Color.white, 21, null);
            }
            plates.enabled = glow.enabled = show;
            if (!show) return;
            float r = Players.Radius(player) * 2.7f;
            // Plate opacity follows the fraction of the pool left: 30 of 60 gives 0.5 and an alpha
            // of 0.7, and a full pool gives 0.95.
            float f = Mathf.Clamp01(pool / Mathf.Max(1f, RhCfg.IsPool.Value));
            plates.transform.position = glow.transform.position = transform.position;
            plates.transform.localScale = new Vector3(r, r, 1f);
            plates.color = Color.white.A(0.45f + 0.5f * f);
            glow.transform.localScale = new Vector3(r * 1.5f, r * 1.5f, 1f);
            // The glow alpha swings between 0 and 0.4.
            glow.color = RhColors.Iron.A(0.2f + 0.2f * Mathf.Sin(Time.time * 5f));
        }

        private void OnDisable()
        {
            if (plates != null) plates.enabled = false;
            if (glow != null) glow.enabled = false;
        }
    }
}
