/*
 * Raises an ice sphere when the player stands still. On the owning machine, WaSnowGlobeEffect
 * counts how long its player has stood grounded, unstunned and with little horizontal input. Once
 * that passes SgStill and the cooldown is over, it spends SgCost energy, sizes the radius from
 * copies and the Chilling card, and calls WaGlobeOn locally and on the other clients. WaGlobeOn
 * starts the cooldown on that player's component and spawns a WaGlobe at the sent point. Each
 * globe lives for its seconds plus a 0.25 s fade and caps enemy bullet speed inside it. The
 * Chilling version also freezes each enemy once, with that enemy's own machine locking input and
 * broadcasting WaFreezeFx. A static list of live globes lets SlowFactor combine slows and ClearAll
 * remove them.
 */
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Warframe
{
    // Standing still for a moment spends energy to raise an ice sphere that slows enemies and
    // their bullets. More copies widen it; the Chilling version widens it further and also
    // freezes the enemies caught inside.
    public class WaSnowGlobeEffect : Technique, IWaUser
    {
        /// <summary>
        /// Time.time when the next globe is allowed; it is set here and again by WaGlobeOn on every
        /// client.
        /// </summary>
        internal float readyAt;
        /// <summary>
        /// Seconds of unbroken stillness. It returns to 0 on any movement, on a failed spend, and
        /// after a globe is raised.
        /// </summary>
        private float still;

        /// <summary>
        /// Registering here and removing in OnDestroy lets RearmAll reach every live instance.
        /// </summary>
        protected override void Awake() { base.Awake(); WaRegistry<WaSnowGlobeEffect>.All.Add(this); }

        private void Start() { WaEnergy.Ensure(this.player); }

        private void OnDestroy() { WaRegistry<WaSnowGlobeEffect>.All.Remove(this); }

        internal static void RearmAll() { WaRegistry<WaSnowGlobeEffect>.ForEach(e => { e.readyAt = 0f; e.still = 0f; }); }

        private void Update()
        {
            // Only the owning machine decides when a globe goes up.
            if (!this.IsLocal || this.data == null || this.data.input == null) { return; }
            // Only horizontal input counts: anything under 0.15 in x is treated as standing still.
            bool stopped = this.Alive && this.data.isGrounded && !this.data.isStunned && !this.data.input.stunnedInput
                           && Mathf.Abs(this.data.input.direction.x) < 0.15f;
            this.still = stopped ? this.still + Time.deltaTime : 0f;

            // SgStill is floored at 0.1 s, and the cooldown blocks raising even after the
            // stillness is met.
            if (this.still < Mathf.Max(0.1f, WaCfg.SgStill.Value) || Time.time < this.readyAt) { return; }
            WaEnergy pool = WaEnergy.Of(this.player);
            // A failed spend resets stillness, so the player must stand still for the full time
            // again before the next try.
            if (pool == null || !pool.TrySpend(WaCfg.SgCost.Value)) { this.still = 0f; return; }
            this.still = 0f;
            this.readyAt = Time.time + Mathf.Max(0.5f, WaCfg.SgCooldown.Value);

            bool chill = this.GetComponent<WaChillingGlobeEffect>() != null;
            int copies = Copies.Capped<WaSnowGlobeEffect>(this.player, WaCfg.SgMaxCopies.Value);
            // For example, SgRadius 4, SgRadiusPerCopy 0.25 and 3 copies give 4 × (1 + 0.5) = 6.
            // Chilling with CgRadius 0.5 then makes it 9.
            float radius = Mathf.Max(1f, WaCfg.SgRadius.Value) * (1f + Mathf.Max(0f, WaCfg.SgRadiusPerCopy.Value) * (copies - 1));
            if (chill) { radius *= 1f + Mathf.Max(0f, WaCfg.CgRadius.Value); }
            float seconds = Mathf.Max(0.5f, WaCfg.SgSeconds.Value);

            // The sphere is centred 0.3 units above the player.
            Vector2 at = (Vector2)this.transform.position + Vector2.up * 0.3f;
            WaGlobeOn(this.player.playerID, at.x, at.y, radius, seconds, chill);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(WaSnowGlobeEffect), nameof(WaGlobeOn),
                    this.player.playerID, at.x, at.y, radius, seconds, chill);
            }
            WaLog.Once("globe", $"Snow Globe raised (radius {radius:0.#}, {seconds:0.#}s, chilling {chill}).");
        }

        [UnboundRPC]
        public static void WaGlobeOn(int playerID, float x, float y, float radius, float seconds, bool chill)
        {
            Player owner = Players.ById(playerID);
            if (owner == null || owner.data == null) { return; }
            WaSnowGlobeEffect self = owner.GetComponent<WaSnowGlobeEffect>();
            // Other clients start the same cooldown, so their copy of readyAt matches the owner's.
            if (self != null) { self.readyAt = Time.time + Mathf.Max(0.5f, WaCfg.SgCooldown.Value); }
            WaGlobe.Spawn(owner, new Vector2(x, y), radius, seconds, chill);
            Sfx.Play("wa_globe", 0.85f);
        }

        [UnboundRPC]
        public static void WaFreezeFx(int playerID, float seconds)
        {
            Player p = Players.ById(playerID);
            // A missing or dead player gets no aura, flash or sound.
            if (p == null || p.data == null || p.data.dead) { return; }
            WaAura.Show(p, "freeze", WaColors.Ice, seconds, 2.4f);
            if (BodyVisibility.Visible(p))
            {
                Vector2 at = (Vector2)p.transform.position;
                Fx.Flash(at, 2.6f, WaColors.A(WaColors.Ice, 0.9f), 0.2f);
                // Eight snow flakes drift outward, but only when the body is visible; the sound
                // below always plays.
                for (int i = 0; i < 8; i++)
                {
                    Fx.Drift(WaFx.Snow, at, Random.insideUnitCircle * 5f, 0.4f,
                        WaColors.White, 0.6f, Random.Range(-200f, 200f), 19);
                }
            }
            Sfx.Play("wa_freeze", 0.85f);
        }
    }

    // The sphere itself: slows enemy bullets that cross it, and with the Chilling version
    // freezes each enemy in it once. The visual is a ball of frost plus a rim that turns
    // slowly, all fading out over the last quarter of a second.
    public class WaGlobe : MonoBehaviour
    {
        /// <summary>
        /// The length of the end fade, also used as the duration of the spawn flash.
        /// </summary>
        private const float Fade = 0.25f;

        /// <summary>
        /// PlayerIDs this globe has already handled, so each enemy is frozen at most once per
        /// globe.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<int> frozen =
            new System.Collections.Generic.HashSet<int>();

        /// <summary>
        /// Bullet ids already given the ice flash; the speed cap itself is applied every frame.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<int> slowedBullets =
            new System.Collections.Generic.HashSet<int>();

        private readonly WaSprites sprites = new WaSprites();
        /// <summary>
        /// Every live globe, read by SlowFactor and emptied by ClearAll and OnDestroy.
        /// </summary>
        private static readonly System.Collections.Generic.List<WaGlobe> All =
            new System.Collections.Generic.List<WaGlobe>();

        private Player owner;
        private Vector2 center;
        private float radius;
        private float life;
        private float age;
        private float flakeTimer;
        private bool chill;
        private SpriteRenderer dome;
        private SpriteRenderer rim;
        private SpriteRenderer rim2;

        internal static void Spawn(Player owner, Vector2 at, float radius, float seconds, bool chill)
        {
            GameObject go = new GameObject("GV_WaGlobe");
            WaGlobe g = go.AddComponent<WaGlobe>();
            g.owner = owner;
            g.center = at;
            g.radius = radius;
            g.life = seconds;
            g.chill = chill;
            g.dome = g.sprites.Add("GlobeDome", WaFx.Dome, WaColors.A(WaColors.Ice, 0.30f), 11);
            g.rim = g.sprites.Add("GlobeRim", WaFx.Ring, WaColors.A(WaColors.White, 0.8f), 12);
            g.rim2 = g.sprites.Add("GlobeRim2", WaFx.Ring, WaColors.A(WaColors.Gold, 0.5f), 12);
            All.Add(g);
            Fx.Flash(at, radius * 1.4f, WaColors.A(WaColors.Ice, 0.7f), Fade);
            Fx.Ring(at, 0.3f, radius * 2f, WaColors.A(WaColors.White, 0.9f), 0.30f);
            g.Draw();
        }

        internal static void ClearAll()
        {
            // Destroy is deferred, so All is cleared here, and each later OnDestroy finds nothing
            // to remove.
            foreach (WaGlobe g in All.ToArray()) { if (g != null) { UnityEngine.Object.Destroy(g.gameObject); } }
            All.Clear();
        }

        // Speed scaling from every live globe of an enemy that holds this player.
        internal static float SlowFactor(Player p)
        {
            if (All.Count == 0 || p == null) { return 1f; }
            float f = 1f;
            foreach (WaGlobe g in All)
            {
                // Globes in their fade (age ≥ life) and globes that do not belong to an enemy are
                // ignored.
                if (g == null || g.age >= g.life || !WaAim.IsEnemy(g.owner, p)) { continue; }
                if (Vector2.Distance((Vector2)p.transform.position, g.center) > g.radius) { continue; }
                // Slows multiply: two enemy globes with SgSlow 0.4 give 0.6 × 0.6 = 0.36.
                f *= 1f - Mathf.Clamp01(WaCfg.SgSlow.Value);
            }
            return f;
        }

        private void Update()
        {
            this.age += Time.deltaTime;
            // A destroyed owner ends the globe at once, with no fade.
            if (this.owner == null || this.age >= this.life + Fade)
            {
                UnityEngine.Object.Destroy(this.gameObject);
                return;
            }
            // Past its life the globe only draws, while fading out.
            if (this.age < this.life)
            {
                this.SlowBullets();
                if (this.chill) { this.Chill(); }
            }
            this.Draw();
        }

        // Enemy bullets inside the sphere are capped at the configured speed.
        private void SlowBullets()
        {
            float cap = Mathf.Max(0.5f, WaCfg.SgBulletSpeed.Value);
            float r2 = this.radius * this.radius;
            foreach (Bullets.Entry b in Bullets.AllNoCopy())
            {
                if (b.Go == null || b.Move == null || !Bullets.IsEnemyOf(b, this.owner)) { continue; }
                if (((Vector2)b.Go.transform.position - this.center).sqrMagnitude > r2) { continue; }
                Vector3 v = b.Move.velocity;
                // Only speed above the cap is reduced; direction is kept. The cap itself is
                // floored at 0.5.
                if (v.magnitude > cap) { b.Move.velocity = v.normalized * cap; }
                if (this.slowedBullets.Add(b.Id))
                {
                    Fx.Flash(b.Go.transform.position, 0.9f, WaColors.A(WaColors.Ice, 0.8f), 0.15f);
                    WaLog.Once("globe_bullet", "Snow Globe slowed an enemy bullet for the first time.");
                }
            }
        }

        // Chilling version: each enemy inside the sphere is frozen once. The machine that owns
        // that enemy locks its input and tells the others to show the effect.
        private void Chill()
        {
            if (PlayerManager.instance == null) { return; }
            float freeze = Mathf.Max(0.1f, WaCfg.CgFreeze.Value);
            foreach (Player e in PlayerManager.instance.players)
            {
                // Every machine records the id, but the next lines let only the enemy's own
                // machine lock input and send the effect.
                if (!WaAim.IsEnemy(this.owner, e) || this.frozen.Contains(e.playerID)) { continue; }
                if (Vector2.Distance((Vector2)e.transform.position, this.center) > this.radius) { continue; }
                this.frozen.Add(e.playerID);
                // Non-local enemies stay marked, so they are skipped on later frames.
                if (!Players.IsLocal(e.data)) { continue; }
                WaInputLock.Hold(e, freeze);
                WaSnowGlobeEffect.WaFreezeFx(e.playerID, freeze);
                if (Players.Networked)
                {
                    NetworkingManager.RPC_Others(typeof(WaSnowGlobeEffect), nameof(WaSnowGlobeEffect.WaFreezeFx), e.playerID, freeze);
                }
                WaLog.Once("chill", $"Chilling Globe froze player {e.playerID} for {freeze:0.#}s.");
            }
        }

        private void Draw()
        {
            // Growth runs 0→1 over 0.2 s through smoothstep: age 0.1 gives grow 0.5 and t 0.5, and
            // age 0.05 gives grow 0.25 and t 0.15625.
            float grow = this.age < 0.2f ? this.age / 0.2f : 1f;
            float t = grow * grow * (3f - 2f * grow);
            // Fade runs 1→0 over Fade after life; at life + 0.125 it is 0.5.
            float fade = this.age > this.life ? Mathf.Clamp01(1f - (this.age - this.life) / Fade) : 1f;
            // The diameter pulses by ±1.5 %.
            float d = this.radius * 2f * t * (1f + 0.015f * Mathf.Sin(this.age * 3f));

            this.dome.transform.position = this.rim.transform.position =
                this.rim2.transform.position = new Vector3(this.center.x, this.center.y, 0f);
            this.dome.transform.localScale = new Vector3(d, d, 1f);
            this.dome.color = WaColors.A(this.chill ? new Color(0.6f, 0.85f, 1f) : WaColors.Ice, 0.32f * fade);
            this.rim.transform.localScale = new Vector3(d * 1.02f, d * 1.02f, 1f);
            this.rim.color = WaColors.A(WaColors.White, 0.75f * fade);
            float s2 = d * (0.96f + 0.03f * Mathf.Sin(this.age * 4f));
            this.rim2.transform.localScale = new Vector3(s2, s2, 1f);
            // The gold rim turns at 25° per second.
            this.rim2.transform.rotation = Quaternion.Euler(0f, 0f, this.age * 25f);
            this.rim2.color = WaColors.A(WaColors.Gold, 0.4f * fade);

            this.flakeTimer -= Time.deltaTime;
            // New flakes appear every 0.06 s while the globe is live, and none during the fade.
            if (this.flakeTimer > 0f || this.age >= this.life) { return; }
            this.flakeTimer = 0.06f;
            Vector2 at = this.center + Random.insideUnitCircle * this.radius * 0.85f;
            Fx.Drift(WaFx.Snow, at, new Vector2(Random.Range(-0.6f, 0.6f), -Random.Range(0.4f, 1.2f)),
                Random.Range(0.18f, 0.32f), WaColors.A(WaColors.White, 0.85f), 1.1f, Random.Range(-90f, 90f), 13);
        }

        /// <summary>
        /// Leaves the shared list and destroys the sprites made in Spawn.
        /// </summary>
        private void OnDestroy() { All.Remove(this); this.sprites.Destroy(); }
    }
}
