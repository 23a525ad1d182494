/*
 * Simulates a thrown core that flies under gravity, bounces off terrain with reduced speed, and
 * pulses and sparks faster as its fuse runs down. Every instance sits in a static list, so Find
 * can look one up by owner and id. Only the owner's copy decides when to explode: when the fuse
 * ends, when it touches an enemy, or when one of the owner's own gun bullets hits it. Boom damages
 * and launches nearby enemies and may launch the owner. It then runs UkCoreBoom locally and sends
 * the same call to the other peers.
 */
using System.Collections.Generic;
using System.Linq;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnityEngine;

namespace ElnoTix.Sections.Ultrakill
{
    // The live core for one ejection. Every peer simulates its own copy of every
    // core so bullets hit whatever is actually on screen. Only the owner reacts:
    // on timeout, shootable, or touch.
    public class UkCore : MonoBehaviour
    {
        /// <summary>
        /// Registry of live cores. Instances join it in Spawn and leave it in OnDestroy, and
        /// ClearAll empties it.
        /// </summary>
        private static readonly List<UkCore> All = new List<UkCore>();

        private Player owner;
        private int id;
        private bool isOwner;
        /// <summary>
        /// Set at the start of Boom, so the owner's copy explodes only once even though Update
        /// keeps running afterwards.
        /// </summary>
        private bool done;

        private Vector2 pos;
        private Vector2 vel;
        private float age;
        /// <summary>
        /// Time.time at which the next spark is due. It starts at zero, so the first frame sparks.
        /// </summary>
        private float beepAt;
        private SpriteRenderer sr;
        private SpriteRenderer glow;

        // ----- lifecycle (static) -----

        internal static UkCore Find(int ownerId, int id)
        {
            // A core matches only when both its id and its owner's playerID agree. Returns null
            // when nothing matches.
            foreach (var c in All)
            {
                if (c != null && c.id == id && c.owner != null && c.owner.playerID == ownerId) return c;
            }
            return null;
        }

        internal static void ClearAll()
        {
            // Iterates a snapshot because Unity defers Destroy and OnDestroy later removes entries
            // from All. Clearing at once means Find stops seeing these cores right away.
            foreach (var c in All.ToArray()) { if (c != null) Destroy(c.gameObject); }
            All.Clear();
        }

        internal static void Spawn(Player owner, int id, Vector2 at, Vector2 v)
        {
            var go = new GameObject("GV_UkCore");
            var c = go.AddComponent<UkCore>();
            c.owner = owner;
            c.id = id;
            // Each peer decides for itself whether its copy belongs to the owner, and that flag
            // gates all of the explode logic in Update.
            c.isOwner = Players.IsLocal(owner.data);
            c.pos = at;
            c.vel = v;
            c.glow = Fx.MakeSprite("GV_UkCoreGlow", Visuals.GlowSprite, UkColors.A(UkColors.Orange, 0.6f), 15, go.transform);
            c.sr = Fx.MakeSprite("GV_UkCoreBody", UkSprites.Core, Color.white, 16, go.transform);
            go.transform.position = at;
            All.Add(c);
        }

        // ----- tick -----

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            // The fuse is clamped to 0.2..5 s. The same value sets the non-owner timeout and
            // drives the pulse and beep speed-up.
            float life = Mathf.Clamp(UkCfg.CeFuse.Value, 0.2f, 5f);

            // Non-owner copies remove themselves 1.5 s past the fuse. Here the owner's copy is
            // removed only when the owner is gone or dead.
            if (owner == null || owner.data == null || owner.data.dead || (!isOwner && age > life + 1.5f))
            {
                Destroy(gameObject);
                return;
            }

            // Ballistic flight, bouncing off walls.
            vel.y -= Mathf.Max(0f, UkCfg.CeGravity.Value) * dt;
            var step = vel * dt;
            // The cast reaches 0.25 beyond this frame's step, so a core is caught before it enters
            // a wall. Near-zero steps skip the cast.
            if (step.sqrMagnitude > 0.000001f
                && Core.Technique.CastTerrainHit(pos, step, step.magnitude + 0.25f, out var hit, out var normal))
            {
                // The core is moved 0.26 off the surface and keeps 45% of its reflected speed:
                // falling at 10 onto a flat floor leaves 4.5 upward.
                pos = hit + normal * 0.26f;
                vel = Vector2.Reflect(vel, normal) * 0.45f;
            }
            else
            {
                pos += step;
            }
            transform.position = new Vector3(pos.x, pos.y, 0f);

            float life01 = Mathf.Clamp01(age / life);
            // The pulse frequency climbs from 10 to 40 rad/s across the fuse, and the glow scale
            // swings between 0.75 and 1.25 times 1.6.
            float pulse = 1f + 0.25f * Mathf.Sin(age * (10f + 30f * life01));
            sr.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
            sr.transform.rotation = Quaternion.Euler(0f, 0f, -age * 400f);
            glow.transform.localScale = new Vector3(1.6f * pulse, 1.6f * pulse, 1f);

            if (Time.time >= beepAt)
            {
                // The spark interval shrinks from 0.3 s at launch to 0.08 s at the end of the
                // fuse.
                beepAt = Time.time + Mathf.Lerp(0.3f, 0.08f, life01);
                Fx.Spark(pos, Random.insideUnitCircle * 3f, 0.12f, UkColors.Yellow, 0.2f, 17);
            }

            if (!isOwner || done || owner.data == null) return;

            if (age >= life || TouchesFoe())
            {
                Boom(false);
                return;
            }

            // Gun's bullets are the safe read; other mods' projectiles are not, so
            // shooting those never pops the core.
            if (Shot(out var entry))
            {
                Core.Bullets.Erase(entry, UkColors.A(UkColors.Orange, 0.8f));
                Boom(true);
                UkLog.Once("core_shot", "Core Eject: you shot your core for the first time (big blast).");
            }
        }

        private bool TouchesFoe()
        {
            foreach (var e in UkAim.Enemies(owner))
            {
                float r = Players.Radius(e) + 0.45f;
                if (((Vector2)e.transform.position - pos).magnitude <= r) return true;
            }
            return false;
        }

        private bool Shot(out Core.Bullets.Entry hit)
        {
            hit = null;
            if (age < 0.08f) return false; // the bullet spawns at the core

            // Tests a segment reaching back 1.3 frames of each bullet's travel, so a bullet that
            // crossed the core between frames still counts. At speed 60 and 0.016 s frames the
            // segment is about 1.25 long, and any point within 1.1 of it is a hit.
            float back = Mathf.Max(0.005f, Time.deltaTime) * 1.3f;
            foreach (var b in Core.Bullets.AllNoCopy())
            {
                if (b.Go == null || b.Move == null || b.Owner != owner) continue;
                if (!UkAim.ShooterDecides(b)) continue;

                var p = (Vector2)b.Go.transform.position;
                float d = Core.Bullets.DistanceToSegment(pos, p - (Vector2)b.Move.velocity * back, p);
                if (d <= 1.1f)
                {
                    hit = b;
                    return true;
                }
            }
            return false;
        }

        private void Boom(bool big)
        {
            done = true;

            var gun = owner.data.weaponHandler != null ? owner.data.weaponHandler.gun : null;
            // The radius is at least 0.5, and a shot core multiplies it by a factor of at least 1:
            // a radius of 3 with a factor of 1.5 reaches 4.5.
            float radius = Mathf.Max(0.5f, UkCfg.CeRadius.Value) * (big ? Mathf.Max(1f, UkCfg.CeShotRadius.Value) : 1f);
            // Damage is the product of base damage, gun scale, owner multiplier and, for a shot
            // core, a factor of at least 1. A base of 50 with both scales at 1 and a shot factor
            // of 2 deals 100.
            float dmg = Mathf.Max(0f, UkCfg.CeDamage.Value)
                      * Core.Technique.DamageScale(gun)
                      * UkCoreEject.DamageMult(owner)
                      * (big ? Mathf.Max(1f, UkCfg.CeShotMult.Value) : 1f);
            float edge = Mathf.Clamp01(UkCfg.CeEdge.Value);

            foreach (var e in UkAim.Enemies(owner))
            {
                var d = (Vector2)e.transform.position - pos;
                float dist = d.magnitude;
                // The range test adds the target's radius, so anyone whose body overlaps the blast
                // is hit. dist/radius is clamped below, so those targets take the edge value.
                if (dist > radius + Players.Radius(e)) continue;

                // Falloff runs from 1 at the centre to edge at the rim: with edge 0.4, a target at
                // half the radius takes 0.7 of the damage and the launch.
                float falloff = Mathf.Lerp(1f, edge, Mathf.Clamp01(dist / radius));
                var dir = dist > 0.01f ? d / dist : Vector2.up;

                if (dmg > 0f && e.data.healthHandler != null)
                    e.data.healthHandler.CallTakeDamage(dir * dmg * falloff, e.transform.position, null, owner, true);
                UkNet.Launch(e, (dir + Vector2.up * 0.3f).normalized * Mathf.Max(0f, UkCfg.CeLaunch.Value) * falloff, 0.4f);
            }

            float selfLaunch = Mathf.Max(0f, UkCfg.CeSelfLaunch.Value);
            var self = (Vector2)owner.transform.position - pos;
            // Self-launch requires the owner's centre to be inside the radius, with no body radius
            // added. It gets a stronger upward bias (0.5) than enemies (0.3).
            if (selfLaunch > 0f && !owner.data.dead && self.magnitude <= radius)
            {
                var sd = self.sqrMagnitude > 0.01f ? self.normalized : Vector2.up;
                UkNet.Launch(owner, (sd + Vector2.up * 0.5f).normalized * selfLaunch * Mathf.Lerp(1f, edge, Mathf.Clamp01(self.magnitude / radius)), 0.2f);
                UkLog.Once("core_boost", "Core Eject: core boost (your own blast threw you) for the first time.");
            }

            // Visual on every client, and everyone forgets this core if it is in
            // the record (a peer without the record turns up for the RPC alone).
            UkCoreEject.UkCoreBoom(owner.playerID, id, pos.x, pos.y, big, radius);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(UkCoreEject), nameof(UkCoreEject.UkCoreBoom),
                    owner.playerID, id, pos.x, pos.y, big, radius);
        }

        private void OnDestroy()
        {
            // Keeps All free of destroyed cores, so Find and ClearAll see only live ones.
            All.Remove(this);
        }
    }
}
