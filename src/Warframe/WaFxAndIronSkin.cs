/*
 * Provides shared visual effect helpers and the Iron Skin ability: a per-player damage-absorbing
 * pool that, when it ends with its caster alive, can release a shrapnel burst. The caster's client
 * watches its own health, spends energy, then calls WaIronSkinOn locally and by RPC, so every
 * client records the same pool in the static WaIronSkinState dictionary keyed by player ID and
 * shows the orbiting WaIronPlates. Absorb scales incoming damage vectors down against that pool.
 * Once the skin is no longer active, the plates component removes itself, and only the owner's
 * client deals the shrapnel damage and sends its effect RPC.
 */
using System;
using System.Collections.Generic;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Warframe
{
    // ------------------------------------------------------------------
    //  Shared effect kit. Every client runs the same numbers here; only
    //  the owner's client deals damage, and every visible object is a
    //  plain local SpriteRenderer so nothing is networked per frame.
    // ------------------------------------------------------------------

    internal static class WaFx
    {
        /// <summary>
        /// Each sprite property uses the named art when Core.Fx.Sprite returns it, and otherwise
        /// falls back to a built-in sprite, so effects still draw without that art.
        /// </summary>
        internal static Sprite Wave { get { return Core.Fx.Sprite("wa_fx_wave", 0.5f, 0.5f) ?? Visuals.GlowSprite; } }
        internal static Sprite Shuriken { get { return Core.Fx.Sprite("wa_fx_shuriken", 0.5f, 0.5f) ?? Visuals.StarSprite; } }
        internal static Sprite Plate { get { return Core.Fx.Sprite("wa_fx_plate", 0.5f, 0.5f) ?? Visuals.DotSprite; } }
        internal static Sprite Snow { get { return Core.Fx.Sprite("wa_fx_snow", 0.5f, 0.5f) ?? Visuals.StarSprite; } }
        internal static Sprite MarkSigil { get { return Core.Fx.Sprite("wa_fx_mark", 0.5f, 0.5f) ?? Visuals.StarSprite; } }
        internal static Sprite Reticle { get { return Core.Fx.Sprite("wa_fx_reticle", 0.5f, 0.5f) ?? Core.Fx.RingSprite; } }
        internal static Sprite Orb { get { return Core.Fx.Sprite("wa_fx_orb", 0.5f, 0.5f) ?? Visuals.GlowSprite; } }
        internal static Sprite Fireball { get { return Core.Fx.Sprite("wa_fx_fireball", 0.5f, 0.5f) ?? Visuals.GlowSprite; } }
        internal static Sprite Dome { get { return Core.Fx.Sprite("wa_fx_dome", 0.5f, 0.5f) ?? Visuals.GlowSprite; } }
        internal static Sprite Glow { get { return Visuals.GlowSprite; } }
        internal static Sprite Ring { get { return Core.Fx.RingSprite; } }

        /// <summary>
        /// Every effect object gets the "GV_Wa" name prefix, which makes these objects easy to tell
        /// apart in the scene.
        /// </summary>
        internal static SpriteRenderer Make(string name, Sprite sprite, Color c, int order, Transform parent = null)
        {
            return Fx.MakeSprite("GV_Wa" + name, sprite, c, order, parent);
        }

        /// <summary>A brief fan of fine beams sweeping between a radius of points — the Argonaut Phase slash.</summary>
        internal static void Slash(Vector2 center, Vector2 dir, float radius, float spreadDeg, Color core, Color edge, float life = 0.18f)
        {
            // Nine segments give ten points along the arc, and each segment is drawn twice: a wide
            // faint edge beam and a narrow core beam.
            const int segs = 9;
            float baseAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            Vector2 last = Vector2.zero;
            for (int i = 0; i <= segs; i++)
            {
                float u = i / (float)segs;
                // The sweep covers baseAngle plus or minus half the spread. For a direction
                // pointing right (0°) and a 90° spread, the points run from -45° to +45° in 10°
                // steps.
                float a = (baseAngle - spreadDeg * 0.5f + spreadDeg * u) * Mathf.Deg2Rad;
                // Reach is 0.85 of the radius at both ends of the arc and the full radius in the
                // middle. With radius 4, the ends sit at 3.4 and the midpoint sits at 4.
                float reach = radius * (0.85f + 0.15f * Mathf.Sin(u * Mathf.PI));
                Vector2 p = center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * reach;
                // The first point only seeds last; beams start from the second point.
                if (i > 0)
                {
                    // Heavier in the middle of the sweep, like a real blade arc.
                    float w = 0.12f + 0.3f * Mathf.Sin(u * Mathf.PI);
                    // The edge beam is 2.2 times wider and lives 1.2 times longer than the core,
                    // so a faint fringe lingers after the core is gone.
                    Fx.Beam(last, p, w * 2.2f, WaColors.A(edge, 0.55f), life * 1.2f);
                    Fx.Beam(last, p, w, core, life);
                }
                last = p;
            }
            // Sparks burst at 80% of the radius along the aim direction, near the tip of the
            // sweep.
            Fx.Sparks(center + dir * radius * 0.8f, dir, 70f, 8, 6f, 14f, edge, 0.25f, 0.11f);
        }

        /// <summary>A jagged bolt between two points.</summary>
        internal static void Lightning(Vector2 a, Vector2 b, Color c, float width = 0.09f, float life = 0.12f, int kinks = 5)
        {
            Vector2 d = b - a;
            float len = d.magnitude;
            // Points closer than 0.05 draw nothing, and this also keeps the division by len below
            // from approaching zero.
            if (len < 0.05f) return;
            Vector2 perp = new Vector2(-d.y, d.x) / len;
            Vector2 last = a;
            for (int i = 1; i <= kinks; i++)
            {
                float u = i / (float)kinks;
                // Inner points jitter sideways by up to ±0.18 × min(len, 3), so no more than ±0.54
                // units. The last point is pinned to b, so the bolt always ends on its target.
                // When kinks is zero or less, no beam is drawn.
                Vector2 p = i == kinks ? b : a + d * u + perp * UnityEngine.Random.Range(-0.18f, 0.18f) * Mathf.Min(len, 3f);
                Fx.Beam(last, p, width, c, life);
                last = p;
            }
        }

        /// <summary>Radial spokes — the bright ring of a runic sigil.</summary>
        internal static void Rays(Vector2 at, int n, float r0, float r1, Color c, float width, float life)
        {
            // The starting angle is random, and the spokes are spaced evenly at 360/n degrees;
            // eight spokes sit 45° apart. When n is zero the loop never runs, so the division is
            // never reached.
            float phase = UnityEngine.Random.Range(0f, 360f);
            for (int i = 0; i < n; i++)
            {
                float a = (phase + i * 360f / n) * Mathf.Deg2Rad;
                Vector2 dir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                Fx.Beam(at + dir * r0, at + dir * r1, width, c, life);
            }
        }

        /// <summary>Expanding sigil ring released when a move is channelled, tinted per move.</summary>
        internal static void Cast(Player p, Color c)
        {
            // Nothing is drawn for a missing player or one whose body is hidden.
            if (p == null || !BodyVisibility.Visible(p)) return;
            Vector2 at = (Vector2)p.transform.position;
            // The player's scale multiplies every radius, so the sigil grows with the body.
            float s = WaAim.Scale(p);
            Fx.Ring(at, 0.4f * s, 2.6f * s, WaColors.A(WaColors.Gold, 0.85f), 0.28f);
            Fx.Ring(at, 0.2f * s, 1.8f * s, WaColors.A(c, 0.9f), 0.22f);
            Fx.Star(at + Vector2.up * 0.9f * s, 1.1f * s, WaColors.PaleGold, 0.25f);
        }
    }

    /// <summary>Follows its player for a while; showing the same tag again extends it.</summary>
    public class WaAura : MonoBehaviour
    {
        /// <summary>
        /// Looks through the player's children, inactive ones included, for an aura with the same
        /// tag. A match has its remaining time raised to at least the new seconds and its age
        /// reset, while its colour and size stay as they were. Example: an aura with life 5 and age
        /// 3 (2 seconds left) shown again for 4 seconds becomes life 4, age 0.
        /// </summary>
        internal static void Show(Player p, string tag, Color c, float seconds, float size = 2.6f)
        {
            if (p == null || seconds <= 0f) return;
            foreach (var existing in p.GetComponentsInChildren<WaAura>(true))
            {
                if (existing == null || existing.key != tag) continue;
                existing.life = Mathf.Max(existing.life - existing.age, seconds);
                existing.age = 0f;
                return;
            }
            // The aura is parented to the player, so it follows the player without any position
            // updates.
            var go = new GameObject("GV_WaAura_" + tag);
            go.transform.SetParent(p.transform, false);
            var a = go.AddComponent<WaAura>();
            a.player = p;
            a.key = tag;
            a.color = c;
            a.life = seconds;
            a.size = size;
            // The glow uses order 12 and the ring order 13, so the ring draws above the glow.
            a.glow = WaFx.Make("AuraGlow", Visuals.GlowSprite, c, 12, go.transform);
            a.ring = WaFx.Make("AuraRing", Fx.RingSprite, c, 13, go.transform);
        }

        /// <summary>
        /// Destroys every aura on the player that carries this tag, not just the first one found.
        /// </summary>
        internal static void Hide(Player p, string tag)
        {
            if (p == null) return;
            foreach (var a in p.GetComponentsInChildren<WaAura>(true))
                if (a != null && a.key == tag) Destroy(a.gameObject);
        }

        private Player player;
        private SpriteRenderer glow, ring;
        private Color color;
        private float life, age, size;
        private string key;

        private void Update()
        {
            age += Time.deltaTime;
            // The aura ends once its player is gone or its life has run out.
            if (player == null || age >= life) { Destroy(gameObject); return; }
            bool show = BodyVisibility.Visible(player);
            glow.enabled = ring.enabled = show;
            if (!show) return;
            // Fades in over the first 0.1 s and out over the last 0.3 s. With life 2 and age 1.85,
            // the fade is 0.15 / 0.3 = 0.5.
            float fade = Mathf.Clamp01((life - age) / 0.3f) * Mathf.Clamp01(age / 0.1f);
            // k is the player's world x scale. breathe keeps a floor of 0.8 of that scale, and
            // dividing by k undoes the parent's scale, so the world size comes out close to
            // breathe. Example: size 2.6 and k 2 give breathe 5.2, a local scale of 2.6, and a
            // world size of 5.2.
            float k = Mathf.Abs(player.transform.lossyScale.x);
            float breathe = size * Mathf.Max(0.8f, k) * (1f + 0.06f * Mathf.Sin(age * 9f));
            float inv = 1f / Mathf.Max(0.01f, k);
            glow.transform.localScale = new Vector3(breathe * inv, breathe * inv, 1f);
            glow.color = WaColors.A(color, color.a * 0.35f * fade);
            float r = breathe * 0.75f * inv * (1f + 0.1f * Mathf.Sin(age * 5f + 1f));
            ring.transform.localScale = new Vector3(r, r, 1f);
            // The ring turns 90° per second.
            ring.transform.localRotation = Quaternion.Euler(0f, 0f, age * 90f);
            ring.color = WaColors.A(color, color.a * 0.7f * fade);
        }
    }

    /// <summary>A fixed set of local sprites, shown, hidden and destroyed together.</summary>
    internal sealed class WaSprites
    {
        /// <summary>
        /// Sprites are made without a parent, so they stay where their owner places them each
        /// frame.
        /// </summary>
        private readonly List<SpriteRenderer> list = new List<SpriteRenderer>();

        internal SpriteRenderer Add(string name, Sprite sprite, Color c, int order)
        {
            SpriteRenderer s = WaFx.Make(name, sprite, c, order);
            list.Add(s);
            return s;
        }

        internal void Show(bool on)
        {
            foreach (var s in list) if (s != null) s.enabled = on;
        }

        /// <summary>
        /// Clears the list after destroying, so a second call does nothing.
        /// </summary>
        internal void Destroy()
        {
            foreach (var s in list) if (s != null) UnityEngine.Object.Destroy(s.gameObject);
            list.Clear();
        }
    }

    // ------------------------------------------------------------------
    //  Mag — Iron Skin / Tectonic Shrapnel. A damage absorbing shield and
    //  its finisher.
    // ------------------------------------------------------------------

    internal static class WaIronSkinState
    {
        /// <summary>
        /// Pool is what is left to absorb and Start is the initial pool, used for the plate
        /// fraction. Until is the expiry time, and Absorbed is the running total. Broken stays set
        /// after the pool drains.
        /// </summary>
        internal sealed class Skin
        {
            public float Pool, Start, Until, Absorbed;
            public bool Broken;
        }

        /// <summary>
        /// Holds one skin per player ID. Set replaces any earlier skin, which resets Absorbed and
        /// Broken.
        /// </summary>
        private static readonly Dictionary<int, Skin> Skins = new Dictionary<int, Skin>();
        /// <summary>
        /// This throttle is shared by all players, not kept per player.
        /// </summary>
        private static float lastSpark;

        internal static void Set(Player p, float pool, float seconds)
        {
            if (p == null) return;
            Skins[p.playerID] = new Skin { Pool = pool, Start = pool, Until = Time.time + seconds };
        }

        internal static Skin Get(Player p)
        {
            Skin s;
            return p != null && Skins.TryGetValue(p.playerID, out s) ? s : null;
        }

        internal static bool Active(Player p)
        {
            Skin s = Get(p);
            // A skin counts as active only if it exists, is not broken, has pool left and has not
            // expired.
            return s != null && !s.Broken && s.Pool > 0f && Time.time < s.Until;
        }

        /// <summary>Take damage off a hit's vector while the skin holds.</summary>
        internal static void Absorb(Player p, ref Vector2 damage)
        {
            Skin s;
            if (p == null || !Skins.TryGetValue(p.playerID, out s) || s.Broken || s.Pool <= 0f || Time.time >= s.Until) return;
            float mag = damage.magnitude;
            // Zero-length hits leave the pool untouched and also avoid dividing by zero below.
            if (mag <= 0f) return;
            // The damage keeps its direction and shrinks by the absorbed part. With pool 30 and a
            // hit of 50, 30 is taken and the damage is scaled by 20/50 = 0.4, leaving the pool at
            // 0. A hit of 10 against a pool of 30 becomes a zero vector.
            float taken = Mathf.Min(s.Pool, mag);
            damage *= (mag - taken) / mag;
            s.Pool -= taken;
            s.Absorbed += taken;
            // Spark and clang feedback plays at most once every 0.05 s.
            if (Time.time - lastSpark > 0.05f && BodyVisibility.Visible(p))
            {
                lastSpark = Time.time;
                Fx.Sparks(p.transform.position, Vector2.up, 360f, 8, 4f, 10f, WaColors.PaleGold, 0.22f, 0.1f);
                Sfx.Play("wa_clang", 0.5f, UnityEngine.Random.Range(0.9f, 1.15f));
            }
            // Anything at or below 0.01 counts as empty. Broken then holds until Set or Clear
            // replaces or removes the skin.
            if (s.Pool <= 0.01f)
            {
                s.Broken = true;
                WaLog.Once("ironskin_break", "Iron Skin broke after absorbing " + s.Absorbed.ToString("0") + " damage.");
            }
        }

        internal static void Clear(Player p) { if (p != null) Skins.Remove(p.playerID); }
        internal static void ClearAll() { Skins.Clear(); }
    }

    /// <summary>Per-player token. The damage hook lives in WaArmorPatch.</summary>
    public class WaIronSkinEffect : Technique, IWaUser
    {
        /// <summary>
        /// Marks the end of the cooldown. WaIronSkinOn also sets it on every client that receives
        /// the cast.
        /// </summary>
        internal float readyAt;
        /// <summary>
        /// Records whether this client saw its own skin active, so the change from active to
        /// inactive can be detected.
        /// </summary>
        private bool wasActive;

        protected override void Awake()
        {
            base.Awake();
            // Registers the instance so RearmAll can reach every live instance.
            WaRegistry<WaIronSkinEffect>.All.Add(this);
        }

        private void Start() { WaEnergy.Ensure(player); }

        private void OnDestroy()
        {
            WaRegistry<WaIronSkinEffect>.All.Remove(this);
        }

        /// <summary>
        /// Resets the cooldown and the active flag on every registered instance.
        /// </summary>
        internal static void RearmAll() { WaRegistry<WaIronSkinEffect>.ForEach(e => { e.readyAt = 0f; e.wasActive = false; }); }
        /// <summary>
        /// Clearing the flag means a skin that ends while this component is disabled will not
        /// trigger shrapnel later.
        /// </summary>
        private void OnDisable() { wasActive = false; }

        private void Update()
        {
            // Only the owning client casts and watches the skin; other clients learn of a cast
            // through the RPC.
            if (!IsLocal || data == null) return;
            bool active = WaIronSkinState.Active(player);
            // Shrapnel fires when the skin stops being active, whether it broke or ran out of
            // time, provided the caster is alive and has the shrapnel component.
            if (wasActive && !active && Alive)
            {
                wasActive = false;
                if (GetComponent<WaIronShrapnelEffect>() != null) OwnerShrapnel();
            }
            // No new cast happens while the skin is active, while the caster is dead, during the
            // cooldown, or when maxHealth is 0. The last check also protects the division below.
            if (active || !Alive || Time.time < readyAt || data.maxHealth <= 0f) return;
            // Casts only when the health fraction is below the threshold clamped to 0..1. With a
            // threshold of 0.35, 30/100 = 0.3 casts and 40/100 does not.
            if (data.health / data.maxHealth >= Mathf.Clamp01(WaCfg.IsThreshold.Value)) return;
            WaEnergy e = WaEnergy.Of(player);
            // If energy is short, readyAt is left unchanged, so the check runs again next frame.
            if (e == null || !e.TrySpend(WaCfg.IsCost.Value)) return;
            readyAt = Time.time + Mathf.Max(0.5f, WaCfg.IsCooldown.Value);
            int copies = Copies.Capped<WaIronSkinEffect>(player, WaCfg.IsMaxCopies.Value);
            // Example: IsPool 100, IsPoolPerCopy 0.5 and 3 capped copies give 100 × (1 + 0.5 × 2)
            // = 200.
            float pool = Mathf.Max(1f, WaCfg.IsPool.Value) * (1f + Mathf.Max(0f, WaCfg.IsPoolPerCopy.Value) * (copies - 1));
            float seconds = Mathf.Max(0.5f, WaCfg.IsSeconds.Value);
            // Applies the cast locally first and then sends the computed pool and seconds to the
            // other clients, so every client records the same values.
            WaIronSkinOn(player.playerID, pool, seconds);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(WaIronSkinEffect), nameof(WaIronSkinOn), player.playerID, pool, seconds);
            wasActive = true;
            WaLog.Once("ironskin", "Iron Skin cast at " + data.health.ToString("0") + "/" + data.maxHealth.ToString("0") + " HP (absorb " + pool.ToString("0") + ").");
        }

        /// <summary>Released when the skin ends while its caster is still alive.</summary>
        private void OwnerShrapnel()
        {
            // The skin stays in the dictionary after it breaks or expires, so its Absorbed total
            // can still be read here.
            WaIronSkinState.Skin s = WaIronSkinState.Get(player);
            float absorbed = s != null ? s.Absorbed : 0f;
            // Example: ShDamage 20, gun scale 1, 150 absorbed and ShAbsorbed 0.2 give 20 + 30 =
            // 50.
            float dmg = Mathf.Max(0f, WaCfg.ShDamage.Value) * WaNet.GunScale(player) + absorbed * Mathf.Max(0f, WaCfg.ShAbsorbed.Value);
            float radius = Mathf.Max(1f, WaCfg.ShRadius.Value);
            Vector2 at = (Vector2)transform.position;
            // Every client plays the burst effect, but damage is only applied on this client, by
            // the loop below.
            WaShrapnelFx(player.playerID, at.x, at.y, radius);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(WaIronSkinEffect), nameof(WaShrapnelFx), player.playerID, at.x, at.y, radius);
            if (PlayerManager.instance == null) return;
            foreach (Player p in PlayerManager.instance.players)
            {
                if (!WaAim.IsEnemy(player, p)) continue;
                Vector2 rel = (Vector2)p.transform.position - at;
                float dist = rel.magnitude;
                // The reach includes the target's own radius, so a body overlapping the rim still
                // counts.
                if (dist > radius + Players.Radius(p)) continue;
                // Blocking players take neither the damage nor the launch.
                if (WaNet.Blocking(p)) continue;
                // Full damage at the centre, half at the rim.
                float d = dmg * Mathf.Lerp(1f, 0.5f, Mathf.Clamp01(dist / radius));
                // Halfway to the rim, the multiplier is 0.75. When the target sits on the centre,
                // the push points straight up.
                Vector2 dir = dist > 0.01f ? rel / dist : Vector2.up;
                WaNet.Damage(p, player, dir, d);
                // The launch follows the outward direction with a fixed upward push of 3 added.
                WaNet.Launch(p, dir * Mathf.Max(0f, WaCfg.ShLaunch.Value) + Vector2.up * 3f, 0.35f);
            }
            WaLog.Once("shrapnel", "Iron Shrapnel burst for " + dmg.ToString("0") + " (absorbed " + absorbed.ToString("0") + ").");
        }

        [UnboundRPC]
        public static void WaIronSkinOn(int playerID, float pool, float seconds)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead) return;
            WaIronSkinEffect e = p.GetComponent<WaIronSkinEffect>();
            if (e != null) e.readyAt = Time.time + Mathf.Max(0.5f, WaCfg.IsCooldown.Value);
            WaIronSkinState.Set(p, pool, seconds);
            WaIronPlates.Show(p);
            WaFx.Cast(p, WaColors.Iron);
            Sfx.Play("wa_ironskin", 0.85f, 1f);
        }

        [UnboundRPC]
        public static void WaShrapnelFx(int playerID, float x, float y, float radius)
        {
            Vector2 at = new Vector2(x, y);
            Fx.Flash(at, 3.5f, WaColors.A(WaColors.PaleGold, 0.9f), 0.18f);
            Fx.Ring(at, 0.5f, radius * 2f, WaColors.A(WaColors.Iron, 0.85f), 0.35f);
            int plates = 14;
            for (int i = 0; i < plates; i++)
            {
                float a = (i * 360f / plates + UnityEngine.Random.Range(-8f, 8f)) * Mathf.Deg2Rad;
                Vector2 to = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * UnityEngine.Random.Range(radius * 2.4f, radius * 3.4f);
                Fx.Drift(WaFx.Plate, at, to, 0.35f, WaColors.Iron, 0.45f, UnityEngine.Random.Range(-720f, 720f));
            }
            Fx.Shake(Vector2.up * 1.5f);
            Sfx.Play("wa_shrapnel", 0.9f, 1f);
        }
    }

    /// <summary>Six plates circling the caster for the skin's lifetime, thinning as it breaks.</summary>
    public class WaIronPlates : MonoBehaviour
    {
        /// <summary>
        /// The number of orbiting plates; the intact count is derived from it.
        /// </summary>
        private const int Count = 6;
        private Player player;
        private readonly WaSprites sprites = new WaSprites();
        private readonly SpriteRenderer[] plates = new SpriteRenderer[Count];
        private SpriteRenderer sheen;
        private float age;

        internal static void Show(Player p)
        {
            // If plates are already showing, only their age is reset, which restarts the spin, and
            // no second set is made.
            var old = p.GetComponent<WaIronPlates>();
            if (old != null) { old.age = 0f; return; }
            var ironPlates = p.gameObject.AddComponent<WaIronPlates>();
            ironPlates.player = p;
            // The sheen uses order 12 and the plates order 18, so the plates draw on top.
            ironPlates.sheen = ironPlates.sprites.Add("IronSheen", WaFx.Glow, WaColors.A(WaColors.Iron, 0.4f), 12);
            for (int i = 0; i < Count; i++)
                ironPlates.plates[i] = ironPlates.sprites.Add("IronPlate", WaFx.Plate, WaColors.Iron, 18);
        }

        private void Update()
        {
            age += Time.deltaTime;
            WaIronSkinState.Skin s = WaIronSkinState.Get(player);
            // Once the skin is inactive, the break burst plays only if the skin broke, so expiry
            // ends silently. The component then removes itself and OnDestroy frees its sprites.
            if (!WaIronSkinState.Active(player))
            {
                if (s != null && s.Broken && BodyVisibility.Visible(player))
                {
                    Vector2 at = (Vector2)player.transform.position;
                    Fx.Sparks(at, Vector2.up, 360f, 16, 6f, 14f, WaColors.Iron, 0.35f, 0.16f);
                    Fx.Ring(at, 0.3f, 2.6f, WaColors.A(WaColors.PaleGold, 0.8f), 0.25f);
                    Sfx.Play("wa_ironbreak", 0.8f, 1f);
                }
                Destroy(this);
                return;
            }
            bool show = BodyVisibility.Visible(player);
            sprites.Show(show);
            if (!show) return;
            // frac is the share of the pool left. The intact plate count is ceil(frac × 6). With
            // 40 of 100 left, 2.4 rounds up to 3 bright plates, and the rest drop to 0.15 alpha.
            float frac = s.Start > 0f ? Mathf.Clamp01(s.Pool / s.Start) : 0f;
            float scale = WaAim.Scale(player);
            Vector2 center = (Vector2)player.transform.position;
            // The plates orbit at 120° per second, and each one wobbles in radius by up to 4%.
            float spin = age * 120f;
            for (int i = 0; i < Count; i++)
            {
                float a = (spin + i * 360f / Count) * Mathf.Deg2Rad;
                float orbit = 0.78f * scale * (1f + 0.04f * Mathf.Sin(age * 7f + i));
                var plate = plates[i];
                plate.transform.position = new Vector3(center.x + Mathf.Cos(a) * orbit, center.y + Mathf.Sin(a) * orbit, 0f);
                plate.transform.rotation = Quaternion.Euler(0f, 0f, a * Mathf.Rad2Deg + 90f);
                float size = 0.42f * scale;
                plate.transform.localScale = new Vector3(size, size, 1f);
                bool intact = i < Mathf.CeilToInt(frac * Count);
                plate.color = WaColors.A(Color.Lerp(WaColors.Iron, WaColors.PaleGold, 0.3f + 0.3f * Mathf.Sin(age * 6f + i)), intact ? 1f : 0.15f);
            }
            sheen.transform.position = new Vector3(center.x, center.y, 0f);
            float sheenSize = 2.3f * scale * (1f + 0.05f * Mathf.Sin(age * 5f));
            sheen.transform.localScale = new Vector3(sheenSize, sheenSize, 1f);
            // The sheen gets brighter the more pool remains, from 0.18 when empty to 0.4 when
            // full.
            sheen.color = WaColors.A(WaColors.Iron, 0.18f + 0.22f * frac);
        }

        /// <summary>
        /// Hides the sprites while the component is disabled, since they have no parent that would
        /// hide them.
        /// </summary>
        private void OnDisable() { sprites.Show(false); }
        private void OnDestroy() { sprites.Destroy(); }
    }
}
