/*
 * Two techniques and two Harmony hooks. In Power Within, the owner's client spots a spare mid-air
 * jump press and calls Ignite, which runs RPCA_DkIgnite locally and on the other clients. That RPC
 * fills the shared static end-time table and free-fire set; Update drains health and draws the
 * aura from them, and both patches read the multipliers built on them. In Chaos Storm, the start
 * of a reload on the owner's client sends a position and seed to every client, and each client
 * spawns a DkChaosRun. That run builds the same pillar layout from the seed and spawns the waves
 * over time, but only the owner's copy deals damage.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.DarkSouls
{
    // Power Within: a fresh jump pressed in mid-air (or a Chaos Blade parry, for free) lights a
    // timed fire that multiplies the owner's damage and fire rate while draining their health
    // toward a floor. Every client keeps the per-player end time and plays the burst flash.
    public class DkPowerWithin : Technique
    {
        /// <summary>
        /// Earliest Time.time at which the jump trigger may ignite again; only non-free ignites set
        /// it.
        /// </summary>
        internal float readyAt;
        /// <summary>
        /// Maps playerID to the Time.time when that player's fire ends; it is static so the patches
        /// can ask about any player. Expired entries stay in the map and simply read as not
        /// burning.
        /// </summary>
        private static readonly Dictionary<int, float> Until = new Dictionary<int, float>();
        /// <summary>True while this player's fire is lit.</summary>
        internal static bool Burning(Player p)
        {
            float end;
            // The Count check skips the lookup while nobody has ever burned.
            return p != null && Until.Count > 0 && Until.TryGetValue(p.playerID, out end) && Time.time < end;
        }
        /// <summary>
        /// The config is clamped at zero, so PwDamage 1.5 gives 1.5x hits and a negative value
        /// gives 0x.
        /// </summary>
        internal static float DamageMult(Player p) { return Burning(p) ? Mathf.Max(0f, DkConfig.PwDamage.Value) : 1f; }
        /// <summary>
        /// The fire-rate config becomes a cooldown factor, floored at 0.1 before inversion:
        /// PwFireRate 2 halves the cooldown, while 0 gives 1/0.1 = 10x longer.
        /// </summary>
        internal static float CooldownMult(Player p) { return Burning(p) ? 1f / Mathf.Max(0.1f, DkConfig.PwFireRate.Value) : 1f; }

        /// <summary>Blow out every flame and reset every cooldown.</summary>
        internal static void ClearAll()
        {
            // Clearing the table makes Burning false everywhere, so the next Update hides each
            // aura.
            Until.Clear();
            FreeIgnite.Clear();
            foreach (var t in Object.FindObjectsOfType<DkPowerWithin>()) t.readyAt = 0f;
        }

        // ---- activation: a jump pressed while airborne ----
        private PlayerJump boundJump;
        private void Start() { BindJump(); }
        /// <summary>
        /// Resubscribes only when data.jump has changed; the early return prevents a double
        /// subscription.
        /// </summary>
        private void BindJump()
        {
            var j = data != null ? data.jump : null;
            if (j == boundJump) return;
            if (boundJump != null) boundJump.JumpAction -= OnJump;
            boundJump = j;
            if (boundJump != null) boundJump.JumpAction += OnJump;
        }
        /// <summary>
        /// Records the frame of a real jump, so LateUpdate can ignore a press that already produced
        /// one.
        /// </summary>
        private void OnJump() { lastJumpFrame = Time.frameCount; }
        /// <summary>
        /// -1 matches no frame, so nothing counts as already jumped at start.
        /// </summary>
        private int lastJumpFrame = -1;

        // While the owner carries Chaos Blade, the jump trigger stands down.
        private void LateUpdate()
        {
            // Only the owning client decides; the others learn of the fire through the RPC.
            if (!IsLocal || data == null || data.input == null) return;
            if (player.GetComponent<DkChaosBlade>() != null) return;
            var input = data.input;
            // a fresh press that did not trigger a normal jump this frame
            if (!input.jumpWasPressed || lastJumpFrame == Time.frameCount) return;
            // The Burning check means the jump cannot refresh a lit fire; only Ignite from another
            // caller can.
            if (!Alive || data.isStunned || input.stunnedInput || Time.time < readyAt || Burning(player)) return;
            // only when no ground, wall or regular extra jump is available
            if (data.isGrounded || data.currentJumps > 0 || data.sinceWallGrab <= 0.1f || data.sinceJump < 0.1f) return;
            // Reaching here means the press came at least 0.1 s after the last jump and wall grab,
            // with no jumps left, so it would otherwise do nothing.
            Ignite(player, false);
        }

        /// <summary>Ignite for the owner (also the Chaos Blade parry path). Re-igniting just refreshes.</summary>
        internal static void Ignite(Player p, bool free)
        {
            // Only the owner's client may start a fire; the RPC itself does not check ownership.
            if (!DkUtil.Alive(p) || !Players.IsLocal(p.data)) return;
            // The duration is floored at 0.2 s.
            float seconds = Mathf.Max(0.2f, DkConfig.PwSeconds.Value);
            // Runs the RPC body locally first, then sends the same seconds to the others, so each
            // client measures the same span on its own clock.
            RPCA_DkIgnite(p.playerID, seconds, free);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(DkPowerWithin), nameof(RPCA_DkIgnite), p.playerID, seconds, free);
            DkLog.Once(free ? "ignite_free" : "ignite", free ? "Chaos Blade parry ignited Power Within for the first time." : $"Power Within ignited for the first time ({seconds:0.0}s).");
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void RPCA_DkIgnite(int playerID, float seconds, bool free)
        {
            var p = Players.ById(playerID);
            // An unknown or dead player is ignored on that client.
            if (!DkUtil.Alive(p)) return;
            // Overwrites rather than stacks: igniting 5 s at t=10 and again at t=12 ends at 17.
            Until[playerID] = Time.time + seconds;
            // The free flag follows the latest ignite, so a paid refresh of a free fire starts
            // draining.
            if (free) FreeIgnite.Add(playerID); else FreeIgnite.Remove(playerID);
            var self = p.GetComponent<DkPowerWithin>();
            // The cooldown runs from ignition for max(duration, PwCooldown): a 6 s fire with a 4 s
            // cooldown gives readyAt = t+6. Free ignites leave readyAt alone.
            if (self != null && !free) self.readyAt = Time.time + Mathf.Max(seconds, DkConfig.PwCooldown.Value);
            Sfx.Play("dk_ignite", 0.85f, Random.Range(0.96f, 1.04f), 0f);
            // The sound plays even for hidden bodies; only the flash, ring and embers are skipped.
            if (!BodyVisibility.Visible(p)) return;
            // All burst effects are sized from the body radius.
            var here = (Vector2)p.transform.position; float bodyR = Players.Radius(p);
            Fx.Flash(here, bodyR * 5f, DkColors.A(DkColors.Chaos, 0.8f), 0.22f);
            Fx.Ring(here, bodyR, bodyR * 6f, DkColors.A(DkColors.Ember, 0.85f), 0.35f);
            DkFx.Embers(here + Vector2.down * bodyR, 14, bodyR, DkColors.Ember, 0.9f, 0.18f);
        }

        // ---- the fire: drain + crimson aura ----
        /// <summary>Parry-granted fires: no health drain.</summary>
        private static readonly HashSet<int> FreeIgnite = new HashSet<int>();
        /// <summary>
        /// Created on the first burning frame and destroyed in OnDestroy.
        /// </summary>
        private SpriteRenderer aura;
        /// <summary>
        /// Throttles the trailing embers to one every 0.05 s.
        /// </summary>
        private float nextEmber;
        private void Update()
        {
            // Rebinding every 60 frames picks up a replaced PlayerJump.
            if (Time.frameCount % 60 == 0) BindJump();
            // Runs on every client, each working from its own copy of the table.
            if (Alive && Burning(player))
            {
                // a parry-granted fire burns with no cost
                if (!FreeIgnite.Contains(player.playerID))
                {
                    // burns the owner down toward a floor; can't kill
                    float floor = Mathf.Clamp01(DkConfig.PwFloor.Value) * data.maxHealth;
                    // The drain is a fraction of max health per second: PwDrain 0.05 with 100 max
                    // health is 5 hp/s, and PwFloor 0.25 puts the floor at 25.
                    float drain = Mathf.Max(0f, DkConfig.PwDrain.Value) * data.maxHealth * TimeHandler.deltaTime;
                    // Only lowers health while it is above the floor and never goes below it;
                    // health already under the floor is left as is.
                    if (data.health > floor) data.health = Mathf.Max(floor, data.health - drain);
                }
                bool shown = BodyVisibility.Visible(player);
                if (aura == null) aura = DkFx.Make("PowerAura", Visuals.GlowSprite, Color.white, 11, null);
                aura.enabled = shown;
                if (shown)
                {
                    float R = Players.Radius(player); // body-relative
                    aura.transform.position = transform.position;
                    // The two sines keep the pulse between 0.85 and 1.15 of 4.2 body radii.
                    float pulse = R * 4.2f * (1f + 0.1f * Mathf.Sin(Time.time * 13f) + 0.05f * Mathf.Sin(Time.time * 31f));
                    // The height is stretched 15% over the width.
                    aura.transform.localScale = new Vector3(pulse, pulse * 1.15f, 1f);
                    aura.color = DkColors.A(DkColors.Chaos, 0.4f);
                    if (Time.time >= nextEmber) { nextEmber = Time.time + 0.05f; DkFx.Embers((Vector2)transform.position + Vector2.down * R * 0.6f, 1, R * 0.9f, DkColors.Ember, 0.6f, 0.15f); }
                }
            }
            else if (aura != null) aura.enabled = false;
        }

        private void OnDisable()
        {
            // A disabled player stops burning, and with it stops boosting damage and fire rate.
            if (player != null) { Until.Remove(player.playerID); FreeIgnite.Remove(player.playerID); }
            if (aura != null) aura.enabled = false;
        }
        private void OnDestroy()
        {
            // Unsubscribes so PlayerJump no longer calls into a destroyed component.
            if (boundJump != null) boundJump.JumpAction -= OnJump;
            if (player != null) { Until.Remove(player.playerID); FreeIgnite.Remove(player.playerID); }
            if (aura != null) Object.Destroy(aura.gameObject);
        }
    }

    // Chaos Storm: starting a reload erupts into waves of earth pillars and lava pools;
    // the cooldown comes from the config.
    public class DkChaosStorm : Technique
    {
        internal float readyAt;
        /// <summary>
        /// The previous frame's reload state, used to catch only the moment a reload starts.
        /// </summary>
        private bool wasReloading;
        internal static void ClearAll()
        {
            foreach (var t in Object.FindObjectsOfType<DkChaosStorm>()) t.readyAt = 0f;
            // Also destroys any storm still running.
            DkChaosRun.ClearAll();
        }
        private void Update()
        {
            if (!IsLocal) return;
            var gun = Gun;
            bool reloading = gun != null && gun.isReloading;
            // Fires on the reload's rising edge only; a reload that starts during the cooldown is
            // not queued.
            if (reloading && !wasReloading && Alive && Time.time >= readyAt) Erupt();
            wasReloading = reloading;
        }
        private void Erupt()
        {
            // The cooldown is floored at 0.5 s; the RPC then sets the same value again.
            readyAt = Time.time + Mathf.Max(0.5f, DkConfig.CsCooldown.Value);
            // A shared seed lets every client build the same pillar layout.
            int seed = Random.Range(1, int.MaxValue);
            var at = (Vector2)transform.position;
            RPCA_DkChaos(player.playerID, at.x, at.y, seed);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(DkChaosStorm), nameof(RPCA_DkChaos), player.playerID, at.x, at.y, seed);
            DkLog.Once("chaos", "Chaos Storm erupted for the first time.");
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void RPCA_DkChaos(int playerID, float x, float y, int seed)
        {
            var p = Players.ById(playerID);
            if (!DkUtil.Alive(p)) return;
            var self = p.GetComponent<DkChaosStorm>();
            // Remote copies mirror the owner's cooldown.
            if (self != null) self.readyAt = Time.time + Mathf.Max(0.5f, DkConfig.CsCooldown.Value);
            // The carrier destroys itself once its waves and lava are done.
            var carrier = new GameObject("GV_DkChaosRun");
            carrier.AddComponent<DkChaosRun>().Init(p, new Vector2(x, y), seed);
            Sfx.Play("dk_chaos", 0.9f, Random.Range(0.95f, 1.05f), 0f);
        }
    }

    // Three waves of earth pillars (seeded-random offsets, identical on every client) thrust up around
    // the caster, each leaving pools of lava that burn foes standing in them. Only the caster's own
    // client deals the damage.
    public class DkChaosRun : MonoBehaviour
    {
        private const int Waves = 3;
        private const float WaveGap = 0.3f;
        private const float PillarWidth = 1.3f;
        private const float PillarHeight = 5.5f;
        private const float LavaWidth = 1.8f;
        private const float Tick = 0.25f;
        private Player owner;
        /// <summary>
        /// True only on the owner's client, and gates all damage.
        /// </summary>
        private bool deciding;
        private readonly System.Collections.Generic.List<Vector2>[] waves = new System.Collections.Generic.List<Vector2>[Waves];
        /// <summary>
        /// Gathers the pools of every wave spawned so far.
        /// </summary>
        private readonly System.Collections.Generic.List<Vector2> lava = new System.Collections.Generic.List<Vector2>();
        private int nextWave;
        private float age;
        private float lavaUntil;
        private float nextTick;
        private static readonly System.Collections.Generic.List<DkChaosRun> Live = new System.Collections.Generic.List<DkChaosRun>();
        /// <summary>
        /// Iterates a copy so the loop is not disturbed by OnDestroy removing entries. The list is
        /// cleared at once because Destroy only completes later in the frame.
        /// </summary>
        internal static void ClearAll() { foreach (var r in new System.Collections.Generic.List<DkChaosRun>(Live)) if (r != null) Destroy(r.gameObject); Live.Clear(); }

        internal void Init(Player p, Vector2 origin, int seed)
        {
            owner = p;
            deciding = Players.IsLocal(p.data);
            Live.Add(this);
            // The same seed gives the same sequence on each client.
            var rnd = new System.Random(seed);
            float R = Mathf.Max(1f, DkConfig.CsRadius.Value);
            int perWave = Mathf.Clamp(DkConfig.CsPillars.Value, 1, 10);
            // The diameter is split into equal slots: radius 4 with 4 pillars gives slot 2.
            float slot = R * 2f / perWave;
            for (int w = 0; w < Waves; w++)
            {
                waves[w] = new System.Collections.Generic.List<Vector2>();
                for (int i = 0; i < perWave; i++)
                {
                    float jitter = (float)rnd.NextDouble() * 0.7f - 0.35f;
                    // With origin.x 0, R 4, slot 2, i 0 and no jitter, waves 0, 1 and 2 land at
                    // -3.66, -3 and -2.34. Jitter moves a pillar up to ±0.35 of a slot.
                    float x = origin.x - R + slot * (i + 0.5f + jitter + (w - 1) * 0.33f);
                    waves[w].Add(Ground(new Vector2(x, origin.y))); // floor hunt: near-identical on every client
                }
            }
        }

        private static Vector2 Ground(Vector2 at)
        {
            // Starts 1.5 above the point unless that spot is inside terrain, then casts 16 down;
            // with no hit it falls back to 1 below.
            var start = at + Vector2.up * 1.5f;
            if (Technique.OverlapsTerrain(start, 0.1f)) start = at;
            if (Technique.CastTerrainHit(start, Vector2.down, 16f, out var hit, out _)) return hit;
            return at + Vector2.down * 1f;
        }

        private void Update()
        {
            age += Time.deltaTime;
            // With a dead owner, waves still appear but deal no damage.
            bool ownerOk = DkUtil.Alive(owner);
            // Wave w is due at w*0.3 s (0, 0.3, 0.6); the loop catches up on several waves after a
            // long frame.
            while (nextWave < Waves && age >= nextWave * WaveGap) { SpawnWave(nextWave, ownerOk); nextWave++; }
            if (deciding && ownerOk && lava.Count > 0 && Time.time < lavaUntil && Time.time >= nextTick)
            {
                nextTick = Time.time + Tick;
                BurnInLava();
            }
            // With zero lava seconds, lavaUntil stays 0 and the run ends right after the last
            // wave.
            if (nextWave >= Waves && Time.time >= lavaUntil)
                Destroy(gameObject);
        }

        private void SpawnWave(int w, bool ownerOk)
        {
            float L = Mathf.Max(0f, DkConfig.CsLavaSeconds.Value);
            foreach (var at in waves[w])
            {
                DkFx.Pillar(at, PillarWidth, PillarHeight, 0.65f);
                if (L > 0f) { DkFx.Lava(at + Vector2.up * 0.1f, LavaWidth, L); lava.Add(at); }
            }
            // Every wave pushes the shared end time forward, so earlier pools keep dealing damage
            // until the last wave's lava ends.
            if (L > 0f) lavaUntil = Time.time + L;
            Fx.Shake(Vector2.up * 0.6f);
            // The pillars and lava are visible on all clients; only the owner's client applies
            // hits.
            if (!deciding || !ownerOk) return;
            float dmg = Mathf.Max(0f, DkConfig.CsDamage.Value) * DkUtil.Scale(owner);
            float launch = Mathf.Max(0f, DkConfig.CsLaunch.Value);
            foreach (var foe in DkUtil.Enemies(owner))
            {
                var pos = (Vector2)foe.transform.position; float R = Players.Radius(foe);
                foreach (var p in waves[w])
                {
                    // With foe radius 0.5, a hit needs |dx| ≤ 0.65 + 0.5 = 1.15.
                    if (Mathf.Abs(pos.x - p.x) > PillarWidth * 0.5f + R) continue; // horizontal overlap
                    if (pos.y < p.y - R || pos.y > p.y + PillarHeight + R) continue; // vertical overlap
                    DkUtil.Damage(owner, foe, Vector2.up, dmg);
                    // The launch pushes the foe away from the pillar's side.
                    if (launch > 0f) DkNet.Launch(foe, new Vector2(Mathf.Sign(pos.x - p.x) * launch * 0.25f, launch));
                    break; // one hit per wave
                }
            }
        }

        private void BurnInLava()
        {
            float dmg = Mathf.Max(0f, DkConfig.CsLavaDamage.Value) * DkUtil.Scale(owner);
            // Zero lava damage skips the scan entirely.
            if (dmg <= 0f) return;
            foreach (var foe in DkUtil.Enemies(owner))
            {
                var pos = (Vector2)foe.transform.position; float R = Players.Radius(foe);
                foreach (var p in lava)
                {
                    float dy = pos.y - p.y; // feet within the pool
                    // The pool's reach is half its width plus 0.6 of the foe's radius, with feet
                    // from 0.6 below to R+1 above the surface.
                    if (Mathf.Abs(pos.x - p.x) > LavaWidth * 0.5f + R * 0.6f) continue;
                    if (dy < -0.6f || dy > R + 1.0f) continue;
                    DkUtil.Damage(owner, foe, Vector2.up, dmg);
                    DkLog.Once("lava", "Chaos Storm lava burned a foe for the first time.");
                    // Overlapping pools still deal only one hit per foe per tick.
                    break;
                }
            }
        }

        private void OnDestroy() { Live.Remove(this); }
    }

    // ---- Power Within's damage hook ----
    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.CallTakeDamage))]
    internal static class DkDamagePatch
    {
        /// <summary>
        /// Scales the damage vector before CallTakeDamage runs; ___data is the HealthHandler's data
        /// field injected by Harmony, and a zero-damage call is left untouched.
        /// </summary>
        static void Prefix(ref UnityEngine.Vector2 damage, Player damagingPlayer, CharacterData ___data)
        {
            if (damagingPlayer == null || ___data == null || damage == UnityEngine.Vector2.zero) return;
            try
            {
                if (damagingPlayer == ___data.player || DkUtil.Blocking(___data.player)) return; // self-hurts and blocked hits unaffected
                float mult = DkPowerWithin.DamageMult(damagingPlayer);
                // A (0, 55) hit with multiplier 1.5 becomes (0, 82.5).
                if (mult != 1f) damage *= mult;
            }
            catch (System.Exception ex) { DkLog.Warn("dmg", "Damage patch: " + ex.Message); }
        }
    }

    // ---- Power Within's fire-rate hook ----
    [HarmonyLib.HarmonyPatch(typeof(Gun), nameof(Gun.usedCooldown), HarmonyLib.MethodType.Getter)]
    internal static class DkCooldownPatch
    {
        /// <summary>
        /// Scales the value each time usedCooldown is read: 0.3 s with PwFireRate 2 becomes 0.15 s.
        /// </summary>
        static void Postfix(Gun __instance, ref float __result)
        {
            if (__instance == null || __instance.player == null) return;
            try
            {
                float mult = DkPowerWithin.CooldownMult(__instance.player);
                if (mult != 1f) __result *= mult;
            }
            catch (System.Exception ex) { DkLog.Warn("cd", "Cooldown patch: " + ex.Message); }
        }
    }
}
