/*
 * Throws a straight-flying spinner that every client simulates, with damage resolved by the
 * owner's copy alone. Throw picks a spawn point from the aim, then runs BtRpcGlaive here and, when
 * networked, on the other clients. Each call builds a glaive with floored config values and adds
 * it to the static Live list. Each frame Update advances the glaive, stops it at terrain, erases
 * bullets along the swept path and lets the owner's copy deal hits. The glaive ends at terrain,
 * when its range runs out or when its owner is gone, and OnDestroy then removes it from Live and
 * destroys its sprites.
 */
using System.Collections.Generic;
using ElnoTix.Core;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous2
{
    /// <summary>
    /// The Crimson Glaive: a ranged spinner that flies straight forward, damages each enemy it passes
    /// once, erases bullets in its path and ends at terrain or at the end of its range.
    /// Every client moves its own copy, while only the owner's copy resolves damage.
    /// </summary>
    public class BtGlaive : MonoBehaviour
    {
        private Player owner;
        private bool isOwner;
        private Vector2 pos;
        private Vector2 dir;
        /// <summary>
        /// Distance of range still left; Update subtracts each step's travel from it.
        /// </summary>
        private float left;
        private float speed;
        private float radius;
        private float spin;
        private float sparkTimer;
        private SpriteRenderer body;
        private SpriteRenderer glow;
        /// <summary>
        /// Player IDs already passed through, so each enemy is touched at most once per glaive.
        /// </summary>
        private readonly HashSet<int> hits = new HashSet<int>();

        /// <summary>
        /// Every glaive created on this client and not yet destroyed, so ClearAll can reach them
        /// all.
        /// </summary>
        private static readonly List<BtGlaive> Live = new List<BtGlaive>();

        internal static void Throw(Player owner, Vector2 origin, Vector2 aim)
        {
            var playerRadius = Util.Players.Radius(owner);
            // The spawn point comes from the origin and aim, offset by the owner's radius plus
            // 0.4.
            var spawn = Technique.Ahead(origin, aim, playerRadius + 0.4f);

            // Spawn locally, then on every other client.
            BtRpcGlaive(owner.playerID, spawn.x, spawn.y, aim.x, aim.y);
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BtGlaive), nameof(BtRpcGlaive), owner.playerID,
                    spawn.x, spawn.y, aim.x, aim.y);
            }

            BtLog.Once("glaive", "Crimson Glaive thrown.");
        }

        [UnboundRPC]
        public static void BtRpcGlaive(int playerID, float x, float y, float dx, float dy)
        {
            var player = Util.Players.ById(playerID);
            if (player == null)
            {
                return;
            }

            var d = new Vector2(dx, dy);
            // A near-zero aim would normalize to a zero vector and leave the glaive motionless, so
            // it falls back to right.
            if (d.sqrMagnitude < 0.0001f)
            {
                d = Vector2.right;
            }

            var go = new GameObject("GV_BtGlaive");
            var glaive = go.AddComponent<BtGlaive>();
            glaive.owner = player;
            // Only the copy on the owner's own client resolves damage in OwnerHits.
            glaive.isOwner = Util.Players.IsLocal(player.data);
            glaive.pos = new Vector2(x, y);
            glaive.dir = d.normalized;
            // Floors keep at least 1 unit of range, speed 5 and radius 0.2 whatever the config
            // holds.
            glaive.left = Mathf.Max(1f, BtConfig.GlRange.Value);
            glaive.speed = Mathf.Max(5f, BtConfig.GlSpeed.Value);
            glaive.radius = Mathf.Max(0.2f, BtConfig.GlRadius.Value);

            var sprite = Fx.Sprite("bt_glaive", 0.5f, 0.5f);
            glaive.glow = BtFx.Make("GlaiveGlow", Util.Visuals.GlowSprite, BtColors.A(BtColors.Crimson, 0.6f), 15);
            // The fallback star sprite gets a crimson tint, while the custom sprite keeps its own
            // colours under white.
            glaive.body = BtFx.Make("GlaiveBody", sprite ?? Util.Visuals.StarSprite,
                sprite != null ? Color.white : BtColors.Crimson, 16);
            Live.Add(glaive);

            Util.Sfx.Play("bt_glaive", 0.75f, Random.Range(0.95f, 1.08f));
            // Placing the sprites now puts them at the spawn point before the first Update.
            glaive.Draw();
        }

        internal static void ClearAll()
        {
            // Loops over a copy, because Live is cleared right after and each OnDestroy also
            // removes itself from it.
            foreach (BtGlaive g in Live.ToArray())
            {
                if (g != null)
                {
                    Destroy(g.gameObject);
                }
            }

            Live.Clear();
        }

        private void Update()
        {
            float step = Time.deltaTime;
            if (owner == null || left <= 0f)
            {
                // Owner gone or range spent — just end the glaive.
                Destroy(gameObject);
                return;
            }

            // Caps the step at the range left, so the last step lands exactly at full range; for
            // example left 0.3 with speed 20 and dt 0.02 gives travel 0.3 rather than 0.4.
            float travel = Mathf.Min(left, speed * step);
            // Casting half a radius past the step lets the glaive's leading edge, not its centre,
            // meet the terrain.
            float cast = travel + radius * 0.5f;
            float hitDistance = Technique.CastTerrain(pos, dir, cast, out Vector2 hitNormal);
            bool hitTerrain = hitDistance < cast - 0.001f;
            // Backs off half a radius from the hit point, never below zero; for example radius 0.6
            // and hitDistance 0.5 give a move of 0.2.
            float realTravel = hitTerrain ? Mathf.Max(0f, hitDistance - radius * 0.5f) : travel;
            Vector2 next = pos + dir * realTravel;
            if (isOwner)
            {
                OwnerHits(pos, next);
            }

            // Runs on every client, so each copy erases the bullets in its own path.
            Bullets.EraseInCapsule(pos, next, radius, owner, BtColors.Crimson);
            pos = next;
            // The full travel is charged even after a terrain hit, because that glaive is
            // destroyed this frame anyway.
            left -= travel;
            // 1080 degrees per second, or three turns a second.
            spin += step * 1080f;
            Draw();

            if (hitTerrain)
            {
                Fx.Flash(pos, 1.8f, BtColors.A(BtColors.Crimson, 0.8f), 0.15f);
                Fx.Sparks(pos, -dir, 120f, 8, 4f, 9f, BtColors.Crimson, 0.25f, 0.12f);
                Destroy(gameObject);
            }
        }

        /// <summary>One-shot-per-victim damage as the glaive passes by.</summary>
        private void OwnerHits(Vector2 a, Vector2 b)
        {
            float dmg = Mathf.Max(0f, BtConfig.GlDamage.Value) * Technique.DamageScale(BtPlayers.GunOf(owner));
            foreach (Player p in BtPlayers.All())
            {
                // Skips anyone who is not an enemy, was already hit, or lies farther from the
                // swept segment than the two radii added together.
                if (!BtPlayers.IsEnemy(owner, p) || hits.Contains(p.playerID) ||
                    Bullets.DistanceToSegment(p.transform.position, a, b) >
                    radius + Util.Players.Radius(p))
                {
                    continue;
                }

                // The victim is recorded before the block check, so a player who blocks is also
                // spared for the rest of the flight.
                hits.Add(p.playerID);
                if (BtPlayers.Blocking(p) || p.data.healthHandler == null)
                {
                    continue;
                }

                p.data.healthHandler.CallTakeDamage(dir * dmg, p.transform.position, null, owner, true);
                float knock = Mathf.Max(0f, BtConfig.GlKnockback.Value);
                if (knock > 0f)
                {
                    // Knockback follows the flight direction, tilted slightly upward before it is
                    // normalized.
                    BtNet.Launch(p, (dir + Vector2.up * 0.25f).normalized * knock);
                }

                BtLog.Once("glaivehit", $"Crimson Glaive hit player {p.playerID} for {dmg:0}.");
            }
        }

        private void Draw()
        {
            float size = radius * 2.2f;
            body.transform.position = new Vector3(pos.x, pos.y, 0f);
            body.transform.rotation = Quaternion.Euler(0f, 0f, -spin);
            body.transform.localScale = new Vector3(size, size, 1f);
            glow.transform.position = body.transform.position;
            glow.transform.localScale = Vector3.one * size * 1.4f;

            sparkTimer -= Time.deltaTime;
            // At most one trailing spark per Draw call, and no more than one every 0.025 s.
            if (sparkTimer <= 0f)
            {
                sparkTimer = 0.025f;
                Fx.Spark(pos - dir * radius * 0.5f, -dir * 4f + Random.insideUnitCircle * 2f, 0.12f,
                    BtColors.Crimson, 0.25f, 15);
            }
        }

        private void OnDestroy()
        {
            // The sprites are destroyed through their own GameObjects, so they are removed along
            // with the glaive.
            Live.Remove(this);
            if (body != null)
            {
                Destroy(body.gameObject);
            }

            if (glow != null)
            {
                Destroy(glow.gameObject);
            }
        }
    }
}
