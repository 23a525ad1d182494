/*
 * Each spawned beam is its own GameObject with five separate sprite objects, tracked in a static
 * list so ClearAll can destroy every beam. Each frame, Update destroys the beam if its owner is
 * null, dead or inactive, or once its age reaches its life; otherwise it redraws the beam from
 * just ahead of the owner along a direction fixed at spawn, ending where the terrain cast stops
 * it. Only the client where the owner is local runs Tick, every 0.1 s, damaging enemies inside the
 * beam and knocking each back once per beam. OnDestroy unregisters the beam and destroys its
 * sprites.
 */
using System.Collections.Generic;
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.EldenRing
{
    /// <summary>The Comet Azur beam: a ray from the owner that every client draws, capped by terrain and limited
    /// in duration; only the owner ticks its damage. Each enemy is knocked only once per beam so the stream does
    /// not launch them.</summary>
    public class ElCometBeam : MonoBehaviour
    {
        /// <summary>
        /// Every live beam; entries are removed in OnDestroy.
        /// </summary>
        private static readonly List<ElCometBeam> All = new List<ElCometBeam>();
        private Player owner;
        private bool isOwner;
        /// <summary>
        /// Unit direction set at spawn; the beam follows the owner's position but not later aim.
        /// </summary>
        private Vector2 dir;
        private float dps;
        private float age;
        private float life;
        private float width;
        /// <summary>
        /// Starts at 0, so the owner ticks damage on the first Update.
        /// </summary>
        private float nextTick;
        /// <summary>
        /// Player IDs already knocked back by this beam.
        /// </summary>
        private readonly HashSet<int> pushed = new HashSet<int>();
        private SpriteRenderer outer;
        private SpriteRenderer mid;
        private SpriteRenderer inner;
        private SpriteRenderer flare;
        private SpriteRenderer impact;
        private float nextSpark;

        internal static void Spawn(Player p, Vector2 dir, float dps)
        {
            GameObject go = new GameObject("GV_ElCometBeam");
            ElCometBeam b = go.AddComponent<ElCometBeam>();
            b.owner = p;
            // Decided once at spawn; only this client applies damage.
            b.isOwner = Players.IsLocal(p.data);
            b.dir = dir;
            b.dps = dps;
            // Life and width both have a 0.2 floor.
            b.life = Mathf.Max(0.2f, ElConfig.CometDuration.Value);
            b.width = Mathf.Max(0.2f, ElConfig.CometWidth.Value);
            b.outer = Fx.MakeSprite("GV_ElCometOuter", Fx.BeamSprite,
                ElColors.A(ElColors.Glint, 0.35f), 15);
            b.mid = Fx.MakeSprite("GV_ElCometMid", Fx.BeamSprite, ElColors.A(ElColors.Glint, 0.85f), 16);
            b.inner = Fx.MakeSprite("GV_ElCometInner", Fx.BeamSprite, Color.white, 17);
            b.flare = Fx.MakeSprite("GV_ElCometFlare", Visuals.GlowSprite,
                ElColors.A(ElColors.GlintCore, 0.95f), 18);
            b.impact = Fx.MakeSprite("GV_ElCometImpact", Visuals.GlowSprite,
                ElColors.A(ElColors.Glint, 0.9f), 18);
            All.Add(b);
            Sfx.Play("el_comet", 1f, 1f, 0f);
            Fx.Shake(-dir * 1.5f);
            // Places the sprites at once so they are positioned before the first Update; the
            // endpoints are not needed here.
            b.Draw(out _, out _);
        }

        internal static void ClearAll()
        {
            // Iterates a copy because OnDestroy removes entries from All; destroyed entries are
            // skipped.
            foreach (ElCometBeam b in All.ToArray()) if (b != null) UnityEngine.Object.Destroy(b.gameObject);
            All.Clear();
        }

        private void Update()
        {
            if (owner == null || owner.data == null || owner.data.dead || !owner.gameObject.activeInHierarchy)
            { UnityEngine.Object.Destroy(gameObject); return; }
            // Age advances by TimeHandler.deltaTime, while ticks and sparks are timed by
            // Time.time.
            age += TimeHandler.deltaTime;
            if (age >= life) { UnityEngine.Object.Destroy(gameObject); return; }
            Draw(out Vector2 a, out Vector2 b);
            if (isOwner && Time.time >= nextTick)
            {
                nextTick = Time.time + 0.1f;
                Tick(a, b);
            }
        }

        private void Draw(out Vector2 a, out Vector2 b)
        {
            float size = owner != null ? Players.Radius(owner) : 0.5f;
            // Starts radius + 0.3 ahead of the owner's centre along dir.
            a = Technique.Ahead(owner.transform.position, dir, size + 0.3f);
            float range = Mathf.Max(2f, ElConfig.CometRange.Value);
            // Range has a 2-unit floor; the returned length sets the end point b below.
            float hit = Technique.CastTerrain(a, dir, range, out _);
            b = a + dir * hit;
            // Fades in over 0.08 s and out over the last 0.15 s, e.g. life 1, age 0.04 gives 0.5,
            // age 0.9 gives about 0.67.
            float fade = Mathf.Clamp01(age / 0.08f) * Mathf.Clamp01((life - age) / 0.15f);
            // Width pulse between 0.92 and 1.08.
            float pulse = 1f + 0.08f * Mathf.Sin(Time.time * 55f);
            Fx.Stretch(outer, a, b, width * 2.4f * fade * pulse);
            Fx.Stretch(mid, a, b, width * fade);
            Fx.Stretch(inner, a, b, width * 0.45f * fade * pulse);
            outer.color = ElColors.A(ElColors.Glint, 0.35f * fade);
            mid.color = ElColors.A(ElColors.Glint, 0.85f * fade);
            inner.color = new Color(1f, 1f, 1f, fade);
            flare.transform.position = a;
            // Flare and impact keep at least 0.2 of full size even while fading.
            float fs = width * 3.2f * pulse * Mathf.Max(0.2f, fade);
            flare.transform.localScale = new Vector3(fs, fs, 1f);
            impact.transform.position = b;
            float im = width * 2.6f * pulse * Mathf.Max(0.2f, fade);
            impact.transform.localScale = new Vector3(im, im, 1f);
            // Every 0.03 s: one spark at a random point along the beam, offset sideways by up to
            // 0.6 of the width, and two sparks spraying back from the end.
            if (Time.time >= nextSpark)
            {
                nextSpark = Time.time + 0.03f;
                Vector2 perp = new Vector2(-dir.y, dir.x);
                Vector2 p = Vector2.Lerp(a, b, UnityEngine.Random.value);
                Fx.Spark(p + perp * UnityEngine.Random.Range(-width, width) * 0.6f, dir * 18f, 0.14f,
                    ElColors.GlintCore, 0.3f);
                Fx.Sparks(b, -dir, 120f, 2, 6f, 14f, ElColors.Glint, 0.3f, 0.12f);
            }
        }

        private void Tick(Vector2 a, Vector2 b)
        {
            // Ten ticks per second split dps evenly, e.g. 60 dps gives 6 damage per tick; a tick
            // runs at most once per frame.
            float tick = dps * 0.1f;
            foreach (Player p in ElNet.Enemies(owner))
            {
                // An enemy counts as hit when its centre is within half the beam width plus its
                // own radius of the segment.
                if (Bullets.DistanceToSegment(p.transform.position, a, b) > width * 0.5f + Players.Radius(p))
                    continue;
                HealthHandler h = p.data.healthHandler;
                // Damage repeats every tick while the enemy stays in the beam.
                if (tick > 0f && h != null) h.CallTakeDamage(dir * tick, p.transform.position, null, owner, true);
                // pushed.Add is true only on the first hit, and the ID is recorded even when the
                // knock setting is 0.
                if (pushed.Add(p.playerID) && ElConfig.CometKnock.Value > 0f)
                    ElNet.Knock(p, dir * ElConfig.CometKnock.Value, 0.3f);
                ElLog.First("comethit", "Comet Azur beam hit an enemy for the first time.");
            }
        }

        private void OnDestroy()
        {
            // The sprites are separate objects, so they are destroyed explicitly.
            All.Remove(this);
            foreach (SpriteRenderer r in new[] { outer, mid, inner, flare, impact })
                if (r != null) UnityEngine.Object.Destroy(r.gameObject);
        }
    }
}
