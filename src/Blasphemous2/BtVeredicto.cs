/*
 * Drives the visuals and hit logic for a set of block and dash techniques. Two self-timed
 * MonoBehaviours draw the lunge trail and the thrust storm. Two Harmony prefixes run a registered
 * player's dash before each PlayerVelocity physics step and skip gravity while that player dashes.
 * Veredicto's block either smashes nearby foes or throws a thunder censer. In both cases the
 * owning client applies damage and sends RPCs so every client replays the same effects. Every
 * client flies its own copy of the censer and tracks it in a static list, and the owner's blast
 * RPC removes it everywhere.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;
using UnityEngine;
using UnityEngine.UI;
using HarmonyLib;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Blasphemous2
{
    /// <summary>Short lunge afterimage trailing a dashing player.</summary>
    public class BtLungeTrail : MonoBehaviour
    {
        /// <summary>
        /// Each frame's echo is anchored on this player; losing it ends the trail.
        /// </summary>
        private Player player;
        /// <summary>
        /// Unit direction of the thrust, falling back to Vector2.right for a near-zero input.
        /// </summary>
        private Vector2 dir;
        private float life;
        private float age;
        /// <summary>
        /// Starts at 0, so the first visible Update emits an echo at once.
        /// </summary>
        private float timer;

        /// <summary>
        /// The component is created and timed before the visibility check, so a hidden player still
        /// gets a trail object that lives out its seconds and simply draws nothing.
        /// </summary>
        internal static void Show(Player p, Vector2 dir, float seconds, int stacks)
        {
            BtLungeTrail t = new GameObject("GV_BtLungeTrail").AddComponent<BtLungeTrail>();
            t.player = p;
            // A squared length of 0.0001 is a length of 0.01; anything shorter cannot be
            // normalized usefully.
            t.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right;
            t.life = seconds;
            if (!BodyVisibility.Visible(p)) { return; }
            Vector2 at = p.transform.position;
            Sprite swipe = Fx.Sprite("bt_rapier", 0f, 0.5f);
            // Atan2 turns the direction into a sprite angle, e.g. dir (0,1) gives 90 degrees.
            float angle = Mathf.Atan2(t.dir.y, t.dir.x) * Mathf.Rad2Deg;
            if (swipe != null)
            {
                Fx.Spawn(swipe, at, angle, 3.2f, 4.2f, Color.white, 0.22f, 17);
            }
            Fx.Flash(at, 2.4f, BtColors.A(BtColors.Silver, 0.8f), 0.15f);
            // Sparks fly backward against the thrust, and their count grows with stacks, e.g.
            // stacks 2 gives 6 + 4 = 10 crimson sparks, while stacks 0 gives 6 silver ones.
            Fx.Sparks(at, -t.dir, 60f, 6 + stacks * 2, 6f, 14f,
                stacks > 0 ? BtColors.Crimson : BtColors.Silver, 0.28f, 0.11f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // The trail ends once age reaches life or the player object is gone.
            if (player == null || age >= life)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            // The timer only runs down while the player is visible, so hidden frames do not store
            // up emissions.
            if (!BodyVisibility.Visible(player)) { return; }
            timer -= Time.deltaTime;
            if (timer > 0f) { return; }
            // Emission is capped at one echo per 0.016 s; the timer is reset rather than
            // accumulated, so slower frame rates emit once per frame.
            timer = 0.016f;
            Vector2 at = player.transform.position;
            // A thin silver echo trailing behind the thrust.
            Fx.Beam(at - dir * 2.2f, at + dir * 0.6f, 0.22f, BtColors.A(BtColors.Silver, 0.7f), 0.12f);
            // perp is dir rotated 90 degrees, so sparks are scattered up to 0.4 to either side of
            // the body and thrown backward at 6 to 12 units per second, about 30% of them crimson.
            Vector2 perp = new Vector2(-dir.y, dir.x);
            Fx.Spark(at + perp * UnityEngine.Random.Range(-0.4f, 0.4f),
                -dir * UnityEngine.Random.Range(6f, 12f), 0.11f,
                UnityEngine.Random.value < 0.3f ? BtColors.Crimson : BtColors.Silver, 0.22f, 15);
        }
    }

    /// <summary>A storm of rapier thrusts around the player.</summary>
    public class BtStormFx : MonoBehaviour
    {
        private Player player;
        private float radius;
        private float seconds;
        private float age;
        private float next;
        private float gap;
        /// <summary>
        /// Remaining thrusts; each requested thrust becomes three visual swipes.
        /// </summary>
        private int left;

        /// <summary>
        /// Spreads thrusts * 3 swipes evenly over seconds, e.g. 0.6 s and 4 thrusts give 12 swipes
        /// 0.05 s apart.
        /// </summary>
        internal static void Show(Player p, float radius, float seconds, int thrusts)
        {
            BtStormFx s = new GameObject("GV_BtStorm").AddComponent<BtStormFx>();
            s.player = p;
            s.radius = radius;
            s.seconds = seconds;
            s.left = thrusts * 3;
            // Max(1, left) prevents a division by zero when thrusts is 0; left then stays 0 and
            // the first Update destroys the object.
            s.gap = seconds / Mathf.Max(1, s.left);
            if (BodyVisibility.Visible(p))
            {
                Fx.Ring(p.transform.position, 0.4f, radius * 2f, BtColors.Silver, 0.3f);
            }
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Half a second past the planned duration acts as a hard stop in case slow frames
            // leave swipes unused.
            if (player == null || left <= 0 || age > seconds + 0.5f)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            // next starts at 0, so the first swipe happens on the first Update.
            if (age < next) { return; }
            // Only one swipe fires per frame even after a long frame, so a low frame rate
            // stretches the storm and the age cap may cut it short.
            next = age + gap;
            // The count drops before the visibility check, so hidden swipes still use up the storm
            // at the same pace.
            left--;
            if (!BodyVisibility.Visible(player)) { return; }
            Vector2 at = player.transform.position;
            // A random direction per swipe; the sprite is rotated to match it, or a plain beam of
            // the same reach is drawn when the sprite cannot be loaded.
            float ang = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            Vector2 dirv = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
            Sprite swipe = Fx.Sprite("bt_rapier", 0f, 0.5f);
            if (swipe != null)
            {
                Fx.Spawn(swipe, at + dirv * 0.3f, ang * Mathf.Rad2Deg,
                    radius * 0.7f, radius, Color.white, 0.14f, 17);
            }
            else
            {
                Fx.Beam(at, at + dirv * radius, 0.12f, BtColors.Silver, 0.12f);
            }
            // A spark at the tip of each swipe, 40% crimson.
            Fx.Spark(at + dirv * radius, dirv * 4f, 0.13f,
                UnityEngine.Random.value < 0.4f ? BtColors.Crimson : BtColors.Silver, 0.2f, 18);
        }
    }

    /// <summary>
    /// Sacred Lunge motion: while a player's velocity component is in the dash
    /// register, its dash is ticked before each PlayerVelocity.FixedUpdate.
    /// A stale or failing entry is dropped, and the first failure is logged once.
    /// </summary>
    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class BtLungePatch
    {
        /// <summary>
        /// Static, so once any player's dash fails, later failures for every player stay silent.
        /// </summary>
        private static bool warned;

        private static void Prefix(PlayerVelocity __instance)
        {
            // Cheap exit: with nobody dashing, no lookup is done on any physics step.
            if (BtSarmiento.Dashing.Count == 0 || __instance == null) { return; }
            try
            {
                BtSarmiento tech;
                if (!BtSarmiento.Dashing.TryGetValue(__instance, out tech)) { return; }
                // A null entry is removed so it is not looked up again on every later step.
                if (tech == null) { BtSarmiento.Dashing.Remove(__instance); return; }
                // The dash is advanced before PlayerVelocity.FixedUpdate runs its own step.
                tech.TickDash(__instance);
            }
            catch (Exception e)
            {
                // One noisy line, silent after; the stale entry is dropped.
                BtSarmiento.Dashing.Remove(__instance);
                // The WarnOnce key is a second guard on top of the flag.
                if (warned) { return; }
                warned = true;
                BtLog.WarnOnce("lunge", "Sacred Lunge dash (further errors hidden): " + e);
            }
        }
    }

    /// <summary>
    /// Suppress Gravity.FixedUpdate for a player mid-lunge, so gravity cannot
    /// bleed into the owned dash velocity.
    /// </summary>
    [HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    internal static class BtLungeGravityPatch
    {
        /// <summary>
        /// Returning false skips the original Gravity.FixedUpdate. The technique is looked up on
        /// the Gravity's own GameObject, so gravity is only paused when both components live on the
        /// same object.
        /// </summary>
        private static bool Prefix(Gravity __instance)
        {
            // With no one in the dash register, gravity runs untouched without a component lookup.
            if (BtSarmiento.Dashing.Count == 0 || __instance == null) { return true; }
            BtSarmiento tech = __instance.GetComponent<BtSarmiento>();
            return tech == null || !tech.IsDashing;
        }
    }

    /// <summary>
    /// Forge and Thunder's charge window; active only alongside Veredicto and Briar.
    /// </summary>
    public class BtForgeMarker : MonoBehaviour
    {
        /// <summary>
        /// Time.time value that ends the charge window; 0 means it is closed, because Time.time is
        /// never negative.
        /// </summary>
        internal float chargedUntil;
        internal float nextBolt;

        /// <summary>
        /// The marker alone does nothing; all three components must be on the player's GameObject.
        /// </summary>
        internal static bool Active(Player p)
        {
            return p != null
                && p.GetComponent<BtForgeMarker>() != null
                && p.GetComponent<BtVeredicto>() != null
                && p.GetComponent<BtBriar>() != null;
        }

        internal bool Charged => Time.time < chargedUntil;

        /// <summary>
        /// Closes the charge window and clears nextBolt, so nothing carries over between battles.
        /// </summary>
        internal void ResetForBattle()
        {
            chargedUntil = 0f;
            nextBolt = 0f;
        }
    }

    /// <summary>
    /// Veredicto: on block the bearer's censer smashes nearby foes; with Forge
    /// and Thunder active it throws the thunder censer instead.
    /// </summary>
    public class BtVeredicto : BlockTechnique
    {
        /// <summary>
        /// Time.time from which the next block may trigger; 0 lets the first block of a battle
        /// fire.
        /// </summary>
        private float readyAt;
        /// <summary>
        /// Toggled on every smash and sent in the RPC, so each client swings the censer in the same
        /// alternating direction.
        /// </summary>
        private bool flip;

        internal void ResetForBattle() { readyAt = 0f; }

        /// <summary>
        /// Only the local owner of a living bearer runs this. Damage, knockback and burn are
        /// applied here, while the RPC carries only the visuals.
        /// </summary>
        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Time.time < readyAt) { return; }
            // With Forge and Thunder active, the throw replaces the smash and uses its own
            // cooldown.
            if (BtForgeMarker.Active(player))
            {
                // Cooldowns have a 0.5 s floor, e.g. a configured 0.2 still waits 0.5 s.
                readyAt = Time.time + Mathf.Max(0.5f, BtConfig.FtCooldown.Value);
                BtForgeCenser.Throw(player, AimOwner());
                return;
            }
            readyAt = Time.time + Mathf.Max(0.5f, BtConfig.VeCooldown.Value);
            Vector2 at = transform.position;
            float radius = Mathf.Max(0.5f, BtConfig.VeRadius.Value);
            flip = !flip;
            // The local call comes first so the owner sees the swing with no network delay;
            // RPC_Others then reaches every other client once.
            BtRpcCenserSmash(player.playerID, at.x, at.y, radius, flip);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BtVeredicto), nameof(BtRpcCenserSmash),
                    player.playerID, at.x, at.y, radius, flip);
            }
            // Negative config values clamp to 0, and damage scales with the bearer's gun.
            float dmg = Mathf.Max(0f, BtConfig.VeDamage.Value) * Technique.DamageScale(Gun);
            float kb = Mathf.Max(0f, BtConfig.VeKnockback.Value);
            int hits = 0;
            foreach (Player other in BtPlayers.All())
            {
                if (!BtPlayers.IsEnemy(player, other)) { continue; }
                Vector2 to = (Vector2)other.transform.position - at;
                // The range is measured to the foe's edge: with radius 3, a foe 3.5 away with body
                // radius 0.6 gives 2.9 and is hit.
                if (to.magnitude - Players.Radius(other) > radius) { continue; }
                // A blocking foe in range is skipped entirely: no damage, knockback or burn.
                if (BtPlayers.Blocking(other)) { continue; }
                if (other.data.healthHandler == null) { continue; }
                // A foe standing on the centre is pushed straight up rather than along an
                // undefined direction.
                Vector2 dir = to.sqrMagnitude > 0.01f ? to.normalized : Vector2.up;
                other.data.healthHandler.CallTakeDamage(dir * dmg,
                    other.transform.position, null, player, true);
                if (kb > 0f)
                {
                    // Adding 0.8 upward before normalizing gives a lifting push, e.g. dir (1,0)
                    // becomes about (0.78, 0.62) times kb.
                    BtNet.Launch(other, (dir + Vector2.up * 0.8f).normalized * kb);
                }
                // Burn damage uses the same gun scale; its duration has a 0.25 s floor.
                BtNet.Burn(other, player,
                    Mathf.Max(0f, BtConfig.VeBurn.Value) * Technique.DamageScale(Gun),
                    Mathf.Max(0.25f, BtConfig.VeBurnSeconds.Value));
                hits++;
            }
            BtLog.Once("smash", string.Format("Veredicto censer smash fired (radius {0:0.0}, {1} foe(s) hit).",
                radius, hits));
        }

        /// <summary>Every client replays the smash FX (local-rendered only).</summary>
        [UnboundRPC]
        public static void BtRpcCenserSmash(int playerID, float ox, float oy, float radius, bool flip)
        {
            // A player ID unknown on this client drops the replay without error.
            Player owner = Players.ById(playerID);
            if (owner == null) { return; }
            try
            {
                // Visual or sound failures are caught, so a broken effect cannot break the RPC
                // handler; only the first is logged.
                Sfx.Play("bt_censer", 0.95f, UnityEngine.Random.Range(0.94f, 1.05f));
                BtCenserSwingFx.Spawn(owner, new Vector2(ox, oy), radius, flip);
                Fx.Shake(Vector2.down * 1f);
            }
            catch (Exception e)
            {
                BtLog.WarnOnce("smashfx", "Censer visual: " + e.Message);
            }
        }
    }

    /// <summary>
    /// Veredicto's censer swings around the bearer with Flame sparks and an
    /// Ember smash ring.
    /// </summary>
    public class BtCenserSwingFx : MonoBehaviour
    {
        /// <summary>
        /// The swing turns for 0.24 s, then the ring fades over 0.25 s, so the whole effect lasts
        /// 0.49 s.
        /// </summary>
        private const float SwingTime = 0.24f;
        private const float FadeTime = 0.25f;
        private Player owner;
        private Vector2 origin;
        private float radius;
        private float age;
        /// <summary>
        /// Sign of rotation: +1 (flip true) turns counter-clockwise, -1 clockwise.
        /// </summary>
        private float dir;
        /// <summary>
        /// The censer starts straight above the centre.
        /// </summary>
        private float startDeg;
        private float emberTimer;
        private SpriteRenderer censer;
        private SpriteRenderer chain;
        private SpriteRenderer ring;

        internal static void Spawn(Player owner, Vector2 origin, float radius, bool flip)
        {
            BtCenserSwingFx fx = new GameObject("GV_BtCenserSwing").AddComponent<BtCenserSwingFx>();
            fx.owner = owner;
            fx.origin = origin;
            fx.radius = radius;
            fx.dir = flip ? 1f : -1f;
            fx.startDeg = 90f;
            fx.Build();
        }

        /// <summary>
        /// Creates the chain, censer and ring renderers. The censer falls back to a Flame-tinted
        /// glow when its sprite is missing. Pose(0) places it before the first Update.
        /// </summary>
        private void Build()
        {
            Sprite spr = Fx.Sprite("bt_censer", 0.5f, 0.5f);
            chain = BtFx.Make("CenserChain", Fx.BeamSprite, BtColors.A(BtColors.Bone, 0.8f), 15);
            censer = BtFx.Make("Censer", spr ?? Visuals.GlowSprite,
                spr != null ? Color.white : BtColors.Flame, 17);
            censer.transform.localScale = Vector3.one * 1.3f;
            ring = BtFx.Make("CenserRing", Fx.RingSprite, BtColors.A(BtColors.Ember, 0.9f), 14);
            ring.transform.position = origin;
            ring.transform.localScale = Vector3.one * 0.2f;
            Fx.Flash(origin, radius * 1.2f, BtColors.A(BtColors.Ember, 0.5f), 0.2f);
            Pose(0f);
        }

        /// <summary>
        /// Follows the bearer while their object is active, and otherwise stays at the spot where
        /// the smash started.
        /// </summary>
        private Vector2 Center
        {
            get
            {
                return owner != null && owner.gameObject.activeInHierarchy
                    ? (Vector2)owner.transform.position : origin;
            }
        }

        /// <summary>
        /// Quadratic ease-out over one full turn. At s = 0.5 the eased value is 0.75, so the angle
        /// is 90 + dir * 270. At s = 1 the censer is back where it started. The head sits at 0.85
        /// of the radius.
        /// </summary>
        private void Pose(float t)
        {
            float s = Mathf.Clamp01(t / SwingTime);
            float eased = 1f - (1f - s) * (1f - s);
            float deg = startDeg + dir * 360f * eased;
            float rad = deg * Mathf.Deg2Rad;
            Vector2 c = Center;
            Vector2 tip = c + new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) * radius * 0.85f;
            if (censer != null)
            {
                censer.transform.position = tip;
                // The sprite turns with the swing angle, offset by 90 degrees.
                censer.transform.rotation = Quaternion.Euler(0f, 0f, rad * Mathf.Rad2Deg + 90f);
            }
            if (chain != null)
            {
                // The chain is stretched from the centre to the censer head, so it tracks a moving
                // bearer.
                Fx.Stretch(chain, c, tip, 0.1f);
            }
        }

        private void Update()
        {
            age += Time.deltaTime;
            Pose(age);
            float s = Mathf.Clamp01(age / SwingTime);
            // Alpha stays 1 through the swing, then falls linearly, e.g. age 0.365 gives 1 -
            // 0.125/0.25 = 0.5.
            float alpha = 1f - Mathf.Clamp01((age - SwingTime) / FadeTime);
            if (ring != null)
            {
                ring.transform.position = Center;
                // The ring's diameter grows from 0.3 to 1.05 of 2 * radius during the swing, then
                // holds, e.g. radius 3 goes from 1.8 to 6.3.
                float sc = (radius * 2f) * Mathf.Lerp(0.3f, 1.05f, s);
                ring.transform.localScale = new Vector3(sc, sc, 1f);
                ring.color = BtColors.A(BtColors.Ember, 0.85f * alpha);
            }
            emberTimer -= Time.deltaTime;
            // Embers only appear during the swing, at most one per 0.012 s.
            if (age < SwingTime && emberTimer <= 0f && censer != null)
            {
                emberTimer = 0.012f;
                Vector2 at = censer.transform.position;
                Vector2 outward = (at - Center).normalized;
                // The tangent times -dir points against the direction of motion, so sparks peel
                // off behind the censer.
                Vector2 v = new Vector2(-outward.y, outward.x) * -dir;
                Fx.Spark(at, v * UnityEngine.Random.Range(3f, 8f) + UnityEngine.Random.insideUnitCircle * 2f,
                    UnityEngine.Random.Range(0.1f, 0.2f),
                    UnityEngine.Random.value < 0.5f ? BtColors.Ember : BtColors.Flame, 0.35f, 16);
            }
            // Runs once: nulling censer afterwards makes the condition false on later frames,
            // leaving only the ring to fade.
            if (age >= SwingTime && censer != null)
            {
                Fx.Flash(censer.transform.position, 2.4f, BtColors.A(BtColors.Flame, 0.9f), 0.18f);
                Fx.Sparks(Center, Vector2.up, 360f, 18, 5f, 12f, BtColors.Ember, 0.4f, 0.14f);
                UnityEngine.Object.Destroy(censer.gameObject);
                UnityEngine.Object.Destroy(chain.gameObject);
                censer = null;
                chain = null;
            }
            // The ring is removed here through OnDestroy at the end of the fade.
            if (age >= SwingTime + FadeTime)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            // Every renderer still referenced is destroyed, which also covers an effect torn down
            // early.
            foreach (SpriteRenderer r in new[] { censer, chain, ring })
            {
                if (r != null) { UnityEngine.Object.Destroy(r.gameObject); }
            }
        }
    }

    /// <summary>
    /// Forge and Thunder's thunder censer: thrown on block, it flies under
    /// gravity and detonates on terrain, on a foe, when the fuse runs out or
    /// when it leaves the map. Every client replays the throw and the blast;
    /// the blast opens the bearer's charge window and calls Briar bolts on
    /// foes within range.
    /// </summary>
    public class BtForgeCenser : MonoBehaviour
    {
        /// <summary>
        /// Seconds before the censer detonates on its own.
        /// </summary>
        private const float Fuse = 1.1f;
        /// <summary>
        /// A per-client counter; an ID is only unique together with the owner's player ID.
        /// </summary>
        private static int nextId;
        /// <summary>
        /// Every censer in flight on this client, so blast RPCs and ClearAll can find them.
        /// </summary>
        private static readonly List<BtForgeCenser> Live = new List<BtForgeCenser>();
        private Player owner;
        private int ownerId;
        private int id;
        /// <summary>
        /// Only the owner's client checks for foes and applies damage; other clients only simulate
        /// the flight for display.
        /// </summary>
        private bool isOwner;
        /// <summary>
        /// Set at detonation; the flight then stops while the object waits to be destroyed.
        /// </summary>
        private bool done;
        private Vector2 pos;
        private Vector2 vel;
        private float age;
        private float arcTimer;
        private SpriteRenderer body;
        private SpriteRenderer glow;

        /// <summary>
        /// Spawns just outside the bearer's body and lobs the censer, e.g. aim (1,0) with speed 12
        /// gives velocity (12, 4). Speed has a floor of 5.
        /// </summary>
        internal static void Throw(Player owner, Vector2 aim)
        {
            Vector2 at = Technique.Ahead(owner.transform.position, aim, Players.Radius(owner) + 0.5f);
            Vector2 vel = aim * Mathf.Max(5f, BtConfig.FtSpeed.Value) + Vector2.up * 4f;
            // Pre-increment, so IDs start at 1.
            int id = ++nextId;
            // Created locally first, then on every other client with the same ID and starting
            // state.
            BtRpcForgeThrow(owner.playerID, id, at.x, at.y, vel.x, vel.y);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BtForgeCenser), nameof(BtRpcForgeThrow),
                    owner.playerID, id, at.x, at.y, vel.x, vel.y);
            }
            BtLog.Once("forge", "Forge and Thunder: thunder censer thrown.");
        }

        [UnboundRPC]
        public static void BtRpcForgeThrow(int playerID, int id, float x, float y, float vx, float vy)
        {
            Player owner = Players.ById(playerID);
            if (owner == null) { return; }
            BtForgeCenser censer = new GameObject("GV_BtForgeCenser").AddComponent<BtForgeCenser>();
            censer.owner = owner;
            censer.ownerId = playerID;
            censer.id = id;
            // Decides which copy is authoritative for hits and damage.
            censer.isOwner = Players.IsLocal(owner.data);
            censer.pos = new Vector2(x, y);
            censer.vel = new Vector2(vx, vy);
            Sprite spr = Fx.Sprite("bt_censer", 0.5f, 0.5f);
            censer.glow = BtFx.Make("ForgeGlow", Visuals.GlowSprite, BtColors.A(BtColors.Thunder, 0.6f), 15);
            censer.body = BtFx.Make("ForgeBody", spr ?? Visuals.GlowSprite,
                spr != null ? new Color(0.85f, 0.92f, 1f, 1f) : BtColors.Thunder, 16);
            // OnDestroy removes the entry again.
            Live.Add(censer);
            Sfx.Play("bt_censer", 0.8f, 1.15f);
            // Places the sprites at once so the first frame is not drawn at the origin.
            censer.Draw();
        }

        /// <summary>
        /// Iterates a copy because destruction removes entries from Live. Clear empties the list
        /// immediately, since Destroy only takes effect at the end of the frame.
        /// </summary>
        internal static void ClearAll()
        {
            foreach (BtForgeCenser c in Live.ToArray())
            {
                if (c != null) { UnityEngine.Object.Destroy(c.gameObject); }
            }
            Live.Clear();
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            // Hard lifetime of Fuse + 1 = 2.1 s, which removes a copy that never receives its
            // blast RPC.
            if (owner == null || age > Fuse + 1f)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            if (done) { return; }
            // Gravity is added to velocity before the position step.
            vel += Vector2.down * Mathf.Max(0f, BtConfig.FtGravity.Value) * dt;
            Vector2 step = vel * dt;
            float len = step.magnitude;
            bool hit = false;
            if (len > 0.0001f)
            {
                // The terrain cast reaches 0.35 past this step. On contact the censer stops 0.35
                // short of the surface and never moves backward, e.g. len 0.2 and travel 0.4 give
                // max 0.55, a hit, and a 0.05 advance.
                float max = len + 0.35f;
                Vector2 normal;
                float travel = Technique.CastTerrain(pos, step / len, max, out normal);
                if (travel < max - 0.001f)
                {
                    pos += (step / len) * Mathf.Max(0f, travel - 0.35f);
                    hit = true;
                }
                else
                {
                    pos += step;
                }
            }
            // Foe contact is only tested by the owner; other copies detonate only from terrain,
            // fuse or bounds, or are removed by the blast RPC.
            if (!hit && isOwner)
            {
                foreach (Player other in BtPlayers.All())
                {
                    if (!BtPlayers.IsEnemy(owner, other)) { continue; }
                    if (Vector2.Distance(other.transform.position, pos) < Players.Radius(other) + 0.6f)
                    {
                        hit = true;
                        break;
                    }
                }
            }
            // The fuse or leaving the map, with a 4 unit margin, also counts as a hit.
            if (age >= Fuse || !MapBounds.Contains(pos, 4f))
            {
                hit = true;
            }
            // Drawn before detonation so the final position is shown.
            Draw();
            if (hit)
            {
                if (isOwner)
                {
                    OwnerBurst();
                }
                else
                {
                    // A non-owner copy just stops and hides. The blast effects come from the
                    // owner's RPC, at the owner's position.
                    done = true;
                    if (body != null) { body.enabled = false; }
                    if (glow != null) { glow.enabled = false; }
                }
            }
        }

        /// <summary>
        /// done is set first. The blast RPC is run locally as well, and it destroys this same
        /// censer on the owner's client.
        /// </summary>
        private void OwnerBurst()
        {
            done = true;
            BtRpcForgeBlast(ownerId, id, pos.x, pos.y);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BtForgeCenser), nameof(BtRpcForgeBlast),
                    ownerId, id, pos.x, pos.y);
            }
            // Scaling uses the owner's gun, looked up at detonation time.
            float scale = Technique.DamageScale(BtPlayers.GunOf(owner));
            float dmg = Mathf.Max(0f, BtConfig.FtDamage.Value) * scale;
            float radius = Mathf.Max(0.5f, BtConfig.FtRadius.Value);
            float boltRange = Mathf.Max(0f, BtConfig.FtBoltRange.Value);
            int hits = 0;
            foreach (Player other in BtPlayers.All())
            {
                if (!BtPlayers.IsEnemy(owner, other)) { continue; }
                Vector2 to = (Vector2)other.transform.position - pos;
                float gap = to.magnitude - Players.Radius(other);
                // Bolts are called before the radius and block checks, so a foe outside the blast
                // or blocking still gets a Briar bolt if within boltRange.
                if (gap <= boltRange)
                {
                    BtBriar.CallBolt(owner, other);
                }
                if (gap > radius) { continue; }
                if (BtPlayers.Blocking(other)) { continue; }
                if (other.data.healthHandler == null) { continue; }
                Vector2 dir = to.sqrMagnitude > 0.01f ? to.normalized : Vector2.up;
                other.data.healthHandler.CallTakeDamage(dir * dmg,
                    other.transform.position, null, owner, true);
                // Knockback reuses Veredicto's setting with a 0.6 upward tilt, and there is no
                // check for a zero value.
                BtNet.Launch(other, (dir + Vector2.up * 0.6f).normalized
                    * Mathf.Max(0f, BtConfig.VeKnockback.Value));
                BtNet.Burn(other, owner,
                    Mathf.Max(0f, BtConfig.VeBurn.Value) * scale,
                    Mathf.Max(0.25f, BtConfig.VeBurnSeconds.Value));
                hits++;
            }
            BtLog.Once("forgeblast", string.Format("Forge and Thunder blast ({0} foe(s) in the blast).", hits));
        }

        /// <summary>Every client replays the detonation; the owner opens the charge window.</summary>
        [UnboundRPC]
        public static void BtRpcForgeBlast(int playerID, int id, float x, float y)
        {
            // The censer is matched by both owner ID and throw ID.
            foreach (BtForgeCenser c in Live.ToArray())
            {
                if (c != null && c.ownerId == playerID && c.id == id)
                {
                    UnityEngine.Object.Destroy(c.gameObject);
                }
            }
            Player owner = Players.ById(playerID);
            // Runs on every client that has the owner's marker, opening the charge window for
            // FtWindow seconds (at least 0.5 s).
            BtForgeMarker marker = owner != null ? owner.GetComponent<BtForgeMarker>() : null;
            if (marker != null)
            {
                marker.chargedUntil = Time.time + Mathf.Max(0.5f, BtConfig.FtWindow.Value);
            }
            Vector2 at = new Vector2(x, y);
            float radius = Mathf.Max(0.5f, BtConfig.FtRadius.Value);
            Sfx.Play("bt_forge", 1f, UnityEngine.Random.Range(0.95f, 1.05f));
            Fx.Flash(at, radius * 1.6f, BtColors.A(BtColors.Thunder, 0.9f), 0.2f);
            Fx.Flash(at, radius * 1.1f, BtColors.A(BtColors.Flame, 0.8f), 0.3f);
            Fx.Ring(at, 0.5f, radius * 2f, BtColors.Thunder, 0.3f);
            Fx.Ring(at, 0.3f, radius * 1.6f, BtColors.Ember, 0.35f);
            Fx.Sparks(at, Vector2.up, 360f, 24, 6f, 16f, BtColors.Flame, 0.45f, 0.15f);
            Fx.Sparks(at, Vector2.up, 360f, 12, 8f, 18f, BtColors.Thunder, 0.3f, 0.1f);
            for (int i = 0; i < 6; i++)
            {
                // Six lightning beams 60 degrees apart, each jittered by up to 0.3 rad and
                // reaching 0.6 to 1 times the radius.
                float a = i * 60f * Mathf.Deg2Rad + UnityEngine.Random.Range(-0.3f, 0.3f);
                Vector2 end = at + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * radius * UnityEngine.Random.Range(0.6f, 1f);
                Fx.Beam(at, end, 0.14f, BtColors.Thunder, 0.2f);
            }
            Fx.Shake(Vector2.down * 1.6f);
        }

        /// <summary>
        /// Spins the body at 720 degrees per second and pulses the glow between scales 1.7 and 2.3.
        /// Lightning arcs are spawned at most once per 0.04 s.
        /// </summary>
        private void Draw()
        {
            if (body == null) { return; }
            body.transform.position = new Vector3(pos.x, pos.y, 0f);
            body.transform.rotation = Quaternion.Euler(0f, 0f, age * 720f);
            body.transform.localScale = Vector3.one * 1.4f;
            glow.transform.position = body.transform.position;
            glow.transform.localScale = Vector3.one * (2f + 0.3f * Mathf.Sin(age * 40f));
            arcTimer -= Time.deltaTime;
            if (arcTimer > 0f) { return; }
            arcTimer = 0.04f;
            float ang = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            Vector2 arcTo = pos + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * UnityEngine.Random.Range(0.7f, 1.3f);
            Fx.Beam(pos, arcTo, 0.08f, BtColors.Thunder, 0.08f);
            // Embers are thrown against the direction of flight, leaving a trail.
            Fx.Spark(pos, -vel.normalized * 3f + UnityEngine.Random.insideUnitCircle * 2f,
                0.12f, BtColors.Ember, 0.3f, 15);
        }

        private void OnDestroy()
        {
            // Removing itself from Live keeps blast lookups and ClearAll from finding destroyed
            // censers.
            Live.Remove(this);
            if (body != null) { UnityEngine.Object.Destroy(body.gameObject); }
            if (glow != null) { UnityEngine.Object.Destroy(glow.gameObject); }
        }
    }
}
