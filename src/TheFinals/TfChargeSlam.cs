/*
 * Charge N Slam runs a block-triggered charge along the owner's aim. On block, the local owner
 * checks its cooldown and any conflicting state, computes a tunnel line and sends a charge RPC, so
 * every client runs a TfTunnel that carves a trench segment by segment over the charge's duration.
 * It then starts a dash: the dash's path callback rams enemies near the path, and its end callback
 * fires the slam. The slam goes through TfSlam.Send, which runs the crater-and-effects RPC locally
 * and on the other clients, and then the owner applies a shockwave. TfTunnel keeps a static list
 * of the live tunnels on this client so ClearAll can stop them, or finish them first.
 */
using System;
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.TheFinals
{
    /// <summary>Charge N Slam: a block-triggered charge along the aim that ends in a shockwave.</summary>
    public class TfChargeSlam : BlockTechnique
    {
        /// <summary>
        /// Used as the dash tag, the tunnel carve tag and the slam tag.
        /// </summary>
        internal const string CardName = "Charge N Slam";

        /// <summary>
        /// Time.time at which the next charge may fire. RearmAll sets it to zero, and RPCA_TfCharge
        /// raises it on every client.
        /// </summary>
        internal float readyAt;

        /// <summary>
        /// The aim at the start of the charge. Ram uses it for the launch direction, and Slam uses
        /// it for the crater offset.
        /// </summary>
        private Vector2 chargeDir;

        /// <summary>
        /// Player IDs already hit by the current charge. It is cleared at each new charge, so each
        /// enemy is rammed at most once per charge.
        /// </summary>
        private readonly HashSet<int> rammed = new HashSet<int>();

        protected override void Awake()
        {
            base.Awake();
            // Registering here lets RearmAll reach every instance.
            TfRegistry<TfChargeSlam>.All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            TfRegistry<TfChargeSlam>.All.Remove(this);
            // The dash is begun only on the owning client, so it is stopped only there.
            if (player != null && IsLocal) TfDash.Stop(player);
        }

        private void OnDisable()
        {
            // A charge must not outlive its holder into the next round.
            if (player != null && IsLocal) TfDash.Stop(player);
        }

        /// <summary>
        /// Clears the cooldown on every registered instance, so the next block can charge at once.
        /// </summary>
        internal static void RearmAll() =>
            TfRegistry<TfChargeSlam>.ForEach(c => { c.readyAt = 0f; });

        protected override void OnBlock()
        {
            // Only the local owner starts a charge. Other clients learn of it through
            // RPCA_TfCharge.
            if (!IsLocal || !Alive || data.isStunned || Time.time < readyAt) return;

            // Already lifted, grappling or charging.
            if (GetComponent<TfWinchClaw>() != null || TfDash.IsDashing(data) || TfGrapple.Engaged(player)) return;

            // Charge the way the owner is aiming.
            Vector2 dir = AimOwner();

            // Config values are floored: a distance below 1 becomes 1, a speed below 5 becomes 5,
            // and a cooldown below 0.5 s becomes 0.5 s.
            float maxDist = Mathf.Max(1f, TfConfig.CnsDistance.Value);
            float maxSpeed = Mathf.Max(5f, TfConfig.CnsSpeed.Value);
            readyAt = Time.time + Mathf.Max(0.5f, TfConfig.CnsCooldown.Value);
            chargeDir = dir;
            // Cleared before the new dash so enemies hit by the last charge can be rammed again.
            rammed.Clear();

            // Dig the straight-line tunnel towards the charge target, so the charge runs
            // through a trench.
            TfTunnel.Line(player, (Vector2)transform.position, dir, maxDist, TfConfig.CnsTunnel.Value,
                 out Vector2 a, out Vector2 b, out float r);
            // The time the dash takes at full speed, for example 12 / 30 = 0.4 s. The tunnel
            // spreads its carving over this time.
            float seconds = maxDist / maxSpeed;
            // The RPC is called directly here and sent only to the others, so the owner runs it
            // exactly once, like every other client.
            RPCA_TfCharge(player.playerID, a.x, a.y, b.x, b.y, r, seconds);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(TfChargeSlam), nameof(RPCA_TfCharge),
                player.playerID, a.x, a.y, b.x, b.y, r, seconds);

            // The first callback receives a from/to segment of the path; the second ignores its
            // argument and triggers the slam.
            TfDash.Begin(player, dir, maxDist, maxSpeed, 0.25f, CardName,
                         (f, t) => Ram(f, t),
                         _ => Slam());
            TfLog.First("cns", $"Charge N Slam fired for the first time (dir {dir.x:0.##},{dir.y:0.##}, {maxDist:0.#} units).");
        }

        /// <summary>Any enemy near the charge line is hit and launched, once per charge.</summary>
        private void Ram(Vector2 from, Vector2 to)
        {
            float reach = Players.Radius(player);
            float damage = Mathf.Max(0f, TfConfig.CnsRamDamage.Value)
                           * ElnoTix.Core.Technique.DamageScale(Gun);
            float launch = Mathf.Max(0f, TfConfig.CnsRamLaunch.Value);
            foreach (Player e in TfNet.Enemies(player))
            {
                if (rammed.Contains(e.playerID)) continue;
                // An enemy is skipped when its distance to the path segment exceeds both body
                // radii plus 0.3. With two radii of 0.5, that limit is 1.3.
                if (Bullets.DistanceToSegment((Vector2)e.transform.position, from, to) > reach + Players.Radius(e) + 0.3f) continue;

                rammed.Add(e.playerID);
                // Launch up and along the charge.
                Vector2 up = (chargeDir + Vector2.up * 0.35f).normalized;
                ElnoTix.Core.Technique.HitAnyone(e, player, up, damage, 0f, 0.3f);
                TfNet.Knock(e, up * launch, 0.5f);
                Sfx.Play("tf_slam", 0.6f, 1.4f);
            }
        }

        /// <summary>The shockwave at the end of the charge — crater and blast.</summary>
        private void Slam()
        {
            // Skipped if the owner died during the charge, or on a client that does not own it.
            if (player == null || data == null || data.dead || !IsLocal) return;

            Vector2 at = transform.position;
            // The crater and effects reach every client, while the shockwave damage is applied
            // from the owner only.
            TfSlam.Send(player, at, chargeDir, TfConfig.CnsCrater.Value, TfConfig.CnsSlamRadius.Value, CardName);

            TfNet.Shockwave(player, at,
                            Mathf.Max(0.5f, TfConfig.CnsSlamRadius.Value),
                            Mathf.Max(0f, TfConfig.CnsSlamDamage.Value)
                            * ElnoTix.Core.Technique.DamageScale(Gun),
                            Mathf.Max(0f, TfConfig.CnsSlamLaunch.Value));
        }

        [UnboundRPC]
        public static void RPCA_TfCharge(int playerID, float ax, float ay, float bx, float by, float radius, float seconds)
        {
            Player player = Players.ById(playerID);
            if (player == null || player.data == null) return;

            TfChargeSlam charge = player.GetComponent<TfChargeSlam>();
            // Max keeps whichever is later. On the owner this leaves its own readyAt, which is 0.1
            // s later, untouched; on other clients it sets a matching cooldown.
            if (charge != null) charge.readyAt = Mathf.Max(charge.readyAt,
                Time.time + Mathf.Max(0.5f, TfConfig.CnsCooldown.Value) - 0.1f);

            TfTunnel.Begin(player, new Vector2(ax, ay), new Vector2(bx, by), radius, seconds, CardName, TfColors.Red);
            Sfx.Play("tf_charge", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f));
        }
    }

    /// <summary>The shockwave: a blast and a crater where it lands.</summary>
    public static class TfSlam
    {
        internal static void Send(Player owner, Vector2 at, Vector2 dir, float crater, float radius, string tag)
        {
            RPCA_TfSlam(owner.playerID, at.x, at.y, dir.x, dir.y, crater, radius, tag);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(TfSlam), nameof(RPCA_TfSlam),
                owner.playerID, at.x, at.y, dir.x, dir.y, crater, radius, tag);
        }

        /// <summary>
        /// Every client digs the crater and shows the blast.
        /// </summary>
        [UnboundRPC]
        public static void RPCA_TfSlam(int playerID, float x, float y, float dx, float dy, float crater, float radius, string tag)
        {
            Vector2 at = new Vector2(x, y);
            Vector2 dir = new Vector2(dx, dy);
            // A near-zero direction falls back to down, so the crater is still offset.
            if (dir.sqrMagnitude < 0.0001f) dir = Vector2.down;
            // The crater centre is pushed 0.4 units along the direction. Craters of 0.05 or less
            // are skipped.
            if (crater > 0.05f) TfTerrain.Circle(at + dir.normalized * 0.4f, crater, tag);

            float size = Mathf.Max(0.5f, radius);
            Fx.Flash(at, size * 2.2f, TfColors.A(TfColors.Red, 0.85f), 0.20f);
            Fx.Ring(at, 0.4f, size * 2f, TfColors.A(TfColors.Yellow, 0.95f), 0.3f);
            Fx.Ring(at, 0.3f, size * 1.4f, TfColors.A(Color.white, 0.85f), 0.22f);
            TfFx.Rubble(at, Vector2.up, 18);
            TfFx.Confetti(at, 14, 14f, 0.6f);
            Fx.Shake(Vector2.down * 2.5f);
            Sfx.Play("tf_slam", 1f, UnityEngine.Random.Range(0.92f, 1.04f));
            // Logged once per tag, so each card's first slam is recorded separately.
            TfLog.First("slam:" + tag, $"{tag} slam at ({x:0.0},{y:0.0}), crater {crater:0.0}.");
        }
    }

    /// <summary>
    /// A carve spread over time, so a charge digs a trench segment by segment instead of
    /// punching one hole. Driven per client from a broadcast descriptor.
    /// </summary>
    public class TfTunnel : MonoBehaviour
    {
        /// <summary>
        /// All tunnels alive on this client, so ClearAll can reach them.
        /// </summary>
        private static readonly List<TfTunnel> Live = new List<TfTunnel>();

        private Player owner;
        private Vector2 a, b;
        private float radius, seconds;
        private float age;
        /// <summary>
        /// segments is the number of carves; next is the index of the next segment to carve.
        /// </summary>
        private int segments, next;
        private string carveTag;
        private Color color;
        private SpriteRenderer shield, halo;

        /// <summary>
        /// One carve line from position <paramref name="center"/> towards <paramref name="dir"/>
        /// for <paramref name="dist"/> units. The more level the line, the further it is lifted
        /// by the radius the tunnel has beyond the body.
        /// </summary>
        internal static void Line(Player p, Vector2 center, Vector2 dir, float dist, float baseRadius,
                                  out Vector2 a, out Vector2 b, out float radius)
        {
            float body = Players.Radius(p);
            // The tunnel is always at least 0.3 wider than the body.
            radius = Mathf.Max(baseRadius, body + 0.3f);
            // level is 1 for a horizontal direction and 0 for a vertical one. With a body of 0.5
            // and a radius of 1, a horizontal line is lifted 0.58 so the trench floor sits near
            // the feet.
            float level = 1f - Mathf.Clamp01(Mathf.Abs(dir.y));
            Vector2 lift = Vector2.up * (radius - body + 0.08f) * level;
            a = center + lift;
            b = center + dir.normalized * dist + lift;
        }

        internal static void Begin(Player p, Vector2 a, Vector2 b, float radius, float seconds, string tag, Color color)
        {
            TfTunnel tunnel = new GameObject("GV_TfTunnel").AddComponent<TfTunnel>();
            tunnel.owner = p;
            tunnel.a = a;
            tunnel.b = b;
            tunnel.radius = radius;
            tunnel.seconds = Mathf.Max(0.05f, seconds);
            // The length divided by 1.5, rounded up and clamped to 2..16. A 12-unit line gives 8
            // segments.
            tunnel.segments = Mathf.Clamp(Mathf.CeilToInt(Vector2.Distance(a, b) / 1.5f), 2, 16);
            tunnel.carveTag = tag;
            tunnel.color = color;
            Live.Add(tunnel);
            // Carves the first segments at once, at age 0.
            tunnel.Step();
        }

        /// <summary>
        /// Stops every in-flight tunnel on this client; optionally finishes its carving first.
        /// </summary>
        internal static void ClearAll(bool finishCarves)
        {
            // Iterates a copy, because destroyed tunnels remove themselves from Live.
            foreach (TfTunnel tunnel in Live.ToArray())
            {
                if (tunnel == null) continue;
                // An infinite age makes Step carve every remaining segment now and makes Draw hide
                // the glyph.
                if (finishCarves) { tunnel.age = float.MaxValue; tunnel.Step(); }
                Destroy(tunnel.gameObject);
            }
            Live.Clear();
        }

        private void Update()
        {
            age += Time.deltaTime;
            Step();
            // Destroyed once every segment is carved and 0.1 s past the charge time.
            if (next >= segments && age >= seconds + 0.1f) Destroy(gameObject);
        }

        private void Step()
        {
            float each = seconds / segments;
            // Segment n is due at max(0, n-1) × each, so segments 0 and 1 both carve at age 0.
            // With 0.4 s and 8 segments (each 0.05), segment 7 is due at 0.3 s, inside the charge.
            while (next < segments && age >= UnityEngine.Mathf.Max(0, next - 1) * each)
            {
                // Segment n spans the fractions n/segments to (n+1)/segments of the line from a to
                // b.
                Vector2 from = Vector2.Lerp(a, b, (float)next / segments);
                Vector2 to = Vector2.Lerp(a, b, (float)(next + 1) / segments);
                TfTerrain.Capsule(from, to, radius, carveTag);
                // Dust only while the charge runs, plus a second.
                if (age < seconds + 1f)
                {
                    TfFx.Rubble(to, (b - a).normalized, 4);
                }
                next++;
            }
            Draw();
        }

        private void Draw()
        {
            // The glyph is hidden when the owner is gone, the charge time is over, or the body is
            // not visible.
            if (owner == null || age >= seconds || !BodyVisibility.Visible(owner))
            {
                if (shield != null) shield.enabled = false;
                if (halo != null) halo.enabled = false;
                return;
            }

            // The glyph rides the front of the owner and turns with the charge heading, so
            // the enemy can read both that a charge is under way and which way it is going.
            Vector2 heading = (b - a).normalized;
            float radiusChar = Players.Radius(owner);
            // The glyph sits 1.1 body radii ahead of the owner's centre.
            Vector2 at = (Vector2)owner.transform.position + heading * radiusChar * 1.1f;

            if (halo == null) halo = Fx.MakeSprite("GV_TfChargeHalo", Visuals.GlowSprite, TfColors.A(color, 0.5f), 15);
            if (shield == null) shield = Fx.MakeSprite("GV_TfChargeShield",
                Fx.Sprite("tf_hex", 0.5f, 0.5f) ?? Visuals.GlowSprite, TfColors.A(TfColors.Cyan, 0.9f), 16);
            halo.enabled = shield.enabled = true;

            halo.transform.position = at;
            halo.transform.localScale = Vector3.one * radiusChar * 4f;

            shield.transform.position = at;
            // Turns the glyph to the heading angle; Atan2 gives 0° for a rightward heading.
            shield.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(heading.y, heading.x) * Mathf.Rad2Deg);
            shield.transform.localScale = new Vector3(radiusChar * 1.2f, radiusChar * 2.6f, 1f);

            // Occasional trail behind the back face.
            if (UnityEngine.Random.value < 0.6f)
            {
                // A random sideways offset within one body radius; the beam runs from the back
                // face to 3.5 radii behind.
                Vector2 sideways = new Vector2(-heading.y, heading.x) * UnityEngine.Random.Range(-radiusChar, radiusChar);
                Vector2 origin = (Vector2)owner.transform.position + sideways - heading * radiusChar;
                Fx.Beam(origin, (Vector2)owner.transform.position + sideways - heading * radiusChar * 3.5f,
                        0.08f, TfColors.A(Color.white, 0.6f), 0.12f);
            }
        }

        private void OnDisable()
        {
            if (shield != null) shield.enabled = false;
            if (halo != null) halo.enabled = false;
        }

        private void OnDestroy()
        {
            // Removed from Live, and its two sprites are destroyed with it.
            Live.Remove(this);
            if (shield != null) Destroy(shield.gameObject);
            if (halo != null) Destroy(halo.gameObject);
        }
    }
}
