/*
 * Runs a hook-dash ability. When the owner's bullet hits an enemy in range, the owner dashes
 * toward that enemy. The dash's end callback only records the result, and the next Update acts on
 * it. Update either drops the chain or applies a blast, an optional forced shot and Flaming Hook
 * extras. Each visible change goes through a static RPC method, which runs locally and is sent to
 * other clients: start shows the chain and sets the cooldown, end removes the chain, and blast
 * plays the impact effects. DmHookChain redraws a chain between two players every frame until its
 * lifetime ends. DmShardFx steers shards toward a player.
 */
namespace ElnoTix.Sections.Doom
{
    using HarmonyLib;
    using UnboundLib;
    using UnityEngine;
    using ElnoTix.Core;
    using ElnoTix.Util;

    // ----------------------------------------------------------------------
    // Meat Hook: when a bullet hits an enemy within range and the hook is ready,
    // dash to them. On arrival there is a point-blank blast, an optional forced
    // shot at the target and, with Flaming Hook, a burn on the target, a flame
    // burst on nearby enemies and some armour restored.
    // ----------------------------------------------------------------------
    public class DmMeatHookEffect : Technique, IDmGauge
    {
        /// <summary>
        /// Owner tag handed to the dasher, so Stop cancels only a dash this effect began.
        /// </summary>
        private const string DashTag = "hook";

        /// <summary>
        /// Reflected handle to the gun's non-public forceShootDir field. When the lookup yields
        /// null, FireVolley and ClearDir do nothing, and ResetDir skips its write.
        /// </summary>
        private static readonly System.Reflection.FieldInfo ForceShootDirField =
            AccessTools.Field(typeof(Gun), "forceShootDir");

        /// <summary>
        /// Time.time from which the hook may fire again; 0 means ready at once. Set by OnHit on the
        /// owner's client and by DmHookStart on every client, so every client shows the same gauge.
        /// </summary>
        internal float readyAt;

        /// <summary>
        /// Pending ClearDir coroutine from the last forced volley; ResetDir stops it early and
        /// zeroes the direction itself.
        /// </summary>
        private Coroutine resetDir;
        /// <summary>
        /// The dash callback only fills these three fields. Update consumes them on the next frame
        /// and runs Ended inside a try, so an exception there is logged rather than thrown.
        /// </summary>
        private bool pending;
        private bool pendingArrived;
        private Player pendingTarget;

        public int GaugeOrder { get { return 20; } }
        public int GaugeCount { get { return 1; } }
        /// <summary>
        /// One gauge pip, lit once the cooldown has elapsed.
        /// </summary>
        public int GaugeLit { get { return Time.time >= this.readyAt ? 1 : 0; } }
        public Color GaugeColor { get { return DmColors.Hell; } }

        internal bool Flaming
        {
            get { return this.GetComponent<DmFlamingHookEffect>() != null; }
        }

        /// <summary>
        /// Example: HookCooldown 4 with Flaming Hook and FhCooldownMult 0.5 gives 2 seconds. A
        /// config of 1 gives max(0.5,1)=1, then 0.5 after the multiplier, then the final floor
        /// lifts it to 1.5. No result is ever below 1.5 seconds.
        /// </summary>
        internal static float Cooldown(Player p)
        {
            var cd = Mathf.Max(0.5f, DmCfg.HookCooldown.Value);
            if (p != null && p.GetComponent<DmFlamingHookEffect>() != null)
                cd *= Mathf.Clamp(DmCfg.FhCooldownMult.Value, 0.1f, 1f);
            return Mathf.Max(1.5f, cd);
        }

        protected override void Awake()
        {
            base.Awake();
            // Registration lets RearmAll reach every live hook; OnDestroy removes the entry.
            DmRegistry<DmMeatHookEffect>.All.Add(this);
        }

        internal static void RearmAll()
        {
            // Makes every registered hook ready at once by moving readyAt into the past.
            DmRegistry<DmMeatHookEffect>.ForEach(h => h.readyAt = 0f);
        }

        private void Start()
        {
            DmHud.Ensure(this.player);
        }

        private void Update()
        {
            // Consumes the deferred arrival exactly once.
            if (!this.pending) return;
            this.pending = false;
            try { this.Ended(this.pendingTarget, this.pendingArrived); }
            catch (System.Exception ex) { DmLog.Warn("Meat Hook arrival", ex); }
            this.pendingTarget = null;
        }

        /// <summary>
        /// Cancels this hook's dash, drops any unhandled arrival and clears a forced shot
        /// direction. The registry entry stays until OnDestroy.
        /// </summary>
        private void OnDisable()
        {
            DmDasher.Stop(this.player, DashTag);
            this.pending = false;
            this.pendingTarget = null;
            this.ResetDir();
        }

        private void OnDestroy()
        {
            DmDasher.Stop(this.player, DashTag);
            this.ResetDir();
            DmRegistry<DmMeatHookEffect>.All.Remove(this);
        }

        // ---- gun hook on hit ----

        internal void OnHit(Player target)
        {
            // Only the owning client starts a hook; other clients learn of it through DmHookStart.
            if (!this.IsLocal || !this.Alive) return;
            if (Time.time < this.readyAt) return;
            if (target == null || DmDasher.IsDashing(this.player)) return;

            var dist = Vector2.Distance(this.transform.position, target.transform.position);
            // Range never drops below 2 units, whatever the config says.
            if (dist > Mathf.Max(2f, DmCfg.HookRange.Value)) return;

            // The cooldown is charged before the dash is requested, so it also applies when Begin
            // refuses.
            this.readyAt = Time.time + DmMeatHookEffect.Cooldown(this.player);
            var speed = Mathf.Max(10f, DmCfg.HookSpeed.Value);
            // Time-out with 60% slack plus 0.15 s. Example: 10 units at speed 25 gives 0.4 × 1.6 +
            // 0.15 = 0.79 s.
            var maxT = dist / speed * 1.6f + 0.15f;

            // Distance allows 2 units past the target. Arrival counts once the bodies are within
            // both radii plus 0.8.
            var spec = new DmDasher.Spec
            {
                Target      = target,
                Speed       = speed,
                Distance    = dist + 2f,
                MaxTime     = maxT,
                Arrive      = Players.Radius(this.player) + Players.Radius(target) + 0.8f,
                Keep        = 0.15f,
                Owner       = DashTag,
                OnEnd       = (bool arrived) =>
                {
                    // Runs when the dash ends, arrived or not; it only records the outcome for
                    // Update.
                    this.pending = true;
                    this.pendingArrived = arrived;
                    this.pendingTarget = target;
                },
            };
            if (!DmDasher.Begin(this.player, spec)) return;

            // Read once here, so the ignite, the RPC and the chain colour all agree.
            var flaming = this.Flaming;
            if (flaming)
                // Ignite now so the burn rides the whole drag.
                DmFlame.Ignite(this.player, target, DmFlame.BurnTotal(this.player) * Mathf.Max(0f, DmCfg.FhBurnMult.Value));

            // Called locally, then broadcast. The chain lives 0.1 s longer than the dash time-out,
            // so it does not vanish before the dash ends.
            DmMeatHookEffect.DmHookStart(this.player.playerID, target.playerID, maxT + 0.1f, flaming);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DmMeatHookEffect), nameof(DmMeatHookEffect.DmHookStart),
                    new object[] { this.player.playerID, target.playerID, maxT + 0.1f, flaming });
            DmLog.Once("hook", $"Meat Hook latched onto player {target.playerID} ({dist:0.#} units).");
        }

        // ---- dash ended: arrive (or abort) ----

        private void Ended(Player target, bool arrived)
        {
            var alive = target != null && target.data != null && !target.data.dead;
            // A missed arrival, a dead or missing target, or a dead owner only takes the chain
            // down on all clients.
            if (!arrived || !alive || !this.Alive)
            {
                DmMeatHookEffect.DmHookEnd(this.player.playerID);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(DmMeatHookEffect), nameof(DmMeatHookEffect.DmHookEnd),
                        new object[] { this.player.playerID });
                return;
            }

            Vector2 myPos = this.transform.position;
            Vector2 tPos  = target.transform.position;
            // When the two positions coincide there is no usable offset, so the owner's aim is
            // used instead.
            var dir = (tPos - myPos).sqrMagnitude > 0.0001f ? (tPos - myPos).normalized : this.AimOwner();
            var scale = DmAim.Scale(this.player);

            // Point-blank blast on the struck player.
            var dmg = Mathf.Max(0f, DmCfg.HookBlastDamage.Value) * scale;
            // Blast damage is the config value times DmAim.Scale for the owner.
            DmNet.Hit(target, this.player, dir, dmg);

            if (DmCfg.HookForcedShot.Value)
                this.FireVolley(dir);

            bool flaming = this.Flaming;

            if (flaming && PlayerManager.instance != null)
            {
                // The burst is centred on the caster's position at arrival, not on the target.
                // Both radius and damage are floored so config cannot make them negative.
                var br = Mathf.Max(0.5f, DmCfg.FhBurstRadius.Value);
                var bd = Mathf.Max(0f, DmCfg.FhBurstDamage.Value) * scale;
                foreach (var q in PlayerManager.instance.players)
                {
                    if (!DmAim.IsEnemy(this.player, q)) continue;   // burst only hurts enemies; the chosen target still takes the blast above
                    var qp = (Vector2)q.transform.position;
                    // Reach is measured centre to centre plus the enemy's radius, so larger bodies
                    // are caught slightly further out.
                    if (Vector2.Distance(qp, myPos) > br + Players.Radius(q)) continue;
                    DmNet.Hit(q, this.player, qp - myPos, bd);
                }
                // Quaff of armour restored (Flaming Hook effect).
                DmNet.Heal(this.player, Mathf.Max(0f, DmCfg.FhArmorHeal.Value));
                DmLog.Once("flaminghook", "Flaming Hook flame burst + armour on arrival.");
            }

            // Sent after all damage is applied. On each client it removes the chain and plays the
            // impact effects.
            DmMeatHookEffect.DmHookBlast(this.player.playerID, target.playerID, tPos.x, tPos.y, flaming);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DmMeatHookEffect), nameof(DmMeatHookEffect.DmHookBlast),
                    new object[] { this.player.playerID, target.playerID, tPos.x, tPos.y, flaming });
            DmLog.Once("hookblast", "Meat Hook arrived: point-blank blast.");
        }

        // ---- forced straight shot at the target ----

        private void FireVolley(Vector2 dir)
        {
            // Fires one attack along a forced direction through the reflected field. Afterwards
            // the attack timer is restored, so the shot does not delay the player's own fire.
            var g = this.Gun;
            if (g == null || DmMeatHookEffect.ForceShootDirField == null) return;

            var d = new Vector3(dir.x, dir.y, 0f).normalized;
            // Taking the larger of the two values keeps any cooldown progress the player had
            // before the forced attack.
            var savedSince = g.sinceAttack;
            try
            {
                // Stops an earlier volley's clear coroutine first; otherwise it could zero this
                // volley's direction partway through its burst.
                this.ResetDir();
                DmMeatHookEffect.ForceShootDirField.SetValue(g, d);
                g.Attack(0f, true, 1f, 1f, false);
            }
            catch (System.Exception ex) { DmLog.Warn("Meat Hook volley", ex); }
            g.sinceAttack = Mathf.Max(g.sinceAttack, savedSince);

            // Keeps the direction in place through the whole burst. Example: 3 bursts at 0.1 s
            // apart give 0.2 s, and clearing comes 0.08 s later, at 0.28 s.
            var burstSpan = Mathf.Max(0, g.bursts - 1) * Mathf.Max(0f, g.timeBetweenBullets);
            this.resetDir = this.StartCoroutine(this.ClearDir(g, d, burstSpan + 0.08f));
        }

        private System.Collections.IEnumerator ClearDir(Gun g, Vector3 set, float delay)
        {
            yield return new WaitForSeconds(delay);
            this.resetDir = null;
            // Zeroes the field only if it still holds this volley's direction, so a value written
            // since then is left alone.
            if (g != null && DmMeatHookEffect.ForceShootDirField != null &&
                (Vector3)DmMeatHookEffect.ForceShootDirField.GetValue(g) == set)
                DmMeatHookEffect.ForceShootDirField.SetValue(g, Vector3.zero);
        }

        private void ResetDir()
        {
            // Acts only while a clear is pending; it zeroes the direction at once instead of
            // waiting for the delay.
            if (this.resetDir == null) return;
            this.StopCoroutine(this.resetDir);
            this.resetDir = null;
            var g = this.Gun;
            if (g != null && DmMeatHookEffect.ForceShootDirField != null)
                DmMeatHookEffect.ForceShootDirField.SetValue(g, Vector3.zero);
        }

        // ---- RPCs ----

        [UnboundLib.Networking.UnboundRPC]
        public static void DmHookStart(int playerID, int targetID, float seconds, bool flaming)
        {
            // Runs on the sender by direct call and on other clients by RPC; unknown player IDs
            // make it return without doing anything.
            var owner = Players.ById(playerID);
            var target = Players.ById(targetID);
            if (owner == null || target == null) return;
            var mine = owner.GetComponent<DmMeatHookEffect>();
            // Keeps readyAt the same on every client so all gauges agree.
            if (mine != null) mine.readyAt = Time.time + DmMeatHookEffect.Cooldown(owner);
            DmHookChain.Show(owner, target, seconds, flaming);
            Sfx.Play("dm_hook", 0.85f, UnityEngine.Random.Range(0.95f, 1.06f));
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void DmHookEnd(int playerID)
        {
            // Takes down the owner's chain; nothing else happens on an aborted hook.
            DmHookChain.Remove(playerID);
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void DmHookBlast(int playerID, int targetID, float x, float y, bool flaming)
        {
            DmHookChain.Remove(playerID);
            var owner = Players.ById(playerID);
            var impact = new Vector2(x, y);
            // Direction from the caster to the target.
            var from = owner != null ? (Vector2)owner.transform.position : impact + Vector2.left;
            var d = (impact - from).sqrMagnitude > 0.0001f ? (impact - from).normalized : Vector2.right;

            Sfx.Play("dm_hook_blast", 0.95f, UnityEngine.Random.Range(0.94f, 1.04f));
            Fx.Flash(impact, 2.8f, DmColors.A(DmColors.Hot, 0.95f), 0.16f);
            Fx.Sparks(from + d * 0.6f, d, 50f, 18, 12f, 26f, DmColors.Ember, 0.28f, 0.13f);
            Fx.Ring(impact, 0.3f, 2.4f, DmColors.Hell, 0.22f);
            Fx.Shake(d * 1.6f);

            // Everything below is only the Flaming Hook extra.
            if (!flaming) return;

            // Flaming Hook burst FX around the caster.
            var radius = Mathf.Max(0.5f, DmCfg.FhBurstRadius.Value);
            Fx.Flash(from, radius * 2.2f, DmColors.A(DmColors.Hell, 0.8f), 0.30f);
            Fx.Ring(from, 0.4f, radius * 2f, DmColors.Ember, 0.35f);
            // Twelve flame sprites at 30° steps form a full ring drifting outward from the caster.
            for (var i = 0; i < 12; i++)
            {
                var a = i * 30f * Mathf.Deg2Rad;
                var dir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                Fx.Drift(DmSprites.Flame, from + dir * 0.4f, dir * radius * 2.2f, 0.9f,
                         DmColors.A(Color.white, 0.9f), 0.4f, UnityEngine.Random.Range(-90f, 90f), 17);
            }

            // Shards tear off the target and fly to the caster (visual only).
            if (owner != null)
                DmShardFx.Burst(impact, owner, 5, new Color(0.55f, 1f, 0.4f, 1f));
            Sfx.Play("dm_ignite", 0.8f, 0.9f);
        }
    }

    // ----------------------------------------------------------------------
    // Marker for the Flaming Hook card.
    // ----------------------------------------------------------------------
    public class DmFlamingHookEffect : MonoBehaviour
    {
    }

    // ----------------------------------------------------------------------
    // Chain visual: a chain from caster to target while the hook pulls.
    // ----------------------------------------------------------------------
    public class DmHookChain : MonoBehaviour
    {
        private const float LinkSpacing = 0.42f;

        /// <summary>
        /// Every live chain. Remove and ClearAll search it, and each chain removes itself in
        /// OnDestroy.
        /// </summary>
        private static readonly System.Collections.Generic.List<DmHookChain> All =
            new System.Collections.Generic.List<DmHookChain>();

        /// <summary>
        /// Link sprites only grow in number; when the chain shortens, the extra links are disabled
        /// rather than destroyed.
        /// </summary>
        private readonly System.Collections.Generic.List<SpriteRenderer> links =
            new System.Collections.Generic.List<SpriteRenderer>();

        private Player owner, target;
        private int ownerId;
        private float life, age;
        private bool flaming;
        private SpriteRenderer head;

        internal static void Show(Player owner, Player target, float seconds, bool flaming)
        {
            // Each owner has at most one chain: any earlier chain is destroyed before the new one
            // is made.
            DmHookChain.Remove(owner.playerID);
            var go = new GameObject("GV_DmHookChain");
            var c = go.AddComponent<DmHookChain>();
            c.owner = owner;
            c.target = target;
            c.ownerId = owner.playerID;
            // Lifetime never drops below 0.2 s.
            c.life = Mathf.Max(0.2f, seconds);
            c.flaming = flaming;
            c.head = Fx.MakeSprite("GV_DmHookHead", DmSprites.Hook, Color.white, 18);
            DmHookChain.All.Add(c);
            Fx.Flash(target.transform.position, 1.8f,
                DmColors.A(flaming ? DmColors.Ember : DmColors.Steel, 0.85f), 0.14f);
        }

        internal static void Remove(int ownerId)
        {
            // Loops over a snapshot, because destroyed chains remove themselves from All in
            // OnDestroy.
            foreach (var c in DmHookChain.All.ToArray())
                if (c != null && c.ownerId == ownerId)
                    Destroy(c.gameObject);
        }

        internal static void ClearAll()
        {
            foreach (var c in DmHookChain.All.ToArray())
                if (c != null) Destroy(c.gameObject);
            // Empties the list at once, because Destroy runs OnDestroy later.
            DmHookChain.All.Clear();
        }

        private void Update()
        {
            this.age += Time.deltaTime;
            // The chain ends itself when its time runs out or either player is gone or inactive.
            if (this.age >= this.life || this.owner == null || this.target == null ||
                !this.owner.gameObject.activeInHierarchy || !this.target.gameObject.activeInHierarchy)
            {
                Destroy(this.gameObject);
                return;
            }

            Vector2 a = this.owner.transform.position;
            Vector2 b = this.target.transform.position;
            var d = b - a;
            var len = d.magnitude;
            // When the players nearly overlap, the layout is skipped and the links keep last
            // frame's placement.
            if (len < 0.05f) return;
            var u = d / len;
            var ang = Mathf.Atan2(u.y, u.x) * Mathf.Rad2Deg;
            // One link per 0.42 units, between 1 and 60 links. Example: a length of 3 gives
            // ceil(7.14) = 8 links.
            var needed = Mathf.Clamp(Mathf.CeilToInt(len / DmHookChain.LinkSpacing), 1, 60);
            while (this.links.Count < needed)
                this.links.Add(Fx.MakeSprite("GV_DmHookLink", DmSprites.Link, Color.white, 17));

            var col = this.flaming
                ? Color.Lerp(Color.white, DmColors.Ember, 0.5f + 0.5f * Mathf.Sin(this.age * 30f))
                : Color.white;
            for (var i = 0; i < this.links.Count; i++)
            {
                var s = this.links[i];
                bool use = i < needed;
                s.enabled = use;
                if (!use) continue;
                // Links sit at the centres of equal segments. With 8 links over 3 units, they are
                // 0.375 apart and the first is at 0.1875.
                Vector2 m = a + u * ((i + 0.5f) * (len / needed));
                s.transform.position = new Vector3(m.x, m.y, 0f);
                s.transform.rotation = Quaternion.Euler(0f, 0f, ang);
                // Odd-numbered links are squashed to 45% height, so links alternate wide and
                // narrow.
                s.transform.localScale = new Vector3(0.5f, 0.5f * (i % 2 == 0 ? 1f : 0.45f), 1f);
                s.color = col;
            }
            this.head.transform.position = new Vector3(b.x, b.y, 0f);
            this.head.transform.rotation = Quaternion.Euler(0f, 0f, ang);
            this.head.transform.localScale = new Vector3(0.9f, 0.9f, 1f);

            // On every third frame, a flaming chain throws an upward ember from a random point
            // along its length.
            if (this.flaming && Time.frameCount % 3 == 0)
                Fx.Spark(a + d * UnityEngine.Random.value, Vector2.up * UnityEngine.Random.Range(2f, 5f),
                    0.12f, DmColors.Ember, 0.25f, 17);
        }

        private void OnDestroy()
        {
            DmHookChain.All.Remove(this);
            // The head and links are separate objects, so they are destroyed here along with the
            // chain.
            if (this.head != null) Destroy(this.head.gameObject);
            foreach (var s in this.links)
                if (s != null) Destroy(s.gameObject);
        }
    }

    // ----------------------------------------------------------------------
    // Shard visual: shards burst from a point and are pulled toward a player.
    // ----------------------------------------------------------------------
    public class DmShardFx : MonoBehaviour
    {
        private Player to;
        private Vector2 pos;
        private Vector2 vel;
        private float age;
        private SpriteRenderer sr;

        /// <summary>
        /// Spawns count shards at from, each launched in a random direction at 6 to 11 units per
        /// second; a null target spawns nothing.
        /// </summary>
        internal static void Burst(Vector2 from, Player to, int count, Color c)
        {
            if (to == null) return;
            for (var i = 0; i < count; i++)
            {
                var sr = Fx.MakeSprite("GV_DmShard", DmSprites.Shard, c, 19);
                var d = sr.gameObject.AddComponent<DmShardFx>();
                d.sr = sr;
                d.to = to;
                d.pos = from;
                var a = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                d.vel = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * UnityEngine.Random.Range(6f, 11f);
                sr.transform.position = new Vector3(from.x, from.y, 0f);
                sr.transform.localScale = new Vector3(0.38f, 0.38f, 1f);
            }
            Sfx.Play("dm_armor", 0.6f, UnityEngine.Random.Range(0.95f, 1.1f));
        }

        private void Update()
        {
            var dt = Time.deltaTime;
            this.age += dt;
            // No shard lives more than 1.2 s, even if it never reaches the player.
            if (this.to == null || this.age > 1.2f || !this.to.gameObject.activeInHierarchy)
            {
                Destroy(this.gameObject);
                return;
            }
            Vector2 tp = this.to.transform.position;
            var dir = tp - this.pos;
            // Steering ramps from 10 to 60 over the first 0.5 s. At 60 fps the blend factor then
            // reaches about 60 × 0.0167 × 0.25 = 0.25 per frame.
            var accel = Mathf.Lerp(10f, 60f, Mathf.Clamp01(this.age / 0.5f));
            // Desired speed is 8 times the remaining distance, but at least 12.
            this.vel = Vector2.Lerp(this.vel, dir.normalized * Mathf.Max(12f, dir.magnitude * 8f),
                Mathf.Clamp01(accel * dt * 0.25f));
            this.pos += this.vel * dt;
            // The 0.15 s minimum age lets shards that spawn close to the player burst out before
            // they can be absorbed.
            if (dir.magnitude < 0.45f && this.age > 0.15f)
            {
                Fx.Flash(tp, 1.2f, DmColors.A(new Color(0.55f, 1f, 0.4f, 1f), 0.6f), 0.12f);
                Destroy(this.gameObject);
                return;
            }
            this.transform.position = new Vector3(this.pos.x, this.pos.y, 0f);
            this.transform.rotation = Quaternion.Euler(0f, 0f, this.age * 540f);
        }
    }
}
