/*
 * Simulates short-lived projectiles of four kinds: a piercing wave, a plain shot, a homing blade
 * and a falling rock. Fire builds the bolt on this client and sends the same spawn call to the
 * others, so each machine moves its own copy from identical parameters. Every copy steps by its
 * velocity each frame, ends on terrain or when its life runs out, and redraws its sprites. Hits
 * are found only on the copy whose owner is local, then applied through ElRpcBoltHit, which finds
 * the matching copy by owner and id. A static list of live bolts serves that lookup and ClearAll.
 */
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.EldenRing
{
    // The fired projectiles. Every client simulates each bolt from the same spawn RPC;
    // only the owner checks for hits and reports them with a hit RPC. All names are GV_* prefixed.
    public class ElBolt : MonoBehaviour
    {
        /// <summary>
        /// Kind codes used by Spawn, Build, Trail, Draw and Burst; any value other than Moon, Glint
        /// or Rock falls to the default branch and behaves as a mimic shot.
        /// </summary>
        internal const int Moon = 0, Mimic = 1, Glint = 2, Rock = 3;

        /// <summary>
        /// Registry of live bolts for all owners; Find searches it by owner and id, and both End
        /// and OnDestroy remove entries.
        /// </summary>
        private static readonly List<ElBolt> All = new List<ElBolt>();
        /// <summary>
        /// Player IDs this bolt has already struck, so a piercing bolt damages each enemy at most
        /// once; filled by CheckPlayers and again by the hit RPC.
        /// </summary>
        private readonly HashSet<int> hitIds = new HashSet<int>();

        private Player owner;
        private Player homingTarget;
        private int ownerId, id, kind;
        private bool isOwner, pierce, done;
        private Vector2 pos, vel, hoverOffset;
        /// <summary>
        /// life is in seconds and age only counts once delay has run out; turn caps steering in
        /// degrees per second; trailTimer spaces out trail sparks.
        /// </summary>
        private float damage, radius, life, age, delay, gravity, turn, knock, procShare, trailTimer;
        /// <summary>
        /// Countdown until Home picks a target again.
        /// </summary>
        private float retarget;
        private SpriteRenderer body, glow, ring;

        // ----- spawning ---------------------------------------------------------------

        internal static void Fire(Player owner, int kind, Vector2 origin, Vector2 velocity, float damage, float size, float procShare, float delay = 0f)
        {
            if (owner == null) return;
            // Together with playerID this id names the bolt on every client, which is how a later
            // hit RPC finds the right copy.
            int boltId = ElNet.NextId(owner);
            // The handler is called directly for this client, then sent to the others, so every
            // client takes the same spawn path.
            ElRpcBolt(owner.playerID, boltId, kind, origin.x, origin.y, velocity.x, velocity.y, damage, size, procShare, delay);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(ElBolt), nameof(ElRpcBolt),
                    owner.playerID, boltId, kind, origin.x, origin.y, velocity.x, velocity.y, damage, size, procShare, delay);
        }

        [UnboundRPC]
        public static void ElRpcBolt(int ownerID, int id, int kind, float ox, float oy, float vx, float vy, float damage, float size, float procShare, float delay)
        {
            // If the owner is unknown here, no copy is built; hit RPCs for that bolt later find
            // nothing and use the fallbacks in ElRpcBoltHit.
            Player p = Players.ById(ownerID);
            if (p == null) return;
            // A failed spawn is logged, not thrown, so one bad bolt cannot break the RPC dispatch.
            try { Spawn(p, id, kind, new Vector2(ox, oy), new Vector2(vx, vy), damage, size, procShare, delay); }
            catch (System.Exception e) { ElLog.Warn("boltspawn", "Bolt spawn failed: " + e); }
        }

        /// <summary>
        /// Builds the bolt on this client only, with no RPC; the caller provides the id.
        /// </summary>
        internal static void SpawnLocal(Player owner, int id, int kind, Vector2 at, Vector2 v, float damage, float size, float procShare, float delay)
        {
            if (owner == null) return;
            try { Spawn(owner, id, kind, at, v, damage, size, procShare, delay); }
            catch (System.Exception e) { ElLog.Warn("boltspawn", "Bolt spawn failed: " + e); }
        }

        private static void Spawn(Player owner, int id, int kind, Vector2 at, Vector2 v, float damage, float size, float procShare, float delay)
        {
            ElBolt b = new GameObject("GV_ElBolt").AddComponent<ElBolt>();
            b.owner = owner;
            b.ownerId = owner.playerID;
            b.id = id;
            b.kind = kind;
            // Decides whether this copy tests for hits; remote copies only fly and draw.
            b.isOwner = Players.IsLocal(owner.data);
            b.pos = at;
            b.vel = v;
            b.damage = damage;
            b.procShare = procShare;
            // Negative delays are treated as zero.
            b.delay = Mathf.Max(0f, delay);
            // Offset from the owner at spawn, which a waiting glintblade keeps so it hovers with
            // the owner.
            b.hoverOffset = at - (Vector2)owner.transform.position;

            // Speed has a floor of 1 so the moon's life cannot blow up; with MoonRange 12 and
            // speed 24 the life is 0.5 s, so the wave covers about the configured range.
            float speed = Mathf.Max(1f, v.magnitude);
            switch (kind)
            {
                case Moon:
                    b.radius = Mathf.Max(0.2f, size);
                    b.pierce = true;
                    b.life = Mathf.Max(0.1f, ElConfig.MoonRange.Value) / speed;
                    b.knock = 8f;
                    break;
                case Glint:
                    b.radius = 0.32f;
                    b.life = Mathf.Max(0.2f, ElConfig.GlintLife.Value);
                    b.turn = Mathf.Max(0f, ElConfig.GlintTurn.Value);
                    break;
                case Rock:
                    b.radius = 0.48f * Mathf.Max(0.3f, size);
                    b.life = 2.6f;
                    b.gravity = Mathf.Max(0f, ElConfig.RockGravity.Value);
                    b.knock = Mathf.Max(0f, ElConfig.RockLaunch.Value);
                    break;
                default: // mimic
                    b.radius = 0.3f;
                    b.life = 1.1f;
                    break;
            }

            // Sprites are built before Draw places them, so the first frame already shows the bolt
            // at its spawn point.
            b.Build(size);
            All.Add(b);
            b.Draw();

            if (kind == Moon)
            {
                // Spawn runs on every client, so this sound and flash play everywhere.
                Sfx.Play("el_moon", 0.75f, Random.Range(0.95f, 1.08f));
                Fx.Flash(at, b.radius * 3f, ElColors.A(ElColors.Moon, 0.85f), 0.15f);
            }
            else if (kind == Mimic)
            {
                Sfx.Play("el_mimic", 0.45f, Random.Range(0.95f, 1.1f));
                Fx.Flash(at, 1.4f, ElColors.A(ElColors.Silver, 0.8f), 0.12f);
            }
        }

        private void Build(float size)
        {
            switch (kind)
            {
                case Moon:
                    glow = Fx.MakeSprite("GV_ElMoonGlow", Visuals.GlowSprite, ElColors.A(ElColors.Moon, 0.55f), 15);
                    body = Fx.MakeSprite("GV_ElMoonWave", ElFx.Sprite("el_moonwave", Visuals.GlowSprite, 0.5f, 0.5f), Color.white, 17);
                    break;
                case Glint:
                    glow = Fx.MakeSprite("GV_ElGlintGlow", Visuals.GlowSprite, ElColors.A(ElColors.Glint, 0.6f), 15);
                    body = Fx.MakeSprite("GV_ElGlint", ElFx.Sprite("el_glintblade", Visuals.StarSprite, 0.7f, 0.5f), Color.white, 17);
                    break;
                case Rock:
                    ring = Fx.MakeSprite("GV_ElRockRing", Fx.RingSprite, ElColors.A(ElColors.Gravity, 0.75f), 15);
                    glow = Fx.MakeSprite("GV_ElRockGlow", Visuals.GlowSprite, ElColors.A(ElColors.Gravity, 0.45f), 14);
                    body = Fx.MakeSprite("GV_ElRock", ElFx.Sprite("el_rock", Visuals.DotSprite, 0.5f, 0.5f), Color.white, 17);
                    break;
                default:
                    glow = Fx.MakeSprite("GV_ElMimicGlow", Visuals.GlowSprite, ElColors.A(ElColors.Silver, 0.7f), 15);
                    body = Fx.MakeSprite("GV_ElMimic", ElFx.Sprite("el_mimicbolt", Visuals.DotSprite, 0.5f, 0.5f), Color.white, 17);
                    break;
            }
        }

        internal static void ClearAll()
        {
            // Iterates a copy, then clears the list at once; Destroy is deferred to the end of the
            // frame, so the later OnDestroy removals find nothing left to remove.
            foreach (ElBolt b in All.ToArray())
                if (b != null) Destroy(b.gameObject);
            All.Clear();
        }

        /// <summary>
        /// Linear search; returns null when the bolt has already ended here or was never built on
        /// this client.
        /// </summary>
        private static ElBolt Find(int ownerId, int id)
        {
            foreach (ElBolt b in All)
                if (b != null && b.ownerId == ownerId && b.id == id) return b;
            return null;
        }

        // ----- simulation -------------------------------------------------------------

        private void Update()
        {
            // Set by End; guards the frames before the deferred Destroy takes effect.
            if (done) return;
            float dt = TimeHandler.deltaTime;
            // A zero or negative delta freezes bolts, including the delay countdown.
            if (dt <= 0f) return;
            // A lost owner ends the bolt silently, with no burst.
            if (owner == null) { End(); return; }

            // While waiting, the bolt neither ages, moves nor hits; glintblades follow the owner,
            // and the other kinds stay where they spawned.
            if (delay > 0f)
            {
                delay -= dt;
                if (kind == Glint) HoverNearOwner();
                Draw();
                return;
            }

            age += dt;
            // Running out of life bursts at the current position, off-player.
            if (age >= life) { Burst(pos, false); End(); return; }

            // Steering and gravity change the velocity before it is turned into this frame's step.
            if (turn > 0f) Home(dt);
            if (gravity > 0f) vel += Vector2.down * gravity * dt;

            Vector2 step = vel * dt;
            float stepLen = step.magnitude;
            Vector2 to = pos + step;

            // Walls and floor end any bolt.
            Vector2 hit, normal;
            // The cast reaches 0.4 of the radius past the step, so the bolt stops a little before
            // its edge would sink into the wall.
            if (stepLen > 0.0001f && Technique.CastTerrainHit(pos, step / stepLen, stepLen + radius * 0.4f, out hit, out normal))
            {
                // Enemies are only checked up to the wall point, so nothing behind the wall is
                // hit.
                if (isOwner) CheckPlayers(pos, hit);
                // CheckPlayers can end the bolt through the local hit RPC, so nothing more is done
                // to it then.
                if (done) return;
                pos = hit;
                Burst(hit, false);
                End();
                return;
            }

            // Sweeps the whole segment, so fast bolts cannot skip over a player between frames.
            if (isOwner) CheckPlayers(pos, to);
            if (done) return;
            pos = to;
            Trail(dt);
            Draw();
        }

        private void HoverNearOwner()
        {
            pos = (Vector2)owner.transform.position + hoverOffset;
        }

        private void Home(float dt)
        {
            // Bolts slower than 1 unit per second do not steer.
            if (vel.magnitude < 1f) return;
            retarget -= dt;
            // The target is picked again every 0.1 s, or at once when it is missing or dead.
            if (retarget <= 0f || homingTarget == null || homingTarget.data == null || homingTarget.data.dead)
            {
                retarget = 0.1f;
                homingTarget = ElNet.Nearest(owner, pos, 30f, default(Vector2), 180f);
            }
            if (homingTarget == null) return;

            Vector2 to = (Vector2)homingTarget.transform.position - pos;
            // Within 0.1 units of the target there is no steering, so the angle never comes from a
            // near-zero vector.
            if (to.sqrMagnitude < 0.01f) return;
            float maxTurn = turn * dt;
            // The signed angle is clamped to turn×dt degrees; with turn 360 and dt 0.02 the cap is
            // 7.2°, so a target 90° off takes about 13 frames to line up. The rotation below keeps
            // the speed unchanged.
            float angle = Mathf.Clamp(Vector2.SignedAngle(vel, to), -maxTurn, maxTurn) * Mathf.Deg2Rad;
            float cos = Mathf.Cos(angle);
            float sin = Mathf.Sin(angle);
            vel = new Vector2(vel.x * cos - vel.y * sin, vel.x * sin + vel.y * cos);
        }

        /// <summary>
        /// Tests the swept segment from a to b against every enemy of the owner.
        /// </summary>
        private void CheckPlayers(Vector2 a, Vector2 b)
        {
            foreach (Player e in ElNet.Enemies(owner))
            {
                if (hitIds.Contains(e.playerID)) continue;
                // A hit means the enemy's centre lies within bolt radius plus player radius of the
                // segment.
                float reach = radius + Players.Radius(e);
                if (Bullets.DistanceToSegment((Vector2)e.transform.position, a, b) > reach) continue;

                hitIds.Add(e.playerID);
                Vector2 at = (Vector2)e.transform.position;
                // A nearly stationary bolt pushes to the right.
                Vector2 dir = vel.sqrMagnitude > 0.01f ? vel.normalized : Vector2.right;
                bool blocked = ElNet.Blocking(e);
                // A block always stops the bolt, even a piercing one; a non-piercing bolt stops at
                // its first hit.
                bool end = blocked || !pierce;

                // Damage and knockback are applied here on the owner's client; blocked hits get
                // neither.
                if (!blocked)
                {
                    HealthHandler h = e.data.healthHandler;
                    if (damage > 0f && h != null) h.CallTakeDamage(dir * damage, at, null, owner, true);
                    // Knockback is tilted up by half a unit: a rightward dir (1,0) becomes about
                    // (0.89,0.45) times knock.
                    if (knock > 0f) ElNet.Knock(e, (dir + Vector2.up * 0.5f).normalized * knock, 0.3f);
                }

                // Handled locally and broadcast, so every copy bursts, records the target and ends
                // alike.
                ElRpcBoltHit(ownerId, id, e.playerID, at.x, at.y, damage, blocked, end);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(ElBolt), nameof(ElRpcBoltHit),
                        ownerId, id, e.playerID, at.x, at.y, damage, blocked, end);

                ElLog.First("bolthit" + kind, KindName(kind) + " hit an enemy for the first time (" + damage.ToString("0") + " damage" + (blocked ? ", blocked" : "") + ").");
                // After a hit that ends the bolt, no further enemies are checked.
                if (end) return;
            }
        }

        /// <summary>
        /// Label used in the hit log line.
        /// </summary>
        internal static string KindName(int k)
        {
            switch (k)
            {
                case Rock: return "Rock Sling rock";
                case Glint: return "Glintblade";
                case Moon: return "Moonlight wave";
                default: return "Mimic Tear shot";
            }
        }

        [UnboundRPC]
        public static void ElRpcBoltHit(int ownerID, int id, int targetID, float x, float y, float damage, bool blocked, bool end)
        {
            // b is null where the bolt already ended or never spawned; k then defaults to Mimic,
            // so no rock shake.
            ElBolt b = Find(ownerID, id);
            Player op = Players.ById(ownerID);
            Player tp = Players.ById(targetID);
            int k = b != null ? b.kind : Mimic;
            Vector2 at = new Vector2(x, y);

            try
            {
                if (b != null)
                {
                    // Keeps each copy's hit record in step with the owner's.
                    b.hitIds.Add(targetID);
                    if (blocked) Fx.Ring(at, 0.3f, 1.8f, ElColors.A(ElColors.Grace, 0.9f), 0.25f);
                    // onPlayer true picks the larger hit flash for most kinds.
                    b.Burst(at, true);
                    if (end) b.End();
                }

                // On-hit effects use the bolt's share, or half when the bolt is unknown here.
                if (!blocked && op != null && tp != null && (b == null || b.procShare > 0f))
                    ElOnHit.Apply(op, tp, damage, b != null ? b.procShare : 0.5f, Players.IsLocal(op.data));
            }
            catch (System.Exception e) { ElLog.Warn("bolthitrpc", "Bolt hit failed: " + e.Message); }

            // Outside the try, so the rock shake plays even if the effects above failed.
            if (k == Rock) Fx.Shake(Vector2.down * 0.6f);
        }

        // ----- effects ----------------------------------------------------------------

        private void Trail(float dt)
        {
            // Sparks come every 0.025 s for the moon wave and every 0.04 s for the others, about
            // 40 against 25 per second.
            trailTimer -= dt;
            if (trailTimer > 0f) return;
            trailTimer = kind == Moon ? 0.025f : 0.04f;

            Vector2 back = vel.sqrMagnitude > 0.01f ? -vel.normalized : Vector2.zero;
            switch (kind)
            {
                case Moon:
                    // Perpendicular to travel, so moon sparks spread across the wave's full width.
                    Vector2 side = new Vector2(-back.y, back.x);
                    Fx.Spark(pos + side * Random.Range(-radius, radius), back * 6f, 0.12f, ElColors.A(ElColors.GlintCore, 0.9f), 0.3f, 17);
                    break;
                case Glint:
                    Fx.Spark(pos, back * 4f + Random.insideUnitCircle, 0.1f, ElColors.A(ElColors.Glint, 0.9f), 0.25f, 17);
                    break;
                case Rock:
                    Fx.Spark(pos + Random.insideUnitCircle * radius, Random.insideUnitCircle * 2f, 0.12f, ElColors.A(ElColors.Gravity, 0.8f), 0.35f, 17);
                    break;
                default:
                    Fx.Spark(pos, back * 3f, 0.12f, ElColors.A(ElColors.Gold, 0.7f), 0.2f, 17);
                    break;
            }
        }

        private void Draw()
        {
            // Sprites face the direction of travel; a near-stationary bolt keeps 0°.
            float rot = vel.sqrMagnitude > 0.01f ? Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg : 0f;
            // The moon wave fades over its last 0.15 s: at 0.075 s left, fade is 0.5.
            float fade = kind == Moon ? Mathf.Clamp01((life - age) / 0.15f) : 1f;
            // A waiting glintblade pulses between 0.5 and 1.0 of its size.
            float pulse = kind == Glint && delay > 0f ? 0.75f + 0.25f * Mathf.Sin(Time.time * 20f) : 1f;
            Vector3 at = new Vector3(pos.x, pos.y, 0f);

            if (body != null)
            {
                body.transform.position = at;
                float size;
                switch (kind)
                {
                    case Moon:
                        size = radius * 2.6f;
                        body.transform.rotation = Quaternion.Euler(0f, 0f, rot);
                        break;
                    case Glint:
                        size = 1.1f * pulse;
                        // A waiting blade points straight up, then turns along its velocity.
                        body.transform.rotation = Quaternion.Euler(0f, 0f, delay > 0f ? 90f : rot);
                        break;
                    case Rock:
                        size = radius * 2.4f;
                        // The rock spins at 400° per second regardless of its direction.
                        body.transform.rotation = Quaternion.Euler(0f, 0f, -age * 400f);
                        break;
                    default:
                        size = 0.55f;
                        body.transform.rotation = Quaternion.Euler(0f, 0f, rot);
                        break;
                }
                body.transform.localScale = new Vector3(size, size, 1f);
                body.color = new Color(1f, 1f, 1f, fade);
            }

            if (glow != null)
            {
                glow.transform.position = at;
                // Moon and rock glows scale with radius; the others use a fixed size times the
                // pulse.
                float size = kind == Moon ? radius * 3.4f : kind == Rock ? radius * 4f : 1.3f * pulse;
                glow.transform.localScale = new Vector3(size, size, 1f);
                Color c = glow.color;
                glow.color = new Color(c.r, c.g, c.b, (kind == Moon ? 0.55f : 0.6f) * fade);
            }

            if (ring != null)
            {
                ring.transform.position = at;
                // The ring breathes between 2.6 and 3.4 radii and is squashed to 55% height.
                float size = radius * (3f + 0.4f * Mathf.Sin(age * 18f));
                ring.transform.localScale = new Vector3(size, size * 0.55f, 1f);
                ring.transform.rotation = Quaternion.Euler(0f, 0f, age * 300f);
            }
        }

        /// <summary>
        /// onPlayer is true from the hit RPC and false for terrain or expiry; it enlarges the moon,
        /// glint and mimic bursts.
        /// </summary>
        private void Burst(Vector2 at, bool onPlayer)
        {
            switch (kind)
            {
                case Moon:
                    Fx.Flash(at, onPlayer ? 2.6f : 1.6f, ElColors.A(ElColors.Moon, 0.9f), 0.18f);
                    Fx.Sparks(at, vel, 90f, 8, 5f, 12f, ElColors.GlintCore, 0.3f, 0.12f);
                    if (onPlayer) Sfx.Play("el_moon", 0.5f, Random.Range(1.15f, 1.3f));
                    break;
                case Glint:
                    Fx.Star(at, onPlayer ? 1.6f : 1f, ElColors.GlintCore, 0.22f);
                    Fx.Sparks(at, -vel, 140f, 6, 4f, 10f, ElColors.Glint, 0.25f, 0.1f);
                    Sfx.Play("el_glint", 0.35f, Random.Range(1.2f, 1.45f));
                    break;
                case Rock:
                    Fx.Flash(at, 1.8f, ElColors.A(ElColors.Gravity, 0.85f), 0.18f);
                    Fx.Ring(at, 0.3f, 2.4f, ElColors.A(ElColors.Gravity, 0.8f), 0.3f);
                    Fx.Sparks(at, Vector2.up, 300f, 10, 4f, 11f, new Color(0.62f, 0.55f, 0.5f, 1f), 0.4f, 0.16f);
                    Sfx.Play("el_rock", 0.45f, Random.Range(0.8f, 0.95f));
                    break;
                default:
                    Fx.Flash(at, onPlayer ? 1.8f : 1.1f, ElColors.A(ElColors.Silver, 0.85f), 0.15f);
                    Fx.Sparks(at, -vel, 120f, 5, 3f, 8f, ElColors.Gold, 0.22f, 0.1f);
                    break;
            }
        }

        private void End()
        {
            // Makes End safe to call twice, as the hit RPC and Update both can.
            if (done) return;
            done = true;
            All.Remove(this);
            Destroy(gameObject);
        }

        /// <summary>
        /// Runs on any destroy, including ClearAll, so the list entry and the sprites that Build
        /// made never outlive the bolt.
        /// </summary>
        private void OnDestroy()
        {
            All.Remove(this);
            if (body != null) Destroy(body.gameObject);
            if (glow != null) Destroy(glow.gameObject);
            if (ring != null) Destroy(ring.gameObject);
        }
    }
}
