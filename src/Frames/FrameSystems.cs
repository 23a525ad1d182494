/*
 * Carries the combat effects shared by frame abilities and the visuals that go with them. FrNet
 * applies launches, heals, stuns and damage over time locally first. When the session is networked
 * it then sends the same call to the other clients by Unbound RPC. Each RPC handler finds the
 * player by ID and stops on a missing or dead player. Damage is applied only on the calling
 * client. Stuns hand off to FrInputLock and FrDaze, and damage over time hands off to FrDrip;
 * these components attach to the player and destroy themselves when their time ends. FrFx builds
 * effects from Core.Fx primitives, FrAura keeps tagged timed glows, and FrHide turns a body's
 * renderers and canvases off while any named reason holds.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Frames
{
    // ---- networking shared by the combat effects ----

    public static class FrNet
    {
        internal static bool Blocking(Player p)
        {
            // Every link in the chain is null-checked, so a player without data or a block
            // component reads as not blocking.
            return p != null && p.data != null && p.data.block != null && p.data.block.IsBlocking();
        }

        internal static float GunScale(Player p)
        {
            // DamageScale receives null when the player has no data, weapon handler or gun.
            return ElnoTix.Core.Technique.DamageScale(p != null && p.data != null && p.data.weaponHandler != null
                ? p.data.weaponHandler.gun : null);
        }

        // ---- damage ----

        internal static bool Damage(Player target, Player dealer, Vector2 dir, float damage)
        {
            // Nothing is sent to other clients here. It returns false for a missing or dead
            // target, damage of zero or less, a blocking target or no health handler. It returns
            // true once the hit goes to CallTakeDamage and is reported to FrHooks.AbilityHit.
            if (target == null || target.data == null || target.data.dead || damage <= 0f) { return false; }
            if (Blocking(target)) { return false; }
            HealthHandler hp = target.data.healthHandler;
            if (hp == null) { return false; }
            // A direction with squared length of 0.0001 or less is replaced by straight up, so the
            // damage vector still has length equal to the damage.
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            hp.CallTakeDamage(d * damage, target.transform.position, null, dealer, true);
            FrHooks.AbilityHit(dealer, target, damage);
            return true;
        }

        // ---- launch ----

        internal static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");

        internal static void Launch(Player target, Vector2 velocity, float flying = 0f)
        {
            // Velocities with a squared length under 0.01 (slower than 0.1 units per second) are
            // dropped. The local call runs before the RPC, and the handler ignores every client
            // but the owner's, so only the owning client writes the velocity.
            if (target == null || velocity.sqrMagnitude < 0.01f) { return; }
            FrLaunch(target.playerID, velocity.x, velocity.y, flying);
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(FrNet), nameof(FrLaunch), target.playerID, velocity.x, velocity.y, flying);
            }
        }

        [UnboundRPC]
        public static void FrLaunch(int playerID, float vx, float vy, float flying)
        {
            Player p = Util.Players.ById(playerID);
            // Only the client on which this player is local goes on, and a blocking player is not
            // moved.
            if (p == null || p.data == null || p.data.dead || !Util.Players.IsLocal(p.data)) { return; }
            if (Blocking(p)) { return; }
            try
            {
                // A force multiplier of 0.001 or less cancels the launch. VelocityField is null if
                // the reflected "velocity" field was not found, and the launch is skipped then as
                // well.
                float mult = FrHooks.ForceMult(p);
                if (mult <= 0.001f || VelocityField == null || p.data.playerVel == null) { return; }
                Vector2 velV = new Vector2(vx, vy) * mult;
                Vector2 current = (Vector2)VelocityField.GetValue(p.data.playerVel);
                // Keep a capped share of the momentum already heading along the launch.
                float along = Mathf.Max(0f, Vector2.Dot(current, velV.normalized));
                // Worked example: a launch of (10,0) against a current velocity of (8,3) gives
                // along = 8, which is capped at 6, so the result is (16,0). A body moving against
                // the launch gives along = 0, so the result is just (10,0).
                VelocityField.SetValue(p.data.playerVel, velV + velV.normalized * Mathf.Min(along, 6f));
                if (flying > 0f && p.data.healthHandler != null)
                {
                    // The flying time can only be lengthened here, never cut short.
                    p.data.healthHandler.flyingFor = Mathf.Max(p.data.healthHandler.flyingFor, flying);
                }
            }
            catch (Exception e) { FrLog.Warn("Launch", e); }
        }

        // ---- heal ----

        internal static void Heal(Player p, float amount)
        {
            // Heals of 0.05 or less are skipped. Unlike launches, FrHeal applies on every client
            // that receives it, not only the owner's.
            if (p == null || amount <= 0.05f) { return; }
            FrHeal(p.playerID, amount);
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(FrNet), nameof(FrHeal), p.playerID, amount);
            }
        }

        [UnboundRPC]
        public static void FrHeal(int playerID, float amount)
        {
            Player p = Util.Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead || p.data.healthHandler == null) { return; }
            try { p.data.healthHandler.Heal(amount); }
            catch (Exception e) { FrLog.Warn("Heal", e); }
        }

        // ---- stun ----

        internal static void Stun(Player target, float seconds, Color c)
        {
            // The block check happens only here, on the caster's side. FrStun itself applies on
            // receipt even to a player who is blocking by then.
            if (target == null || seconds <= 0f || Blocking(target)) { return; }
            FrStun(target.playerID, seconds, c.r, c.g, c.b);
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(FrNet), nameof(FrStun), target.playerID, seconds, c.r, c.g, c.b);
            }
        }

        [UnboundRPC]
        public static void FrStun(int playerID, float seconds, float r, float g, float b)
        {
            Player p = Util.Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead) { return; }
            // keep the body still for the duration of the lock
            FrInputLock.Hold(p, seconds);
            // Hold acts only on the owning client, while the daze stars are shown on every client.
            FrDaze.Show(p, seconds, new Color(r, g, b));
        }

        // ---- damage over time ----

        internal static void Dot(Player target, Player dealer, float total, float seconds, Color c)
        {
            // Totals of 0.5 or less are skipped. The duration is floored at 0.5 s, so a 10-damage,
            // 0.2 s request becomes 10 over 0.5 s, and the clamped value is what gets sent.
            if (target == null || dealer == null || total <= 0.5f || Blocking(target)) { return; }
            seconds = Mathf.Max(0.5f, seconds);
            FrDotOn(target.playerID, dealer.playerID, total, seconds, c.r, c.g, c.b);
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(FrNet), nameof(FrDotOn), target.playerID, dealer.playerID,
                    total, seconds, c.r, c.g, c.b);
            }
        }

        [UnboundRPC]
        public static void FrDotOn(int targetID, int dealerID, float total, float seconds, float r, float g, float b)
        {
            Player p = Util.Players.ById(targetID);
            if (p == null || p.data == null || p.data.dead || p.data.healthHandler == null) { return; }
            Color col = new Color(r, g, b);
            try
            {
                p.data.healthHandler.TakeDamageOverTime(Vector2.down * total, p.transform.position,
                    seconds, 0.5f, col, null, Util.Players.ById(dealerID), true);
            }
            catch (Exception e) { FrLog.Warn("Damage over time", e); }
            // The drip is shown even when TakeDamageOverTime threw, since this call sits after the
            // catch.
            FrDrip.Show(p, seconds, col);
        }
    }

    /// <summary>
    /// A controlled stun: pins the local character's input for a while.
    /// </summary>
    public class FrInputLock : MonoBehaviour
    {
        /// <summary>
        /// Cached in Awake and used by every Apply.
        /// </summary>
        private CharacterData data;
        /// <summary>
        /// Time.time at which the lock ends; 0 means not locked.
        /// </summary>
        private float until;
        /// <summary>
        /// True only while this component set stunnedInput, so the release path touches only the
        /// flag this component set itself.
        /// </summary>
        private bool applied;

        private void Awake() { data = GetComponent<CharacterData>(); }

        internal static void Hold(Player p, float seconds)
        {
            // On clients other than the owner's, nothing is added.
            if (p == null || p.data == null || !Util.Players.IsLocal(p.data) || seconds <= 0f) { return; }
            FrInputLock l = p.GetComponent<FrInputLock>() ?? p.gameObject.AddComponent<FrInputLock>();
            // Overlapping holds keep the later end and never shorten: if a lock runs until t=5, a
            // 1 s hold at t=3 leaves it at 5.
            l.until = Mathf.Max(l.until, Time.time + seconds);
            l.Apply();
        }

        internal static bool Locked(Player p)
        {
            FrInputLock l = p != null ? p.GetComponent<FrInputLock>() : null;
            // A pure time check; a dead player whose deadline has not passed still reads as
            // locked.
            return l != null && Time.time < l.until;
        }

        internal static void ReleaseAll()
        {
            foreach (FrInputLock l in FindObjectsOfType<FrInputLock>())
            {
                if (l != null) { l.Release(); }
            }
        }

        /// <summary>
        /// Applies at once rather than waiting for the next Update.
        /// </summary>
        internal void Release() { until = 0f; Apply(); }

        /// <summary>
        /// Running Apply every frame sets the flag again each frame while the lock lasts, and
        /// clears it on the first frame after it ends.
        /// </summary>
        private void Update() { Apply(); }

        private void Apply()
        {
            if (data == null || data.input == null || !Util.Players.IsLocal(data)) { return; }
            if (Time.time < until && !data.dead)
            {
                data.input.stunnedInput = true;
                applied = true;
            }
            else if (applied)
            {
                // Restores to isStunned rather than false, so an ordinary stun still in force
                // keeps input blocked.
                data.input.stunnedInput = data.isStunned;
                applied = false;
            }
        }

        private void OnDisable()
        {
            // Clearing the deadline stops a re-enabled component from resuming an old lock.
            until = 0f;
            if (applied && data != null && data.input != null) { data.input.stunnedInput = data.isStunned; }
            applied = false;
        }
    }

    // ---- shared look tools ----

    internal static class FrFx
    {
        /// <summary>A hand-drawn FX sprite, falling back to the library's soft glow.</summary>
        internal static Sprite Get(string name, Sprite fallback = null)
        {
            // Looks up "fr_fx_" plus the name with a centered pivot, then tries the given
            // fallback, then the library glow.
            return ElnoTix.Core.Fx.Sprite("fr_fx_" + name, 0.5f, 0.5f) ?? fallback ?? Util.Visuals.GlowSprite;
        }

        internal static Sprite Glow { get { return Util.Visuals.GlowSprite; } }
        internal static Sprite Ring { get { return ElnoTix.Core.Fx.RingSprite; } }
        internal static Sprite Star { get { return Util.Visuals.StarSprite; } }
        internal static Sprite Dot { get { return Util.Visuals.DotSprite; } }

        internal static SpriteRenderer Make(string name, Sprite sprite, Color c, int order, Transform parent = null)
        {
            // Object names get the "GV_Fr" prefix, so a name passed as "Keep…" yields
            // "GV_FrKeep…", which FrHide leaves visible.
            return ElnoTix.Core.Fx.MakeSprite("GV_Fr" + name, sprite, c, order, parent);
        }

        /// <summary>A curved slash cone: thin core over a fat soft edge.</summary>
        internal static void Slash(Vector2 center, Vector2 dir, float radius, float spreadDeg, Color core, Color edge,
            float life = 0.18f)
        {
            // Nine segments sweep the spread around dir: a 90° spread aimed right runs from -45°
            // to +45° in 10° steps.
            float baseAng = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            const int steps = 9;
            Vector2 prev = Vector2.zero;
            for (int i = 0; i <= steps; i++)
            {
                float u = i / (float)steps;
                float a = (baseAng - spreadDeg * 0.5f + spreadDeg * u) * Mathf.Deg2Rad;
                // The arc bulges outward in the middle, 0.85 × radius at the ends and the full
                // radius at the center.
                float curve = radius * (0.85f + 0.15f * Mathf.Sin(u * Mathf.PI));
                Vector2 p = center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * curve;
                if (i > 0)
                {
                    // The width goes from 0.12 at the ends to 0.42 at the center. The edge beam is
                    // 2.2 times wider and lasts 1.2 times longer than the core beam.
                    float w = 0.12f + 0.3f * Mathf.Sin(u * Mathf.PI);
                    Core.Fx.Beam(prev, p, w * 2.2f, FrColors.A(edge, 0.6f), life * 1.2f);
                    Core.Fx.Beam(prev, p, w, core, life);
                }
                prev = p;
            }
            // Sparks burst from 80% of the radius along the slash direction.
            Core.Fx.Sparks(center + dir * radius * 0.8f, dir, 70f, 8, 6f, 14f, edge, 0.25f, 0.11f);
        }

        /// <summary>A raying burst around a point.</summary>
        internal static void Rays(Vector2 at, int n, float r0, float r1, Color c, float width, float life)
        {
            // A random starting angle keeps repeated bursts from lining up. Rays are spaced
            // evenly, so n = 12 gives one every 30°, and n = 0 draws none.
            float off = UnityEngine.Random.Range(0f, 360f);
            for (int i = 0; i < n; i++)
            {
                float a = (off + i * 360f / n) * Mathf.Deg2Rad;
                Vector2 d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                Core.Fx.Beam(at + d * r0, at + d * r1, width, c, life);
            }
        }

        /// <summary>A ringing shock burst.</summary>
        internal static void Shock(Vector2 at, float radius, Color main, Color hot, float life = 0.32f)
        {
            // The outer ring grows to twice the radius. The hot ring reaches 1.4 times the radius
            // and lasts three quarters as long, and the flash and rays die out sooner still.
            Core.Fx.Ring(at, radius * 0.15f, radius * 2f, FrColors.A(main, 0.9f), life);
            Core.Fx.Ring(at, radius * 0.1f, radius * 1.4f, FrColors.A(hot, 0.85f), life * 0.75f);
            Core.Fx.Flash(at, radius * 1.1f, FrColors.A(main, 0.55f), life * 0.5f);
            Rays(at, 12, radius * 0.3f, radius * 0.95f, FrColors.A(hot, 0.8f), 0.12f, life * 0.6f);
        }

        /// <summary>A rumble + dust puff for the landing of a slam.</summary>
        internal static void Quake(Vector2 at, float radius, Color rock, Color glow)
        {
            Core.Fx.Ring(at, radius * 0.2f, radius * 2f, FrColors.A(glow, 0.85f), 0.3f);
            Core.Fx.Sparks(at, Vector2.up, 150f, 14, 5f, 13f, rock, 0.45f, 0.16f);
            Core.Fx.Sparks(at, Vector2.up, 120f, 8, 3f, 9f, glow, 0.3f, 0.1f);
            Core.Fx.Flash(at, radius, FrColors.A(glow, 0.5f), 0.18f);
        }

        /// <summary>The caster's charge bloom: two rings plus a star over the body,
        /// drawn only while the body is visible.</summary>
        internal static void Cast(Player p, Color main, Color accent)
        {
            // Nothing is drawn at all while the body is hidden.
            if (p == null || !Core.BodyVisibility.Visible(p)) { return; }
            Vector2 o = p.transform.position;
            // Every ring and star is scaled by the body's size.
            float size = FrAim.Scale(p);
            Core.Fx.Ring(o, 0.4f * size, 2.6f * size, FrColors.A(main, 0.85f), 0.28f);
            Core.Fx.Ring(o, 0.2f * size, 1.8f * size, FrColors.A(accent, 0.9f), 0.22f);
            Core.Fx.Star(o + Vector2.up * 0.9f * size, 1.1f * size, accent, 0.25f);
        }

        /// <summary>A jagged arc between two points.</summary>
        internal static void Arc(Vector2 a, Vector2 b, Color c, float width = 0.09f, float life = 0.12f, int kinks = 5)
        {
            Vector2 d = b - a;
            float len = d.magnitude;
            // Segments under 0.05 long are skipped, which also keeps the division by len away from
            // zero.
            if (len < 0.05f) { return; }
            // A unit vector at right angles to the segment, used to push the kinks sideways.
            Vector2 perp = new Vector2(-d.y, d.x) / len;
            Vector2 prev = a;
            for (int j = 1; j <= kinks; j++)
            {
                float t = j / (float)kinks;
                // The last point is pinned to b, so the arc ends exactly on target. Middle points
                // stray by up to ±0.18 × min(len, 3), which is at most ±0.54 units.
                Vector2 p = j == kinks ? b : a + d * t + perp * UnityEngine.Random.Range(-0.18f, 0.18f) * Mathf.Min(len, 3f);
                Core.Fx.Beam(prev, p, width, c, life);
                prev = p;
            }
        }

        /// <summary>A single expanding sprite.</summary>
        internal static void Pop(Sprite s, Vector2 at, float from, float to, Color c, float life, int order = 15,
            float angle = 0f)
        {
            Core.Fx.Spawn(s, at, angle, from, to, c, life, order);
        }
    }

    /// <summary>
    /// A stacking, per-tag aura: any caller may layer more time, and it shows
    /// whenever the body is visible.
    /// </summary>
    public class FrAura : MonoBehaviour
    {
        private Player player;
        private SpriteRenderer glow, ring;
        private Color color;
        private float life, age, size;
        private string key;

        internal static void Show(Player p, string tag, Color c, float seconds, float size = 2.6f)
        {
            if (p == null || seconds <= 0f) { return; }
            // Inactive children are searched too, so each player keeps one aura per tag.
            foreach (FrAura existing in p.GetComponentsInChildren<FrAura>(true))
            {
                if (existing == null || existing.key != tag) { continue; }
                // A refresh keeps the larger of the remaining time and the new seconds, and
                // restarts age. With life 5 and age 4, 1 s is left; Show with 3 s gives life 3 and
                // age 0. The color is replaced, but the size stays as first set.
                existing.life = Mathf.Max(existing.life - existing.age, seconds);
                existing.age = 0f;
                existing.color = c;
                return;
            }
            GameObject go = new GameObject("GV_FrAura_" + tag);
            go.transform.SetParent(p.transform, false);
            FrAura a = go.AddComponent<FrAura>();
            a.player = p;
            a.key = tag;
            a.color = c;
            a.life = seconds;
            a.size = size;
            // The glow and the ring are children of the aura object, so destroying that object
            // removes both.
            a.glow = FrFx.Make("AuraGlow", Util.Visuals.GlowSprite, c, 12, go.transform);
            a.ring = FrFx.Make("AuraRing", Core.Fx.RingSprite, c, 13, go.transform);
        }

        internal static void Hide(Player p, string tag)
        {
            if (p == null) { return; }
            foreach (FrAura a in p.GetComponentsInChildren<FrAura>(true))
            {
                // Destroy takes effect at the end of the frame, so the aura is still found within
                // the same frame.
                if (a != null && a.key == tag) { Destroy(a.gameObject); }
            }
        }

        internal static void ClearAll()
        {
            foreach (FrAura a in FindObjectsOfType<FrAura>())
            {
                if (a != null) { Destroy(a.gameObject); }
            }
        }

        private void Update()
        {
            age += Time.deltaTime;
            // The aura removes itself once its life has passed or its player is gone.
            if (player == null || age >= life) { Destroy(gameObject); return; }
            bool vis = Core.BodyVisibility.Visible(player);
            // While the body is hidden both renderers are turned off, but age keeps counting, so
            // the aura can expire unseen.
            glow.enabled = ring.enabled = vis;
            if (!vis) { return; }
            // Fades in over the first 0.1 s and out over the last 0.3 s: with life 2 and age 1.85,
            // the factor is 0.15 / 0.3 = 0.5.
            float fade = Mathf.Clamp01((life - age) / 0.3f) * Mathf.Clamp01(age / 0.1f);
            float scaleX = Mathf.Abs(player.transform.lossyScale.x);
            float body = size * Mathf.Max(0.8f, scaleX) * (1f + 0.06f * Mathf.Sin(age * 9f));
            float inv = 1f / Mathf.Max(0.01f, scaleX);
            // Dividing by the parent's x scale cancels it, so the world size is body. With size
            // 2.6 and scale 1.5, body is about 3.9, inv about 0.667, and the local scale 2.6. The
            // Max(0.8) keeps tiny bodies from shrinking the aura below 0.8 × size.
            glow.transform.localScale = new Vector3(body * inv, body * inv, 1f);
            glow.color = FrColors.A(color, color.a * 0.35f * fade);
            float rs = body * 0.75f * inv * (1f + 0.1f * Mathf.Sin(age * 5f + 1f));
            ring.transform.localScale = new Vector3(rs, rs, 1f);
            // The ring turns 90° per second, while its scale and the glow pulse on separate sine
            // waves.
            ring.transform.localRotation = Quaternion.Euler(0f, 0f, age * 90f);
            ring.color = FrColors.A(color, color.a * 0.7f * fade);
        }
    }

    /// <summary>Stars orbiting the head while a body is held dazed.</summary>
    public class FrDaze : MonoBehaviour
    {
        private Player player;
        private SpriteRenderer[] stars;
        private float until;
        private Color color;

        internal static void Show(Player p, float seconds, Color c)
        {
            if (p == null) { return; }
            // One component per player; a later Show replaces the color and can only push the end
            // time later.
            FrDaze d = p.GetComponent<FrDaze>() ?? p.gameObject.AddComponent<FrDaze>();
            d.player = p;
            d.color = c;
            d.until = Mathf.Max(d.until, Time.time + seconds);
        }

        private void Update()
        {
            if (player == null || Time.time >= until || player.data == null || player.data.dead)
            {
                // Destroy(this) removes only the component; OnDestroy then removes the star
                // objects.
                Destroy(this);
                return;
            }
            // The stars are created on the first Update with no parent, so they are placed in
            // world space each frame.
            if (stars == null)
            {
                stars = new SpriteRenderer[3];
                for (int i = 0; i < 3; i++)
                {
                    stars[i] = FrFx.Make("Daze", Util.Visuals.StarSprite, color, 26);
                }
            }
            bool vis = Core.BodyVisibility.Visible(player);
            float size = FrAim.Scale(player);
            Vector2 head = (Vector2)player.transform.position + Vector2.up * 1.15f * size;
            for (int i = 0; i < stars.Length; i++)
            {
                stars[i].enabled = vis;
                // The 2.094 step is about 120°, which spaces the three stars evenly around the
                // orbit.
                float ang = Time.time * 7f + i * 2.094f;
                // The orbit is a flat ellipse, 0.6 wide and 0.18 tall, scaled by body size.
                stars[i].transform.position = head + new Vector2(Mathf.Cos(ang) * 0.6f, Mathf.Sin(ang) * 0.18f) * size;
                float s = 0.32f * size * (0.8f + 0.2f * Mathf.Sin(ang * 2f));
                stars[i].transform.localScale = new Vector3(s, s, 1f);
                stars[i].color = FrColors.A(color, 0.95f);
            }
        }

        private void OnDestroy()
        {
            if (stars == null) { return; }
            foreach (SpriteRenderer s in stars)
            {
                if (s != null) { Destroy(s.gameObject); }
            }
        }
    }

    /// <summary>A few droplets leaking off a body while it burns or bleeds.</summary>
    public class FrDrip : MonoBehaviour
    {
        private Player player;
        private float until;
        private float timer;
        private Color color;

        internal static void Show(Player p, float seconds, Color c)
        {
            FrDrip d = p.GetComponent<FrDrip>() ?? p.gameObject.AddComponent<FrDrip>();
            d.player = p;
            d.color = c;
            // Like FrDaze, overlapping calls only extend the end time, and the last color wins.
            d.until = Mathf.Max(d.until, Time.time + seconds);
        }

        private void Update()
        {
            if (player == null || Time.time >= until) { Destroy(this); return; }
            timer -= Time.deltaTime;
            // A droplet falls every 0.08 s while the body is visible. While hidden, the timer sits
            // at or below zero, so a droplet falls on the first visible frame.
            if (timer > 0f || !Core.BodyVisibility.Visible(player)) { return; }
            timer = 0.08f;
            float size = FrAim.Scale(player);
            Vector2 at = (Vector2)player.transform.position + new Vector2(UnityEngine.Random.Range(-0.45f, 0.45f),
                UnityEngine.Random.Range(-0.3f, 0.3f)) * size;
            // Each droplet starts within a small box around the body and drifts down at 1 to 2.5
            // units per second with a little sideways scatter.
            Core.Fx.Drift(Util.Visuals.DotSprite, at,
                new Vector2(UnityEngine.Random.Range(-0.6f, 0.6f), UnityEngine.Random.Range(-2.5f, -1f)),
                0.16f * size, FrColors.A(color, 0.9f), 0.45f, 0f, 18);
        }
    }

    /// <summary>
    /// Hides a body's whole visual, gun included, while any reason holds.
    /// Renderers whose name starts with "GV_FrKeep" stay visible.
    /// </summary>
    public class FrHide : MonoBehaviour
    {
        /// <summary>
        /// Only the renderers and canvases this component turned off are kept, so Restore switches
        /// back on exactly those.
        /// </summary>
        private readonly List<Renderer> hidden = new List<Renderer>();
        private readonly List<Canvas> canvases = new List<Canvas>();
        private readonly HashSet<string> reasons = new HashSet<string>();
        private Player player;

        internal static void Set(Player p, string reason, bool on, bool self)
        {
            if (p == null) { return; }
            // Online, our own body is only hidden from us when asked for explicitly.
            if (on && !self && Util.Players.IsLocal(p.data) && !PhotonNetwork.OfflineMode) { return; }
            // Turning a reason off is never filtered, so a reason set earlier can always be
            // removed.
            FrHide h = p.GetComponent<FrHide>();
            if (on)
            {
                if (h == null) { h = p.gameObject.AddComponent<FrHide>(); }
                h.player = p;
                // Reasons form a set: adding the same reason twice counts once, and a single
                // removal clears it.
                h.reasons.Add(reason);
                // Each add runs Apply again, catching renderers switched on since the last pass;
                // ones already hidden are skipped because they are disabled.
                h.Apply();
                return;
            }
            if (h != null)
            {
                h.reasons.Remove(reason);
                // The visual returns only when the last reason is gone.
                if (h.reasons.Count == 0) { h.Restore(); }
            }
        }

        internal static bool Hidden(Player p, string reason)
        {
            FrHide h = p != null ? p.GetComponent<FrHide>() : null;
            return h != null && h.reasons.Contains(reason);
        }

        internal static void ClearAll()
        {
            foreach (FrHide h in FindObjectsOfType<FrHide>())
            {
                if (h == null) { continue; }
                // Each FrHide in the scene drops every reason and shows its body again; the
                // components themselves stay attached.
                h.reasons.Clear();
                h.Restore();
            }
        }

        private void Apply()
        {
            foreach (Transform root in Roots())
            {
                foreach (Renderer r in root.GetComponentsInChildren<Renderer>(true))
                {
                    // Renderers that were already off are not recorded, so Restore will not turn
                    // on something that was off before hiding.
                    if (r == null || !r.enabled || r.gameObject.name.StartsWith("GV_FrKeep")) { continue; }
                    r.enabled = false;
                    hidden.Add(r);
                }
                foreach (Canvas c in root.GetComponentsInChildren<Canvas>(true))
                {
                    if (c == null || !c.enabled) { continue; }
                    c.enabled = false;
                    canvases.Add(c);
                }
            }
        }

        // Some mods re-parent the gun (and its Unparent children) out from under
        // the body. Sweep those Unparents so any re-parenting mod is covered.
        private IEnumerable<Transform> Roots()
        {
            yield return transform;
            Gun gun = player != null && player.data != null && player.data.weaponHandler != null
                ? player.data.weaponHandler.gun : null;
            if (gun != null) { yield return gun.transform; }
            // This scans the whole scene for Unparent objects on every Apply.
            foreach (Unparent u in FindObjectsOfType<Unparent>())
            {
                if (u != null && u.parent == transform) { yield return u.transform; }
            }
        }

        // Keep re-hiding after Update (LateUpdate runs after it): hidden stays
        // hidden for the whole reason.
        private void LateUpdate()
        {
            // With no reasons left nothing is forced, so re-enabling by other code is allowed.
            if (reasons.Count == 0) { return; }
            foreach (Renderer r in hidden)
            {
                // Only recorded renderers are forced off; a renderer created later stays visible
                // until the next Apply.
                if (r != null && r.enabled) { r.enabled = false; }
            }
        }

        private void Restore()
        {
            foreach (Renderer r in hidden)
            {
                if (r != null) { r.enabled = true; }
            }
            foreach (Canvas c in canvases)
            {
                if (c != null) { c.enabled = true; }
            }
            // Clearing the lists lets the next Apply start a fresh record.
            hidden.Clear();
            canvases.Clear();
        }

        private void OnDisable()
        {
            // Disabling the component drops every reason and shows everything it had hidden.
            reasons.Clear();
            Restore();
        }
    }
}
