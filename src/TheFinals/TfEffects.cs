using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.TheFinals
{
    // ---------------- Healing ------------------------------------------------------
    //
    // Heals the player at a fixed rate for a while. With the beam on, a drone hovers beside them and a
    // beam connects it to them. Sparkles go up near them while the heal is active.

    public class TfHealing : MonoBehaviour
    {
        private CharacterData data;
        private Player player;
        private float until;
        private float hps;
        private float sparkle;
        private bool beam;

        private SpriteRenderer drone;
        private SpriteRenderer ray;
        private SpriteRenderer halo;

        // Heal for `seconds` at `hps`, optionally with the drone beam shown.
        internal static void Begin(Player p, float seconds, float hps, bool beam)
        {
            // One component per player: repeat calls merge into it rather than stacking heals.
            TfHealing h = p.GetComponent<TfHealing>() ?? p.gameObject.AddComponent<TfHealing>();
            h.player = p;
            h.data = p.data;
            // Only ever extends the end time, so a shorter heal arriving mid-heal does not cut the
            // current one short. Negative seconds count as zero.
            h.until = Mathf.Max(h.until, Time.time + Mathf.Max(0f, seconds));
            // A beam heal replaces the rate outright; a plain heal only raises it, so a weaker
            // overlapping heal never lowers an active one.
            h.hps = beam ? hps : Mathf.Max(h.hps, hps);
            // Once any caller asks for the beam it stays on until Stop, even if later calls pass
            // false.
            h.beam |= beam;
        }

        internal static void StopAll()
        {
            foreach (TfHealing h in FindObjectsOfType<TfHealing>())
                h.Stop();
        }

        internal bool Active => Time.time < until;

        private void Update()
        {
            if (!Active || data == null || data.dead || !data.isPlaying)
            {
                // Stop only runs when there is something to clear, so an idle component does no
                // work each frame.
                if (beam || hps > 0f) Stop();
                return;
            }
            if (data.healthHandler != null && data.health < data.maxHealth)
                data.healthHandler.Heal(hps * TimeHandler.deltaTime);
            if (beam) DrawBeam();

            sparkle -= Time.deltaTime;
            if (sparkle <= 0f && BodyVisibility.Visible(player))
            {
                // One sparkle every 0.12 s, about eight a second, regardless of frame rate.
                sparkle = 0.12f;
                Vector2 p = (Vector2)transform.position + UnityEngine.Random.insideUnitCircle *
                            Players.Radius(player);
                Fx.Drift(Fx.Sprite("tf_plus", 0.5f, 0.5f) ?? Visuals.StarSprite, p, Vector2.up * 2.2f,
                    0.32f, TfColors.A(TfColors.Heal, 0.9f), 0.6f, 0f, 18);
            }
        }

        // The drone beside the player's head with its beam while it heals.
        private void DrawBeam()
        {
            bool vis = player != null && ElnoTix.Core.BodyVisibility.Visible(player);
            // The three sprites are made lazily on the first beam frame and reused; they are only
            // hidden on Stop and destroyed with the component.
            if (drone == null)
            {
                halo = Fx.MakeSprite("GV_TfHealHalo", Visuals.GlowSprite, TfColors.A(TfColors.Heal, 0.45f), 15);
                ray = Fx.MakeSprite("GV_TfHealRay", Fx.BeamSprite, TfColors.A(TfColors.Heal, 0.8f), 16);
                drone = Fx.MakeSprite("GV_TfHealDrone", Fx.Sprite("tf_drone", 0.5f, 0.5f) ?? Visuals.DotSprite,
                    Color.white, 18);
            }
            ray.enabled = halo.enabled = drone.enabled = vis;
            if (!vis) return;
            float r = Players.Radius(player);
            Vector2 head = transform.position;
            // The drone sits up and to the left by a multiple of the player's radius and bobs 0.15
            // units at 4 rad/s, so it scales with body size.
            Vector2 d = head + new Vector2(-1.1f, 1.5f) * r * 2f
                + new Vector2(0f, 0.15f * Mathf.Sin(Time.time * 4f));
            drone.transform.position = d;
            drone.transform.localScale = Vector3.one * 0.85f;
            halo.transform.position = head;
            halo.transform.localScale = Vector3.one * r * (4.2f + 0.4f * Mathf.Sin(Time.time * 9f));
            Fx.Stretch(ray, d, head, 0.18f + 0.05f * Mathf.Sin(Time.time * 20f));
        }

        private void Stop()
        {
            // Zeroing until also makes Active false, so Update keeps taking the early return until
            // Begin is called again.
            until = 0f;
            hps = 0f;
            beam = false;
            if (drone != null) drone.enabled = false;
            if (ray != null) ray.enabled = false;
            if (halo != null) halo.enabled = false;
        }

        private void OnDisable() { Stop(); }
        private void OnDestroy()
        {
            if (drone != null) Destroy(drone.gameObject);
            if (ray != null) Destroy(ray.gameObject);
            if (halo != null) Destroy(halo.gameObject);
        }
    }

    // ---------------- Defibrillator ------------------------------------------------
    //
    // A hit that would kill is cancelled while a charge is left: health is set to a share of max health
    // instead, and for a moment after that nothing damages you at all.
    //
    // The shock is a shockwave where you were standing, shown wherever the player is visible; the owner's
    // client deals its damage (scaled like the gun) and the knock goes through TfNet so it shoves whether
    // the victim is local or over the network.

    public class TfDefib : MonoBehaviour
    {
        internal const string CardName = "Defibrillator";

        private CharacterData data;
        private Player player;
        internal int Charges;
        private float invulnerableUntil;
        private SpriteRenderer icon;

        internal bool Invulnerable => Time.time < invulnerableUntil;

        private void Awake()
        {
            data = GetComponent<CharacterData>();
            player = GetComponent<Player>();
            // Negative configured charges count as none.
            Charges = Mathf.Max(0, TfConfig.DfCharges.Value);
            TfRegistry<TfDefib>.All.Add(this);
        }

        internal static void RearmAll()
        {
            TfRegistry<TfDefib>.ForEach(d =>
            {
                d.Charges = Mathf.Max(0, TfConfig.DfCharges.Value);
                d.invulnerableUntil = 0f;
            });
        }

        // Called by the harmony patch on every DoDamage, before anything is applied.
        internal bool Intercept(Vector2 damage, bool lethal, bool ignoreBlock)
        {
            // Without character data nothing can be judged, so the hit goes through untouched.
            if (data == null) return true;

            // Still in the invulnerable window swallows any hit, non-lethal or not.
            if (Invulnerable && damage != Vector2.zero) return false;

            // Only lethal, non-zero hits on a living, playing character can use a charge;
            // everything else passes through.
            if (!lethal || data.dead || !data.isPlaying || damage == Vector2.zero) return true;
            if (data.block != null && data.block.IsBlocking() && !ignoreBlock) return true; // the block already handles this one
            // A charge is spent only when the hit's magnitude would bring health to zero or below.
            // With 30 health, a hit of magnitude 30 triggers, 29.9 does not.
            if (data.health - damage.magnitude > 0f || Charges <= 0) return true;

            Charges--;
            // The window starts before health is reset, so any further hit in the same frame is
            // swallowed by the check above.
            invulnerableUntil = Time.time + Mathf.Max(0f, TfConfig.DfInvulnerable.Value);
            // Revive share is clamped to 1%-100% of max health and never below 1 health. With max
            // 100 and a 0.25 share, health becomes 25.
            data.health = Mathf.Max(1f, data.maxHealth * Mathf.Clamp(TfConfig.DfRevive.Value, 0.01f, 1f));
            Shock();
            // False tells the patch to skip DoDamage entirely, so the killing hit is never
            // applied.
            return false;
        }

        private void Shock()
        {
            TfLog.First("defib", "Defibrillator cancelled a lethal hit for the first time.");
            Sfx.Play("tf_defib", 1f, 1f, 0f);

            Vector2 p = transform.position;
            // The radius never drops below 0.5 even if configured smaller.
            float radius = Mathf.Max(0.5f, TfConfig.DfShockRadius.Value);

            // The effect is shown wherever the player is visible; only the owner's client deals the damage.
            if (player != null && ElnoTix.Core.BodyVisibility.Visible(player))
            {
                Fx.Flash(p, radius * 1.6f, TfColors.A(TfColors.Cyan, 0.85f), 0.22f);
                Fx.Ring(p, 0.5f, radius * 2f, TfColors.A(TfColors.Yellow, 0.95f), 0.35f);
                Fx.Ring(p, 0.4f, radius * 1.3f, TfColors.A(Color.white, 0.9f), 0.25f);
                for (int i = 0; i < 8; i++)
                {
                    float ang = i * Mathf.PI / 4f + UnityEngine.Random.Range(-0.2f, 0.2f);
                    TfFx.Arc(p, p + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * radius,
                        i % 2 == 0 ? TfColors.Cyan : TfColors.Yellow, 0.1f, 0.25f, 5);
                }
                Sprite icon = Fx.Sprite("tf_defib", 0.5f, 0.5f);
                if (icon != null) Fx.Spawn(icon, p + Vector2.up * 1.6f, 0f, 0.8f, 1.8f, Color.white, 0.6f, 21);
                Fx.Shake(Vector2.up * 1.5f);
            }

            // Visuals play on every peer that sees the player; past this point only the owner's
            // client continues, so damage and knock are applied once.
            if (player == null || data == null || !Players.IsLocal(data)) return;

            float dmg = Mathf.Max(0f, TfConfig.DfShockDamage.Value)
                      * Core.Technique.DamageScale(data.weaponHandler != null ? data.weaponHandler.gun : null);
            float launch = Mathf.Max(0f, TfConfig.DfShockLaunch.Value);
            foreach (Player e in TfNet.Enemies(player))
            {
                Vector2 to = (Vector2)e.transform.position - p;
                float d = to.magnitude;
                // The victim's own radius is added so a body whose edge is inside the ring counts
                // as hit.
                if (d > radius + Players.Radius(e)) continue;
                // An enemy almost on the centre gets a straight-up direction instead of a
                // near-zero vector.
                Vector2 n = d > 0.05f ? to / d : Vector2.up;
                if (dmg > 0f) Core.Technique.HitAnyone(e, player, n, dmg, 0f, 0.3f);
                if (launch > 0f)
                    TfNet.Knock(e, (n + Vector2.up * 0.4f).normalized * launch, 0.6f);
            }
        }

        private void Update()
        {
            if (data == null) return;
            // The icon stays up during invulnerability even when no charges are left, so the
            // flicker can still be seen.
            bool showIcon = (Charges > 0 || Invulnerable) && !data.dead && data.isPlaying && player != null
                            && BodyVisibility.Visible(player);
            if (!showIcon)
            {
                if (icon != null) icon.enabled = false;
                return;
            }
            if (icon == null)
                icon = Fx.MakeSprite("GV_TfDefibIcon",
                    Fx.Sprite("tf_defib", 0.5f, 0.5f) ?? Visuals.StarSprite, Color.white, 28);

            icon.enabled = true;
            // Offsets and size follow the player's scale so the icon stays beside a grown or
            // shrunk body.
            float s = Mathf.Abs(transform.lossyScale.x);
            float p = 0.4f * s * (1f + 0.08f * Mathf.Sin(Time.time * 5f));
            icon.transform.position = transform.position + new Vector3(0.78f * s, 1.05f * s, 0f);
            icon.transform.localScale = new Vector3(p, p, 1f);
            // Flicker while invulnerable.
            icon.color = Invulnerable
                ? new Color(1f, 1f, 1f, 0.5f + 0.5f * Mathf.Sin(Time.time * 30f))
                : new Color(1f, 1f, 1f, 0.85f);
        }

        private void OnDisable()
        {
            if (icon != null) icon.enabled = false;
        }
        private void OnDestroy()
        {
            // Removal from the registry keeps RearmAll from touching destroyed components.
            TfRegistry<TfDefib>.All.Remove(this);
            if (icon != null) Destroy(icon.gameObject);
        }
    }

    // DoDamage is the chokepoint for health loss, with the final damage vector in hand, so one prefix
    // covers everything that counts as "killed you". DoDamage is private, so nameof() is out.
    // A very low priority so the other prefixes have had their say before this one.
    [HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    internal static class TfDefibPatch
    {
        [HarmonyPriority(Priority.VeryLow)]
        private static bool Prefix(HealthHandler __instance, CharacterData ___data, Vector2 damage,
            bool lethal, bool ignoreBlock, bool __runOriginal)
        {
            // Another prefix already skipped the original: nothing to do here.
            if (!__runOriginal || ___data == null || __instance == null || __instance.isRespawning) return true;
            try
            {
                TfDefib d = ___data.GetComponent<TfDefib>();
                // Players without the card always let the original run.
                return d == null || d.Intercept(damage, lethal, ignoreBlock);
            }
            catch (Exception e)
            {
                TfLog.Warn("defib", "Defibrillator: " + e.Message);
                return true; // a broken card must never hide a hit
            }
        }
    }

    // ---------------- Thermal Bore -------------------------------------------------
    //
    // Bullets have a chance (more with each extra copy) to blow a crater into the map where they hit.
    //
    // Every peer does the identical circle subtraction from the synced hit point, so the hole lines up
    // everywhere.

    public class TfThermalBore : MonoBehaviour
    {
        internal const string CardName = "Thermal Bore";

        internal static float Chance(Player p)
        {
            int copies = Copies.Of<TfThermalBore>(p);
            if (copies <= 0) return 0f;
            // The first copy gives the base chance and each extra copy adds the per-copy amount,
            // capped by the maximum and then by 0..1. Base 0.2, per copy 0.1, three copies: 0.4.
            return Mathf.Clamp01(Mathf.Min(TfConfig.TbChance.Value
                                           + Mathf.Max(0f, TfConfig.TbPerCopy.Value) * (copies - 1), TfConfig.TbChanceMax.Value));
        }

        internal static void Blast(Player owner, Vector2 hitPoint, Vector2 vel)
        {
            if (owner == null) return;
            // Intervals are per owner, until ClearAll.
            if (NextBlast.TryGetValue(owner.playerID, out float next) && Time.time < next) return;
            NextBlast[owner.playerID] = Time.time + Mathf.Max(0f, TfConfig.TbBlastInterval.Value);
            Vector2 dir = vel.sqrMagnitude > 0.01f ? vel.normalized : Vector2.down;
            float r = Mathf.Max(0.3f, TfConfig.TbBlastRadius.Value);
            // The crater centre is pushed 30% of the radius along the travel direction.
            // RPCA_TfBoreBlast steps back by the same amount for the visuals, so they appear at
            // the surface.
            Vector2 at = hitPoint + dir * (0.3f * r); // just inside the wall it hit
            // Runs locally first, then on the other peers with identical numbers, so every peer
            // cuts the same circle.
            RPCA_TfBoreBlast(at.x, at.y, r, dir.x, dir.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(TfThermalBore), nameof(RPCA_TfBoreBlast),
                at.x, at.y, r, dir.x, dir.y);

            // Separate knobs for the blast's damage and shove.
            float dmg = Mathf.Max(0f, TfConfig.TbBlastDamage.Value)
                      * Core.Technique.DamageScale(owner.data != null && owner.data.weaponHandler != null ? owner.data.weaponHandler.gun : null);
            float launch = Mathf.Max(0f, TfConfig.TbBlastLaunch.Value);
            if (dmg > 0f || launch > 0f)
                TfNet.Shockwave(owner, hitPoint, r + 0.4f, dmg, launch);
        }

        internal static void ClearAll()
        {
            NextBlast.Clear();
        }

        [UnboundRPC]
        public static void RPCA_TfBoreBlast(float x, float y, float radius, float dx, float dy)
        {
            Vector2 p = new Vector2(x, y);
            Vector2 dir = new Vector2(dx, dy);
            // A near-zero direction falls back to straight down before normalizing, avoiding a
            // zero vector.
            if (dir.sqrMagnitude < 1e-4f) dir = Vector2.down;
            dir.Normalize();

            TfTerrain.Circle(p, radius, CardName);

            Vector2 at = p - dir * (0.3f * radius);
            TfFx.Blast(at, radius * 0.75f, TfColors.Orange, TfColors.Yellow);
            TfFx.Rubble(at, -dir, 22);
            // Extra clouds inside the crater for weight, since the stock burst is small.
            Color dust = new Color(0.62f, 0.58f, 0.54f, 1f);
            for (int i = 0; i < 7; i++)
            {
                Vector2 vel = (-dir + UnityEngine.Random.insideUnitCircle * 0.9f).normalized
                             * UnityEngine.Random.Range(4f, 9f) + Vector2.up * 2f;
                Fx.Drift(Visuals.DotSprite, at + UnityEngine.Random.insideUnitCircle * radius * 0.5f, vel,
                    UnityEngine.Random.Range(0.2f, 0.42f), dust, UnityEngine.Random.Range(0.45f, 0.8f),
                    UnityEngine.Random.Range(-400f, 400f), 16);
            }
            Fx.Shake(-dir * 0.4f);
            Sfx.Play("tf_boom", 0.5f, UnityEngine.Random.Range(1.2f, 1.35f), 0f);
            TfLog.First("bore", $"Thermal Bore blew a chunk out of the map for the first time " +
                                $"(r {radius:0.0}).");
        }

        private static readonly Dictionary<int, float> NextBlast = new Dictionary<int, float>();
    }

    // The red-hot slug itself: a bright core inside a glow, both scaled so they read the same at any
    // bullet size.
    public class TfBoreBullet : MonoBehaviour
    {
        internal bool Used;
        private SpriteRenderer heat;
        private SpriteRenderer core;

        internal void Init()
        {
            heat = Fx.MakeSprite("GV_TfBoreHeat", Visuals.GlowSprite, TfColors.A(TfColors.Orange, 0.85f), 15, transform);
            heat.transform.localPosition = Vector3.zero;
            core = Fx.MakeSprite("GV_TfBoreCore", Visuals.StarSprite, TfColors.A(TfColors.Yellow, 1f), 16, transform);
            core.transform.localPosition = Vector3.zero;
        }

        private void Update()
        {
            if (core == null || heat == null) return;
            Vector3 s = transform.lossyScale;
            // Dividing by the bullet's world scale keeps the glow a constant size on screen while
            // it stays parented to the bullet. A guard avoids dividing by a near-zero scale.
            float inv = Mathf.Abs(s.x) > 0.001f ? 1f / Mathf.Abs(s.x) : 1f; // render at fixed size, follow the bullet
            float flick = 1f + 0.18f * Mathf.Sin(Time.time * 30f);
            heat.transform.localScale = new Vector3(1.1f * flick * inv, 1.1f * flick * inv, 1f);
            core.transform.localScale = new Vector3(0.55f * inv, 0.55f * inv, 1f);
            core.transform.Rotate(0f, 0f, 540f * Time.deltaTime);
            // Alternates yellow and white every two frames for a flicker.
            core.color = TfColors.A(Time.frameCount % 4 < 2 ? TfColors.Yellow : Color.white, 1f);
        }
    }

    // ---------------- RPG-7 --------------------------------------------------------
    //
    // When off cooldown, a shot also fires an unguided rocket.
    //
    // The owner's client decides when it fires and where it goes, then launches the rocket on every
    // peer - its own included - so the visuals and the damage stay in step. On impact the rocket
    // explodes, cuts a crater, and the owner's client applies damage and knockback.

    public class TfRpg : Core.Technique
    {
        internal const string CardName = "RPG-7";

        private int nextId = 1;
        internal float readyAt;
        private SpriteRenderer icon;

        protected override void Awake()
        {
            base.Awake();
            TfRegistry<TfRpg>.All.Add(this);
        }

        internal static void RearmAll()
        {
            TfRegistry<TfRpg>.ForEach(r => r.readyAt = 0f);
        }

        /// <summary>
        /// Copies counted are clamped to at least 1 and at most the configured maximum.
        /// </summary>
        internal static int CopiesOf(Player p) { return Mathf.Clamp(Copies.Of<TfRpg>(p), 1, Mathf.Max(1, TfConfig.RpgMaxCopies.Value)); }
        /// <summary>
        /// Each copy beyond the first adds the per-copy fraction. Damage 40, per copy 0.5, three
        /// copies: 40 * 2 = 80.
        /// </summary>
        internal static float DamageFor(Player p) { return Mathf.Max(0f, TfConfig.RpgDamage.Value) * (1f + Mathf.Max(0f, TfConfig.RpgPerCopy.Value) * (CopiesOf(p) - 1)); }

        // Called by the patch after each real shot. Fires a rocket if it's this peer's card and
        // nothing's cooling down.
        internal void OnOwnShot()
        {
            if (!IsLocal || !Alive || Time.time < readyAt) return;
            Vector2 aim = AimOwner();
            Vector2 muzzle = Ahead(transform.position, aim, Players.Radius(player) + 0.45f);
            // Cooldown is at least half a second whatever the configuration says.
            readyAt = Time.time + Mathf.Max(0.5f, TfConfig.RpgCooldown.Value);
            // Each rocket gets a per-owner id so the boom RPC can remove the right one on every
            // peer.
            int id = nextId++;
            RPCA_TfRpgLaunch(player.playerID, id, muzzle.x, muzzle.y, aim.x, aim.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(TfRpg), nameof(RPCA_TfRpgLaunch),
                player.playerID, id, muzzle.x, muzzle.y, aim.x, aim.y);
            TfLog.First("rpg", "RPG-7 rocket fired for the first time.");
        }

        // Runs on everyone: called directly by the owner and through RPC_Others for the other peers.
        [UnboundRPC]
        public static void RPCA_TfRpgLaunch(int playerID, int id, float x, float y, float dx, float dy)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null) return;
            TfRpg rpg = p.GetComponent<TfRpg>();
            if (rpg != null)
            {
                // Keeps the rocket icon in step on the other peers too.
                rpg.readyAt = Mathf.Max(rpg.readyAt, Time.time + Mathf.Max(0.5f, TfConfig.RpgCooldown.Value) - 0.1f);
            }
            Vector2 muzzle = new Vector2(x, y);
            Vector2 aim = new Vector2(dx, dy).normalized;
            TfRocket.Spawn(p, id, muzzle, aim);
            Fx.Flash(muzzle, 1.6f, TfColors.A(TfColors.Orange, 0.9f), 0.12f);
            Fx.Sparks(muzzle - aim * 0.8f, -aim, 50f, 10, 4f, 10f, TfColors.Yellow, 0.3f, 0.12f);
            for (int i = 0; i < 4; i++)
                Fx.Drift(Visuals.GlowSprite, muzzle - aim * (0.6f + i * 0.3f),
                    -aim * 3f + UnityEngine.Random.insideUnitCircle, 0.7f, TfColors.Smoke, 0.6f, 0f, 12);
            Sfx.Play("tf_rpg", 0.9f, UnityEngine.Random.Range(0.96f, 1.04f), 0f);
        }

        [UnboundRPC]
        public static void RPCA_TfRpgBoom(int playerID, int id, float x, float y)
        {
            Player p = Players.ById(playerID);
            Vector2 at = new Vector2(x, y);
            // The rocket is removed before effects run, on every peer that receives the boom.
            TfRocket.Remove(playerID, id);

            float radius = Mathf.Max(0.5f, TfConfig.RpgRadius.Value);
            TfFx.Blast(at, radius, TfColors.Orange, TfColors.Yellow);
            TfFx.Confetti(at, 10, 12f, 0.5f);
            TfFx.Rubble(at, Vector2.up, 14);
            Fx.Shake(Vector2.up * 3f);
            Sfx.Play("tf_boom", 1f, UnityEngine.Random.Range(0.94f, 1.04f), 0f);
            // A crater of zero size is allowed when configured so, leaving blast without terrain
            // damage.
            TfTerrain.Circle(at, Mathf.Max(0f, TfConfig.RpgCrater.Value), CardName);
            TfLog.First("rpgboom", $"RPG-7 blast at ({x:0.0},{y:0.0}), radius {radius:0.0}.");

            // Everything above is cosmetic or terrain and runs everywhere; damage runs only on the
            // owner's client.
            if (p == null || p.data == null || !Players.IsLocal(p.data)) return;
            Gun gun = p.data.weaponHandler != null ? p.data.weaponHandler.gun : null;
            // The blast's damage is scaled like the owner's gun.
            float dmg = DamageFor(p) * Core.Technique.DamageScale(gun);
            float edge = Mathf.Clamp01(TfConfig.RpgEdge.Value);
            float launch = Mathf.Max(0f, TfConfig.RpgLaunch.Value);

            // Owner processes damage + knock for everyone in range, falling off towards the edge; the
            // knock goes through TfNet so it shoves the victim whether they're local or over the network.
            foreach (Player e in TfNet.Enemies(p))
            {
                Vector2 to = (Vector2)e.transform.position - at;
                float d = to.magnitude;
                if (d > radius + Players.Radius(e)) continue;
                // Damage scales linearly from full at the centre to the edge fraction at the
                // radius. With edge 0.3 at half radius: 0.65.
                float falloff = Mathf.Lerp(1f, edge, Mathf.Clamp01(d / radius));
                Vector2 n = d > 0.05f ? to / d : Vector2.up;
                n = (n + Vector2.up * 0.35f).normalized; // a blast shoves you up a bit, not just away
                Core.Technique.HitAnyone(e, p, n, dmg * falloff, 0f, 0.3f);
                TfNet.Knock(e, n * launch * falloff, 0.8f);
            }
            // Jump-boost: the blast shoves its own shooter up and away from where it landed (acting on your
            // own body, so local only). Only if self-launch is on and you were close to the spot.
            float selfLaunch = Mathf.Max(0f, TfConfig.RpgSelfLaunch.Value);
            if (selfLaunch > 0f && !p.data.dead)
            {
                Vector2 away = (Vector2)p.transform.position - at;
                float d = away.magnitude;
                // Self-launch only within 85% of the radius, weakening from full to half with
                // distance.
                if (d < radius * 0.85f)
                {
                    Vector2 n = d > 0.05f ? away / d : Vector2.up;
                    TfNet.SetVelocity(p, (n + Vector2.up * 0.5f).normalized * selfLaunch
                        * Mathf.Lerp(1f, 0.5f, d / radius), 0.3f, 8f);
                }
            }
        }

        // Rocket icon over the player while the rocket is ready.
        private void Update()
        {
            bool vis = data != null && !data.dead && data.isPlaying
                       && Time.time >= readyAt && player != null && ElnoTix.Core.BodyVisibility.Visible(player);
            if (!vis) { if (icon != null) icon.enabled = false; return; }
            if (icon == null) icon = Fx.MakeSprite("GV_TfRpgIcon",
                Fx.Sprite("tf_rocket", 0.5f, 0.5f) ?? Visuals.StarSprite, Color.white, 27);
            icon.enabled = true;
            float s = Mathf.Abs(transform.lossyScale.x);
            icon.transform.position = transform.position
                + new Vector3(-0.8f * s, 1.1f * s + 0.06f * Mathf.Sin(Time.time * 4f), 0f);
            icon.transform.rotation = Quaternion.Euler(0f, 0f, 45f); // the rocket's own diagonal
            icon.transform.localScale = Vector3.one * 0.55f * s;
        }
        private void OnDisable() { if (icon != null) icon.enabled = false; }
        private void OnDestroy()
        {
            TfRegistry<TfRpg>.All.Remove(this);
            if (icon != null) Destroy(icon.gameObject);
        }
    }
}
