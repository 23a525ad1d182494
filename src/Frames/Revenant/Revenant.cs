/*
 * Defines the Revenant palette, its config entries, three cards, the RvRevenant ability and an eye
 * marker shown over enthralled players. On the owning client, RvRevenant watches health and its
 * Revenant shield slot each frame and refills that slot to full once the player has gone long
 * enough without losing any. When FrShields raises Broken for that slot, the ability damages and
 * knocks back nearby foes. On a block tap it enthralls the nearest foe in the aim cone, then a
 * delayed coroutine strikes that foe with a pillar. Every visual runs through a static RPC method
 * that is called locally and then sent to the other clients with the same arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using ElnoTix.Cards;

namespace ElnoTix.Sections.Frames.Revenant
{
    internal static class RvColors
    {
        /// <summary>
        /// Shared colours for the cards, auras, effects and ability pips below.
        /// </summary>
        internal static readonly Color Violet = FrColors.Hex("#8a3cff");
        internal static readonly Color Magenta = FrColors.Hex("#ff4fd8");
        internal static readonly Color Teal = FrColors.Hex("#3ff2d4");
        internal static readonly Color Bone = FrColors.Hex("#f2ecff");
        internal static readonly Color Deep = FrColors.Hex("#3a1470");
    }

    internal static class RvCfg
    {
        /// <summary>
        /// These entries stay null until Bind runs, and every reader uses .Value directly, so Bind
        /// must run before any card builds its stats or any ability reads a setting.
        /// </summary>
        internal static ConfigEntry<float> ShPool, ShDelay, ShRadius, ShDamage, ShLaunch;
        internal static ConfigEntry<float> EnRange, EnCone, EnSeconds, EnPillar, EnCooldown;
        internal static ConfigEntry<int> MsCharges;
        internal static ConfigEntry<float> MsRecharge, MsStun;
        internal static ConfigEntry<float> RvDistance, RvSpeed, RvDrain, RvDamage, RvWidth, RvHeal, RvCooldown;
        internal static ConfigEntry<float> DmSeconds, DmLength, DmSpin, DmTick, DmTickDamage, DmAimedDamage, DmReduce, DmSlow, DmCooldown;

        /// <summary>
        /// Binds three groups of entries under sections built by FrFmt.Cfg. No range is enforced
        /// here; the ability code clamps or floors some values when it reads them, for example
        /// EnCone to 5–90 and EnRange to at least 2.
        /// </summary>
        internal static void Bind(ConfigFile c)
        {
            string g = FrFmt.Cfg("REVENANT", "Revenant");
            ShPool = c.Bind(g, "ShieldPool", 20f, "Passive: the Sentient shield absorbs this much damage first.");
            ShDelay = c.Bind(g, "ShieldRegrowDelay", 3.5f, "Seconds without taking damage before the shield regrows in full.");
            ShRadius = c.Bind(g, "ShockwaveRadius", 5.5f, "When the shield breaks: shockwave radius.");
            ShDamage = c.Bind(g, "ShockwaveDamage", 18f, "Shockwave damage (x gun damage).");
            ShLaunch = c.Bind(g, "ShockwaveLaunch", 16f, "Shockwave knockback speed.");
            EnRange = c.Bind(g, "EnthrallRange", 14f, "Block: Enthrall the nearest foe within this range in your aim.");
            EnCone = c.Bind(g, "EnthrallCone", 30f, "Half angle of the aim cone (degrees).");
            EnSeconds = c.Bind(g, "EnthrallSeconds", 1.1f, "A thrall floats helpless this long.");
            EnPillar = c.Bind(g, "PillarDamage", 14f, "When the thrall breaks free a pillar of light erupts under them (x gun damage).");
            EnCooldown = c.Bind(g, "EnthrallCooldown", 5f, "Seconds.");

            string h = FrFmt.Cfg("REVENANT", "Mesmer Skin & Reave");
            // MsCharges is the only integer entry, and it appears as a plain count on the Mesmer
            // Skin & Reave card.
            MsCharges = c.Bind(h, "MesmerCharges", 2, "Mesmer Skin charges: each negates one enemy hit and stuns the attacker.");
            MsRecharge = c.Bind(h, "MesmerRecharge", 4f, "Seconds per charge regained.");
            MsStun = c.Bind(h, "MesmerStun", 0.45f, "Attacker stun (seconds).");
            RvDistance = c.Bind(h, "ReaveDistance", 7f, "Double-tap block: Reave dash length.");
            RvSpeed = c.Bind(h, "ReaveSpeed", 40f, "Reave dash speed.");
            RvDrain = c.Bind(h, "ReaveDrain", 0.08f, "Reave drains this share of a foe's max HP ...");
            RvDamage = c.Bind(h, "ReaveDamage", 10f, "... plus this much (x gun damage).");
            RvWidth = c.Bind(h, "ReaveWidth", 1.6f, "Half height of the mist wall.");
            RvHeal = c.Bind(h, "ReaveHeal", 1f, "Share of the drained damage healed back.");
            RvCooldown = c.Bind(h, "ReaveCooldown", 4f, "Seconds.");

            string d = FrFmt.Cfg("REVENANT", "Danse Macabre");
            DmSeconds = c.Bind(d, "Seconds", 3f, "Fire + block: Danse Macabre lasts this long.");
            DmLength = c.Bind(d, "BeamLength", 11f, "Beam reach (stops at walls).");
            DmSpin = c.Bind(d, "SpinSpeed", 150f, "Degrees per second the three side beams turn.");
            DmTick = c.Bind(d, "TickSeconds", 0.15f, "Seconds between beam hits on one foe.");
            DmTickDamage = c.Bind(d, "TickDamage", 4f, "Side beam damage per tick (x gun damage).");
            DmAimedDamage = c.Bind(d, "AimedTickDamage", 6f, "Aimed beam damage per tick (x gun damage).");
            DmReduce = c.Bind(d, "DamageTaken", 0.5f, "Damage you take is cut by this share while dancing.");
            DmSlow = c.Bind(d, "Slow", 0.3f, "You move this much slower while dancing.");
            DmCooldown = c.Bind(d, "Cooldown", 5f, "Seconds after the dance ends.");
        }
    }

    // ------------------------------------------------------------------
    // Classes
    // ==================================================================
    // Revenant (block, tap): Enthrall a foe in your aim.
    public class RvRevenantCard : FrCard<RvRevenant>
    {
        protected override string Art { get { return "fr_rv_frame"; } }
        protected override string Section { get { return "REVENANT"; } }
        protected override string GetTitle () { return "Revenant"; }
        protected override string GetDescription () { return "Block: Enthrall a foe in your aim. Your shield breaks in a shockwave."; }
        protected override CardInfoStat[] GetStats ()
        {
            // Stats read the config each time they are built, so they show the current values,
            // such as the 1.1 s thrall time by default.
            return new CardInfoStat[] { S.Good("Thrall", FrFmt.Secs(RvCfg.EnSeconds.Value)), S.Good("Shield", FrFmt.Num(RvCfg.ShPool.Value)), S.Good("Cooldown", FrFmt.Secs(RvCfg.EnCooldown.Value)) };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme () { return CardThemeColor.CardThemeColorType.EvilPurple; }
    }

    // Mesmer Skin & Reave (block, double-tap): negate hits, distance dash.
    public class RvMesmerReaveCard : FrCard<RvMesmerReave>
    {
        protected override string Art { get { return "fr_rv_mesmer"; } }
        protected override string Section { get { return "REVENANT"; } }
        protected override string GetTitle () { return "Mesmer Skin & Reave"; }
        protected override string GetDescription () { return "Mesmer Skin: hits on you are negated and stun. Double-tap: Reave dash."; }
        protected override CardInfoStat[] GetStats ()
        {
            // The charge count is joined as text, so the default of 2 shows as "2 hits".
            return new CardInfoStat[] { S.Good("Mesmer", RvCfg.MsCharges.Value + " hits"), S.Good("Reave Drain", FrFmt.Pct0(RvCfg.RvDrain.Value)), S.Good("Cooldown", FrFmt.Secs(RvCfg.RvCooldown.Value)) };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme () { return CardThemeColor.CardThemeColorType.EvilPurple; }
    }

    // Danse Macabre (fire + block): three spinning beams.
    public class RvDanseCard : FrCard<RvDanse>
    {
        protected override string Art { get { return "fr_rv_danse"; } }
        protected override string Section { get { return "REVENANT"; } }
        protected override string GetTitle () { return "Danse Macabre"; }
        protected override string GetDescription () { return "Fire + block: spin four Sentient beams. You take half damage."; }
        protected override CardInfoStat[] GetStats ()
        {
            // DmReduce is negated before formatting, so the default of 0.5 is passed to FrFmt.Pct
            // as -0.5.
            return new CardInfoStat[] { S.Good("Duration", FrFmt.Secs(RvCfg.DmSeconds.Value)), S.Good("Damage Taken", FrFmt.Pct(-RvCfg.DmReduce.Value)), S.Good("Cooldown", FrFmt.Secs(RvCfg.DmCooldown.Value)) };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme () { return CardThemeColor.CardThemeColorType.EvilPurple; }
    }

    /// <summary>
    /// The ability fills the Tap slot. It tracks its own damage history so it can regrow the
    /// shield, and it uses the shared Broken event to set off the shockwave.
    /// </summary>
    public class RvRevenant : FrAbility
    {
        /// <summary>
        /// Starting far in the past means Time.time - lastHurt already exceeds any delay. At time 0
        /// that is 0 - (-99) = 99 ≥ 3.5, so the first Update fills the shield at once.
        /// </summary>
        private float lastHurt = -99f;
        /// <summary>
        /// -1 means "no health sample yet", so the first sample after spawn or death is never
        /// compared with a stale value.
        /// </summary>
        private float lastHealth = -1f;
        /// <summary>
        /// Last shield amount seen, so a drop in the pool counts as being hurt even when health
        /// itself is untouched.
        /// </summary>
        private float lastPool;

        internal override FrSlot Slot { get { return FrSlot.Tap; } }
        protected override float Cooldown { get { return RvCfg.EnCooldown.Value; } }
        internal override Color PipColor { get { return RvColors.Violet; } }

        protected override void Awake()
        {
            base.Awake();
            // The registry lets ResetAll reach every live instance.
            FrRegistry<RvRevenant>.All.Add(this);
        }

        protected override void Start()
        {
            base.Start();
            // Subscribed here and removed in OnDestroy, so a destroyed ability stops reacting to
            // shield breaks.
            FrShields.Broken += OnBroken;
        }

        /// <summary>
        /// Puts every instance back in its starting state. With lastHurt at -99 again, the next
        /// Update can refill the shield right away.
        /// </summary>
        internal static void ResetAll()
        {
            FrRegistry<RvRevenant>.ForEach(delegate (RvRevenant r)
            {
                r.lastHurt = -99f;
                r.lastHealth = -1f;
                r.lastPool = 0f;
            });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            FrRegistry<RvRevenant>.All.Remove(this);
            FrShields.Broken -= OnBroken;
            // Only the owner empties the Revenant shield slot when the ability goes away.
            if (player != null && IsLocal) FrShields.Set(player, FrShields.Revenant, 0f);
        }

        /// <summary>
        /// Only the owning client runs this. Any fall in health or in the pool restarts the regrow
        /// timer. Once the delay passes, the pool is set straight to full rather than refilled
        /// gradually.
        /// </summary>
        private void Update()
        {
            if (!IsLocal || data == null) return;
            if (!Alive) { lastHealth = -1f; return; }
            float pool = FrShields.Get(player, FrShields.Revenant);
            // The 0.01 margin ignores tiny float noise. Health moving from 100 to 99.995 does not
            // count as a hit, but moving to 99.9 does.
            if ((lastHealth >= 0f && data.health < lastHealth - 0.01f) || pool < lastPool - 0.01f) lastHurt = Time.time;
            lastHealth = data.health;
            lastPool = pool;
            // A negative ShPool setting gives a cap of 0, so there is nothing to refill.
            float cap = Mathf.Max(0f, RvCfg.ShPool.Value);
            // The delay is floored at 0.5 s. Hurt at t = 10 with the default of 3.5, the shield
            // refills on the first frame at or after t = 13.5.
            if (pool < cap - 0.01f && Time.time - lastHurt >= Mathf.Max(0.5f, RvCfg.ShDelay.Value))
            {
                FrShields.Set(player, FrShields.Revenant, cap);
                // Syncing lastPool to the new full value keeps the next frame from comparing
                // against the old, lower pool.
                lastPool = cap;
                // Kind 0 is the refill effect, played here and on every other client.
                RvFx(player.playerID, 0); if (Util.Players.Networked) NetworkingManager.RPC_Others(typeof(RvRevenant), "RvFx", new object[] { player.playerID, 0 });
            }
        }

        /// <summary>
        /// Broken is shared by all players and shield sources, so every instance receives every
        /// break and must filter for its own.
        /// </summary>
        private void OnBroken(Player p, int src)
        {
            // Reacts only to this player's own Revenant shield, and only while alive.
            if (p != player || src != FrShields.Revenant || !Alive) return;
            // Marking the break as a hurt makes regrowth wait a full delay after the shockwave.
            lastHurt = Time.time;
            float radius = Mathf.Max(1f, RvCfg.ShRadius.Value);
            Vector2 c = transform.position;
            RvFx(player.playerID, 1); if (Util.Players.Networked) NetworkingManager.RPC_Others(typeof(RvRevenant), "RvFx", new object[] { player.playerID, 1 });
            foreach (Player f in FrAim.Enemies(player))
            {
                Vector2 dir = ((Vector2)f.transform.position) - c;
                // The foe's own radius is added, so a body that only overlaps the edge still
                // counts. With radius 5.5 and a foe radius of 0.5, a foe centred 5.9 away is hit.
                if (dir.magnitude > radius + Util.Players.Radius(f)) continue;
                // A foe standing almost on the centre is pushed straight up, which avoids
                // normalizing a near-zero vector.
                Vector2 away = dir.sqrMagnitude > 0.01f ? dir.normalized : Vector2.up;
                // Knockback happens only when the damage call reports success. Its direction is
                // tilted upward: away (1,0) becomes (1,0.4), normalized to about (0.93,0.37),
                // times 16 ≈ (14.9,5.9).
                if (FrNet.Damage(f, player, away, Dmg(RvCfg.ShDamage.Value)))
                    FrNet.Launch(f, (away + Vector2.up * 0.4f).normalized * Mathf.Max(0f, RvCfg.ShLaunch.Value), 0.4f);
            }
            FrLog.Once("REVENANT", "shock", "Sentient shield broke: knockdown shockwave.");
        }

        /// <summary>
        /// Returns false when no foe is in the cone. It also returns false when the target is
        /// blocking, but only after starting a short 2 s cooldown.
        /// </summary>
        protected override bool Cast()
        {
            Vector2 c = transform.position;
            // Range is floored at 2 and the cone half angle is kept within 5–90 degrees.
            Player t = FrAim.NearestInCone(player, c, Aim, Mathf.Max(2f, RvCfg.EnRange.Value), Mathf.Clamp(RvCfg.EnCone.Value, 5f, 90f), true);
            if (t == null) return false;
            // Thrall time is kept within 0.2–3 s. This clamped value is also the pillar delay.
            float seconds = Mathf.Clamp(RvCfg.EnSeconds.Value, 0.2f, 3f);
            // A blocking target negates the enthrall. The RPC then carries 0 seconds, which tells
            // every client to draw only the negation flash.
            bool negated = FrNet.Blocking(t);
            RvEnthrall(player.playerID, t.playerID, negated ? 0f : seconds);
            if (Util.Players.Networked) NetworkingManager.RPC_Others(typeof(RvRevenant), "RvEnthrall", new object[] { player.playerID, t.playerID, negated ? 0f : seconds });
            if (negated) { StartCooldown(2f); return false; }
            FrNet.Stun(t, seconds, RvColors.Teal);
            // Float runs for the whole thrall time.
            FrStatus.Apply(t, FrStatus.Float, 1.2f, seconds);
            // The pillar fires once the thrall time has run out.
            StartCoroutine(Pillar(t, seconds));
            FrLog.Once("REVENANT", "enthrall", "Enthrall: player " + t.playerID + " is a thrall for " + seconds.ToString("0.0") + "s.");
            return true;
        }

        /// <summary>
        /// Waits out the thrall, then gives up if the target is gone or dead or the caster has
        /// died. Otherwise it draws the pillar where the target stands at that moment, damages
        /// them, and throws them up only if the damage lands.
        /// </summary>
        private IEnumerator Pillar(Player t, float delay)
        {
            yield return new WaitForSeconds(delay);
            if (t == null || t.data == null || t.data.dead || !Alive) yield break;
            Vector2 at = (Vector2)t.transform.position;
            RvPillar(player.playerID, at.x, at.y); if (Util.Players.Networked) NetworkingManager.RPC_Others(typeof(RvRevenant), "RvPillar", new object[] { player.playerID, at.x, at.y });
            if (FrNet.Damage(t, player, Vector2.up, Dmg(RvCfg.EnPillar.Value)))
                FrNet.Launch(t, Vector2.up * 10f, 0.3f);
        }

        /// <summary>
        /// Kind 0 draws the shield refill and any other value draws the shockwave. Nothing plays,
        /// sound included, when the player can't be found or their body is hidden. Sizes scale with
        /// FrAim.Scale.
        /// </summary>
        [UnboundRPC]
        public static void RvFx(int playerID, int kind)
        {
            Player p = Util.Players.ById(playerID);
            if (p == null || !Core.BodyVisibility.Visible(p)) return;
            Vector2 c = p.transform.position;
            float sc = FrAim.Scale(p);
            if (kind == 0)
            {
                Core.Fx.Ring(c, 2.2f * sc, 1.3f * sc, FrColors.A(RvColors.Teal, 0.75f), 0.3f);
                Core.Fx.Ring(c, 2.6f * sc, 1.5f * sc, FrColors.A(RvColors.Violet, 0.6f), 0.35f);
                Util.Sfx.Play("fr_rv_shield", 0.45f, 1.1f);
                return;
            }
            // The shock radius comes from each client's own config, not from the RPC arguments.
            float radius = Mathf.Max(1f, RvCfg.ShRadius.Value);
            FrFx.Shock(c, radius, RvColors.Violet, RvColors.Teal, 0.4f);
            Core.Fx.Sparks(c, Vector2.up, 360f, 18, 6f, 16f, RvColors.Magenta, 0.4f, 0.13f);
            // Six star shards scatter at random points within 0.6 × scale of the centre, each with
            // a random rotation.
            for (int i = 0; i < 6; i++)
                FrFx.Pop(FrFx.Get("shard", Util.Visuals.StarSprite), c + UnityEngine.Random.insideUnitCircle * 0.6f * sc, 0.3f, 0.9f, RvColors.Teal, 0.35f, 17, UnityEngine.Random.Range(0f, 360f));
            Core.Fx.Shake(Vector2.up * 0.6f);
            Util.Sfx.Play("fr_rv_shock", 0.85f);
        }

        /// <summary>
        /// A value of seconds ≤ 0 marks a negated enthrall: the arcs and sound still play, then
        /// only a flash is drawn. Otherwise the aura, eye and ring last for the thrall time.
        /// </summary>
        [UnboundRPC]
        public static void RvEnthrall(int playerID, int targetID, float seconds)
        {
            Player p = Util.Players.ById(playerID);
            Player t = Util.Players.ById(targetID);
            if (p == null || t == null) return;
            Vector2 c = p.transform.position;
            Vector2 tc = t.transform.position;
            FrFx.Arc(c, tc, FrColors.A(RvColors.Violet, 0.9f), 0.16f, 0.25f, 7);
            FrFx.Arc(c, tc, FrColors.A(RvColors.Teal, 0.95f), 0.06f, 0.2f, 7);
            Util.Sfx.Play("fr_rv_enthrall", 0.85f);
            if (seconds <= 0f) { Core.Fx.Flash(tc, 1.6f, FrColors.A(RvColors.Bone, 0.7f), 0.12f); return; }
            FrAura.Show(t, "thrall", FrColors.A(RvColors.Violet, 0.95f), seconds, 2.5f);
            RvThrallEye.Show(t, seconds);
            Core.Fx.Ring(tc, 0.3f, 2.4f, FrColors.A(RvColors.Teal, 0.9f), 0.3f);
        }

        [UnboundRPC]
        public static void RvPillar(int playerID, float x, float y)
        {
            Vector2 at = new Vector2(x, y);
            // Both beams run from 2.5 units below the point to 6 above it. The wide violet beam
            // lies under the thin teal core.
            Core.Fx.Beam(at + Vector2.down * 2.5f, at + Vector2.up * 6f, 1.4f, FrColors.A(RvColors.Violet, 0.55f), 0.45f);
            Core.Fx.Beam(at + Vector2.down * 2.5f, at + Vector2.up * 6f, 0.6f, FrColors.A(RvColors.Teal, 0.95f), 0.35f);
            Core.Fx.Ring(at, 0.4f, 3f, FrColors.A(RvColors.Magenta, 0.8f), 0.3f);
            Core.Fx.Sparks(at, Vector2.up, 50f, 12, 8f, 18f, RvColors.Bone, 0.35f, 0.12f);
            Util.Sfx.Play("fr_rv_pillar", 0.8f);
        }
    }

    // The upturned eye over an enthralled player.
    public class RvThrallEye : MonoBehaviour
    {
        /// <summary>
        /// The enthralled player. The eye removes itself once this is gone or dead.
        /// </summary>
        private Player player;
        private SpriteRenderer eye;
        private float until;

        /// <summary>
        /// Reuses an existing component, so a second enthrall resets the end time instead of
        /// stacking a second eye.
        /// </summary>
        internal static void Show(Player p, float seconds)
        {
            RvThrallEye e = p.GetComponent<RvThrallEye>() ?? p.gameObject.AddComponent<RvThrallEye>();
            e.player = p;
            e.until = Time.time + seconds;
        }

        private void Update()
        {
            // Removes itself when time runs out or the player is gone or dead. OnDestroy then
            // destroys the sprite object.
            if (player == null || Time.time >= until || player.data == null || player.data.dead) { Destroy(this); return; }
            // The sprite is created on the first Update and recreated if it is ever destroyed.
            if (eye == null) eye = FrFx.Make("RvEye", FrFx.Get("rv_eye", Util.Visuals.StarSprite), Color.white, 26, null);
            eye.enabled = Core.BodyVisibility.Visible(player);
            float sc = FrAim.Scale(player);
            eye.transform.position = (Vector2)player.transform.position + Vector2.up * 1.25f * sc;
            // Pulses by ±8% on a sine wave. With a scale of 1, the size swings between about 0.83
            // and 0.97.
            float pulse = 0.9f * sc * (1f + 0.08f * Mathf.Sin(Time.time * 9f));
            eye.transform.localScale = new Vector3(pulse, pulse, 1f);
        }

        private void OnDestroy()
        {
            if (eye != null) Destroy(eye.gameObject);
        }
    }
}
