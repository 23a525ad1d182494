/*
 * Runs a thrown saw disc in the world. Spawn builds the disc and its two sprites and adds it to a
 * static list. Each frame, Update counts down a hidden disc, flies a returning disc back to the
 * thrower, or steers, bounces once and tests the frame's move against enemies. Only the thrower's
 * local copy calls OwnerHit, which applies the hit and sends DmShieldSawEffect.DmSawHit to every
 * client; other copies hide and wait. Return finds discs by owner and id and sends them home, and
 * OnDestroy takes a disc out of the list and frees its sprites.
 */
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnityEngine;

namespace ElnoTix.Sections.Doom
{
    // WORLD object: a mildly homing flying disc that bounces off one wall and can be called back to
    // the thrower. The thrower's copy resolves a hit; other clients hide their copy and wait.
    public class DmSaw : MonoBehaviour
    {
        private const float Life = 1.8f;
        private const float Size = 1.25f;
        /// <summary>
        /// Every live disc. Return and ClearAll search it, and OnDestroy takes each disc back out.
        /// </summary>
        private static readonly List<DmSaw> All = new List<DmSaw>();

        private Player owner, target;
        private int ownerId, id;
        private bool isOwner, hidden, returning, bounced;
        private Vector2 pos, dir;
        private float speed, age, hiddenFor;
        private SpriteRenderer disc, glow;

        internal static void Spawn(Player owner, int id, Player target, Vector2 from, Vector2 dir)
        {
            var s = new GameObject("GV_DmSaw").AddComponent<DmSaw>();
            s.owner = owner;
            s.ownerId = owner.playerID;
            s.id = id;
            s.target = target;
            s.isOwner = owner.data.IsLocal();
            s.pos = from;
            s.dir = dir;
            // Speed has a floor of 5 units per second, whatever the config holds.
            s.speed = Mathf.Max(5f, DmCfg.SsSpeed.Value);
            s.glow = Fx.MakeSprite("GV_DmSawGlow", Visuals.GlowSprite, DmColors.A(DmColors.Ember, 0.5f), 16);
            s.disc = Fx.MakeSprite("GV_DmSawDisc", DmSprites.Disc, Color.white, 18);
            All.Add(s);

            Sfx.Play("dm_saw_throw", 0.9f, Random.Range(0.95f, 1.05f));
            Fx.Flash(from, 2f, DmColors.A(DmColors.Steel, 0.8f), 0.14f);
            // Drawing once here places the sprites at the throw point before the first Update.
            s.Draw();
        }

        internal static void Return(int ownerId, int id, Vector2 at)
        {
            // Every match is switched home, and a hidden copy is shown again from the given point.
            foreach (var s in All.ToArray())
                if (s != null && s.ownerId == ownerId && s.id == id)
                {
                    s.returning = true;
                    s.hidden = false;
                    s.pos = at;
                    // Age is cut back so at least 0.6 s of life remains for the trip home: at age
                    // 1.5 it becomes 1.2, leaving 0.6 s before the 1.8 s limit, while a younger
                    // disc keeps its age.
                    s.age = Mathf.Min(s.age, Life - 0.6f);
                    if (s.disc != null) s.disc.enabled = true;
                    if (s.glow != null) s.glow.enabled = true;
                }
        }

        internal static void ClearAll()
        {
            // Walks a copy, then empties the list at once, because Destroy is deferred to the end
            // of the frame and OnDestroy would only remove each entry then.
            foreach (var s in All.ToArray())
                if (s != null) Destroy(s.gameObject);
            All.Clear();
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            // The lifetime check comes before every other branch, so hidden and returning discs
            // also end at 1.8 s.
            if (owner == null || age >= Life || !owner.gameObject.activeInHierarchy)
            {
                Destroy(gameObject);
                return;
            }

            if (hidden)
            {
                hiddenFor += dt;
                // A hidden copy whose Return never arrives removes itself after 0.6 s.
                if (hiddenFor > 0.6f) Destroy(gameObject);
                return;
            }

            if (returning)
            {
                var back = (Vector2)owner.transform.position;
                var to = back - pos;
                if (to.magnitude < 0.6f)
                {
                    Fx.Flash(back, 1.4f, DmColors.A(DmColors.Steel, 0.6f), 0.1f);
                    Destroy(gameObject); // caught by the thrower
                    return;
                }
                // Flies home at 1.2 times the outward speed, with the step capped at the remaining
                // distance so it cannot pass the thrower; within 0.6 units it counts as caught.
                pos += to.normalized * Mathf.Min(to.magnitude, speed * 1.2f * dt);
                Draw();
                return;
            }

            // Gentle homing toward the target.
            if (target != null && target.data != null && !target.data.dead && target.gameObject.activeInHierarchy)
            {
                var want = ((Vector2)target.transform.position - pos).normalized;
                float cur = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                float dest = Mathf.Atan2(want.y, want.x) * Mathf.Rad2Deg;
                // The heading turns at most 300 degrees per second (5 degrees per frame at 60
                // fps), so a target that moves quickly across its path can outturn it.
                float ang = Mathf.MoveTowardsAngle(cur, dest, 300f * dt);
                dir = new Vector2(Mathf.Cos(ang * Mathf.Deg2Rad), Mathf.Sin(ang * Mathf.Deg2Rad));
            }

            // Bounce off a wall, once, then dissipate.
            float step = speed * dt;
            // The cast reaches 0.3 units past this frame's travel, so the wall is found before the
            // disc enters it.
            if (Technique.CastTerrainHit(pos, dir, step + 0.3f, out Vector2 tip, out Vector2 nrm))
            {
                // A second wall, or a hit with no usable normal, ends the disc with sparks.
                if (bounced || nrm == Vector2.zero)
                {
                    Fx.Sparks(tip, nrm, 120f, 8, 5f, 12f, DmColors.Ember, 0.25f, 0.1f);
                    Destroy(gameObject);
                    return;
                }
                bounced = true;
                // The disc is placed 0.25 units off the wall along the normal, so the next cast
                // does not start at the surface it just left.
                pos = tip + nrm * 0.25f;
                dir = Vector2.Reflect(dir, nrm).normalized;
                Fx.Sparks(tip, nrm, 120f, 10, 6f, 14f, DmColors.Ember, 0.25f, 0.1f);
                Sfx.Play("dm_saw_hit", 0.45f, 1.3f);
            }

            // The hit test covers the whole segment of this frame's move, after any bounce, so a
            // fast disc cannot skip past a body between frames.
            Vector2 a = pos, b = pos + dir * step;
            if (PlayerManager.instance != null)
            foreach (var p in PlayerManager.instance.players)
            {
                if (!DmAim.IsEnemy(owner, p)) continue;
                // A body counts as hit when its centre lies within its radius plus 0.5 of that
                // segment; the first enemy in player order that passes ends the frame.
                if (Bullets.DistanceToSegment(p.transform.position, a, b) > p.Radius() + 0.5f) continue;

                if (isOwner)
                {
                    OwnerHit(p);
                    return;
                }
                // The holder decides; here the disc is only hidden while the resolution arrives.
                hidden = true;
                // Hiding starts the 0.6 s wait handled near the top of Update.
                disc.enabled = false;
                glow.enabled = false;
                return;
            }

            pos = b;
            // Leaving the map area, with the 6-unit allowance passed to MapBounds.Contains,
            // destroys the disc.
            if (!MapBounds.Contains(pos, 6f)) { Destroy(gameObject); return; }
            Draw();
        }

        // The holder's copy deals the hit; everyone sees it land.
        private void OwnerHit(Player t)
        {
            var hitAt = (Vector2)t.transform.position;
            // Damage is the config value floored at 0, times DmAim.Scale for the thrower. The
            // launch goes along the flight tilted upward by 0.3, and is skipped when
            // DmNet.Blocking reports the target.
            DmNet.Hit(t, owner, dir, Mathf.Max(0f, DmCfg.SsDamage.Value) * DmAim.Scale(owner));
            if (!DmNet.Blocking(t))
                DmNet.Launch(t, (dir + Vector2.up * 0.3f).normalized * Mathf.Max(0f, DmCfg.SsLaunch.Value), 0.3f);
            // The handler runs here directly and on the other clients by RPC with the same
            // arguments, so all of them get the same owner, disc id, victim and point.
            DmShieldSawEffect.DmSawHit(ownerId, id, t.playerID, hitAt.x, hitAt.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DmShieldSawEffect), nameof(DmShieldSawEffect.DmSawHit),
                    ownerId, id, t.playerID, hitAt.x, hitAt.y);
            DmLog.Once("sawhit", $"Shield Saw hit player {t.playerID}.");
        }

        private void Draw()
        {
            disc.transform.position = new Vector3(pos.x, pos.y, 0f);
            // The disc spins at 1440 degrees per second, four turns, clockwise because the angle
            // is negative.
            disc.transform.rotation = Quaternion.Euler(0f, 0f, -age * 1440f);
            disc.transform.localScale = new Vector3(Size, Size, 1f);
            glow.transform.position = disc.transform.position;
            glow.transform.localScale = new Vector3(Size * 2f, Size * 2f, 1f);

            // A trail spark every second frame, sprayed backward from a point inside the disc.
            if (Time.frameCount % 2 == 0)
                Fx.Spark(pos + Random.insideUnitCircle * Size * 0.45f, -dir * Random.Range(3f, 7f),
                    0.09f, DmColors.Ember, 0.18f, 17);
        }

        private void OnDestroy()
        {
            All.Remove(this);
            // The sprites are separate objects, so they are destroyed here along with the disc.
            if (disc != null) Destroy(disc.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }
    }
}
