/*
 * Tracks thorn slows and burns on players, applies the slow to horizontal movement, and drives the
 * visuals of blessed and ember-trailing bullets. BlStatus keeps one State per player ID.
 * MarkThorned and MarkBurning extend its timers and play effects. The Harmony prefix on
 * PlayerMovement.Move reads MoveFactor, and Draw spawns periodic particles for each player whose
 * timers are still running. BlBlessedBullet steers its own velocity toward the nearest enemy
 * inside a forward cone, choosing a new target every tenth of a second.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using ElnoTix;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous
{
    internal static class BlStatus
    {
        private sealed class State
        {
            /// <summary>
            /// Time.time at which the thorn ends; Slow applies only while this is still in the
            /// future.
            /// </summary>
            public float ThornUntil;
            public float Slow;
            public float BurnUntil;
            public float FxTimer;
        }

        /// <summary>
        /// Keyed by playerID. Entries are created on the first mark and stay, even after their
        /// timers expire, until ClearAll empties the dictionary.
        /// </summary>
        private static readonly Dictionary<int, State> Victims = new Dictionary<int, State>();

        internal static void ClearAll() { Victims.Clear(); }

        private static State Get(Player p)
        {
            State s;
            if (!Victims.TryGetValue(p.playerID, out s)) { s = new State(); Victims[p.playerID] = s; }
            return s;
        }

        internal static void MarkThorned(Player p, float seconds, float slow)
        {
            State s = Get(p);
            // True when no thorn was active, in which case the old slow is discarded instead of
            // kept.
            bool fresh = s.ThornUntil <= Time.time;
            // Re-marking never shortens a thorn; it keeps whichever end time is later.
            s.ThornUntil = Mathf.Max(s.ThornUntil, Time.time + seconds);
            // An active slow can only rise: with 0.3 active, a new 0.2 leaves 0.3, but once
            // expired, a new 0.2 replaces an old 0.5. The result is capped at 0.8, so MoveFactor
            // never drops below 0.2.
            s.Slow = Mathf.Clamp(Mathf.Max(fresh ? 0f : s.Slow, slow), 0f, 0.8f);
            // Timers are updated even for hidden players; only the effects are skipped.
            if (!BodyVisibility.Visible(p)) return;
            Vector2 c = p.transform.position;
            float r = Players.Radius(p);
            Sprite edge = Fx.Sprite("bl_thorns", 0.5f, 0.5f);
            // Falls back to a crimson ring when the thorn sprite is not available.
            if (edge != null) Fx.Spawn(edge, c, UnityEngine.Random.Range(0f, 360f), r * 2.6f, r * 3.2f, Color.white, 0.45f, 18);
            else Fx.Ring(c, r * 2.6f, r * 3.4f, BlColors.Crimson, 0.35f);
            Fx.Sparks(c, Vector2.up, 360f, 8, 3f, 7f, BlColors.Crimson, 0.3f, 0.1f);
            // The sound plays only when a new thorn starts, not when an active one is refreshed.
            if (fresh) Sfx.Play("bl_thorn", 0.45f, UnityEngine.Random.Range(1.05f, 1.2f), 0f);
        }

        internal static void MarkBurning(Player p, float seconds)
        {
            State s = Get(p);
            s.BurnUntil = Mathf.Max(s.BurnUntil, Time.time + seconds);
            if (!BodyVisibility.Visible(p)) return;
            Fx.Flash(p.transform.position, Players.Radius(p) * 2.4f, BlColors.A(BlColors.Candle, 0.7f), 0.15f);
            Sfx.Play("bl_burn", 0.4f, UnityEngine.Random.Range(0.95f, 1.1f), 0f);
        }

        internal static float MoveFactor(Player p)
        {
            State s;
            // Returns 1, meaning no change, for a null player, an untracked player, or when
            // nothing is tracked.
            if (Victims.Count == 0 || p == null || !Victims.TryGetValue(p.playerID, out s)) return 1f;
            if (s.ThornUntil <= Time.time) return 1f;
            return 1f - s.Slow;
        }

        internal static void Draw()
        {
            if (Victims.Count == 0) return;
            float now = Time.time;
            foreach (KeyValuePair<int, State> kv in Victims)
            {
                State s = kv.Value;
                bool thorned = s.ThornUntil > now;
                bool burning = s.BurnUntil > now;
                if (!thorned && !burning) continue;
                // The timer counts down only while an effect is active and subtracts
                // Time.deltaTime on each call. The 0.09 s spacing between particle bursts
                // therefore holds when Draw runs once per frame.
                s.FxTimer -= Time.deltaTime;
                if (s.FxTimer > 0f) continue;
                s.FxTimer = 0.09f;
                Player p = Players.ById(kv.Key);
                if (p == null || !BodyVisibility.Visible(p)) continue;
                float r = Players.Radius(p);
                // Random point inside the player's radius.
                Vector2 at = (Vector2)p.transform.position + UnityEngine.Random.insideUnitCircle * r;
                if (burning)
                    Fx.Drift(Visuals.GlowSprite, at, new Vector2(UnityEngine.Random.Range(-0.6f, 0.6f), UnityEngine.Random.Range(1.5f, 3.0f)),
                        r * 0.45f, UnityEngine.Random.value < 0.5f ? BlColors.Candle : BlColors.Gold, 0.45f, 0f, 17);
                if (thorned)
                    Fx.Spark(at, new Vector2(UnityEngine.Random.Range(-1f, 1f), -2.5f), r * 0.22f, BlColors.Crimson, 0.4f, 17);
            }
        }
    }

    /// <summary>Thorns snag the target and drag on movement.</summary>
    [HarmonyPatch(typeof(PlayerMovement), "Move")]
    internal static class BlMovePatch
    {
        /// <summary>
        /// Harmony fills ___data from the PlayerMovement's data field. Only the horizontal
        /// component is scaled, so vertical input passes through unchanged. Zero horizontal input
        /// is skipped, since scaling it would change nothing.
        /// </summary>
        private static void Prefix(ref Vector2 direction, CharacterData ___data)
        {
            if (___data == null || direction.x == 0f) return;
            // Errors are logged and swallowed, so a failure here does not stop the original Move
            // from running.
            try
            {
                float f = BlStatus.MoveFactor(___data.player);
                if (f != 1f) direction.x *= f;
            }
            catch (Exception ex) { BlLog.Warn("move", "Move patch: " + ex.Message); }
        }
    }

    public class BlCremation : MonoBehaviour
    {
    }

    public class BlThorned : MonoBehaviour { }

    public class BlAmethyst : MonoBehaviour { }

    /// <summary>Ambient ember trail.</summary>
    public class BlEmberTrail : MonoBehaviour
    {
        private float next;

        private void Update()
        {
            if (Time.time < next) return;
            // About 28 glow particles per second. next starts at 0, so the first frame spawns
            // immediately.
            next = Time.time + 0.035f;
            Fx.Drift(Visuals.GlowSprite, (Vector2)transform.position,
                new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(0.5f, 2.2f)),
                UnityEngine.Random.Range(0.18f, 0.32f),
                UnityEngine.Random.value < 0.6f ? BlColors.Candle : BlColors.Gold, 0.4f, 0f, 15);
        }
    }

    /// <summary>Every bullet seeks locally, so the curve runs at frame rate.</summary>
    public class BlBlessedBullet : BlBulletFx
    {
        private MoveTransform move;
        private Player owner;
        private Player target;
        private SpriteRenderer halo;
        private float retarget;
        private float turnMult = 1f;

        internal void Init(Player shooter)
        {
            owner = shooter;
            move = GetComponent<MoveTransform>();
            int copies = Copies.Capped<BlAmethyst>(shooter, BlConfig.AmeMaxCopies.Value);
            // Each copy past the first adds AmeTurnPerCopy to the turn multiplier; 0.5 per copy
            // with 3 copies gives 2.
            turnMult = 1f + Mathf.Max(0f, BlConfig.AmeTurnPerCopy.Value) * (copies - 1);
            halo = MakeChild("BlessHalo", Fx.RingSprite, BlColors.A(BlColors.Violet, 0.9f), 16);
        }

        private void Update()
        {
            if (halo != null)
            {
                // Pulses between 0.75 and 1.05 at 18 rad/s, multiplied by InvScale.
                float scale = (0.9f + 0.15f * Mathf.Sin(Time.time * 18f)) * InvScale();
                halo.transform.localScale = new Vector3(scale, scale, 1f);
            }
            if (move == null || owner == null) return;
            float dt = TimeHandler.deltaTime;
            if (dt <= 0f) return;
            Vector2 v = move.velocity;
            float speed = v.magnitude;
            // Slow or stopped bullets are not steered, which also keeps the v / speed division
            // below away from zero.
            if (speed < 1f) return;

            retarget -= dt;
            // Searches again every 0.1 s, or at once if the current target is missing or dead.
            if (retarget <= 0f || target == null || target.data == null || target.data.dead)
            {
                retarget = 0.1f;
                target = Find(v / speed);
            }
            if (target == null) return;

            Vector2 d = (Vector2)target.transform.position - (Vector2)transform.position;
            // Skips steering within 0.1 units of the target, where the angle to it is unstable.
            if (d.sqrMagnitude < 0.01f) return;
            float angle = Vector2.SignedAngle(v, d);
            // Maximum turn in degrees for this frame: 180 deg/s at multiplier 1 and dt 0.02 allows
            // 3.6 degrees.
            float maxTurn = Mathf.Max(0f, BlConfig.AmeTurn.Value) * turnMult * dt;
            float step = Mathf.Clamp(angle, -maxTurn, maxTurn) * Mathf.Deg2Rad;
            float c = Mathf.Cos(step), s = Mathf.Sin(step);
            // Rotates the velocity by step with a 2D rotation matrix, so speed and the z component
            // are unchanged.
            move.velocity = new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, move.velocity.z);
            BlLog.Once("bless", "Consecrated Amethyst: a blessed bullet turned toward a foe for the first time.");
        }

        private Player Find(Vector2 heading)
        {
            float range = Mathf.Max(0f, BlConfig.AmeRange.Value);
            // Cosine of the cone half-angle, clamped to 1..180 degrees. 30 gives about 0.866, and
            // 180 gives -1, which accepts every direction.
            float cos = Mathf.Cos(Mathf.Clamp(BlConfig.AmeCone.Value, 1f, 180f) * Mathf.Deg2Rad);
            Vector2 pos = transform.position;
            Player best = null;
            // Starts at range squared and shrinks to each accepted distance, so the loop ends with
            // the nearest enemy inside both range and cone.
            float bestD = range * range;
            foreach (Player e in BlNet.Enemies(owner))
            {
                Vector2 to = (Vector2)e.transform.position - pos;
                float d = to.sqrMagnitude;
                // Enemies at the bullet's exact position are skipped, so normalising by
                // Mathf.Sqrt(d) never divides by zero.
                if (d > bestD || d < 0.0001f) continue;
                if (Vector2.Dot(to / Mathf.Sqrt(d), heading) < cos) continue;
                best = e; bestD = d;
            }
            return best;
        }
    }
}
