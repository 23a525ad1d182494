/*
 * Four Energy-costing techniques are triggered on the owning client: a double-tap of block swaps
 * places with the nearest enemy, a shot draws Peacemaker, and the start of a reload plants an
 * Electric Shield wall. WaShieldWall erases enemy bullets and tags the owner's with
 * WaChargedBullet. Each trigger runs its effect method locally and then sends the same arguments
 * to the other clients with RPC_Others. Every client therefore applies identical captured
 * positions and durations, and remote copies of the component get the same cooldown or active
 * window. Each technique adds itself to a WaRegistry, so the static RearmAll or ResetAll methods
 * can clear its timers on every instance.
 */
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Warframe
{
    // ---------- Switch Teleport ----------

    /// <summary>Double-tap block: the player trades places with the nearest enemy.</summary>
    public class WaSwitchEffect : Core.Technique, IWaUser
    {
        /// <summary>
        /// Time.time before which a switch is refused. It is set by the local TrySwitch and again
        /// by the RPC on every client.
        /// </summary>
        internal float readyAt;
        /// <summary>
        /// Time of the first tap of a pending double-tap; -10 means no tap is waiting.
        /// </summary>
        private float lastPress = -10f;

        protected override void Awake()
        {
            base.Awake();
            WaRegistry<WaSwitchEffect>.All.Add(this);
        }

        private void Start() => WaEnergy.Ensure(player);
        private void OnDestroy() => WaRegistry<WaSwitchEffect>.All.Remove(this);

        internal static void RearmAll() => WaRegistry<WaSwitchEffect>.ForEach(e => { e.readyAt = 0f; e.lastPress = -10f; });

        private void Update()
        {
            if (!IsLocal || data == null || data.input == null || !data.input.shieldWasPressed) return;
            float now = Time.time;
            // A press later than the window (never under 0.1 s) after the previous one only
            // records its time as a first tap. With a 0.3 window, taps at 5.0 and 5.2 pass on the
            // second tap.
            if (now - lastPress > Mathf.Max(0.1f, WaCfg.StWindow.Value)) { lastPress = now; return; }
            // Consumes the pair, so a third quick tap starts a new double-tap instead of firing
            // again.
            lastPress = -10f;
            if (!Alive || data.isStunned || data.input.stunnedInput) return;
            var fatal = GetComponent<WaFatalTeleportEffect>();
            // With WaFatalTeleportEffect present, the double-tap goes to Bladestorm's TryFatal and
            // never swaps, even when Bladestorm is absent.
            if (fatal != null) { var bl = GetComponent<WaBladestormEffect>(); if (bl != null) bl.TryFatal(); return; }
            // The cooldown is checked after the pair is consumed, so double-taps during cooldown
            // are used up.
            if (now < readyAt) return;
            TrySwitch();
        }

        private void TrySwitch()
        {
            var target = WaAim.Nearest(player, transform.position, Mathf.Max(3f, WaCfg.StRange.Value));
            if (target == null) return;
            var energy = WaEnergy.Of(player);
            // Energy is spent only once a target is found; a failed spend leaves the cooldown
            // untouched.
            if (energy == null || !energy.TrySpend(WaCfg.StCost.Value)) return;
            readyAt = Time.time + Mathf.Max(0.5f, WaCfg.StCooldown.Value);

            Vector2 a = transform.position, b = target.transform.position;
            // Both positions are captured before moving, and the same numbers go to the other
            // clients, so all clients swap to identical coordinates.
            WaSwitch(player.playerID, target.playerID, a.x, a.y, b.x, b.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(WaSwitchEffect), nameof(WaSwitch),
                    player.playerID, target.playerID, a.x, a.y, b.x, b.y);
            WaEmpower.Arm(player, WaCfg.StEmpowerSeconds.Value);
            WaLog.Once("switch", $"Switch Teleport: swapped with player {target.playerID} ({Vector2.Distance(a, b):0.#} units).");
        }

        [UnboundRPC]
        public static void WaSwitch(int playerID, int targetID, float ax, float ay, float bx, float by)
        {
            var p = Players.ById(playerID);
            var other = Players.ById(targetID);
            if (p == null || p.data == null || p.data.dead) return;
            var effect = p.GetComponent<WaSwitchEffect>();
            if (effect != null) effect.readyAt = Time.time + Mathf.Max(0.5f, WaCfg.StCooldown.Value);

            Vector2 from = new Vector2(ax, ay), to = new Vector2(bx, by);
            Warp.MoveTo(p, to);
            // Positions move on every client, but each player's velocity is cut to 20% only by the
            // client that controls it.
            if (Players.IsLocal(p.data))
                Warp.ScaleVelocity(p, 0.2f); // a trade, not a slingshot
            // The target may have died or left since the trigger; the caster still moves.
            if (other != null && other.data != null && !other.data.dead)
            {
                Warp.MoveTo(other, from);
                if (Players.IsLocal(other.data))
                    Warp.ScaleVelocity(other, 0.2f);
            }
            Swirl(from);
            Swirl(to);
            Fx.Beam(from, to, 0.4f, WaColors.A(WaColors.Violet, 0.45f), 0.25f);
            Fx.Beam(from, to, 0.12f, WaColors.A(WaColors.PaleGold, 0.85f), 0.18f);
            Sfx.Play("wa_switch", 0.85f, UnityEngine.Random.Range(0.96f, 1.05f));
        }

        private static void Swirl(Vector2 at)
        {
            Fx.Spinner(Fx.RingSprite, at, 2.6f, WaColors.A(WaColors.Violet, 0.9f), 0.35f, 540f, 16);
            Fx.Spinner(WaFx.Reticle, at, 1.8f, WaColors.A(WaColors.Gold, 0.8f), 0.3f, -720f, 16);
            Fx.Flash(at, 2.4f, WaColors.A(WaColors.Violet, 0.75f), 0.18f);
            Fx.Sparks(at, Vector2.up, 360f, 10, 3f, 9f, WaColors.PaleGold, 0.25f, 0.1f);
        }
    }

    // ---------- Peacemaker ----------

    /// <summary>Drawn on shot when enough Energy is stored; while active the gun readies faster
    /// and a reticle marks the nearest enemy. With Riot Shield it lasts longer and carries a wall.</summary>
    public class WaPeacemakerEffect : Core.Technique, IWaUser
    {
        /// <summary>
        /// End of the active window in Time.time; zero means inactive.
        /// </summary>
        internal float activeUntil;

        protected override void Awake()
        {
            base.Awake();
            WaRegistry<WaPeacemakerEffect>.All.Add(this);
        }

        private void Start() => WaEnergy.Ensure(player);
        internal static void ResetAll() => WaRegistry<WaPeacemakerEffect>.ForEach(e => e.activeUntil = 0f);

        /// <summary>
        /// A dead owner reads as inactive even if time remains.
        /// </summary>
        internal bool IsActive => Time.time < activeUntil && Alive;

        internal static bool Active(Player p)
        {
            var e = p != null ? p.GetComponent<WaPeacemakerEffect>() : null;
            return e != null && e.IsActive;
        }

        /// <summary>The owner's guns call this; true = shoot this frame.</summary>
        internal bool OwnerOnShot()
        {
            if (!IsLocal || !Alive) return false;
            // While active, every shot request returns true without spending more Energy.
            if (IsActive) return true;
            var energy = WaEnergy.Of(player);
            // The threshold is separate from the cost. With threshold 50 and cost 30, at least 50
            // must be stored, then 30 is spent.
            if (energy == null || energy.Value < Mathf.Max(0f, WaCfg.PmThreshold.Value)) return false;
            if (!energy.TrySpend(WaCfg.PmCost.Value)) return false;
            bool riot = GetComponent<WaRiotShieldEffect>() != null;
            // Example: PmSeconds 4 and RsExtraSeconds 2 with Riot Shield give 6 seconds; the floor
            // of 0.5 applies only to the base.
            float seconds = Mathf.Max(0.5f, WaCfg.PmSeconds.Value) + (riot ? Mathf.Max(0f, WaCfg.RsExtraSeconds.Value) : 0f);
            WaPeacemakerOn(player.playerID, seconds, riot);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(WaPeacemakerEffect), nameof(WaPeacemakerOn), player.playerID, seconds, riot);
            WaLog.Once(riot ? "riot" : "peacemaker", riot
                ? $"Riot Shield: Peacemaker drawn with a carried shield ({seconds:0.#}s)."
                : $"Peacemaker drawn ({seconds:0.#}s).");
            return true;
        }

        private void Update()
        {
            if (!IsActive) return;
            // With PmFireRate 1, sinceAttack climbs twice as fast as normal; 0 adds nothing.
            var gun = this.Gun;
            // auto-fire pacing rides the normal ready counter (added to the vanilla step)
            if (IsLocal && gun != null) gun.sinceAttack += TimeHandler.deltaTime * Mathf.Max(0f, WaCfg.PmFireRate.Value);
        }

        /// <summary>
        /// Created lazily on first show, then only toggled until OnDestroy.
        /// </summary>
        private SpriteRenderer reticle, reticle2;

        /// <summary>
        /// Last locked enemy, kept between frames so the reticle does not jump every frame.
        /// </summary>
        private Player reticleTarget;

        private void LateUpdate()
        {
            bool show = IsActive && BodyVisibility.Visible(player);
            if (show)
            {
                // keep last frame's lock; re-scan when it is lost and every 10 frames to catch newcomers
                if (reticleTarget == null || !WaAim.IsEnemy(player, reticleTarget) || Time.frameCount % 10 == 0)
                    reticleTarget = WaAim.Nearest(player, transform.position, Mathf.Max(3f, WaCfg.PmRange.Value));
            }
            // With no enemy in range the reticle hides even while active.
            show &= reticleTarget != null;
            if (reticle == null)
            {
                // No sprites are built until there is something to show.
                if (!show) return;
                reticle = WaFx.Make("PmReticle", WaFx.Reticle, WaColors.Gold, 27);
                reticle2 = WaFx.Make("PmReticle2", Fx.RingSprite, WaColors.A(WaColors.PaleGold, 0.7f), 26);
            }
            reticle.enabled = reticle2.enabled = show;
            if (!show) return;
            Vector2 p = reticleTarget.transform.position;
            // The inner reticle pulses between 1.75 and 2.05 times the target's scale.
            float s = WaAim.Scale(reticleTarget) * (1.9f + 0.15f * Mathf.Sin(Time.time * 10f));
            reticle.transform.position = reticle2.transform.position = new Vector3(p.x, p.y, 0f);
            reticle.transform.localScale = new Vector3(s, s, 1f);
            reticle.transform.rotation = Quaternion.Euler(0f, 0f, -Time.time * 120f);
            // The outer ring pulses between 1.15 and 1.35 times the inner size.
            float s2 = s * (1.25f + 0.1f * Mathf.Sin(Time.time * 6f));
            reticle2.transform.localScale = new Vector3(s2, s2, 1f);
        }
        /// <summary>
        /// Disabling ends the active window and hides both sprites.
        /// </summary>
        private void OnDisable() { activeUntil = 0f; if (reticle != null) reticle.enabled = false; if (reticle2 != null) reticle2.enabled = false; }
        private void OnDestroy()
        {
            WaRegistry<WaPeacemakerEffect>.All.Remove(this);
            if (reticle != null) Destroy(reticle.gameObject);
            if (reticle2 != null) Destroy(reticle2.gameObject);
        }

        [UnboundRPC]
        public static void WaPeacemakerOn(int playerID, float seconds, bool riot)
        {
            var p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead) return;
            var effect = p.GetComponent<WaPeacemakerEffect>();
            if (effect == null) return;
            // Each client measures the window from its own Time.time on receipt.
            effect.activeUntil = Time.time + seconds;
            WaAura.Show(p, "peace", WaColors.Gold, seconds, 2.8f);
            WaFx.Cast(p, WaColors.Gold);
            if (BodyVisibility.Visible(p))
                Fx.Sparks(p.transform.position, Vector2.up, 360f, 16, 5f, 12f, WaColors.PaleGold, 0.35f, 0.12f);
            Sfx.Play("wa_peace", 0.9f, 1f);
            // With Riot Shield, a carried wall lasting the same seconds replaces any earlier
            // carried wall of this player.
            if (riot) WaShieldWall.SpawnCarried(p, seconds);
        }
    }

    // ---------- Electric Shield ----------

    /// <summary>On reload start, drops a wall that erases enemy bullets and charges friendly ones.</summary>
    public class WaElectricShieldEffect : Core.Technique, IWaUser
    {
        internal float readyAt;
        /// <summary>
        /// Previous frame's reload state, used to detect the frame a reload begins.
        /// </summary>
        private bool wasReloading;

        protected override void Awake()
        {
            base.Awake();
            WaRegistry<WaElectricShieldEffect>.All.Add(this);
        }

        private void Start() => WaEnergy.Ensure(player);
        private void OnDestroy() => WaRegistry<WaElectricShieldEffect>.All.Remove(this);

        internal static void RearmAll() => WaRegistry<WaElectricShieldEffect>.ForEach(e => e.readyAt = 0f);

        private void Update()
        {
            if (!IsLocal) return;
            var gun = this.Gun;
            bool reloading = gun != null && gun.isReloading;
            bool started = reloading && !wasReloading;
            // Updated before the early returns, so a reload that starts during cooldown is still
            // tracked and cannot fire later in the same reload.
            wasReloading = reloading;
            if (!started || !Alive || Time.time < readyAt) return;
            // With Riot Shield present nothing is planted and no Energy is spent.
            if (GetComponent<WaRiotShieldEffect>() != null) return; // the carried wall IS the shield
            var energy = WaEnergy.Of(player);
            if (energy == null || !energy.TrySpend(WaCfg.EsCost.Value)) return;
            readyAt = Time.time + Mathf.Max(0.5f, WaCfg.EsCooldown.Value);
            Vector2 aim = AimOwner();
            // The wall's center sits at least 0.8 units ahead along the owner's aim, and that aim
            // is also the wall's normal.
            Vector2 center = Ahead(transform.position, aim, Mathf.Max(0.8f, WaCfg.EsDistance.Value));
            float seconds = Mathf.Max(0.5f, WaCfg.EsSeconds.Value);
            WaShieldOn(player.playerID, center.x, center.y, aim.x, aim.y, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(WaElectricShieldEffect), nameof(WaShieldOn),
                    player.playerID, center.x, center.y, aim.x, aim.y, seconds);
            WaLog.Once("eshield", "Electric Shield planted on reload.");
        }

        [UnboundRPC]
        public static void WaShieldOn(int playerID, float x, float y, float nx, float ny, float seconds)
        {
            var p = Players.ById(playerID);
            if (p == null || p.data == null) return;
            var effect = p.GetComponent<WaElectricShieldEffect>();
            // Remote copies get the same cooldown, so the state matches on every client.
            if (effect != null) effect.readyAt = Time.time + Mathf.Max(0.5f, WaCfg.EsCooldown.Value);
            WaShieldWall.Spawn(p, new Vector2(x, y), new Vector2(nx, ny), seconds, carried: false);
        }
    }

    /// <summary>A line that erases enemy bullets crossing it and charges the owner's.</summary>
    public class WaShieldWall : MonoBehaviour
    {
        /// <summary>
        /// Every live wall, so SpawnCarried and ClearAll can reach them; each wall removes itself
        /// in OnDestroy.
        /// </summary>
        private static readonly List<WaShieldWall> All = new List<WaShieldWall>();

        private Player owner;
        private Vector2 center, normal;
        /// <summary>
        /// life is the total seconds, age the seconds elapsed, half the half-length of the wall
        /// after scaling, and arcTimer the countdown to the next decorative arc.
        /// </summary>
        private float life, age, half, arcTimer;
        private bool carried;
        /// <summary>
        /// Ids of the owner's bullets this wall has already charged, so a bullet is charged once
        /// per wall.
        /// </summary>
        private readonly HashSet<int> seen = new HashSet<int>();
        private readonly WaSprites sprites = new WaSprites();
        private SpriteRenderer glow, core, capA, capB;

        internal static void SpawnCarried(Player owner, float seconds)
        {
            // only one carried wall per player
            foreach (var w in All.ToArray())
                if (w != null && w.carried && w.owner == owner) Destroy(w.gameObject);
            // The position and normal passed here are replaced at once by Follow inside Spawn.
            Spawn(owner, owner.transform.position, WaAim.AimOf(owner), seconds, carried: true);
        }

        internal static void Spawn(Player owner, Vector2 at, Vector2 normal, float seconds, bool carried)
        {
            var go = new GameObject("GV_WaShield");
            var w = go.AddComponent<WaShieldWall>();
            w.owner = owner;
            w.center = at;
            // A near-zero aim falls back to facing right, so the line never has an undefined
            // direction.
            w.normal = normal.sqrMagnitude > 0.0001f ? normal.normalized : Vector2.right;
            w.life = seconds;
            w.carried = carried;
            // Half-length is at least 0.5, scaled by the owner's size.
            w.half = Mathf.Max(0.5f, WaCfg.EsHalfHeight.Value) * WaAim.Scale(owner);
            // wide soft glow, then a hot core, then gold caps at the ends
            w.glow = w.sprites.Add("ShieldGlow", Fx.BeamSprite, WaColors.A(WaColors.Volt, 0.4f), 14);
            w.core = w.sprites.Add("ShieldCore", Fx.BeamSprite, WaColors.A(Color.white, 0.9f), 15);
            w.capA = w.sprites.Add("ShieldCapA", WaFx.Glow, WaColors.Gold, 16);
            w.capB = w.sprites.Add("ShieldCapB", WaFx.Glow, WaColors.Gold, 16);
            All.Add(w);
            // Snaps a carried wall into place before the spawn flash, so the flash appears where
            // the wall is.
            if (carried) w.Follow();
            Fx.Flash(w.center, 3f, WaColors.A(WaColors.Volt, 0.8f), 0.18f);
            Sfx.Play("wa_shield", 0.8f, 1f);
        }

        internal static void ClearAll()
        {
            foreach (var w in All.ToArray())
                if (w != null) Destroy(w.gameObject);
            // Clear runs right away, since the destroyed walls' OnDestroy only runs later.
            All.Clear();
        }

        private void Follow()
        {
            normal = WaAim.AimOf(owner);
            // Example: RsDistance 1.5 at scale 1 puts the center 1.5 units ahead of the owner
            // along the aim.
            center = (Vector2)owner.transform.position + normal * Mathf.Max(0.8f, WaCfg.RsDistance.Value) * WaAim.Scale(owner);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Planted walls outlive their owner until life runs out; carried walls vanish with a
            // dead or inactive owner.
            if (owner == null || age >= life || (carried && (owner.data == null || owner.data.dead || !owner.gameObject.activeInHierarchy)))
            {
                Destroy(gameObject);
                return;
            }
            if (carried) Follow();
            Scan();
            Draw();
        }

        /// <summary>Segment-vs-line test of each bullet's last step against the wall.</summary>
        private void Scan()
        {
            // Unit direction along the wall, perpendicular to the normal.
            Vector2 along = new Vector2(-normal.y, normal.x);
            float dt = Mathf.Max(0.0001f, Time.deltaTime);
            foreach (var b in Bullets.All())
            {
                if (b.Go == null || b.Move == null) continue;
                Vector2 cur = b.Go.transform.position;
                Vector2 prev = cur - (Vector2)b.Move.velocity * dt * 1.2f; // a touch of lookback so nothing tunnels the line
                // Signed distances from the wall line; the sign tells which side each point is on.
                float pd = Vector2.Dot(prev - center, normal);
                float cd = Vector2.Dot(cur - center, normal);
                // A bullet counts when its step changes sides, or when it ends within 0.2 of the
                // line.
                bool crossed = (pd <= 0f) != (cd <= 0f) || Mathf.Abs(cd) < 0.2f;
                if (!crossed) continue;
                // Fraction of the step where the distance reaches zero. With pd 0.5 and cd -1.5,
                // fr is 0.25. The near-line case can give values outside 0..1, which are clamped.
                float fr = Mathf.Abs(pd - cd) > 0.0001f ? pd / (pd - cd) : 1f;
                Vector2 at = Vector2.Lerp(prev, cur, Mathf.Clamp01(fr));
                if (Mathf.Abs(Vector2.Dot(at - center, along)) > half) continue; // past an end of the wall
                // Enemy bullets are erased whatever their direction of travel.
                if (Bullets.IsEnemyOf(b, owner))
                {
                    Bullets.Erase(b, WaColors.Volt);
                    WaFx.Lightning(at, at + UnityEngine.Random.insideUnitCircle * 1.2f, WaColors.Volt, 0.07f, 0.1f, 3);
                    WaLog.Once("eshield_stop", "Electric Shield stopped an enemy bullet for the first time.");
                    continue;
                }
                // friendly bullet passing through -> charged; only the owner's own
                if (b.Owner != owner || !seen.Add(b.Id)) continue;
                // A bullet already charged by another wall is not charged twice.
                if (b.Go.GetComponent<WaChargedBullet>() != null) continue;
                b.Go.AddComponent<WaChargedBullet>().Init(b.Hit);
                Fx.Flash(at, 1.2f, WaColors.A(WaColors.Volt, 0.9f), 0.12f);
            }
        }

        private void Draw()
        {
            // Fades in over the first 0.08 s and out over the last 0.25 s. With life 3 and age
            // 2.9, the fade is 0.4.
            float fade = Mathf.Clamp01((life - age) / 0.25f) * Mathf.Clamp01(age / 0.08f); // the wall erupts up
            Vector2 along = new Vector2(-normal.y, normal.x);
            Vector2 a = center + along * half, b = center - along * half;
            float flicker = 0.85f + 0.15f * Mathf.Sin(Time.time * 47f);

            Fx.Stretch(glow, a, b, 0.75f * flicker);
            Fx.Stretch(core, a, b, 0.16f);
            glow.color = WaColors.A(WaColors.Volt, 0.45f * fade);
            core.color = WaColors.A(Color.white, 0.9f * fade * flicker);

            capA.transform.position = new Vector3(a.x, a.y, 0f);
            capB.transform.position = new Vector3(b.x, b.y, 0f);
            float capPulse = 0.5f + 0.1f * Mathf.Sin(Time.time * 12f);
            capA.transform.localScale = capB.transform.localScale = new Vector3(capPulse, capPulse, 1f);
            capA.color = capB.color = WaColors.A(WaColors.Gold, fade);

            arcTimer -= Time.deltaTime;
            if (arcTimer > 0f) return; // deliberately coarse: re-zap ~20 times a second, not every frame
            arcTimer = 0.05f;
            // Random end points along the wall, slightly on opposite sides of the line, give a
            // fresh arc each time.
            float x1 = UnityEngine.Random.Range(-1f, 1f), x2 = UnityEngine.Random.Range(-1f, 1f);
            WaFx.Lightning(center + along * half * x1 + normal * 0.15f,
                           center + along * half * x2 - normal * 0.15f, WaColors.A(WaColors.Volt, fade), 0.06f, 0.07f, 4);
        }

        private void OnDestroy()
        {
            All.Remove(this);
            // Frees the glow, core and cap sprites made in Spawn.
            sprites.Destroy();
        }
    }

    /// <summary>A bullet carrying an Electric Charge: crackles along its path and sparks on hit.</summary>
    public class WaChargedBullet : MonoBehaviour
    {
        private SpriteRenderer glow;
        private float sparkTimer;

        internal void Init(ProjectileHit hit)
        {
            // The hit's damage is multiplied once by EsBonus, so 1.5 adds 50%; a missing hit
            // leaves damage alone.
            if (hit != null) hit.damage *= Mathf.Max(0f, WaCfg.EsBonus.Value);
            // The glow is parented to the bullet, so it moves and dies with it.
            glow = WaFx.Make("ChargedGlow", WaFx.Glow, WaColors.A(WaColors.Volt, 0.9f), 16, transform);
            glow.transform.localPosition = Vector3.zero;
            WaLog.Once("charged", "Electric Shield charged a bullet for the first time.");
        }

        private void Update()
        {
            if (glow != null)
            {
                // The sprite rides the bullet's scale tree; divide it back out so the corona stays
                // a fixed size instead of ballooning with the round (and blotting out the target).
                Vector3 s = transform.lossyScale;
                // Guards against a zero scale; an x scale of 0.5 gives an inverse of 2.
                float inv = Mathf.Abs(s.x) > 0.001f ? 1f / Mathf.Abs(s.x) : 1f;
                float pulse = 1f + 0.25f * Mathf.Sin(Time.time * 50f);
                glow.transform.localScale = new Vector3(pulse * inv, pulse * inv, 1f);
            }
            sparkTimer -= Time.deltaTime;
            if (sparkTimer > 0f) return;
            // Path sparks are spawned every 0.06 s instead of every frame.
            sparkTimer = 0.06f;
            Vector2 p = transform.position;
            WaFx.Lightning(p, p + UnityEngine.Random.insideUnitCircle * 0.7f, WaColors.Volt, 0.04f, 0.06f, 2);
        }

        internal void HitFx(Vector2 at, Vector2 vel)
        {
            // Four arcs radiate from the impact, each 1 to 2.2 units long in a random direction.
            for (int i = 0; i < 4; i++)
                WaFx.Lightning(at, at + UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(1f, 2.2f),
                               WaColors.Volt, 0.07f, 0.12f, 4);
            Fx.Flash(at, 1.8f, WaColors.A(WaColors.Volt, 0.9f), 0.14f);
            Sfx.Play("wa_zap", 0.6f, UnityEngine.Random.Range(0.92f, 1.1f));
        }
    }
}
