using System;
using System.Collections;
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Doom
{
    /// <summary>
    /// The Doom sprite catalogue. Every id resolves through Fx.Sprite and falls back to a generated
    /// primitive when the sprite is missing.
    /// </summary>
    internal static class DmSprites
    {
        internal static Sprite Orb { get { return Fx.Sprite("dm_bfg_orb") ?? Visuals.GlowSprite; } }
        internal static Sprite Arc { get { return Fx.Sprite("dm_crucible_arc") ?? Fx.RingSprite; } }
        internal static Sprite Blade { get { return Fx.Sprite("dm_crucible_blade", 0f) ?? Fx.BeamSprite; } }
        internal static Sprite Hook { get { return Fx.Sprite("dm_hook", 1f) ?? Visuals.StarSprite; } }
        internal static Sprite Link { get { return Fx.Sprite("dm_chain") ?? Visuals.DotSprite; } }
        internal static Sprite Saw { get { return Fx.Sprite("dm_chainsaw", 0f) ?? Fx.BeamSprite; } }
        internal static Sprite Fist { get { return Fx.Sprite("dm_fist", 0f) ?? Visuals.GlowSprite; } }
        internal static Sprite FistCentered { get { return Fx.Sprite("dm_fist") ?? Visuals.GlowSprite; } }
        internal static Sprite Disc { get { return Fx.Sprite("dm_saw") ?? Visuals.StarSprite; } }
        internal static Sprite Flame { get { return Fx.Sprite("dm_flame", 0.5f, 0f) ?? Visuals.GlowSprite; } }
        internal static Sprite Rune { get { return Fx.Sprite("dm_quad_rune") ?? Fx.RingSprite; } }
        internal static Sprite Shard { get { return Fx.Sprite("dm_shard") ?? Visuals.StarSprite; } }
    }

    /// <summary>
    /// Electric arc drawn as a straight line torn into short jittered beam segments.
    /// </summary>
    internal static class DmBolt
    {
        internal static void Draw(Vector2 a, Vector2 b, Color c, float width, float life, int segments = 6, float jitter = 0.45f)
        {
            Vector2 d = b - a;
            float len = d.magnitude;
            if (len < 0.05f) return;
            // Dividing by len makes n a unit perpendicular; the early return above keeps len from
            // being near zero here.
            Vector2 n = new Vector2(-d.y, d.x) / len;
            Vector2 prev = a;
            for (int s = 1; s <= segments; s++)
            {
                float t = (float)s / segments;
                // Keep both ends exact so "where will it land" never lies.
                Vector2 pt = s == segments
                    ? b
                    : a + d * t + n * UnityEngine.Random.Range(-jitter, jitter) * Mathf.Min(1f, len * 0.2f);
                Fx.Beam(prev, pt, width, c, life);
                prev = pt;
            }
        }
    }

    public interface IDmGauge
    {
        int GaugeOrder { get; }
        int GaugeCount { get; }
        int GaugeLit { get; }
        Color GaugeColor { get; }
    }

    /// <summary>
    /// One-per-player gauge row over the head: a dot per gauge slot, lit ones in the gauge's colour,
    /// unlit ones dim, all hidden when the body is hidden. Counted by asking every IDmGauge on the
    /// player for its count, so new gauges join the row without this class knowing about them.
    /// </summary>
    public class DmHud : MonoBehaviour
    {
        private readonly List<IDmGauge> gauges = new List<IDmGauge>();
        private readonly List<SpriteRenderer> dots = new List<SpriteRenderer>();
        private Player player;
        private CharacterData data;
        private float nextScan;

        internal static void Ensure(Player p)
        {
            if (p != null && p.GetComponent<DmHud>() == null) p.gameObject.AddComponent<DmHud>();
        }

        private void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
        }

        private void LateUpdate()
        {
            if (player == null || data == null) return;
            // Rescan twice a second rather than every frame: gauges can be added mid-round.
            if (Time.time >= nextScan)
            {
                nextScan = Time.time + 0.5f;
                gauges.Clear();
                foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
                {
                    IDmGauge g = b as IDmGauge;
                    if (g != null && b.enabled) gauges.Add(g);
                }
                // Sorting by GaugeOrder keeps each gauge's dots in the same place across rescans.
                gauges.Sort((a, b) => a.GaugeOrder.CompareTo(b.GaugeOrder));
            }
            int total = 0;
            // Negative counts are treated as zero so they cannot shift the other gauges' dots.
            foreach (IDmGauge g in gauges) total += Mathf.Max(0, g.GaugeCount);
            bool visible = total > 0 && data.isPlaying && BodyVisibility.Visible(player);
            // Dots are only ever added; extra dots are disabled when the total shrinks and reused
            // when it grows again.
            while (dots.Count < total)
                dots.Add(Fx.MakeSprite("GV_DmHudDot", Visuals.DotSprite, Color.white, 27));
            for (int i = 0; i < dots.Count; i++) dots[i].enabled = visible && i < total;
            if (!visible) return;
            float scale = Mathf.Max(0.8f, Mathf.Abs(transform.lossyScale.x));
            Vector2 head = (Vector2)transform.position + Vector2.up * (1.45f * scale);
            int k = 0;
            foreach (IDmGauge g in gauges)
            {
                int count = Mathf.Max(0, g.GaugeCount);
                int lit = g.GaugeLit;
                for (int j = 0; j < count; j++, k++)
                {
                    bool full = j < lit;
                    // Centres the row on the head: with 3 dots, k runs 0 to 2 and offsets are
                    // −0.19, 0 and +0.19.
                    float x = head.x + (k - (total - 1) * 0.5f) * 0.19f;
                    float size = full ? 0.13f * (1f + 0.1f * Mathf.Sin(Time.time * 6f + k)) : 0.075f;
                    SpriteRenderer dot = dots[k];
                    dot.transform.position = new Vector3(x, head.y, 0f);
                    dot.transform.localScale = new Vector3(size, size, 1f);
                    dot.color = full ? g.GaugeColor : new Color(1f, 1f, 1f, 0.25f);
                }
            }
        }

        private void OnDisable() { foreach (SpriteRenderer d in dots) if (d != null) d.enabled = false; }
        private void OnDestroy() { foreach (SpriteRenderer d in dots) if (d != null) UnityEngine.Object.Destroy(d.gameObject); }
    }

    /// <summary>
    /// A looping ground ring showing an effect is armed on this player. One per (player, tag); callers
    /// pass the ring sprite itself.
    /// </summary>
    public class DmAura : MonoBehaviour
    {
        private Player player;
        private SpriteRenderer glow;
        private SpriteRenderer ring;
        private Color color;
        private float life;
        private float age;
        private float size;
        private float spin;
        private string tag_;

        /// <summary>Re-showing the same tag restarts its life rather than stacking a second ring.</summary>
        internal static void Show(Player p, string tag, Color c, float seconds, float size = 2.6f, Sprite ringSprite = null, float spin = 90f)
        {
            if (p == null || seconds <= 0f) return;
            // Existing tags get their remaining life extended to at least seconds, and age is
            // clamped to 0.1 so the fade-in does not replay.
            foreach (DmAura old in p.GetComponentsInChildren<DmAura>(true))
                if (old != null && old.tag_ == tag) { old.life = Mathf.Max(old.life - old.age, seconds); old.age = Mathf.Min(old.age, 0.1f); return; }
            GameObject go = new GameObject("GV_DmAura_" + tag);
            go.transform.SetParent(p.transform, false);
            DmAura a = go.AddComponent<DmAura>();
            a.player = p; a.tag_ = tag; a.color = c; a.life = seconds; a.size = size; a.spin = spin;
            a.glow = Fx.MakeSprite("GV_DmAuraGlow", Visuals.GlowSprite, c, 12, go.transform);
            a.ring = Fx.MakeSprite("GV_DmAuraRing", ringSprite ?? Fx.RingSprite, c, 13, go.transform);
        }

        internal static void Hide(Player p, string tag)
        {
            if (p == null) return;
            foreach (DmAura a in p.GetComponentsInChildren<DmAura>(true))
                if (a != null && a.tag_ == tag) UnityEngine.Object.Destroy(a.gameObject);
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (player == null || age >= life) { Destroy(gameObject); return; }
            bool visible = BodyVisibility.Visible(player);
            glow.enabled = ring.enabled = visible;
            if (!visible) return;
            // Fades in over the first 0.1 s and out over the last 0.3 s; a life under 0.4 s never
            // reaches full strength.
            float fade = Mathf.Clamp01((life - age) / 0.3f) * Mathf.Clamp01(age / 0.1f);
            float scale = Mathf.Abs(player.transform.lossyScale.x);
            float s = size * Mathf.Max(0.8f, scale) * (1f + 0.07f * Mathf.Sin(age * 10f));
            // Children inherit the player's scale, so local scale is divided by it to keep the
            // ring at the intended world size; the floor of 0.01 avoids dividing by zero.
            float inv = 1f / Mathf.Max(0.01f, scale);
            glow.transform.localScale = new Vector3(s * inv, s * inv, 1f);
            glow.color = DmColors.A(color, color.a * 0.38f * fade);
            float ringS = s * 0.78f * inv * (1f + 0.1f * Mathf.Sin(age * 6f + 1f));
            ring.transform.localScale = new Vector3(ringS, ringS, 1f);
            ring.transform.localRotation = Quaternion.Euler(0f, 0f, age * spin);
            ring.color = DmColors.A(color, color.a * 0.75f * fade);
        }
    }

    /// <summary>
    /// Drives a sustained straight-line dash on the local copy of a player by overriding the velocity
    /// field of its PlayerVelocity every physics step, either along a fixed direction or tracking a
    /// target until it is within Arrive, a distance budget runs out, or a time limit expires.
    /// </summary>
    public class DmDasher : MonoBehaviour
    {
        /// <summary>Which players are mid-dash. DmDashPatch ticks only these, so every other body
        /// pays one dictionary miss per physics step and no behaviour change.</summary>
        internal static readonly Dictionary<PlayerVelocity, DmDasher> Active =
            new Dictionary<PlayerVelocity, DmDasher>();

        /// <summary>Arguments for one sustained move. Dir is required unless Target is set; everything
        /// else has a default. Target aims and tracks it and stops at Arrive; OnStep fires once per
        /// physics step that actually moved; OnEnd fires exactly once with the arrival verdict.</summary>
        internal sealed class Spec
        {
            public Vector2 Dir;
            public float Speed = 40f;
            public float Distance = 6f;
            public float MaxTime = 0.5f;
            public Player Target;
            public float Arrive = 1.5f;
            public float Keep = 0.3f;
            public string Owner = "";
            public Action<Vector2, Vector2> OnStep;
            public Action<bool> OnEnd;
        }

        private Player player;
        private CharacterData data;
        private PlayerVelocity vel;
        private Spec spec;
        private float left;
        private float timeLeft;
        private int ticks;
        private float startedAt;
        private bool warned;

        internal bool Dashing { get { return spec != null && vel != null; } }
        internal string DashOwner { get { return spec == null ? "" : spec.Owner; } }

        private void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
        }

        /// <summary>Starts (or replaces) a sustained move. False means nothing can move this body right
        /// now (not the local copy, or no PlayerVelocity).</summary>
        internal static bool Begin(Player p, Spec s)
        {
            if (p == null || p.data == null || s == null || !Players.IsLocal(p.data) || DmNet.VelocityField == null)
                return false;
            PlayerVelocity q = p.data.playerVel;
            if (q == null) return false;
            if (s.Target == null && s.Dir.sqrMagnitude < 0.0001f)
                return false;
            DmDasher d = p.GetComponent<DmDasher>() ?? p.gameObject.AddComponent<DmDasher>();
            // Ends any move already in flight first, firing its OnEnd with false, so replacing a
            // dash always reports the old one.
            d.End(false);
            d.spec = s;
            d.vel = q;
            // Floors keep a zero or negative Distance or MaxTime from ending the dash on its first
            // tick.
            d.left = Mathf.Max(0.2f, s.Distance);
            d.timeLeft = Mathf.Max(0.05f, s.MaxTime);
            d.ticks = 0;
            d.startedAt = Time.time;
            if (s.Target == null)
                s.Dir = s.Dir.normalized;
            else
                d.Aim();
            // Registration comes after Spec and counters are set, so a prefix tick never sees a
            // half-initialised dasher.
            Active[q] = d;  // armed last: the patch may read this at any later FixedUpdate
            DmNet.VelocityField.SetValue(q, s.Dir * s.Speed);
            return true;
        }

        /// <summary>Cancels the local copy of the given player's move. owner!=null stops only their own.</summary>
        internal static void Stop(Player p, string owner = null)
        {
            DmDasher d = p != null ? p.GetComponent<DmDasher>() : null;
            if (d == null || !d.Dashing) return;
            if (owner != null && d.DashOwner != owner) return;
            d.End(false);
        }

        /// <summary>True while this player's local copy has a sustained move in flight.</summary>
        internal static bool IsDashing(Player p)
        {
            DmDasher d = p != null ? p.GetComponent<DmDasher>() : null;
            return d != null && d.Dashing;
        }

        /// <summary>Ends every active move, e.g. when a round ends.</summary>
        internal static void StopAll()
        {
            // Iterates a copy because End removes entries from Active while this loop runs.
            foreach (DmDasher d in new List<DmDasher>(Active.Values))
                if (d != null) d.End(false);
            Active.Clear();
        }

        private void Aim()
        {
            if (spec.Target == null) return;
            Vector2 to = (Vector2)spec.Target.transform.position - (Vector2)transform.position;
            if (to.sqrMagnitude > 0.0001f) spec.Dir = to.normalized;
        }

        private void Update()
        {
            // Only a dash that has not ticked after half a second is treated as stalled; the
            // warning is logged once per dasher.
            if (!Dashing || ticks != 0) return;
            if (Time.time - startedAt <= 0.5f) return;
            if (!warned) { warned = true; Plugin.Log?.LogWarning("[DOOM] A dash started but PlayerVelocity.FixedUpdate never ticked it: DmDashPatch is not running."); }
            End(false);
        }

        /// <summary>Overrides this step's velocity. Called from the prefix on PlayerVelocity.FixedUpdate.</summary>
        internal void Tick(PlayerVelocity pv)
        {
            if (spec == null || pv != vel || DmNet.VelocityField == null) { End(false); return; }
            // Physics time is scaled by the game's time scale; a negative scale is treated as
            // zero, and a zero dt returns below without spending distance or time.
            float dt = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
            if (data == null || data.dead || !data.isPlaying || data.isStunned
                || left <= 0.001f || timeLeft <= 0f) { Glide(pv); End(false); return; }
            float budget = left;
            if (spec.Target != null)
            {
                if (spec.Target.data == null || spec.Target.data.dead || !spec.Target.gameObject.activeInHierarchy)
                { Glide(pv); End(false); return; }
                Aim();
                // Aim a hair inside Arrive so the following step registers the arrival.
                float dist = Vector2.Distance((Vector2)transform.position, (Vector2)spec.Target.transform.position);
                if (dist <= spec.Arrive)
                {   // Arrived: a small creep to drop the residual, then stop and report success.
                    DmNet.VelocityField.SetValue(pv, spec.Dir * spec.Speed * 0.15f);
                    End(true);
                    return;
                }
                // Caps this step's travel at the gap to Arrive plus 0.05 plus what the target
                // runs away this step, so the next step sees dist at or below Arrive. With dist 4,
                // Arrive 1.5 and a target standing still, the budget is 2.55.
                float away = Mathf.Max(0f, Vector2.Dot((Vector2)DmNet.VelocityField.GetValue(spec.Target.data.playerVel), spec.Dir)) * dt;
                budget = Mathf.Min(budget, dist - spec.Arrive + 0.05f + away);
            }
            // With no elapsed time nothing is spent, so a paused game keeps the dash armed instead
            // of ending it.
            if (dt <= 0f) return;
            // The last step is scaled down so it covers exactly the remaining budget.
            float v = spec.Speed * dt > budget ? budget / dt : spec.Speed;
            DmNet.VelocityField.SetValue(pv, spec.Dir * v);
            Vector2 from = (Vector2)transform.position;
            try { spec.OnStep?.Invoke(from, from + spec.Dir * v * dt); }
            catch (Exception e) { DmLog.Warn("Dash contact", e); }
            left -= v * dt;
            timeLeft -= dt;
            ticks++;
        }

        // On an early end, the velocity component along the aim is capped at Speed * Keep; the rest
        // of the momentum is left alone.
        private void Glide(PlayerVelocity pv)
        {
            if (pv == null || spec == null || DmNet.VelocityField == null) return;
            Vector2 vel = (Vector2)DmNet.VelocityField.GetValue(pv);
            // Only the forward part of the velocity is trimmed: with Speed 40 and Keep 0.3,
            // forward speed above 12 is cut to 12 and sideways speed is kept.
            float ahead = Vector2.Dot(vel, spec.Dir);
            float keep = spec.Speed * Mathf.Clamp01(spec.Keep);
            if (ahead > keep) DmNet.VelocityField.SetValue(pv, vel - spec.Dir * (ahead - keep));
        }

        // Unregisters BEFORE invoking OnEnd, which may begin another move.
        private void End(bool arrived)
        {
            Spec s = spec;
            // Removes the entry only if it still points at this dasher, so a newer dasher
            // registered for the same body is left in place.
            if (vel != null && Active.TryGetValue(vel, out DmDasher mine) && mine == this)
                Active.Remove(vel);
            // Spec and vel are cleared before OnEnd runs, so a second End from OnDisable or
            // OnDestroy finds s null and does not report twice.
            spec = null;
            vel = null;
            if (s == null) return;
            try { s.OnEnd?.Invoke(arrived); }
            catch (Exception e) { DmLog.Warn("Dash end", e); }
        }

        private void OnDisable() { End(false); }
        private void OnDestroy() { End(false); }
    }

    /// <summary>
    /// Ticks active dashes before PlayerVelocity.FixedUpdate runs. Only bodies with an active DmDasher
    /// are affected, so dash-free play pays a single dictionary miss per physics step.
    /// </summary>
    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class DmDashPatch
    {
        private static void Prefix(PlayerVelocity __instance)
        {
            // The count check lets every body skip the lookup when no dash is active anywhere.
            if (DmDasher.Active.Count == 0 || __instance == null) return;
            try
            {
                if (!DmDasher.Active.TryGetValue(__instance, out DmDasher d)) return;
                if (d == null) { DmDasher.Active.Remove(__instance); return; }
                d.Tick(__instance);
            }
            catch (Exception e)
            {
                // Dropping the entry means a faulting dasher stops overriding velocity instead of
                // throwing every physics step.
                DmDasher.Active.Remove(__instance);  // cannot wedge the local copy's physics
                DmLog.Warn("Dash tick (further errors hidden)", e);
            }
        }
    }

    /// <summary>
    /// Skips Gravity.FixedUpdate for a body while its dash is in flight, so the dash velocity is not
    /// pulled down. Only while some dash is active, so ordinary ticks pay one dictionary count check.
    /// </summary>
    [HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    internal static class DmDashGravityPatch
    {
        private static bool Prefix(Gravity __instance)
        {
            if (DmDasher.Active.Count == 0 || __instance == null) return true;
            DmDasher d = __instance.GetComponent<DmDasher>();
            // Returning false skips the original gravity step for this body only.
            return d == null || !d.Dashing;  // dashing: no gravity until this local move ends
        }
    }

    /// <summary>
    /// Chainsaw: when the local player runs out of ammo and a visible enemy is in range, it saws that
    /// enemy over a few damage ticks, refills the ammo and goes on cooldown. The rev is mirrored to the
    /// other clients by RPC.
    /// </summary>
    public class DmChainsawEffect : ElnoTix.Core.Technique, IDmGauge
    {
        public int GaugeOrder { get { return 40; } }
        public int GaugeCount { get { return 1; } }
        public int GaugeLit { get { return Time.time >= readyAt ? 1 : 0; } }
        public Color GaugeColor { get { return DmColors.Ember; } }

        internal float readyAt;
        private CharacterStatModifiers boundStats;

        protected override void Awake()
        {
            base.Awake();
            DmRegistry<DmChainsawEffect>.All.Add(this);
        }

        internal static void RearmAll()
        {
            DmRegistry<DmChainsawEffect>.ForEach(c => c.readyAt = 0f);
        }

        private void Start()
        {
            DmHud.Ensure(player);
            boundStats = data != null ? data.stats : null;
            if (boundStats != null) boundStats.OutOfAmmpAction += OnOutOfAmmo;
        }

        private void OnDisable() { StopAllCoroutines(); }

        private void OnDestroy()
        {
            if (boundStats != null) boundStats.OutOfAmmpAction -= OnOutOfAmmo;
            DmRegistry<DmChainsawEffect>.All.Remove(this);
        }

        private void OnOutOfAmmo(int maxAmmo)
        {
            try
            {
                if (!IsLocal || !Alive || Time.time < readyAt) return;
                Player t = DmAim.Nearest(player, transform.position, Mathf.Max(1f, DmCfg.ChRange.Value));
                if (t == null || !DmAim.Clear(transform.position, t.transform.position)) return;
                // Cooldown is set before the RPC goes out, so a second empty clip in the same
                // frame cannot saw again.
                readyAt = Time.time + Mathf.Max(0.5f, DmCfg.ChCooldown.Value);
                int ticks = Mathf.Clamp(DmCfg.ChTicks.Value, 1, 8);
                // Matches the saw coroutine: one tick every 0.15 s plus 0.1 s of margin, so 4
                // ticks show the blade for 0.7 s.
                float seconds = 0.15f * ticks + 0.1f;
                // The local client runs the rev directly; other clients get it by RPC, so every
                // copy shows the blade and refills.
                DmChainsawRev(player.playerID, t.playerID, seconds);
                if (Players.Networked)
                    UnboundLib.NetworkingManager.RPC_Others(typeof(DmChainsawEffect), nameof(DmChainsawRev), player.playerID, t.playerID, seconds);
                StartCoroutine(Saw(t, ticks));
                DmLog.Once("chainsaw", $"Slayer Chainsaw revved into player {t.playerID}: ammo refilled.");
            }
            catch (Exception e) { DmLog.Warn("Slayer Chainsaw", e); }
        }

        private IEnumerator Saw(Player t, int ticks)
        {
            float dmg = Mathf.Max(0f, DmCfg.ChTickDamage.Value) * DmAim.Scale(this.player);
            for (int i = 0; i < ticks; i++)
            {
                if (t == null || t.data == null || t.data.dead || !Alive) yield break;
                Vector2 dir = (Vector2)t.transform.position - (Vector2)transform.position;
                // The extra 1.5 on the range lets ticks keep landing as the target drifts slightly
                // out of the start range.
                if (dir.magnitude <= Mathf.Max(1f, DmCfg.ChRange.Value) + 1.5f) DmNet.Hit(t, this.player, dir, dmg);
                yield return new WaitForSeconds(0.15f);
            }
        }

        [UnboundRPC]
        public static void DmChainsawRev(int playerID, int targetID, float seconds)
        {
            Player p = Players.ById(playerID), t = Players.ById(targetID);
            if (p == null || t == null || p.data == null || p.data.dead) return;
            var self = p.GetComponent<DmChainsawEffect>();
            if (self != null && self.isActiveAndEnabled)
            {
                self.readyAt = Time.time + Mathf.Max(0.5f, DmCfg.ChCooldown.Value);
                self.StartCoroutine(Refill(p));
            }
            DmSawFx.Show(p, t, seconds);
            Sfx.Play("dm_chainsaw", 0.95f, UnityEngine.Random.Range(0.96f, 1.05f), 0f);
        }

        private static IEnumerator Refill(Player p)
        {
            // Waiting one frame lets the reload run after the empty-clip handling that triggered
            // it.
            yield return null;  // after the empties it caused
            Gun gun = p != null && p.data != null && p.data.weaponHandler != null ? p.data.weaponHandler.gun : null;
            GunAmmo ammo = gun != null ? gun.GetComponentInChildren<GunAmmo>() : null;
            if (ammo != null && !p.data.dead) ammo.ReloadAmmo(true);
        }
    }

    /// <summary>The revving blade drawn from the wielder toward the target while the chainsaw runs.</summary>
    public class DmSawFx : MonoBehaviour
    {
        private Player owner;
        private Player target;
        private float life;
        private float age;
        private float sparkTimer;
        private SpriteRenderer saw;

        internal static void Show(Player owner, Player target, float seconds)
        {
            SpriteRenderer sr = Fx.MakeSprite("GV_DmChainsaw", DmSprites.Saw, Color.white, 19);
            DmSawFx fx = sr.gameObject.AddComponent<DmSawFx>();
            fx.owner = owner; fx.target = target; fx.life = seconds; fx.saw = sr;
            // Positions the blade in the frame it is created in.
            fx.Update();  // placed before its first frame renders: no flash at a wrong spot
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= life || owner == null || target == null || !owner.gameObject.activeInHierarchy || !target.gameObject.activeInHierarchy)
            { Destroy(gameObject); return; }
            Vector2 o = owner.transform.position, tg = target.transform.position;
            Vector2 d = tg - o;
            Vector2 dir = d.sqrMagnitude > 0.0001f ? d.normalized : Vector2.right;
            float len = Mathf.Clamp(d.magnitude, 1.4f, 3.2f);
            Vector2 jitter = UnityEngine.Random.insideUnitCircle * 0.06f;
            transform.position = new Vector3(o.x + dir.x * 0.3f + jitter.x, o.y + dir.y * 0.3f + jitter.y, 0f);
            transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + UnityEngine.Random.Range(-3f, 3f));
            // Both axes use the same positive length, so the sprite is never mirrored and
            // direction comes from rotation alone.
            transform.localScale = new Vector3(len, len, 1f);  // symmetric, never flips
            Vector2 nose = o + dir * (0.3f + len * 0.92f);
            if (Time.frameCount % 2 == 0)
                Fx.Sparks(nose, -dir + Vector2.up * 0.4f, 90f, 2, 6f, 14f, DmColors.Ember, 0.22f, 0.1f);
            sparkTimer -= Time.deltaTime;
            if (sparkTimer <= 0f)
            {   // Sparks flung up off the target.
                sparkTimer = 0.06f;
                Vector2 flung = (Vector2.up * 0.8f + UnityEngine.Random.insideUnitCircle).normalized * UnityEngine.Random.Range(5f, 9f);
                Fx.Drift(Visuals.DotSprite, tg, flung, 0.18f, new Color(1f, 0.85f, 0.25f, 1f), 0.45f, 0f, 18);
            }
        }
    }
}
