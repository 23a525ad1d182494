using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Frames
{
    // Owner-authoritative projectiles, looked up by an int id.
    //
    // The owner's copy is the one that detects player hits. Every other peer holds a puppet
    // found by id. When the owner's copy hits, it ends the projectile everywhere at the hit point.
    // Ending an object removes its id from Live, so a stale end message finds nothing to end.
    public class FrProj : MonoBehaviour
    {
        /// <summary>
        /// Incremented on every machine independently; the owner bits in the low 6 keep ids from
        /// different owners apart.
        /// </summary>
        private static int counter;

        public static readonly Dictionary<int, FrProj> Live = new Dictionary<int, FrProj>();

        internal int Id;
        internal Player Owner;
        internal Vector2 Pos;
        internal Vector2 Vel;

        internal float Life = 2f;
        internal float Age;
        internal float Gravity;
        internal float Radius = 0.35f;
        internal float Size = 1f;

        internal float Turn;
        internal Player Homing;
        internal float Spin;
        internal bool Align = true;
        internal bool Pierce;
        internal bool StopOnWall = true;
        internal bool IgnoreWalls;
        internal Color Trail = Color.clear;

        // Called on the owner's copy only.
        internal System.Action<FrProj, Player> OnPlayer;
        // Called on every copy.
        internal System.Action<FrProj, Vector2, Vector2> OnWall;
        internal System.Action<FrProj> OnExpire;

        // For the caller's own bookkeeping.
        internal object Tag;

        private readonly HashSet<int> hit = new HashSet<int>();
        private SpriteRenderer sr;
        private SpriteRenderer glow;
        private float trailTimer;
        private bool ended;

        internal bool OwnerCopy
        {
            get { return Owner != null && Players.IsLocal(Owner.data); }
        }

        // The low 6 bits carry the owner, the bits above a counter that wraps after 2^20 ids.
        internal static int NewId(Player owner)
        {
            // Example: counter 5, playerID 2 gives (5 << 6) + 2 = 322. Player ids above 63 share
            // low bits with smaller ones.
            return ((++counter & 0xFFFFF) << 6) + ((owner != null ? owner.playerID : 0) & 63);
        }

        internal static FrProj Spawn(int id, Player owner, Vector2 pos, Vector2 vel, Sprite sprite,
            float size, Color tint, Color glowColor)
        {
            FrProj stale;
            // A live object under the same id is replaced silently, so a wrapped or repeated id
            // never leaves two objects mapped to one key.
            if (Live.TryGetValue(id, out stale) && stale != null) stale.End(false);

            GameObject go = new GameObject("GV_FrProj");
            FrProj bullet = go.AddComponent<FrProj>();
            bullet.Id = id;
            bullet.Owner = owner;
            bullet.Pos = pos;
            bullet.Vel = vel;
            bullet.Size = size;
            go.transform.position = pos;

            bullet.sr = FrFx.Make("ProjBody", sprite, tint, 18, go.transform);
            if (glowColor.a > 0.01f)
            {
                bullet.glow = FrFx.Make("ProjGlow", Visuals.GlowSprite, glowColor, 17, go.transform);
                bullet.glow.transform.localScale = new Vector3(size * 1.8f, size * 1.8f, 1f);
            }
            bullet.sr.transform.localScale = new Vector3(size, size, 1f);

            // Registered last, after the stale object's End has removed its own entry, so this one
            // is what stays under the id.
            Live[id] = bullet;
            FrRunner.Ensure();
            return bullet;
        }

        private void Update()
        {
            if (ended) return;
            // Capped at 0.05 s so a frame hitch can't carry the projectile through a wall or past
            // a player in one step.
            float dt = Mathf.Min(0.05f, TimeHandler.deltaTime);
            Age += dt;

            // A missing owner ends the projectile the same way as running out of life, so OnExpire
            // still runs.
            if (Age >= Life || Owner == null)
            {
                try { if (OnExpire != null) OnExpire(this); }
                catch (System.Exception e) { FrLog.Warn("projectile expire", e); }
                End(true);
                return;
            }

            // Every copy steers on its own toward the homing target.
            if (Homing != null && Turn > 0f && FrAim.IsEnemy(Owner, Homing))
            {
                Vector2 toNow = (Vector2)Homing.transform.position - Pos;
                float speed = Vel.magnitude;
                // Skipped when the target sits on the projectile or it is nearly still, where
                // Atan2 gives no usable direction.
                if (toNow.sqrMagnitude > 0.01f && speed > 0.01f)
                {
                    float cur = Mathf.Atan2(Vel.y, Vel.x) * Mathf.Rad2Deg;
                    float tgt = Mathf.Atan2(toNow.y, toNow.x) * Mathf.Rad2Deg;
                    float ang = Mathf.MoveTowardsAngle(cur, tgt, Turn * dt) * Mathf.Deg2Rad;
                    Vel = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * speed;
                }
            }
            Vel += Vector2.down * Gravity * dt;

            Vector2 next = Pos + Vel * dt;
            Vector2 travel = next - Pos;
            float dist = travel.magnitude;

            Vector2 wall, normal;
            // The cast reaches half a radius past the step so the body stops at the surface
            // instead of sinking into it.
            if (!IgnoreWalls && dist > 0.0001f && Technique.CastTerrainHit(Pos, travel / dist, dist + Radius * 0.5f, out wall, out normal))
            {
                Pos = wall;
                transform.position = wall;
                try { if (OnWall != null) OnWall(this, wall, normal); }
                catch (System.Exception e) { FrLog.Warn("projectile wall", e); }
                if (StopOnWall) { End(true); return; }
            }

            // Only the owner's copy tests players, so each hit is decided once; puppets learn of
            // it through FrProjEnd.
            if (OwnerCopy && OnPlayer != null)
            {
                var enemies = FrAim.Enemies(Owner);
                for (int i = 0; i < enemies.Count; i++)
                {
                    Player e = enemies[i];
                    // With Pierce on, the set keeps one projectile from hitting the same player on
                    // later frames.
                    if (hit.Contains(e.playerID)) continue;
                    if (Bullets.DistanceToSegment(e.transform.position, Pos, next) > Radius + Players.Radius(e)) continue;
                    hit.Add(e.playerID);
                    try { OnPlayer(this, e); }
                    catch (System.Exception ex) { FrLog.Warn("projectile hit", ex); }
                    // Ends at the victim's position so every peer shows the end at the same place.
                    if (!Pierce) { EndEverywhere(e.transform.position); return; }
                }
            }

            // Position is committed only after the wall and player tests, which use the start and
            // end of this step.
            Pos = next;
            transform.position = next;
            if (Align && Vel.sqrMagnitude > 0.01f)
                sr.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(Vel.y, Vel.x) * Mathf.Rad2Deg);
            if (Spin != 0f) sr.transform.Rotate(0f, 0f, Spin * dt);

            if (Trail.a > 0.01f)
            {
                trailTimer -= dt;
                if (trailTimer <= 0f)
                {
                    trailTimer = 0.025f;
                    // Cosmetic only — every copy emits its own, so it stays local.
                    Fx.Spark(Pos, -Vel * 0.05f + Random.insideUnitCircle, 0.14f * Size, Trail, 0.25f, 16);
                }
            }
        }

        // The owner's copy calls this when it hits; the other peers end their copy at that position.
        internal void EndEverywhere(Vector2 at)
        {
            Pos = at;
            End(true);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(FrProj), "FrProjEnd", new object[] { Id, at.x, at.y });
        }

        [UnboundRPC]
        public static void FrProjEnd(int id, float x, float y)
        {
            FrProj bullet;
            if (!Live.TryGetValue(id, out bullet) || bullet == null) return;
            bullet.Pos = new Vector2(x, y);
            bullet.transform.position = bullet.Pos;
            bullet.End(true);
        }

        // fade=false for replacements and clears, which leave no fading puff behind.
        internal void End(bool fade)
        {
            if (ended) return;
            ended = true;

            // Compared, not removed blindly — a reused id may already be live under another object.
            FrProj held;
            // Without the compare, ending a replaced object would drop the entry of the projectile
            // that replaced it.
            if (Live.TryGetValue(Id, out held) && held == this) Live.Remove(Id);
            if (fade && sr != null)
                Fx.Spawn(sr.sprite, Pos, sr.transform.eulerAngles.z, Size, Size * 1.2f, sr.color, 0.15f, 18);
            Destroy(gameObject);
        }

        internal static void ClearAll()
        {
            // Iterates a copy because End removes entries from Live while the loop runs.
            var copy = new List<FrProj>(Live.Values);
            for (int i = 0; i < copy.Count; i++) if (copy[i] != null) copy[i].End(false);
            // Clears leftover entries whose objects were already destroyed.
            Live.Clear();
        }
    }
}
