/*
 * Runs one networked projectile whose behavior for each kind comes from a table of Spec values
 * that is built on first use. Fire spawns the bolt locally and sends the same spawn arguments,
 * including the owner's player id and a bolt id, to the other clients. Every client moves its own
 * copy each frame in Update. Only the owner's copy tests enemies, deals damage, explodes and
 * decides when the bolt ends. The owner announces the end through CpRpcBoltEnd, which each client
 * resolves by finding the matching owner id and bolt id in the static All list; hits and craters
 * are also broadcast, as effect-only or terrain RPCs.
 */
using System;
using System.Collections.Generic;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Crossplay
{
    // The shared projectile for the crossplay fusions. The owner simulates; terrain bounces or a wall turn a saw
    // back home, saws erase bullets, and targets keep a per-bolt rehit timer so a sawblade can re-cut.
    public class CpBolt : MonoBehaviour
    {
        /// <summary>
        /// Kind codes sent over the network; each selects a Spec in Of and a label in KindName.
        /// </summary>
        internal const int Dismantle = 0;
        internal const int Tracer = 1;
        internal const int Saw = 2;
        internal const int ShotSaw = 3;
        internal const int Bomblet = 4;
        internal const int Sword = 5;

        private Player owner;
        private Player target;
        private Spec spec;
        /// <summary>
        /// ownerId and id together name this bolt on every client, and CpRpcBoltEnd matches on
        /// both.
        /// </summary>
        private int ownerId;
        private int id;
        private int kind;
        /// <summary>
        /// Starts at spec.Bounces and drops by one for each terrain bounce.
        /// </summary>
        private int bouncesLeft;
        /// <summary>
        /// Counts enemies reached by the owner's sweep, including ones where the damage call
        /// reports no landed hit.
        /// </summary>
        private int hits;
        /// <summary>
        /// True only on the client that controls the owner; only that copy runs hits, damage and
        /// explosions.
        /// </summary>
        private bool isOwner;
        private bool done;
        /// <summary>
        /// While set, Steer aims at the owner, and the bolt ends once it comes within one unit of
        /// them.
        /// </summary>
        private bool returning;
        private Vector2 pos;
        private Vector2 vel;
        private float damage;
        private float age;
        private float speed;
        private float trailTimer;
        private SpriteRenderer body;
        private SpriteRenderer glow;

        /// <summary>
        /// Shared by all bolts and filled on the first call to Of.
        /// </summary>
        private static readonly Dictionary<int, Spec> Specs = new Dictionary<int, Spec>();
        /// <summary>
        /// Every live bolt on this client, added in Init and removed in OnDestroy, so an end
        /// message can find its bolt by id.
        /// </summary>
        private static readonly List<CpBolt> All = new List<CpBolt>();

        /// <summary>
        /// Builds the table on first use and returns the Spec for a kind; an unknown kind falls
        /// back to the Tracer spec instead of throwing.
        /// </summary>
        private static Spec Of(int kind)
        {
            if (Specs.Count == 0)
            {
                // Dismantle cut: a tight crimson cross shard.
                Specs[Dismantle] = new Spec { Radius = 0.36f, PierceFoes = true, Sprite = "cp_cut", SpriteSize = 1.7f,
                    Tint = new Color(1f, 0.92f, 0.92f, 1f), Glow = CpColors.A(CpColors.Crimson, 0.6f), GlowSize = 1.2f, HitSound = "cp_shrine_cut" };
                // Escort tracer: a small golden lance.
                Specs[Tracer] = new Spec { Radius = 0.2f, Life = 0.75f, Turn = 140f, Sprite = null, SpriteSize = 0.9f,
                    Tint = new Color(1f, 0.85f, 0.4f, 1f), Glow = CpColors.A(CpColors.Orange, 0.65f), GlowSize = 0.7f };
                // Vibranium saw: big and persistent; eats lesser bullets; re-cuts a foe every 0.45s; returns.
                Specs[Saw] = new Spec { Radius = 0.62f, Life = 3.4f, Turn = 320f, Knock = 10f, Rehit = 0.45f, MaxHits = 2,
                    Bounces = 3, EatBullets = true, ReturnHome = true, Sprite = "cp_saw", SpriteSize = 1.45f, AlongVelocity = false,
                    Spin = -900f, Glow = CpColors.A(CpColors.Star, 0.55f), GlowSize = 1.9f, HitSound = "cp_saw_hit" };
                // Shot saw: a smaller, faster-spinning saw with one hit, two bounces and weak
                // homing before it heads home.
                Specs[ShotSaw] = new Spec { Radius = 0.42f, Life = 1.7f, Turn = 60f, Knock = 6f, MaxHits = 1, Bounces = 2,
                    EatBullets = true, ReturnHome = true, Sprite = "cp_saw", SpriteSize = 1f, AlongVelocity = false,
                    Spin = -1100f, Glow = CpColors.A(CpColors.Star, 0.45f), GlowSize = 1.3f, HitSound = "cp_saw_hit" };
                // Bomblet: pops after half a second; the blast makes a crater.
                Specs[Bomblet] = new Spec { Radius = 0.28f, Life = 0.55f, Gravity = 30f, Explode = 2.4f, Knock = 11f,
                    Sprite = "cp_bomblet", SpriteSize = 0.7f, AlongVelocity = false, Spin = 720f,
                    Glow = CpColors.A(CpColors.Orange, 0.6f), GlowSize = 0.9f, EndSound = "cp_bomblet" };
                // Traced sword: a gentle homing lance that sails through walls for its short life.
                Specs[Sword] = new Spec { Radius = 0.32f, Life = 0.75f, Turn = 90f, PassWalls = true, Knock = 4f,
                    Sprite = "cp_sword", SpriteSize = 1.5f, Glow = CpColors.A(CpColors.Glint, 0.55f), GlowSize = 1f, HitSound = "cp_traced" };
            }
            Spec s;
            return Specs.TryGetValue(kind, out s) ? s : Specs[Tracer];
        }

        // ---------------------------------------------------------------- spawning

        internal static void Fire(Player owner, int kind, Vector2 origin, Vector2 velocity, float damage,
            Player target = null, float life = 0f)
        {
            // A null owner spawns nothing and sends nothing.
            if (owner == null) { return; }
            // The id is drawn per owner, so paired with the owner's player id it names this bolt
            // on every client.
            int id = CpNet.NextId(owner);
            int targetId = target != null ? target.playerID : -1;
            // The local copy spawns first, then the other clients receive the same arguments; a
            // missing target goes as -1 because the RPC carries only ids.
            CpRpcBolt(owner.playerID, id, kind, origin.x, origin.y, velocity.x, velocity.y, damage, targetId, life);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(CpBolt), nameof(CpRpcBolt),
                    owner.playerID, id, kind, origin.x, origin.y, velocity.x, velocity.y, damage, targetId, life);
            }
        }

        /// <summary>
        /// Creates the bolt object on the receiving client; if the owner id no longer resolves,
        /// nothing is made, and a setup failure is logged instead of escaping the network callback.
        /// </summary>
        [UnboundRPC]
        public static void CpRpcBolt(int ownerID, int id, int kind, float ox, float oy, float vx, float vy, float damage, int targetID, float life)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null) { return; }
            try
            {
                GameObject go = new GameObject("GV_CpBolt");
                go.AddComponent<CpBolt>().Init(owner, id, kind, new Vector2(ox, oy), new Vector2(vx, vy), damage,
                    targetID >= 0 ? Players.ById(targetID) : null, life);
            }
            catch (Exception e) { CpLog.Warn("boltspawn", "Bolt spawn failed: " + e); }
        }

        /// <summary>
        /// Ends the bolt that matches the owner and bolt id, then plays the explosion effects at
        /// the given point when boom is set.
        /// </summary>
        [UnboundRPC]
        public static void CpRpcBoltEnd(int ownerID, int id, float x, float y, bool boom)
        {
            CpBolt found = null;
            foreach (CpBolt b in All)
            {
                if (b != null && b.ownerId == ownerID && b.id == id) { found = b; break; }
            }
            // The kind is read before Finish so the blast size comes from that bolt's Spec; if the
            // bolt is already gone here, the effects still play at the default size of 2.4.
            int kind = found != null ? found.kind : -1;
            Vector2 at = new Vector2(x, y);
            if (found != null) { found.Finish(at); }
            if (!boom) { return; }
            float size = kind >= 0 ? Of(kind).Explode : 2.4f;
            // Flash and ring scale with the blast size: a Bomblet's 2.4 gives a 5.28 flash and a
            // ring that grows to 4.8.
            Fx.Flash(at, size * 2.2f, CpColors.A(CpColors.Orange, 0.9f), 0.18f);
            Fx.Ring(at, 0.3f, size * 2f, CpColors.A(CpColors.Pale, 0.9f), 0.25f);
            Fx.Sparks(at, Vector2.up, 360f, 12, 5f, 13f, CpColors.Orange, 0.3f, 0.13f);
            for (int k = 0; k < 3; k++)
            {
                Fx.Drift(Visuals.GlowSprite, at + UnityEngine.Random.insideUnitCircle * 0.6f,
                    Vector2.up * 1.5f, 0.9f, CpColors.Smoke, 0.6f, 0f, 12);
            }
            CpFx.Throttled("cp_bomblet", 0.7f, UnityEngine.Random.Range(0.9f, 1.15f), 0.05f);
            Fx.Shake(Vector2.up * 0.8f);
        }

        /// <summary>
        /// Every client runs this with the same inputs, and isOwner decides whether this copy is
        /// the one that decides hits.
        /// </summary>
        private void Init(Player p, int boltId, int k, Vector2 at, Vector2 v, float dmg, Player t, float life)
        {
            owner = p;
            ownerId = p.playerID;
            id = boltId;
            kind = k;
            spec = Of(k);
            isOwner = Players.IsLocal(p.data);
            pos = at;
            vel = v;
            // Speed is kept at 1 or more and later sets the lowest speed used on the way home in
            // Steer.
            speed = Mathf.Max(1f, v.magnitude);
            damage = dmg;
            target = t;
            bouncesLeft = spec.Bounces;
            // A positive life replaces the Spec lifetime; zero or less keeps it.
            if (life > 0f) { lifeOverride = life; }

            // Kinds with no sprite name are drawn with the slightly transparent glow sprite, which
            // Draw stretches into a lance.
            Sprite sp = spec.Sprite != null ? Fx.Sprite(spec.Sprite, 0.5f, 0.5f) : null;
            glow = CpFx.Make("BoltGlow", Visuals.GlowSprite, spec.Glow, 15, null);
            body = CpFx.Make("Bolt", sp ?? Visuals.GlowSprite, sp != null ? spec.Tint : CpColors.A(spec.Tint, 0.95f), 17, null);
            // Draw places the visuals at the spawn point before the first Update.
            All.Add(this);
            Draw();
        }

        /// <summary>
        /// Example: Fire with life 0 leaves lifeOverride at -1, so a Saw lasts 3.4 s; life 2 makes
        /// it last 2 s.
        /// </summary>
        private float Life { get { return lifeOverride > 0f ? lifeOverride : spec.Life; } }
        private float lifeOverride = -1f;
        /// <summary>
        /// Maps a player id to the Time.time of this bolt's last hit on that player; Hits reads it
        /// to block or allow re-cuts.
        /// </summary>
        private readonly Dictionary<int, float> hitAt = new Dictionary<int, float>();

        /// <summary>
        /// Destroys every bolt on this client, looping over a copy because OnDestroy removes each
        /// bolt from All.
        /// </summary>
        internal static void ClearAll()
        {
            foreach (CpBolt b in All.ToArray())
            {
                if (b != null) { Destroy(b.gameObject); }
            }
            All.Clear();
        }

        private void Update()
        {
            float dt = TimeHandler.deltaTime;
            // A bolt whose owner is gone finishes where it is, with no end message.
            if (done || owner == null) { if (!done) { Finish(pos); } return; }
            // A step of zero or less skips both aging and movement.
            if (dt <= 0f) { return; }
            age += dt;

            // Non-owner copies live 0.6 s longer, so the owner's end message usually arrives
            // first; leaving the map area by more than 8 units also ends the bolt, with a blast
            // for exploding kinds.
            if (age >= Life + (isOwner ? 0f : 0.6f) || !MapBounds.Contains(pos, 8f))
            {
                End(pos, spec.Explode > 0f);
                return;
            }

            // Steering and gravity run before the terrain cast, so the cast uses this frame's
            // final velocity.
            Steer(dt);
            if (spec.Gravity > 0f) { vel += Vector2.down * spec.Gravity * dt; }

            Vector2 step = vel * dt;
            Vector2 from = pos;
            float stepLen = step.magnitude;

            // The cast reaches step length plus radius, so the bolt's edge, not its center, stops
            // at terrain.
            if (!spec.PassWalls && stepLen > 0.0001f)
            {
                Vector2 dir = step / stepLen;
                float reach = stepLen + spec.Radius;
                float travel;
                Vector2 normal;
                travel = Technique.CastTerrain(pos, dir, reach, out normal);
                if (travel < reach - 0.001f)
                {
                    // A bounce needs a usable surface normal; the bolt is pulled back to radius
                    // plus 0.02 short of contact and its velocity is mirrored. For example, a Saw
                    // starts with 3 bounces, and the third one sets returning.
                    if (bouncesLeft > 0 && normal.sqrMagnitude > 0.01f)
                    {
                        bouncesLeft--;
                        pos = pos + dir * Mathf.Max(0f, travel - spec.Radius - 0.02f);
                        vel = Vector2.Reflect(vel, normal);
                        Fx.Sparks(pos, normal, 90f, 6, 4f, 10f, CpColors.Steel, 0.2f, 0.1f);
                        CpFx.Throttled("cp_saw_hit", 0.35f, 1.4f, 0.1f);
                        if (bouncesLeft == 0 && spec.ReturnHome) { returning = true; }
                        Draw();
                        return;
                    }
                    // Out of bounces or without a normal, a returning kind reverses once; any
                    // later contact, or any other kind, ends the bolt at the contact point.
                    pos = pos + dir * Mathf.Max(0f, travel - spec.Radius);
                    if (spec.ReturnHome && !returning)
                    {
                        returning = true;
                        vel = -vel;
                        Draw();
                        return;
                    }
                    End(pos, spec.Explode > 0f);
                    return;
                }
            }

            // Bullet erasing runs on every client along the swept segment, with a 0.2 margin
            // beyond the radius.
            pos += step;
            if (spec.EatBullets)
            {
                Bullets.EraseInCapsule(from, pos, spec.Radius + 0.2f, owner, CpColors.A(CpColors.Star, 0.8f));
            }
            // Only the owner decides damage; other copies only move and draw.
            if (isOwner) { Hits(from, pos); }
            // Hits may already have ended the bolt, and its object is then being destroyed.
            if (done) { return; }
            // A returning bolt is caught within one unit of an active owner.
            if (returning && owner.gameObject.activeInHierarchy &&
                ((Vector2)owner.transform.position - pos).magnitude < 1f)
            {
                End(pos, false);
                return;
            }
            Draw();
        }

        private void Steer(float dt)
        {
            // Turns the velocity toward the target, or toward the owner when returning, by at most
            // Turn degrees per second. For example, a Saw (320) with dt 0.016 turns 5.12 degrees
            // at most.
            Vector2 want;
            float turn = spec.Turn;
            if (returning)
            {
                if (owner == null || !owner.gameObject.activeInHierarchy) { return; }
                want = (Vector2)owner.transform.position - pos;
                turn = 720f;
            }
            else
            {
                // With no live target, or with a turn rate of zero, the bolt flies straight.
                if (target == null || turn <= 0f || !CpNet.Alive(target)) { return; }
                want = (Vector2)target.transform.position - pos;
            }
            // Near-zero vectors have no defined angle, so steering is skipped.
            if (want.sqrMagnitude < 0.01f || vel.sqrMagnitude < 0.01f) { return; }
            float a = Mathf.Clamp(Vector2.SignedAngle(vel, want), -turn * dt, turn * dt) * Mathf.Deg2Rad;
            float cos = Mathf.Cos(a), sin = Mathf.Sin(a);
            // A 2D rotation by angle a, which keeps the speed unchanged.
            vel = new Vector2(vel.x * cos - vel.y * sin, vel.x * sin + vel.y * cos);
            // On the way home the bolt moves at its launch speed or 24, whichever is larger.
            if (returning) { vel = vel.normalized * Mathf.Max(speed, 24f); }
        }

        private void Hits(Vector2 a, Vector2 b)
        {
            // Tests each enemy against this frame's swept segment, on the owner only; a returning
            // kind that has used up MaxHits stops hitting.
            if (spec.ReturnHome && hits >= spec.MaxHits) { return; }
            foreach (Player m in CpNet.Enemies(owner))
            {
                float range = spec.Radius + Players.Radius(m);
                // A foe is in range when its center lies within bolt radius plus player radius of
                // the segment.
                if (Bullets.DistanceToSegment(m.transform.position, a, b) > range) { continue; }
                float lastHit;
                // A foe hit before is skipped if the kind cannot re-hit (Rehit below zero) or if
                // the delay has not passed; a Saw can cut the same foe again after 0.45 s.
                if (hitAt.TryGetValue(m.playerID, out lastHit) &&
                    (spec.Rehit < 0f || Time.time - lastHit < spec.Rehit))
                {
                    continue;
                }
                hitAt[m.playerID] = Time.time;
                // An exploding kind detonates at the segment end on first contact instead of
                // dealing direct damage.
                if (spec.Explode > 0f) { End(b, true); return; }

                Vector2 dir = vel.sqrMagnitude > 0.01f ? vel.normalized : Vector2.up;
                float dmg = damage;
                // Example: a cleave of 0.1 against 100 max health adds 10; against 20 max health
                // the 2 is raised to the minimum of 4.
                if (kind == Dismantle)
                {
                    // Cleave: the cut also takes a share of the foe's max health.
                    dmg += Mathf.Max(4f, Mathf.Clamp01(CpCfg.SpCutCleave.Value) * Mathf.Max(1f, m.data.maxHealth));
                }
                // Knockback and hit effects follow only when the damage call reports that it
                // landed.
                bool landed = CpNet.Damage(owner, m, dir, dmg);
                if (landed && spec.Knock > 0f)
                {
                    // The push follows the flight direction tilted upward by 0.4, then normalized.
                    CpNet.Knock(m, (dir + Vector2.up * 0.4f).normalized * spec.Knock, 0.3f);
                }
                if (landed)
                {
                    CpRpcBoltHit(m.playerID, b.x, b.y, kind);
                    if (Players.Networked)
                    {
                        NetworkingManager.RPC_Others(typeof(CpBolt), nameof(CpRpcBoltHit), m.playerID, b.x, b.y, kind);
                    }
                    CpLog.First("bolthit:" + kind, (KindName(kind) + " hit player " + m.playerID + " for " + dmg.ToString("0") + "."));
                }
                // The counter rises even when the damage did not land.
                hits++;
                // Returning kinds head home after MaxHits. Kinds that neither pierce nor return
                // end at their first foe. Dismantle pierces and, with Rehit -1, meets each foe
                // once.
                if (spec.ReturnHome && hits >= spec.MaxHits) { returning = true; }
                if (!spec.PierceFoes && !spec.ReturnHome) { End(b, false); return; }
            }
        }

        [UnboundRPC]
        public static void CpRpcBoltHit(int targetID, float x, float y, int kind)
        {
            // Hit effects on every client come from the kind's Spec; Dismantle adds a crossed pair
            // of beams.
            Vector2 at = new Vector2(x, y);
            Spec spec = Of(kind);
            Fx.Flash(at, 1.4f, CpColors.A(spec.Glow, 0.9f), 0.12f);
            Fx.Sparks(at, Vector2.up, 360f, 8, 4f, 11f, spec.Glow, 0.25f, 0.11f);
            if (kind == Dismantle)
            {
                Fx.Beam(at + new Vector2(-0.9f, 0.9f), at + new Vector2(0.9f, -0.9f), 0.12f, CpColors.A(CpColors.Bone, 0.95f), 0.18f);
                Fx.Beam(at + new Vector2(-0.9f, -0.9f), at + new Vector2(0.9f, 0.9f), 0.12f, CpColors.A(CpColors.Crimson, 0.95f), 0.2f);
            }
            if (!string.IsNullOrEmpty(spec.HitSound))
            {
                CpFx.Throttled(spec.HitSound, 0.7f, UnityEngine.Random.Range(0.92f, 1.1f), 0.08f);
            }
        }

        private void End(Vector2 at, bool boom)
        {
            // A bolt ends only once. A non-owner copy just removes itself; the owner applies the
            // blast and bomblet crater, then broadcasts the end so every copy is removed and the
            // explosion effects play everywhere.
            if (done) { return; }
            if (!isOwner) { Finish(at); return; }
            if (boom)
            {
                float size = spec.Explode;
                int caught = CpNet.Blast(owner, at, size, damage, spec.Knock);
                CpLog.First("boltboom:" + kind, (KindName(kind) + " exploded for the first time (" + caught + " foe(s) caught)."));
                // No crater is made when the configured radius is 0.05 or less.
                if (kind == Bomblet && CpCfg.DwCrater.Value > 0.05f)
                {
                    CpRpcCrater(at.x, at.y, CpCfg.DwCrater.Value);
                    if (Players.Networked)
                    {
                        NetworkingManager.RPC_Others(typeof(CpBolt), nameof(CpRpcCrater), at.x, at.y, CpCfg.DwCrater.Value);
                    }
                }
            }
            // The owner's own copy ends through the same handler the other clients run.
            CpRpcBoltEnd(ownerId, id, at.x, at.y, boom);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(CpBolt), nameof(CpRpcBoltEnd), ownerId, id, at.x, at.y, boom);
            }
        }

        [UnboundRPC]
        public static void CpRpcCrater(float x, float y, float r)
        {
            // The radius is clamped to 0..2 before cutting terrain, and any failure is logged
            // instead of thrown.
            try { TheFinals.TfTerrain.Circle(new Vector2(x, y), Mathf.Clamp(r, 0f, 2f), "Devil Warhead"); }
            catch (Exception e) { CpLog.Warn("crater", "Bomblet crater: " + e.Message); }
        }

        private void Finish(Vector2 at)
        {
            // The done flag stops repeat ends from Update and End; the end sound is skipped for
            // exploding kinds, whose blast plays its own sound.
            if (done) { return; }
            done = true;
            pos = at;
            if (!string.IsNullOrEmpty(spec.EndSound) && spec.Explode <= 0f)
            {
                CpFx.Throttled(spec.EndSound, 0.6f, 1f, 0.08f);
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// Sprites aligned with velocity point along the flight path; otherwise they rotate by Spin
        /// degrees per second of age.
        /// </summary>
        private void Draw()
        {
            if (body == null) { return; }
            body.transform.position = new Vector3(pos.x, pos.y, 0f);
            float size = spec.SpriteSize;
            if (spec.AlongVelocity && vel.sqrMagnitude > 0.01f)
            {
                body.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg);
            }
            else if (spec.Spin != 0f)
            {
                body.transform.rotation = Quaternion.Euler(0f, 0f, age * spec.Spin);
            }
            // With no sprite, the glow is stretched to 1.6 by 0.5 times the size, so the Tracer's
            // 0.9 becomes 1.44 by 0.45.
            body.transform.localScale = spec.Sprite == null ? new Vector3(size * 1.6f, size * 0.5f, 1f) : new Vector3(size, size, 1f);
            if (glow != null)
            {
                glow.transform.position = body.transform.position;
                // The glow pulses between 0.78 and 1.02 times its size; adding id shifts the phase
                // so bolts fired together do not pulse in step.
                float g = spec.GlowSize * (0.9f + 0.12f * Mathf.Sin(Time.time * 26f + id));
                glow.transform.localScale = new Vector3(g, g, 1f);
            }
            // A trail spark appears at most every 0.03 s, one radius behind the bolt, and not when
            // the bolt moves slower than one unit per second.
            trailTimer -= Time.deltaTime;
            if (trailTimer > 0f || vel.sqrMagnitude < 1f) { return; }
            trailTimer = 0.03f;
            Fx.Spark(pos - vel.normalized * spec.Radius, -vel * 0.12f, spec.Radius * 0.5f, spec.Glow, 0.22f, 15);
        }

        private void OnDestroy()
        {
            // Also destroys the body and glow objects that Init made.
            All.Remove(this);
            if (body != null) { Destroy(body.gameObject); }
            if (glow != null) { Destroy(glow.gameObject); }
        }

        internal static string KindName(int k)
        {
            // Any code outside the listed cases, including Sword, is named the traced sword.
            switch (k)
            {
                case Bomblet: return "Warhead bomblet";
                case ShotSaw: return "Shot saw";
                case Saw: return "Vibranium saw";
                case Tracer: return "Escort tracer";
                case Dismantle: return "Dismantle cut";
                default: return "Traced sword";
            }
        }

        /// <summary>
        /// Per-kind settings; fields not set in Of keep these defaults: no homing, no re-hit, one
        /// hit, no bounces and a sprite aligned with velocity.
        /// </summary>
        private sealed class Spec
        {
            public float Radius = 0.3f;
            public float Life = 1f;
            public float Turn;
            public float Gravity;
            public float Knock;
            public float Explode;
            /// <summary>
            /// Seconds before the same foe can be hit again; below zero means never.
            /// </summary>
            public float Rehit = -1f;
            public float SpriteSize = 1f;
            public float Spin;
            public int Bounces;
            public int MaxHits = 1;
            public bool PierceFoes;
            public bool PassWalls;
            public bool EatBullets;
            public bool ReturnHome;
            public bool AlongVelocity = true;
            public string Sprite;
            public string HitSound;
            public string EndSound;
            public Color Tint = Color.white;
            public Color Glow;
            public float GlowSize = 1f;
        }
    }
}
