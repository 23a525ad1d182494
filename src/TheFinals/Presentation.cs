using System;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.TheFinals
{
    /// <summary>Shared presentation for the class effects: star fields, beams, bursts (all through Core.Fx).</summary>
    internal static class TfFx
    {
        /// <summary>Short-lived star burst (kill confirm, pickups).</summary>
        internal static void Confetti(Vector2 at, int count, float speed, float life)
        {
            for (int i = 0; i < count; i++)
            {
                Color col = TfColors.Show[i % TfColors.Show.Length];
                float ang = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                // The upward bias of 0.3 times speed makes the burst fountain upward instead of
                // spreading evenly.
                Vector2 dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * UnityEngine.Random.Range(speed * 0.4f, speed) + Vector2.up * speed * 0.3f;
                Fx.Spark(at, dir, UnityEngine.Random.Range(0.1f, 0.2f), col, life * UnityEngine.Random.Range(0.7f, 1.2f), 17);
            }
        }

        /// <summary>Lightning-ish two-point arc (Stim Beacon to the player).</summary>
        internal static void Arc(Vector2 a, Vector2 b, Color c, float width, float life, int kinks = 4)
        {
            Vector2 d = b - a;
            if (d.sqrMagnitude < 0.0001f) return;
            // The unit perpendicular to the segment; kinks are offset along it.
            Vector2 side = new Vector2(-d.y, d.x).normalized;
            Vector2 prev = a;
            for (int i = 1; i <= kinks; i++)
            {
                float f = (float)i / kinks;
                // The last point is pinned to b so the arc ends exactly there. Interior jitter is
                // at most ±0.35 × 0.25 of the length, for example ±0.875 on a 10-unit arc.
                Vector2 p = i == kinks ? b : a + d * f + side * UnityEngine.Random.Range(-0.35f, 0.35f) * d.magnitude * 0.25f;
                Fx.Beam(prev, p, width, c, life);
                prev = p;
            }
        }

        /// <summary>Big impact: flash + expanding rings + sparks.</summary>
        internal static void Blast(Vector2 at, float radius, Color main, Color hot)
        {
            Fx.Flash(at, radius * 2.6f, TfColors.A(main, 0.95f), 0.22f);
            Fx.Flash(at, radius * 1.5f, TfColors.A(Color.white, 0.9f), 0.10f);
            Fx.Ring(at, 0.4f, radius * 2.1f, TfColors.A(hot, 0.95f), 0.35f);
            Fx.Ring(at, 0.3f, radius * 1.4f, TfColors.A(Color.white, 0.8f), 0.25f);
            Fx.Sparks(at, Vector2.up, 360f, 26, 8f, 24f, main, 0.5f, 0.16f);
            Fx.Sparks(at, Vector2.up, 360f, 12, 5f, 15f, hot, 0.4f, 0.12f);
            for (int i = 0; i < 6; i++)
            {
                Vector2 dir = UnityEngine.Random.insideUnitCircle * 3f + Vector2.up * 1.5f;
                Fx.Drift(Visuals.GlowSprite, at + UnityEngine.Random.insideUnitCircle * radius * 0.4f, dir,
                         radius * UnityEngine.Random.Range(0.5f, 0.9f), TfColors.Smoke, UnityEngine.Random.Range(0.6f, 1.1f), 0f, 12);
            }
        }

        /// <summary>Broken map pieces tumbling away (a carve was just made).</summary>
        internal static void Rubble(Vector2 at, Vector2 dir, int count)
        {
            Color c = new Color(0.78f, 0.76f, 0.72f, 1f);
            Fx.Sparks(at, dir, 140f, count, 5f, 16f, c, 0.55f, 0.2f);
        }
    }

    /// <summary>Dematerializer: the surface struck by the shot is opened into a passable corridor through it. A shot that finds no surface in range fizzles with a short cooldown.</summary>
    public class TfDemat : BlockTechnique
    {
        internal const string CardName = "Dematerializer";
        internal const float ShotSpeed = 70f;
        /// <summary>Corridor start offset, measured back from the surface point.</summary>
        internal const float Lip = 0.3f;
        /// <summary>How far the corridor runs past the surface thickness.</summary>
        internal const float Overshoot = 0.25f;

        internal float readyAt;

        /// <summary>Each equipped copy registers itself so round boundaries can reach it.</summary>
        protected override void Awake()
        {
            base.Awake();
            TfRegistry<TfDemat>.All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            TfRegistry<TfDemat>.All.Remove(this);
        }

        /// <summary>Resets the cooldown of every copy.</summary>
        internal static void RearmAll() { TfRegistry<TfDemat>.ForEach(delegate (TfDemat d) { d.readyAt = 0f; } ); }

        /// <summary>Round-boundary cleanup of the shots.</summary>
        internal static void ClearAll(bool finishCarves) { TfDematShot.ClearAll(finishCarves); }

        protected override void OnBlock()
        {
            // Only the owner's client decides and sends the shot. Other clients only replay it
            // through the RPC.
            if (!IsLocal || !Alive || data.isStunned || Time.time < readyAt) return;
            Vector2 aim = AimOwner();
            float r = Players.Radius(player);
            Vector2 muzzle = Ahead(transform.position, aim, r * 0.9f);
            float maxRange = Mathf.Max(2f, TfConfig.DmRange.Value);
            Vector2 surface, normal;
            if (!TfSurface.Find(muzzle, aim, maxRange, out surface, out normal))
            {
                // Nothing in range: the shot fizzles without opening anything.
                Vector2 end = muzzle + aim * maxRange;
                // A miss uses its own shorter cooldown, with a floor of 0.2s.
                readyAt = Time.time + Mathf.Max(0.2f, TfConfig.DmMissCooldown.Value);
                Send(false, muzzle, end, end, 0f, maxRange / ShotSpeed);
                TfLog.First("demat_miss", string.Format("Dematerializer shot found no surface in range (fizzled, short cooldown)."));
                return;
            }
            // The corridor is cut against the surface normal. When no usable normal exists, the
            // aim direction is used.
            Vector2 into = normal.sqrMagnitude > 0.01f ? -normal.normalized : aim;
            float thick = TfSurface.Thickness(surface, into, Mathf.Max(0.5f, TfConfig.DmMaxDepth.Value));
            // Hole radius: at least the body's diameter plus the overshoot.
            float radius = Mathf.Max(TfConfig.DmRadius.Value, r * 2f + Overshoot);
            Vector2 from = surface - into * Lip;
            // Pulled back by 0.45 of the radius, because the capsule's round end already reaches
            // past the end point. The result is clamped so the end never lies before the surface.
            Vector2 to = surface + into * Mathf.Max(0f, thick + Overshoot - 0.45f * radius);
            readyAt = Time.time + Mathf.Max(0.5f, TfConfig.DmCooldown.Value);
            Send(true, muzzle, from, to, radius, Vector2.Distance(muzzle, surface) / ShotSpeed);
            TfLog.First("demat", string.Format("Dematerializer shot stuck to a surface for the first time ({0:0.0} away, ", Vector2.Distance(muzzle, surface))
                + string.Format("{0:0.0} thick, hole r {1:0.0}).", thick, radius));
        }

        private void Send(bool hit, Vector2 from, Vector2 a, Vector2 b, float r, float flight)
        {
            // Runs locally first and then goes to the others, so the caster doesn't wait for a
            // round trip.
            RPCA_TfDemat(player.playerID, hit, from.x, from.y, a.x, a.y, b.x, b.y, r, flight);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(TfDemat), nameof(RPCA_TfDemat), player.playerID, hit, from.x, from.y, a.x, a.y, b.x, b.y, r, flight);
        }

        [UnboundRPC]
        public static void RPCA_TfDemat(int playerID, bool hit, float fx, float fy, float ax, float ay, float bx, float by, float radius, float flight)
        {
            Player p = Players.ById(playerID);
            TfDemat d = p != null ? p.GetComponent<TfDemat>() : null;
            // Remote copies mirror the cooldown, minus 0.1s of slack, and never shorten a longer
            // one already set.
            if (d != null && hit) d.readyAt = Mathf.Max(d.readyAt, Time.time + Mathf.Max(0.5f, TfConfig.DmCooldown.Value) - 0.1f);
            Vector2 from = new Vector2(fx, fy);
            // Flight time is clamped to at most 1s, which bounds the delay sent over the network.
            TfDematShot.Begin(hit, from, new Vector2(ax, ay), new Vector2(bx, by), radius, Mathf.Clamp(flight, 0f, 1f));
            if (p != null && BodyVisibility.Visible(p))
                Fx.Ring(from, 0.2f, 1.2f, TfColors.A(TfColors.Violet, 0.85f), 0.2f);
            Sfx.Play("tf_demat", 0.55f, UnityEngine.Random.Range(1.2f, 1.3f), 0f);
        }
    }

    internal static class TfSurface
    {
        /// <summary>First surface along the ray within range: terrain colliders and map pieces (carve layer). Returns the entry point and the surface normal.</summary>
        internal static bool Find(Vector2 from, Vector2 dir, float range, out Vector2 point, out Vector2 normal)
        {
            point = from + dir * range;
            normal = Vector2.zero;
            // Body already inside a map piece: the muzzle is buried in the surface, so that overlap IS the surface (RaycastAll can skip a ray origin sitting inside a collider, which would make the shot fizzle at point-blank range).
            if (Technique.OverlapsTerrain(from, 0.05f)) { point = from; normal = -dir; return true; }
            bool hitTerrain = Technique.CastTerrainHit(from, dir, range, out Vector2 hp, out Vector2 hn);
            RaycastHit2D h;
            // A carvable piece wins unless the plain terrain hit is clearly nearer. The 0.01
            // tolerance favours the carve layer on ties.
            if (Terrain.TerrainCarve.Raycast(from, dir, range, out h) && (!hitTerrain || h.distance <= Vector2.Distance(from, hp) + 0.01f))
            {
                point = h.point;
                normal = h.normal;
                return true;
            }
            if (!hitTerrain) return false;
            point = hp;
            normal = hn;
            return true;
        }

        /// <summary>How deep the surface is along the travel direction, capped at max.</summary>
        internal static float Thickness(Vector2 entry, Vector2 into, float max)
        {
            float t = 0.05f;
            while (t < max && Technique.OverlapsTerrain(entry + into * t, 0.03f)) t += 0.1f;
            return Mathf.Min(t, max);
        }
    }
}
