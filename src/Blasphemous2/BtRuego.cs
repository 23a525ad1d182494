/*
 * Implements Ruego al Alba, a block-triggered slash with a parry riposte, plus two marker
 * components that modify it. On block, the local player may pay a Blood Pact health price and
 * broadcasts the slash to every peer. The local peer then damages enemies inside the arc and may
 * throw a glaive. The slash RPC plays the visuals, arms the riposte when the pact is active and
 * can erase enemy bullets. Parrying a projectile through the Block's event also arms the riposte,
 * which the bullet-setup patch consumes so the next shot is stronger and glows via
 * BtRiposteBullet.
 */
using System;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using HarmonyLib;
using UnboundLib;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous2
{
    /// <summary>
    /// Marker for Ruego al Alba's glaive card: while present, each slash also throws a glaive.
    /// </summary>
    public class BtGlaiveMarker : MonoBehaviour { }

    /// <summary>Marker for the Blood Pact: slashes cost blood and arm a riposte, and more marks can be carved.</summary>
    public class BtBloodPactMarker : MonoBehaviour { }

    /// <summary>
    /// Ruego al Alba: block to seal a brief riposte window — the crimson moon's edge parts the air in front of you.
    /// </summary>
    public class BtRuego : BlockTechnique
    {
        private const float ShotWindow = 0.12f;       // how long the riposte bonus stays bound to the next bullet shot

        /// <summary>
        /// This is the time at which the next slash may fire.
        /// </summary>
        private float readyAt;
        /// <summary>
        /// This marks the end of the riposte window; it is zeroed when consumed or when the
        /// component is disabled.
        /// </summary>
        private float armedUntil;
        /// <summary>
        /// After consumption, bullets spawned before this time still count as the riposte shot.
        /// </summary>
        private float shotUntil;
        /// <summary>
        /// This toggles on every slash and is passed to the slash visual.
        /// </summary>
        private bool flip;
        /// <summary>
        /// This is the Block whose event is subscribed, kept so the handler is removed from that
        /// same instance.
        /// </summary>
        private Block boundBlock;

        internal bool Armed => Time.time < armedUntil;

        internal void ResetForBattle()
        {
            readyAt = 0f;
            armedUntil = 0f;
            shotUntil = 0f;
        }

        // The parry handler is bound at start; Update re-checks in case data.block is replaced later.
        protected override void Started() => BindParry();

        private void Update()
        {
            if (Time.frameCount % 60 == 0) BindParry();   // cheap safety net for any late re-seat of data.block

            // While armed, sparks are emitted every fourth frame.
            if (Armed && BodyVisibility.Visible(player) && Time.frameCount % 4 == 0)
                Fx.Spark((Vector2)transform.position + UnityEngine.Random.insideUnitCircle * Players.Radius(player),
                    Vector2.up * UnityEngine.Random.Range(1f, 3f), 0.12f,
                    UnityEngine.Random.value < 0.5f ? BtColors.Crimson : BtColors.Gold, 0.3f, 18);
        }

        /// <summary>
        /// Returning when the block is unchanged prevents the handler from being subscribed twice.
        /// </summary>
        private void BindParry()
        {
            var current = data != null ? data.block : null;
            if (current == boundBlock) return;
            if (boundBlock != null) boundBlock.BlockProjectileAction -= OnParry;
            boundBlock = current;
            if (boundBlock != null) boundBlock.BlockProjectileAction += OnParry;
        }

        /// <summary>
        /// The handler is unsubscribed so the Block no longer calls into a destroyed component.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (boundBlock != null) boundBlock.BlockProjectileAction -= OnParry;
            boundBlock = null;
        }

        private void OnDisable() => armedUntil = 0f;

        private void OnParry(GameObject projectile, Vector3 forward, Vector3 hitPos)
        {
            try
            {
                var hit = projectile != null ? projectile.GetComponent<ProjectileHit>() : null;
                if (hit != null && hit.ownPlayer == player) return;   // your own bullet parried back into you

                Arm();
                Sfx.Play("bt_parry", 0.9f, UnityEngine.Random.Range(0.96f, 1.06f));
                var p = (Vector2)hitPos;
                Fx.Flash(p, 2.6f, BtColors.A(BtColors.Dawn, 0.95f), 0.16f);
                Fx.Ring(p, 0.3f, 2.4f, BtColors.Gold, 0.25f);
                Fx.Sparks(p, -(Vector2)forward, 120f, 12, 6f, 14f, BtColors.Gold, 0.3f, 0.12f);
                BtLog.Once("parry", "Ruego al Alba parried a bullet: riposte armed.");
            }
            catch (Exception e) { BtLog.WarnOnce("parry", "Parry: " + e.Message); }
        }

        /// <summary>
        /// Re-arming restarts the window from now rather than adding to it, and the window is
        /// always at least 0.5 seconds.
        /// </summary>
        internal void Arm() => armedUntil = Time.time + Mathf.Max(0.5f, BtConfig.RuRiposteWindow.Value);

        /// <summary>Called from the bullet-setup patch: the next shot while armed is the riposte.</summary>
        internal bool ConsumeRiposte()
        {
            // The first armed call disarms and opens the ShotWindow, so any later call inside it
            // also returns true.
            if (Time.time < shotUntil) return true;
            if (!Armed) return false;
            armedUntil = 0f;
            shotUntil = Time.time + ShotWindow;
            return true;
        }

        /// <summary>
        /// With RuRiposteMult 2, BpRipostePerMark 0.25 and 4 marks under the Blood Pact, the
        /// multiplier is 2 + 0.25 × 4 = 3.
        /// </summary>
        internal float RiposteMultiplier()
        {
            float mult = Mathf.Max(1f, BtConfig.RuRiposteMult.Value);
            if (GetComponent<BtBloodPactMarker>() != null)
            {
                var marks = GetComponent<BtMarks>();
                if (marks != null) mult += Mathf.Max(0f, BtConfig.BpRipostePerMark.Value) * marks.Count;
            }
            return mult;
        }

        protected override void OnBlock()
        {
            // Only the local, living player can slash, and only once the cooldown has passed.
            if (!IsLocal || !Alive || Time.time < readyAt) return;
            readyAt = Time.time + Mathf.Max(0.5f, BtConfig.RuCooldown.Value);

            var aim = AimOwner();
            var origin = (Vector2)transform.position;
            float reach = Mathf.Max(0.5f, BtConfig.RuReach.Value);
            // The arc is used as a half-angle on each side of the aim.
            float arc = Mathf.Clamp(BtConfig.RuArc.Value, 5f, 170f);
            flip = !flip;

            bool pact = GetComponent<BtBloodPactMarker>() != null && GetComponent<BtMarks>() != null;
            float blood = 0f;
            if (pact && data.maxHealth > 0f)
            {
                // The price cannot take health below the floor. For example, maxHealth 100,
                // BpFloor 0.25 and BpCost 0.1 at 30 health gives min(10, 5) = 5; at 25 health or
                // less it gives 0.
                float floor = Mathf.Clamp01(BtConfig.BpFloor.Value) * data.maxHealth;
                blood = Mathf.Min(Mathf.Clamp01(BtConfig.BpCost.Value) * data.maxHealth,
                    Mathf.Max(0f, data.health - floor));
            }

            // The RPC runs locally and on the others, so the pact's riposte arming happens on
            // every peer, including this one.
            BtRpcRuegoSlash(player.playerID, origin.x, origin.y, aim.x, aim.y, reach, arc, flip, pact);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(BtRuego), nameof(BtRpcRuegoSlash),
                    player.playerID, origin.x, origin.y, aim.x, aim.y, reach, arc, flip, pact);

            if (blood > 0.5f) BtNet.BloodPrice(player, blood);

            // Damage is dealt only by the local peer; the other peers just play the visual.
            DealDamage(origin, aim, reach, arc);
            if (GetComponent<BtGlaiveMarker>() != null) BtGlaive.Throw(player, origin, aim);

            BtLog.Once(pact ? "pact" : "slash",
                (pact ? "Blood Pact slash" : "Ruego al Alba slash") +
                $" fired (reach {reach:0.0}, arc ±{arc:0}°, blood {blood:0}).");
        }

        private void DealDamage(Vector2 origin, Vector2 aim, float reach, float half)
        {
            float dmg = Mathf.Max(0f, BtConfig.RuDamage.Value) * DamageScale(Gun);
            float knock = Mathf.Max(0f, BtConfig.RuKnockback.Value);
            foreach (var p in BtPlayers.All())
            {
                if (!BtPlayers.IsEnemy(player, p)) continue;
                var to = (Vector2)p.transform.position - origin;
                float dist = to.magnitude;
                float rad = Players.Radius(p);
                // Reach is measured to the edge of the target's body, not its centre.
                if (dist - rad > reach) continue;
                // A target within its radius plus 0.4 is hit at any angle. Otherwise the arc
                // widens by the body's angular size: radius 1 at distance 2 adds about 26.6°.
                if (dist > rad + 0.4f && Vector2.Angle(aim, to) > half + Mathf.Atan2(rad, dist) * Mathf.Rad2Deg) continue;
                if (BtPlayers.Blocking(p)) continue;          // they're waiting for a parry

                if (p.data.healthHandler == null) continue;
                // When the target sits on the origin, the aim direction is used instead.
                var dir = dist > 0.01f ? to / dist : aim;
                p.data.healthHandler.CallTakeDamage(dir * dmg, (Vector2)p.transform.position, null, player, true);
                // Knockback is tilted slightly upward before normalising.
                if (knock > 0f) BtNet.Launch(p, (dir + Vector2.up * 0.3f).normalized * knock);
            }
        }

        // ---- networked visual + optional bullet cut, both sides play the slash ----

        [UnboundLib.Networking.UnboundRPC]
        public static void BtRpcRuegoSlash(int playerID, float ox, float oy, float ax, float ay, float reach,
            float half, bool flip, bool pact)
        {
            // This runs on every peer, including the one that slashed.
            var who = Players.ById(playerID);
            if (who == null) return;
            var origin = new Vector2(ox, oy);
            var aim = new Vector2(ax, ay);
            // A zero aim falls back to the right so that Normalize and the visuals get a
            // direction.
            if (aim.sqrMagnitude < 0.0001f) aim = Vector2.right;
            aim.Normalize();

            if (pact)
            {
                var r = who.GetComponent<BtRuego>();
                if (r != null) r.Arm();
            }

            try
            {
                Sfx.Play("bt_slash", 0.85f, UnityEngine.Random.Range(0.95f, 1.07f));
                BtSlashFx.Spawn(who, origin, aim, reach, half, flip, pact);
                Fx.Shake(aim * 0.5f);
            }
            catch (Exception e) { BtLog.WarnOnce("slashfx", "Slash visual: " + e.Message); }

            // Each peer cuts bullets in its own copy of the game.
            if (BtConfig.RuCutBullets.Value) CutBullets(who, origin, aim, reach, half);
        }

        /// <summary>
        /// A bullet within 0.6 of the origin is cut at any angle. Others must lie within reach plus
        /// 0.3 and within the half-angle plus 8°.
        /// </summary>
        private static void CutBullets(Player owner, Vector2 origin, Vector2 aim, float reach, float half)
        {
            try
            {
                int cut = 0;
                foreach (var e in Bullets.All())
                {
                    if (e.Go == null || !Bullets.IsEnemyOf(e, owner)) continue;
                    var to = (Vector2)e.Go.transform.position - origin;
                    if (to.magnitude > reach + 0.3f) continue;
                    if (to.sqrMagnitude > 0.36f && Vector2.Angle(aim, to) > half + 8f) continue;
                    Bullets.Erase(e, BtColors.Gold);
                    cut++;
                }
                if (cut > 0) BtLog.Once("cut", "Ruego al Alba cut " + cut + " bullet(s) out of the air.");
            }
            catch (Exception e) { BtLog.WarnOnce("cut", "Bullet cut: " + e.Message); }
        }
    }

    /// <summary>
    /// Crimson/gold glow and sparks on a Ruego al Alba riposte shot while it flies.
    /// </summary>
    public class BtRiposteBullet : MonoBehaviour
    {
        private SpriteRenderer glow;
        private float sparkTimer;

        /// <summary>
        /// This must be called after AddComponent; until it is, Update does nothing because glow is
        /// null.
        /// </summary>
        internal void Init()
        {
            glow = BtFx.Make("RiposteGlow", Visuals.GlowSprite, BtColors.A(BtColors.Crimson, 0.9f), 15, parent: transform);
            glow.transform.localPosition = Vector3.zero;
        }

        private void Update()
        {
            if (glow == null) return;
            float pulse = 1.3f + 0.25f * Mathf.Sin(Time.time * 28f);
            var ls = transform.lossyScale;
            float k = Mathf.Abs(ls.x) > 0.001f ? 1f / Mathf.Abs(ls.x) : 1f;
            glow.transform.localScale = new Vector3(pulse * k, pulse * k, 1f);

            sparkTimer -= Time.deltaTime;
            if (sparkTimer > 0f) return;
            // Sparks are emitted every 0.03 seconds, a denser trail than the shared bullet glow.
            sparkTimer = 0.03f;
            Fx.Spark(transform.position, UnityEngine.Random.insideUnitCircle * 2f, 0.14f,
                UnityEngine.Random.value < 0.6f ? BtColors.Crimson : BtColors.Gold, 0.3f);
        }
    }
}
