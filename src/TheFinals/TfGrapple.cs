using System;
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using UnityEngine.UI;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.TheFinals
{
    // THE FINALS - GRAPPLING HOOK (technique card). Hold block: a hook flies along
    // your aim. On a wall it latches and you get yanked to it. While you hold
    // block at the end of the pull you stay stuck to the wall (hang) - let go, or
    // stop pressing, and you drop. When the hook latches its own cooldown starts. If
    // the hook hits nothing it misses after a short beat and never starts its cooldown.
    public class TfGrapple : BlockTechnique
    {
        internal const string CardName = "Grappling Hook";

        private enum Phase { Idle, Flying, Reeling, Hanging }
        internal float readyAt;
        private Phase phase;
        private Vector2 anchor;
        private float attachAt;

        protected override void Awake()
        {
            base.Awake();
            TfRegistry<TfGrapple>.All.Add(this);
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            TfRegistry<TfGrapple>.All.Remove(this);
            Drop();
        }
        private void OnDisable() { Drop(); }

        internal static void RearmAll()
        {
            TfRegistry<TfGrapple>.ForEach(g => { g.readyAt = 0f; g.phase = Phase.Idle; });
        }
        internal static void ClearAll()
        {
            TfRegistry<TfGrapple>.ForEach(g => { g.phase = Phase.Idle; });
        }

        internal static bool Engaged(Player p)
        {
            var g = p != null ? p.GetComponent<TfGrapple>() : null;
            return g != null && g.phase != Phase.Idle;
        }

        private static float MissDelay => Mathf.Max(0.05f, TfConfig.GhMissDelay.Value);

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || data.isStunned || Time.time < readyAt) { return; }
            if (phase != Phase.Idle) { return; }
            // A brewing claw owns block while it's still usable - don't fire a hook
            // on top of it.
            var claw = GetComponent<TfWinchClaw>();
            if (claw != null && claw.TakesBlock()) { return; }
            if (TfDash.IsDashing(data)) { return; }

            Vector2 dir = AimOwner();
            float r = Players.Radius(player);
            Vector2 from = Technique.Ahead((Vector2)transform.position, dir, r * 0.9f);
            float range = Mathf.Max(2f, TfConfig.GhRange.Value);
            bool terrain = Technique.CastTerrainHit(from, dir, range, out Vector2 tip, out _);
            if (!terrain) { tip = from + dir * range; }
            float fly = Vector2.Distance(from, tip) / Mathf.Max(10f, TfConfig.GhHookSpeed.Value);

            Send(tip, terrain, fly);
            if (!terrain)
            {
                // Cast but found nothing: the card misses, and the cooldown is not used.
                readyAt = Time.time + MissDelay;
                TfLog.First("grapple_miss", "Grappling Hook missed for the first time (no cooldown).");
                return;
            }
            anchor = tip;
            attachAt = Time.time + fly;
            phase = Phase.Flying;
        }

        // === Hold + attach ======================================================

        // True while the block key is still down. readable tells whether the key
        // could be read at all - unreadable is not the same as "let go".
        private bool BlockHeld(out bool readable)
        {
            readable = false;
            try
            {
                var a = data != null ? data.playerActions : null;
                if (a == null || a.Block == null) { return false; }
                readable = true;
                return a.Block.IsPressed;
            }
            catch (Exception e)
            {
                TfLog.Warn("grapple_input", "Grappling Hook can't read the block key (it lets go on arrival): " + e.Message);
                return false;
            }
        }

        private void Update()
        {
            if (phase == Phase.Idle || !IsLocal) { return; }
            if (!Alive || data.isStunned) { LetGo(false); return; }

            // Only a readable key that is up counts as a release; if the key can't be read, the
            // hook keeps flying or reeling, and the hang check in ReelDone drops the player
            // instead.
            bool released = BlockHeld(out bool readable) is false && readable;
            switch (phase)
            {
                case Phase.Flying:
                    // Letting go before it lands is a miss: the wall never caught,
                    // so only the short miss delay applies.
                    if (released)
                    {
                        LetGo(false);
                        // Max keeps any later readyAt already set, so releasing mid-flight never
                        // shortens a wait that is already running.
                        readyAt = Mathf.Max(readyAt, Time.time + MissDelay);
                        break;
                    }
                    if (Time.time >= attachAt) { Attach(); }
                    break;
                case Phase.Reeling:
                    // Releasing the block during the pull ends it, keeping any
                    // speed you had.
                    if (released) { LetGo(true); break; }
                    if (!TfDash.IsDashing(data)) { ReelDone(); }
                    break;
                case Phase.Hanging:
                    // Releasing or losing the wall drops you.
                    if (released || !TfHang.IsHanging(data)) { LetGo(false); }
                    break;
            }
        }

        private void Attach()
        {
            // The cooldown starts when the hook latches, not when it is fired, so a hook that
            // misses or is released in flight never spends it.
            readyAt = Time.time + Mathf.Max(0.2f, TfConfig.GhCooldown.Value);
            Vector2 pos = (Vector2)transform.position;
            // The reel stops short of the anchor by the body radius plus 0.4, so the player ends
            // beside the wall instead of inside it. For example, a wall 6 away with radius 0.5
            // gives 6 - 0.9 = 5.1 to reel.
            float dist = Vector2.Distance(pos, anchor) - (Players.Radius(player) + 0.4f);
            float speed = Mathf.Max(5f, TfConfig.GhSpeed.Value);
            TfLog.First("grapple", string.Format("Grappling Hook caught a wall for the first time ({0:0.0} to reel; cooldown starts now).", dist));

            phase = Phase.Reeling;
            // Phase is set to Reeling before the dash starts, because the dash's end callback
            // calls ReelDone, and ReelDone does nothing unless the phase is Reeling. If the wall
            // is already within 0.6, or the dash won't start, the reel counts as done at once.
            if (dist > 0.6f && TfDash.Begin(player, (anchor - pos).normalized, dist, speed,
                TfConfig.GhExitKeep.Value, CardName, null, _ => ReelDone()))
            {
                return;
            }
            ReelDone();
        }

        private void ReelDone()
        {
            // ReelDone can run twice for one pull, once from the dash callback and once from
            // Update after dashing stops. This guard makes the second call do nothing.
            if (phase != Phase.Reeling) { return; }
            // You stay stuck to the wall for as long as you hold block at the end of
            // the pull. Letting go detaches you; there is no timer.
            bool held = BlockHeld(out bool readable);
            // A key that can't be read drops the player here instead of hanging them, because a
            // hang with no readable release could never end.
            if (!Alive || data.isStunned || !readable || !held
                || !TfHang.Begin(player, (Vector2)transform.position))
            {
                LetGo(false);
                return;
            }
            phase = Phase.Hanging;
        }

        // Ends the grapple. keepMomentum lets a pull end without stopping your speed.
        private void LetGo(bool keepMomentum)
        {
            // Returning early on Idle makes repeated calls from Update, death or stun harmless,
            // and it stops SendRelease from going out twice.
            if (phase == Phase.Idle) { return; }
            var was = phase;
            phase = Phase.Idle;
            // Only a reel owns a dash; the flying and hanging phases have no dash to stop.
            if (was == Phase.Reeling)
            {
                if (keepMomentum) { TfDash.LetGo(player); }
                else { TfDash.Stop(player); }
            }
            TfHang.End(player);
            SendRelease();
        }

        private void Drop()
        {
            // Only the local owner clears its own grapple. Remote copies depend on the release RPC
            // to end the rope.
            if (phase == Phase.Idle || player == null || !IsLocal) { return; }
            phase = Phase.Idle;
            TfDash.Stop(player);
            TfHang.End(player);
            // The release is sent only while the player object is active, and a failure is caught,
            // so tearing down the card never throws.
            if (player.gameObject.activeInHierarchy)
            {
                try { SendRelease(); }
                catch (Exception e) { TfLog.Warn("grapple_drop", "Grappling Hook release on removal failed: " + e.Message); }
            }
        }

        // === Networking ==========================================================

        // hooked: the hook latched a wall and the rope stays out until released.
        private void Send(Vector2 at, bool hooked, float fly)
        {
            // The local call comes first, so the owner sees the rope without a network round trip,
            // and then the same values go to the others.
            RPCA_TfHook(player.playerID, at.x, at.y, hooked, fly);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(TfGrapple), nameof(RPCA_TfHook),
                    new object[] { player.playerID, at.x, at.y, hooked, fly });
            }
        }

        private void SendRelease()
        {
            RPCA_TfHookRelease(player.playerID);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(TfGrapple), nameof(RPCA_TfHookRelease),
                    new object[] { player.playerID });
            }
        }

        [UnboundRPC]
        public static void RPCA_TfHook(int playerID, float ax, float ay, bool hooked, float flySeconds)
        {
            var p = Players.ById(playerID);
            if (p == null || p.data == null) { return; }
            // A latched hook uses hold -1, so the rope stays out until a release. A miss uses hold
            // 0, so the rope retracts as soon as it has flown out. The flight time is clamped to
            // 0.02 to 1 second so a bad value from the network can't freeze the rope or make it
            // crawl.
            TfRope.Begin(p, new Vector2(ax, ay), null, hooked ? -1f : 0f, TfColors.Cyan, false, Mathf.Clamp(flySeconds, 0.02f, 1f), hooked);
            Sfx.Play("tf_hook", 0.8f, UnityEngine.Random.Range(0.95f, 1.08f));
        }

        [UnboundRPC]
        public static void RPCA_TfHookRelease(int playerID)
        {
            var p = Players.ById(playerID);
            if (p != null) { TfRope.Release(p); }
        }
    }

    // THE FINALS - WINCH CLAW (block technique). A cable shoots a claw along your
    // aim. It latches an enemy in range (they snap to you), else on walls it lands
    // far away and reels you to it; at the far end it digs a trench along the reel
    // and SMASHES - a shockwave launching anyone caught in it. Own cooldown.
    public class TfWinchClaw : BlockTechnique
    {
        internal const string CardName = "Winch Claw";

        internal float readyAt;
        private Vector2 anchor;
        private Vector2 reelDir;
        // When the delayed smash after an enemy catch fires; -1 when none is pending.
        private float slamAt = -1f;
        private float lastUse = -10f;

        protected override void Awake()
        {
            base.Awake();
            TfRegistry<TfWinchClaw>.All.Add(this);
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            TfRegistry<TfWinchClaw>.All.Remove(this);
            if (player != null && IsLocal) { TfDash.Stop(player); }
        }
        private void OnDisable()
        {
            slamAt = -1f;
            if (player != null && IsLocal) { TfDash.Stop(player); }
        }

        internal static void RearmAll()
        {
            TfRegistry<TfWinchClaw>.ForEach(w => { w.readyAt = 0f; w.slamAt = -1f; w.lastUse = -10f; });
        }

        // True while the claw is ready, or was used a moment ago.
        internal bool TakesBlock()
        {
            // TakesBlock stays true for 0.2s after use, even though the cooldown has already
            // started. That stops the same block press from also firing the grappling hook.
            return Time.time >= readyAt || Time.time - lastUse < 0.2f;
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || data.isStunned || Time.time < readyAt) { return; }
            // The claw won't start during a dash or while a grapple is active, since both would
            // drive the player's motion at once.
            if (TfDash.IsDashing(data) || TfGrapple.Engaged(player)) { return; }
            lastUse = Time.time;

            Vector2 dir = AimOwner();
            Vector2 pos = (Vector2)transform.position;
            float r = Players.Radius(player);
            Vector2 from = Technique.Ahead(pos, dir, r * 0.9f);
            float range = Mathf.Max(2f, TfConfig.WcRange.Value);
            bool terrain = Technique.CastTerrainHit(from, dir, range, out Vector2 tip, out _);
            float lineEnd = terrain ? Vector2.Distance(from, tip) : range;

            // 1) Latch an enemy in range.
            Player found = ClawTarget(from, dir, lineEnd);
            float cd = Mathf.Max(0.5f, TfConfig.WcCooldown.Value);
            if (found != null)
            {
                readyAt = Time.time + cd;
                Vector2 fp = (Vector2)found.transform.position;
                Send(fp, found.playerID, 0.35f);
                Vector2 away = pos - fp;
                float m = away.magnitude;
                // If the enemy overlaps the player, with a distance under 0.05, the direction
                // falls back to straight up so it is never divided by zero.
                Vector2 d = m > 0.05f ? away / m : Vector2.up;
                Technique.HitAnyone(found, player, d,
                    Mathf.Max(0f, TfConfig.WcClawDamage.Value) * Technique.DamageScale(Gun), 0f, 0.3f);
                // The pull is capped at six times the distance, so a nearby enemy isn't flung past
                // the player. For example, at 1 unit away and a pull of 20, the speed is 6 along
                // d, plus 4 upward.
                TfNet.Knock(found, d * Mathf.Min(Mathf.Max(0f, TfConfig.WcPull.Value), m * 6f) + Vector2.up * 4f, 0.6f);
                // It bites, then smashes the ground under you a moment later.
                slamAt = Time.time + 0.3f;
                TfLog.First("winch_enemy", "Winch Claw caught an enemy for the first time.");
                return;
            }

            // 2) Walls: reel a far one in. The wall anchors, the yank lands, and the
            //    smash fires on arrival.
            float reelDist = terrain ? Vector2.Distance(pos, tip) - (r + 0.3f) : 0f;
            if (terrain && reelDist > 0.6f)
            {
                readyAt = Time.time + cd;
                anchor = tip;
                reelDir = (tip - pos).normalized;
                float speed = Mathf.Max(5f, TfConfig.WcReel.Value);
                // Target -1 marks a wall reel and -2 marks a miss. Zero and above is an enemy's
                // playerID. The RPC checks these same values.
                Send(tip, -1, reelDist / speed);
                TfDash.Begin(player, reelDir, reelDist, speed, 0.6f, CardName, null, _ => Breach());
                TfLog.First("winch_wall", string.Format("Winch Claw caught a wall {0:0.0} away for the first time.", reelDist));
                return;
            }

            // 3) Nothing: the claw misses, short beat.
            readyAt = Time.time + Mathf.Max(0.2f, TfConfig.WcMissCooldown.Value);
            Send(from + dir * lineEnd, -2, 0f);
        }

        // Nearest enemy in a line from the origin along the aim, within reach.
        private Player ClawTarget(Vector2 from, Vector2 aim, float reach)
        {
            Player best = null;
            float bestT = float.MaxValue;
            foreach (var p in TfNet.Enemies(player))
            {
                Vector2 pp = (Vector2)p.transform.position;
                float t = Vector2.Dot(pp - from, aim);
                // Players up to 0.3 behind the muzzle still count, so an enemy pressed against you
                // can be grabbed. The reach is lengthened by the target's radius.
                if (t < -0.3f || t > reach + Players.Radius(p)) { continue; }
                if (Bullets.DistanceToSegment(pp, from, from + aim * reach) > Players.Radius(p) + 0.6f) { continue; }
                // The lowest projection along the aim wins, which means the first enemy on the
                // line, not the one nearest to the cable.
                if (t < bestT) { bestT = t; best = p; }
            }
            return best;
        }

        private void Send(Vector2 at, int targetID, float seconds)
        {
            RPCA_TfClaw(player.playerID, at.x, at.y, targetID, seconds);
            if (Players.Networked)
            {
                UnboundLib.NetworkingManager.RPC_Others(typeof(TfWinchClaw), nameof(RPCA_TfClaw),
                    new object[] { player.playerID, at.x, at.y, targetID, seconds });
            }
        }

        // Fires the delayed smash after an enemy catch, straight down where you stand.
        private void Update()
        {
            // slamAt is -1 when nothing is pending. It is cleared before the checks so the smash
            // fires at most once, even if the owner died in the meantime.
            if (slamAt < 0f || Time.time < slamAt) { return; }
            slamAt = -1f;
            if (!IsLocal || !Alive) { return; }
            Vector2 pos = (Vector2)transform.position;
            TfSlam.Send(player, pos, Vector2.down, 0f, TfConfig.WcSlamRadius.Value, CardName);
            TfNet.Shockwave(player, pos, Mathf.Max(0.5f, TfConfig.WcSlamRadius.Value),
                Mathf.Max(0f, TfConfig.WcSlamDamage.Value) * Technique.DamageScale(Gun),
                Mathf.Max(0f, TfConfig.WcSlamLaunch.Value));
        }

        // On arrival the claw digs a trench from just before the wall onward along
        // the reel direction, then smashes: a blast wave that hurts and launches
        // anyone it catches. Same on every screen so terrain matches across clients.
        private void Breach()
        {
            // Only the owner computes and sends the trench, so it is cut exactly once. Each client
            // then cuts it from the same points in the RPC.
            if (player == null || data == null || data.dead || !IsLocal) { return; }
            Vector2 from = anchor - reelDir * 0.4f;                  // on the wall
            Vector2 to = anchor + reelDir * Mathf.Max(0.5f, TfConfig.WcBreachDepth.Value); // on past it along the reel
            float radius = Mathf.Max(Players.Radius(player) + 0.3f, TfConfig.WcBreachRadius.Value);
            RPCA_TfBreach(from.x, from.y, to.x, to.y, radius);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(TfWinchClaw), nameof(RPCA_TfBreach),
                    new object[] { from.x, from.y, to.x, to.y, radius });
            }
            // Into the trench, then the smash on top - a blast that tears outward and
            // throws anyone in it.
            TfSlam.Send(player, anchor, reelDir, TfConfig.WcCrater.Value, TfConfig.WcSlamRadius.Value, CardName);
            TfNet.Shockwave(player, (Vector2)transform.position, Mathf.Max(0.5f, TfConfig.WcSlamRadius.Value),
                Mathf.Max(0f, TfConfig.WcSlamDamage.Value) * Technique.DamageScale(Gun),
                Mathf.Max(0f, TfConfig.WcSlamLaunch.Value));
        }

        // Everyone runs this: a visible cable from your body to the target (or the
        // spot it landed at, or the spot it stopped at). Pulled-in enemies also throw
        // sparks off where they were caught.
        [UnboundRPC]
        public static void RPCA_TfClaw(int playerID, float x, float y, int targetID, float seconds)
        {
            var p = Players.ById(playerID);
            if (p == null || p.data == null) { return; }
            var claw = p.GetComponent<TfWinchClaw>();
            if (claw != null && targetID != -2)
            {
                // Remote copies also push their cooldown forward, minus 0.1 to allow for network
                // lag. A miss (-2) doesn't, because it uses the shorter miss cooldown. Max keeps
                // any later value.
                claw.readyAt = Mathf.Max(claw.readyAt, Time.time + Mathf.Max(0.5f, TfConfig.WcCooldown.Value) - 0.1f);
            }
            // Only a non-negative ID names an enemy. Walls and misses leave victim null, so the rope
            // runs to the fixed point instead.
            var victim = targetID >= 0 ? Players.ById(targetID) : null;
            TfRope.Begin(p, new Vector2(x, y), victim, Mathf.Max(0f, seconds), TfColors.Orange, true);
            Sfx.Play("tf_claw", 0.85f, UnityEngine.Random.Range(0.95f, 1.05f));
            if (targetID == -1) { Sfx.Play("tf_reel", 0.7f, 0.85f); }
            if (victim != null)
            {
                Fx.Sparks((Vector2)victim.transform.position, Vector2.up, 360f, 12, 4f, 12f,
                    TfColors.Orange, 0.35f, 0.12f);
            }
        }

        [UnboundRPC]
        public static void RPCA_TfBreach(float ax, float ay, float bx, float by, float radius)
        {
            var from = new Vector2(ax, ay);
            var to = new Vector2(bx, by);
            // Cut the trench on every client, with rubble thrown along it.
            TfTerrain.Capsule(from, to, radius, CardName);
            TfFx.Rubble(from, (to - from).normalized, 20);
        }
    }

    // One end-anchored rope, reused by the grapple (anchors at the wall) and the
    // winch claw (anchors at whatever it latched). It stays out for a press, or -
    // when untilRelease - until the owner releases, then snaps back in instead of
    // disappearing. Same values everywhere, so it reads the same for everyone.
    public class TfRope : MonoBehaviour
    {
        internal const float DefaultOut = 0.08f;
        private const float BackTime = 0.15f;

        private Player owner;
        private Player target;
        private Vector2 anchor;
        private float hold;
        private float age;
        private float outTime = DefaultOut;
        private float releasedAt = -1f;
        private float kAtRelease = 1f;
        private Color color;
        private bool claw;
        private bool untilRelease;
        private bool catchFx;
        private bool caught;
        private SpriteRenderer cable;
        private SpriteRenderer core;
        private SpriteRenderer head;
        private static readonly List<TfRope> Live = new List<TfRope>();

        // hold < 0 = stay until the owner releases.
        internal static void Begin(Player owner, Vector2 anchor, Player target, float hold, Color color, bool claw,
            float outTime = DefaultOut, bool catchFx = false)
        {
            var go = new GameObject("GV_TfRope");
            var r = go.AddComponent<TfRope>();
            r.owner = owner;
            r.target = target;
            r.anchor = anchor;
            // The sign is read before the clamp, because clamping to 0..2 would erase the -1 that
            // means "until released".
            r.untilRelease = hold < 0f;
            r.hold = Mathf.Clamp(hold, 0f, 2f);
            r.outTime = Mathf.Max(0.02f, outTime);
            r.catchFx = catchFx;
            r.color = color;
            r.claw = claw;
            r.cable = Fx.MakeSprite("GV_TfRopeCable", Fx.BeamSprite, new Color(0.15f, 0.15f, 0.18f, 0.95f), 15);
            r.core = Fx.MakeSprite("GV_TfRopeCore", Fx.BeamSprite, TfColors.A(color, 0.95f), 16);
            // If the named sprite is missing, the star sprite is used instead.
            r.head = Fx.MakeSprite("GV_TfRopeHead", Fx.Sprite(claw ? "tf_claw" : "tf_hook", .5f, .5f) ?? Visuals.StarSprite, Color.white, 17);
            Live.Add(r);
            r.Place();
        }

        internal static void Release(Player owner)
        {
            // Release iterates over a copy because StartBack could lead to the rope being
            // destroyed, and OnDestroy removes it from Live during the loop.
            foreach (var r in Live.ToArray())
            {
                // Ropes that were already released are skipped, so a second release doesn't
                // restart the snap-back from a shorter length.
                if (r != null && r.owner == owner && r.untilRelease && r.releasedAt < 0f) { r.StartBack(); }
            }
        }

        internal static void ClearAll()
        {
            foreach (var r in Live.ToArray()) { if (r != null) { Destroy(r.gameObject); } }
            Live.Clear();
        }

        // 0 until it has actually left you, 1 once it has landed.
        private float Reach => age < outTime ? age / outTime : 1f;

        private void StartBack()
        {
            // The rope returns from however far it had got. A rope released mid-flight at half
            // reach travels back from half, so it doesn't jump out to full length first.
            kAtRelease = Reach;
            releasedAt = age;
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (owner == null) { Destroy(gameObject); return; }

            if (releasedAt < 0f
                && (untilRelease
                    ? owner.data == null || owner.data.dead || !owner.gameObject.activeInHierarchy
                    : age >= outTime + hold))
            { StartBack(); }

            if (releasedAt >= 0f && age - releasedAt >= BackTime) { Destroy(gameObject); return; }

            if (catchFx && !caught && releasedAt < 0f && age >= outTime)
            {
                caught = true;
                Fx.Sparks(anchor, (Vector2)owner.transform.position - anchor, 120f, 8, 4f, 10f, TfColors.Yellow, 0.3f, 0.1f);
                Sfx.Play("tf_reel", 0.6f, 1f);
            }
            Place();
        }

        // Out from the owner toward the target (or anchor) while it is away, back
        // in along the same line once released.
        private void Place()
        {
            bool seen = owner != null && BodyVisibility.Visible(owner);
            core.enabled = head.enabled = cable.enabled = seen;
            if (!seen) { return; }

            Vector2 from = owner.transform.position;
            Vector2 to = target != null && target.gameObject.activeInHierarchy ? (Vector2)target.transform.position : anchor;
            // During the return, k shrinks from kAtRelease to 0 over BackTime. For example, with
            // kAtRelease = 1, 0.075s into the 0.15s return gives k = 0.5.
            float k = releasedAt < 0f ? Reach : kAtRelease * (1f - (age - releasedAt) / BackTime);
            k = Mathf.Clamp01(k);
            Vector2 end = Vector2.Lerp(from, to, k);
            Fx.Stretch(cable, from, end, 0.13f);
            Fx.Stretch(core, from, end, 0.05f);

            Vector2 d = to - from;
            head.transform.position = end;
            head.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
            float size = claw ? 0.9f : 0.7f;
            head.transform.localScale = new Vector3(size, size, 1f);
        }

        private void OnDisable()
        {
            if (cable != null) { cable.enabled = false; }
            if (core != null) { core.enabled = false; }
            if (head != null) { head.enabled = false; }
        }
        private void OnDestroy()
        {
            Live.Remove(this);
            if (cable != null) { Destroy(cable.gameObject); }
            if (core != null) { Destroy(core.gameObject); }
            if (head != null) { Destroy(head.gameObject); }
        }
    }

    // THE FINALS - HEALING BEAM (passive). More copies stack HEAL-PER-SECOND only
    // (configurable). Never a shorter cooldown or a longer beam.
    public class TfHealBeam : Technique
    {
        internal const string CardName = "Healing Beam";

        internal float readyAt;

        protected override void Awake()
        {
            base.Awake();
            TfRegistry<TfHealBeam>.All.Add(this);
        }
        private void OnDestroy()
        {
            TfRegistry<TfHealBeam>.All.Remove(this);
        }

        internal static void RearmAll()
        {
            TfRegistry<TfHealBeam>.ForEach(h => h.readyAt = 0f);
        }

        // Copies never stack cooldown or duration. More copies give more
        // HEAL PER SECOND, up to the configured copy cap.
        internal static float HpsFor(int copies)
        {
            // Each extra copy adds per times the base heal per second. For example, with a base of
            // 10, per = 0.5 and 3 copies under the cap, the result is 10 × (1 + 0.5 × 2) = 20.
            float per = Mathf.Max(0f, TfConfig.HbPerCopy.Value);
            int cap = Mathf.Max(1, TfConfig.HbMaxCopies.Value);
            return Mathf.Max(0f, TfConfig.HbHps.Value) * (1f + per * (Mathf.Clamp(copies, 1, cap) - 1));
        }

        private void Update()
        {
            if (!IsLocal || !Alive || Time.time < readyAt) { return; }
            // This guard prevents a division by zero in the health ratio below.
            if (data.maxHealth <= 0f) { return; }
            if (data.health / data.maxHealth >= Mathf.Clamp01(TfConfig.HbThreshold.Value)) { return; }

            float dur = Mathf.Max(0.2f, TfConfig.HbDuration.Value);
            float hps = HpsFor(ElnoTix.Cards.Copies.Of<TfHealBeam>(player));
            // readyAt is set before the beam is sent, so the Update calls that follow in the same
            // low-health stretch don't start it again.
            readyAt = Time.time + Mathf.Max(0.5f, TfConfig.HbCooldown.Value);
            RPCA_TfHealBeam(player.playerID, dur, hps);
            if (Players.Networked)
            {
                UnboundLib.NetworkingManager.RPC_Others(typeof(TfHealBeam), nameof(RPCA_TfHealBeam),
                    new object[] { player.playerID, dur, hps });
            }
            TfLog.First("healbeam", string.Format("Healing Beam kicked in for the first time ({0:0} hp/s for {1:0.0}s).", hps, dur));
        }

        [UnboundRPC]
        public static void RPCA_TfHealBeam(int playerID, float seconds, float hps)
        {
            var p = Players.ById(playerID);
            // Dead players are skipped, so a heal that arrives late can't affect a corpse.
            if (p == null || p.data == null || p.data.dead) { return; }
            var beam = p.GetComponent<TfHealBeam>();
            if (beam != null)
            {
                // Remote copies also advance the cooldown, minus 0.1 to allow for network lag. Max
                // never pulls back a later local value.
                beam.readyAt = Mathf.Max(beam.readyAt, Time.time + Mathf.Max(0.5f, TfConfig.HbCooldown.Value) - 0.1f);
            }
            TfHealing.Begin(p, seconds, hps, beam: true);
            Sfx.Play("tf_heal", 0.8f);
        }
    }
}
