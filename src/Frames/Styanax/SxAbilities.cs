/*
 * Implements three abilities for one frame: a double-tap shield wall with a rally overshield, an
 * ultimate that lifts the player to hover while spectral javelins rain down, and a tap javelin
 * that opens a pulling vortex, plus gun crits. Each Cast runs on the local owner, calls a static
 * [UnboundRPC] method locally and, when networked, sends the same arguments to the other clients,
 * so every client spawns the same wall, projectile or effect. Damage, launches, statuses and heals
 * are applied only by the owner's client, while visuals play everywhere. Tuning comes from SxCfg
 * at each use and is clamped where it is used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using ElnoTix.Util;
using ElnoTix.Cards;
using ElnoTix.Core;

namespace ElnoTix.Sections.Frames.Styanax
{
    // ===========================================================
    // SECTION STYANAX, THE SPARTAN FORGE
    //   Double: Tharros Strike - shield wall / Rally Point
    //   Ult:    Final Stand    - spectral spartans rain javelins
    //   Tap:    Styanax        - crits + Axios Javelin
    // ===========================================================

    // ---------------------------------------------- THARROS & RALLY
    public class SxTharrosRallyCard : FrCard<SxTharrosRally>
    { // section shield
        protected override string Art { get { return "fr_sx_tharros"; } }
        protected override string Section { get { return "STYANAX"; } }
        protected override string GetTitle() { return "Tharros & Rally"; }
        protected override string GetDescription() { return "Double-tap: Tharros Strike shield wall. Rally Point: faster casts."; }
        /// <summary>
        /// Stats read the live config values; the cooldown line shows RpCooldownMult minus one, so
        /// a multiplier of 0.8 is passed to FrFmt.Pct as -0.2.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] { S.Good("Shield Wall", FrFmt.Num(SxCfg.ThDamage.Value)),
                S.Good("Cooldowns", FrFmt.Pct(SxCfg.RpCooldownMult.Value - 1f)), S.Good("Overshield", "+" + FrFmt.Num(SxCfg.RpOver.Value)) };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    public class SxTharrosRally : FrAbility, IFrCooldownMod, IFrAbilityHit
    { // section rally
        /// <summary>
        /// Overshield cue sprite, created lazily the first time there is overshield to show, hidden
        /// in OnDisable and destroyed with the ability.
        /// </summary>
        private SpriteRenderer ring;
        internal override FrSlot Slot { get { return FrSlot.Double; } }
        protected override float Cooldown { get { return SxCfg.ThCooldown.Value; } }
        internal override Color PipColor { get { return SxColors.Crimson; } }

        /// <summary>
        /// Clamped to 0.2..1, so the config can cut cooldowns to a fifth at most and can never
        /// lengthen them; 1.5 becomes 1 and 0.1 becomes 0.2.
        /// </summary>
        public float CooldownMult { get { return Mathf.Clamp(SxCfg.RpCooldownMult.Value, 0.2f, 1f); } }

        /// <summary>
        /// Adds RpOver to the Rally shield, capped at RpOverMax. For example, with 30 held, RpOver
        /// 20 and max 40: cap = min(40, 50) = 40, so the shield becomes 40. With 45 already held,
        /// cap is 40, which is not above 45, so an existing larger shield is never reduced.
        /// </summary>
        public void AbilityHit(Player victim, float damage)
        {
            if (!IsLocal || !Alive) return;
            float have = FrShields.Get(player, FrShields.Rally);
            float cap = Mathf.Min(Mathf.Max(0f, SxCfg.RpOverMax.Value), have + Mathf.Max(0f, SxCfg.RpOver.Value));
            // The 0.01 margin skips writing when the cap adds nothing meaningful.
            if (cap > have + 0.01f) FrShields.Set(player, FrShields.Rally, cap);
            FrLog.Once("STYANAX", "rally", "Rally Point: an ability hit added overshield.");
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (ring != null) Destroy(ring.gameObject);
        }

        /// <summary>
        /// The spawn point is 0.6 ahead along the aim. Seconds and distance are clamped before
        /// being sent, so every client animates the wall with identical values; a cast always
        /// reports success.
        /// </summary>
        protected override bool Cast()
        {
            Vector2 aim = Aim;
            Vector2 pos = Technique.Ahead(transform.position, aim, 0.6f);
            SxTharros(player.playerID, pos.x, pos.y, aim.x, aim.y, Mathf.Clamp(SxCfg.ThSeconds.Value, 0.1f, 2f), Mathf.Max(1f, SxCfg.ThDistance.Value));
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SxTharrosRally), "SxTharros",
                new object[] { player.playerID, pos.x, pos.y, aim.x, aim.y, Mathf.Clamp(SxCfg.ThSeconds.Value, 0.1f, 2f), Mathf.Max(1f, SxCfg.ThDistance.Value) });
            FrLog.Once("STYANAX", "tharros", "Tharros Strike: shield wall.");
            return true;
        }

        [UnboundRPC]
        public static void SxTharros(int playerID, float x, float y, float dx, float dy, float seconds, float dist)
        {
            // A player id that no longer resolves, for example after the player left, makes the
            // call do nothing on that client.
            Player owner = Players.ById(playerID); if (owner == null) return;
            // The direction is normalized here; Spawn falls back to Vector2.right when it is near
            // zero.
            SxShieldWall.Spawn(owner, new Vector2(x, y), new Vector2(dx, dy).normalized, seconds, dist);
            Sfx.Play("fr_sx_tharros", 0.9f);
        }

        // subtle overshield cue
        private void LateUpdate()
        {
            // The ring shows only while the Rally shield exceeds 0.5, the owner is alive and the
            // body is visible; the sprite is created only once it is first needed.
            float amt = player != null ? FrShields.Get(player, FrShields.Rally) : 0f;
            bool on = amt > 0.5f && Alive && BodyVisibility.Visible(player);
            if (ring == null)
            {
                if (!on) return;
                ring = FrFx.Make("SxOvershield", Fx.RingSprite, SxColors.Spectral, 19);
            }
            // The sprite is toggled rather than destroyed, so it can be reused the next time
            // overshield appears.
            ring.enabled = on;
            if (!on) return;
            // Scale pulses by ±0.08 around 1.9 times the player's scale, at 5 rad/s.
            float s = FrAim.Scale(player) * (1.9f + 0.08f * Mathf.Sin(Time.time * 5f));
            ring.transform.position = transform.position;
            ring.transform.localScale = new Vector3(s, s, 1f);
            // Alpha grows with the fill fraction: 20 of a 40 maximum gives frac 0.5 and alpha 0.6.
            // The Max(1, …) keeps the division safe when the maximum is zero or negative.
            float frac = Mathf.Clamp01(amt / Mathf.Max(1f, SxCfg.RpOverMax.Value));
            ring.color = FrColors.A(Color.Lerp(SxColors.Spectral, SxColors.Gold, 0.5f + 0.5f * Mathf.Sin(Time.time * 3f)), (0.35f + 0.5f * frac));
        }

        private void OnDisable() { if (ring != null) ring.enabled = false; }
    }

    // the spectral wall: damages, lifts, strips, and erases bullets
    public class SxShieldWall : MonoBehaviour
    {
        /// <summary>
        /// Every wall alive on this client, so ClearAll can destroy them all; each wall removes
        /// itself in OnDestroy.
        /// </summary>
        private static readonly List<SxShieldWall> Live = new List<SxShieldWall>();
        /// <summary>
        /// PlayerIDs this wall has already struck, so an enemy takes at most one hit per wall even
        /// though overlap is tested every frame.
        /// </summary>
        private readonly HashSet<int> hit = new HashSet<int>();
        private Player owner; private Vector2 start, dir; private float born, secs, dist;
        private SpriteRenderer wall, glow;

        internal static void Spawn(Player p, Vector2 start, Vector2 dir, float seconds, float dist)
        {
            var w = new GameObject("GV_FrSxWall").AddComponent<SxShieldWall>();
            // A direction with squared length of .01 or less falls back to Vector2.right, which
            // keeps the wall's angle and tangent defined.
            w.owner = p; w.start = start; w.dir = dir.sqrMagnitude > .01f ? dir : Vector2.right;
            w.born = Time.time; w.secs = seconds; w.dist = dist;
            w.glow = FrFx.Make("SxWallGlow", Visuals.GlowSprite, FrColors.A(SxColors.Gold, 0.4f), 15);
            w.wall = FrFx.Make("SxWall", FrFx.Get("sx_wall", Visuals.GlowSprite), Color.white, 16);
            Live.Add(w);
        }
        /// <summary>
        /// Iterates over a copy because OnDestroy removes entries from Live. Clearing immediately
        /// drops walls whose Unity Destroy has not yet run at end of frame.
        /// </summary>
        internal static void ClearAll() { foreach (var w in Live.ToArray()) if (w != null) Destroy(w.gameObject); Live.Clear(); }

        private void Update()
        {
            // e is normalized age, with secs floored at 0.05 to avoid dividing by zero. The wall
            // lives to e = 1.15, and the last 0.15 is a fade.
            float e = (Time.time - born) / Mathf.Max(.05f, secs);
            if (owner == null || e >= 1.15f) { Destroy(gameObject); return; }
            float ext = Mathf.Clamp01(e);
            // Ease-out travel: the covered fraction is 1-(1-ext)², so at ext 0.5 the wall is at
            // 0.75 of dist, and it stops at full distance once ext reaches 1.
            Vector2 c = start + dir * dist * (1f - (1f - ext) * (1f - ext));
            float h = Mathf.Max(1f, SxCfg.ThHeight.Value);
            // The wall is the segment a–b of length h, centered on c and perpendicular to the
            // travel direction.
            Vector2 tang = new Vector2(-dir.y, dir.x);
            Vector2 a = c - tang * h * .5f, b = c + tang * h * .5f;
            // Opacity drops linearly from 1 at e = 1 to 0 at e = 1.15; e = 1.075 gives 0.5.
            float fade = e > 1f ? 1f - (e - 1f) / .15f : 1f;
            wall.transform.position = c;
            wall.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
            wall.transform.localScale = new Vector3(h, h, 1f);
            wall.color = FrColors.A(Color.white, fade);
            glow.transform.position = c;
            glow.transform.localScale = new Vector3(h * 1.2f, h * 1.2f, 1f);
            glow.color = FrColors.A(SxColors.Gold, 0.4f * fade);

            // Past full extension the wall only lingers visually: no sparks, bullet erasing or
            // hits.
            if (e > 1f) return;                                          // cosmetic linger
            if (UnityEngine.Random.value < 0.5f)
                Fx.Spark(Vector2.Lerp(a, b, UnityEngine.Random.value), -dir * 6f, 0.12f, SxColors.Gold, 0.25f, 17);
            // Bullet erasing runs on every client, before the ownership check, using the same 0.6
            // half-width as the hit test below.
            Bullets.EraseInCapsule(a, b, 0.6f, owner, FrColors.A(SxColors.Gold, 0.8f));
            // Only the owner's client resolves player hits, so each hit is applied once across the
            // network.
            if (!Players.IsLocal(owner.data)) return;                    // owner-authoritative hits
            foreach (var tgt in FrAim.Enemies(owner))
            {
                if (hit.Contains(tgt.playerID)) continue;
                // A target is touched when its center lies within 0.6 plus its body radius of the
                // wall segment.
                if (Bullets.DistanceToSegment(tgt.transform.position, a, b) > 0.6f + Players.Radius(tgt)) continue;
                // The id is recorded before damage is attempted, so a hit that FrNet.Damage
                // rejects is not retried by this wall.
                hit.Add(tgt.playerID);
                float d = Mathf.Max(0f, SxCfg.ThDamage.Value) * FrNet.GunScale(owner);
                // Launch, vulnerability and heal follow only when damage is reported as landed.
                // The push is along the wall's travel tilted upward by 0.35, then normalized. The
                // heal is a fraction of damage dealt: d 50 with ThHeal 0.3 heals 15.
                if (FrNet.Damage(tgt, owner, dir, d))
                {
                    FrNet.Launch(tgt, (dir + Vector2.up * 0.35f).normalized * Mathf.Max(0f, SxCfg.ThLaunch.Value), 0.35f);
                    FrStatus.Apply(tgt, FrStatus.Vuln, Mathf.Clamp(SxCfg.ThStrip.Value, 0f, 2f), Mathf.Max(0.5f, SxCfg.ThStripSeconds.Value));
                    FrNet.Heal(owner, d * Mathf.Clamp(SxCfg.ThHeal.Value, 0f, 2f));
                    Fx.Flash(tgt.transform.position, 1.8f, FrColors.A(SxColors.Crimson, 0.6f), 0.15f);
                }
            }
        }

        private void OnDestroy()
        {
            Live.Remove(this);
            if (wall != null) Destroy(wall.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }
    }

    // -------------------------------------------- FINAL STAND (ult)
    public class SxFinalStandCard : FrCard<SxFinalStand>
    { // section ult
        protected override string Art { get { return "fr_sx_finalstand"; } }
        protected override string Section { get { return "STYANAX"; } }
        protected override string GetTitle() { return "Final Stand"; }
        protected override string GetDescription() { return "Fire + block: rise as spectral spartans rain javelins on foes."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] { S.Good("Javelins", SxCfg.FsJavelins.Value + "x" + FrFmt.Num(SxCfg.FsDamage.Value)),
                S.Good("Hover", FrFmt.Secs(SxCfg.FsHover.Value)), S.Good("Cooldown", FrFmt.Secs(SxCfg.FsCooldown.Value)) };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    public class SxFinalStand : FrAbility
    { // section ult
        /// <summary>
        /// rising is true during the upward dash, hovering while the custom mover is installed, and
        /// hoverUntil 0 means the ability is idle.
        /// </summary>
        private bool rising, hovering;
        private float hoverUntil, nextThrow;
        private int thrown;

        internal override FrSlot Slot { get { return FrSlot.Ult; } }
        /// <summary>
        /// Covers the hover time as well: FsHover 2 and FsCooldown 10 give 12.4 seconds.
        /// </summary>
        protected override float Cooldown { get { return SxCfg.FsHover.Value + SxCfg.FsCooldown.Value + 0.4f; } }
        internal override Color PipColor { get { return SxColors.Spectral; } }

        /// <summary>
        /// The registry lets StopAll end the hover on every instance.
        /// </summary>
        protected override void Awake() { base.Awake(); FrRegistry<SxFinalStand>.All.Add(this); }
        protected override void OnDestroy() { base.OnDestroy(); FrRegistry<SxFinalStand>.All.Remove(this); EndHover(); }
        internal static void StopAll() { FrRegistry<SxFinalStand>.ForEach(s => s.EndHover()); }

        protected override bool Cast()
        {
            // Spectres are shown 0.4 s longer than the clamped hover.
            float hover = Mathf.Clamp(SxCfg.FsHover.Value, .3f, 4f);
            SxStandOn(player.playerID, hover + .4f);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SxFinalStand), "SxStandOn", new object[] { player.playerID, hover + .4f });

            rising = true; thrown = 0;
            float rise = Mathf.Max(.5f, SxCfg.FsRise.Value);
            // want is the upward travel: the terrain cast's result over rise + 0.8, less 0.8 of
            // headroom. If the cast yields its full range, want equals rise.
            Vector2 hit; float want = Technique.CastTerrain(transform.position, Vector2.up, rise + .8f, out hit) - .8f;
            // Too little room (under 0.5) or a refused dash clears rising at once, so the hover
            // starts on the next Update. Otherwise the dash's completion callback clears it.
            if (want < .5f || !FrMove.Dash(player, Vector2.up, want, 30f, 0f, "Final Stand", null, () => { rising = false; }))
                rising = false;
            // Hover ends 0.35 s after the clamped hover time; the first javelin leaves 0.3 s after
            // the cast.
            hoverUntil = Time.time + hover + .35f;
            nextThrow = Time.time + .3f;
            FrLog.Once("STYANAX", "finalstand", "Final Stand: rise and barrage.");
            return true;
        }

        private void StartHover()
        {
            // The guard stops a second install of the mover. A missing velocity component leaves
            // hovering false, so Update retries each frame.
            if (hovering || data == null || data.playerVel == null) return;
            hovering = true;
            // Gravity is switched off and velocity is steered by Hover for as long as the entry
            // stays in FrMove.Movers; EndHover removes both.
            FrMove.Movers[data.playerVel] = Hover;
            FrMove.NoGravity.Add(data.playerVel);
            FrRunner.Ensure();
        }

        private bool Hover(PlayerVelocity pv)
        {
            // Velocity is blended toward a slow drift of 3 × horizontal input and 0.2 upward. At a
            // 0.02 fixed step the blend factor is 0.16 per step.
            Vector2 v = (Vector2)FrNet.VelocityField.GetValue(pv);
            float dirX = data.input != null ? data.input.direction.x : 0f;
            FrNet.VelocityField.SetValue(pv, Vector2.Lerp(v, new Vector2(dirX * 3f, .2f), Mathf.Clamp01(Time.fixedDeltaTime * 8f)));
            return true;
        }

        private void EndHover()
        {
            // Returns early when already idle, so the many callers (OnDestroy, OnDisable, StopAll,
            // timeout) are harmless to repeat.
            if (!hovering && hoverUntil <= 0f) return;
            hovering = false; rising = false; hoverUntil = 0f;
            if (data != null && data.playerVel != null) { FrMove.Movers.Remove(data.playerVel); FrMove.NoGravity.Remove(data.playerVel); }
        }

        private void Update()
        {
            // Only the owner's client drives the hover and the throws; the other clients just
            // receive SxRain calls.
            if (!IsLocal || hoverUntil <= 0f) return;
            if (!Alive || Time.time >= hoverUntil) { EndHover(); return; }
            if (!rising) StartHover();

            int total = Mathf.Clamp(SxCfg.FsJavelins.Value, 1, 20);
            if (Time.time < nextThrow || thrown >= total) return;
            // Throws are spread over FsHover minus 0.1, floored at 0.2. Hover 2 with 8 javelins
            // throws every 0.2375 s.
            float window = Mathf.Max(.2f, SxCfg.FsHover.Value - .1f);
            nextThrow = Time.time + window / total;
            thrown++;

            Vector2 o = transform.position;
            Player tgt = FrAim.Nearest(player, o, 30f);
            // The spawn point cycles through four diagonal offsets, 1.6 units from the owner,
            // chosen by thrown mod 4.
            Vector2 at = o + FrAim.Rotate(Vector2.up, ((thrown % 4) * 90f + 45f)) * 1.6f;
            // Aims at the nearest enemy within 30 units with up to 0.8 of random jitter; with no
            // target it aims 10 units along the owner's aim.
            Vector2 aim = ((tgt != null ? (Vector2)tgt.transform.position + UnityEngine.Random.insideUnitCircle * .8f : o + AimOwner() * 10f) - at).normalized;
            const float speed = 38f;
            // The id is made once here and sent with the RPC, so every client's copy of the
            // javelin shares it.
            int id = FrProj.NewId(player);
            SxRain(player.playerID, id, at.x, at.y, aim.x * speed, aim.y * speed);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SxFinalStand), "SxRain", new object[] { player.playerID, id, at.x, at.y, aim.x * speed, aim.y * speed });
        }

        [UnboundRPC]
        public static void SxStandOn(int playerID, float seconds)
        {
            Player owner = Players.ById(playerID); if (owner == null) return;
            SxSpectres.Show(owner, seconds);
            FrFx.Cast(owner, SxColors.Spectral, SxColors.Gold);
            Sfx.Play("fr_sx_stand", 0.95f);
        }

        [UnboundRPC]
        public static void SxRain(int playerID, int id, float x, float y, float vx, float vy)
        {
            Player owner = Players.ById(playerID); if (owner == null) return;
            FrProj p = FrProj.Spawn(id, owner, new Vector2(x, y), new Vector2(vx, vy), FrFx.Get("sx_spectral", Visuals.GlowSprite), 1.8f, Color.white, FrColors.A(SxColors.Spectral, 0.4f));
            p.Radius = .3f; p.Life = 1.2f;
            p.Trail = FrColors.A(SxColors.Spectral, 0.8f);
            p.OnWall = delegate(FrProj q, Vector2 at, Vector2 nrm)
            {
                SxBlastFx(at.x, at.y);
                if (q.OwnerCopy) Blast(q.Owner, at, null);
            };
            p.OnPlayer = delegate(FrProj q, Player victim)
            {
                FrNet.Damage(victim, q.Owner, q.Vel, Mathf.Max(0f, SxCfg.FsDamage.Value) * FrNet.GunScale(q.Owner));
                Vector2 at = victim.transform.position;
                SxBlastFx(at.x, at.y);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(SxFinalStand), "SxBlastFx", new object[] { at.x, at.y });
                // skip is null, so the directly hit victim is also inside the blast and can take
                // FsBlast on top of the direct damage.
                Blast(q.Owner, at, null);
            };
            Sfx.Play("fr_sx_throw", 0.55f, UnityEngine.Random.Range(1.05f, 1.25f));
        }

        private static void Blast(Player owner, Vector2 at, Player skip)           // owner-only
        {
            // Radius is floored at 0.3. Enemies count as inside when their center lies within the
            // radius plus their body radius, and the knock direction is from the blast point to
            // the target.
            float r = Mathf.Max(.3f, SxCfg.FsRadius.Value);
            foreach (Player t in FrAim.Enemies(owner))
            {
                if (t == skip) continue;
                Vector2 off = (Vector2)t.transform.position - at;
                if (off.magnitude > r + Players.Radius(t)) continue;
                FrNet.Damage(t, owner, off, Mathf.Max(0f, SxCfg.FsBlast.Value) * FrNet.GunScale(owner));
            }
        }

        [UnboundRPC]
        public static void SxBlastFx(float x, float y)
        {
            Vector2 p = new Vector2(x, y);
            float r = Mathf.Max(.3f, SxCfg.FsRadius.Value);
            Fx.Ring(p, .2f, r * 2f, FrColors.A(SxColors.Spectral, 0.85f), .25f);
            Fx.Flash(p, r * 1.2f, FrColors.A(SxColors.Gold, 0.55f), .14f);
            Fx.Sparks(p, Vector2.up, 160f, 8, 4f, 10f, SxColors.Spectral, .3f, .11f);
            Sfx.Play("fr_sx_burst", 0.45f, UnityEngine.Random.Range(1.1f, 1.3f));
        }

        private void OnDisable() { EndHover(); }
    }

    // ------------------------------------------------ STYANAX (tap)
    public class SxStyanax : FrAbility, IFrDealing
    { // section tap
        internal override FrSlot Slot { get { return FrSlot.Tap; } }
        protected override float Cooldown { get { return SxCfg.JvCooldown.Value; } }
        internal override Color PipColor { get { return SxColors.Gold; } }

        // gun crits, likelier the healthier the owner is
        public void Dealing(Player victim, bool gun, ref float mult, ref float add)
        {
            // Applies only to gun damage. Chance is CritChance times the health fraction, so
            // CritChance 0.4 at 75/100 health gives 0.3, and at zero health there are no crits.
            if (!gun || data == null || data.maxHealth <= 0f) return;
            float chance = Mathf.Clamp01(SxCfg.CritChance.Value) * Mathf.Clamp01(data.health / data.maxHealth);
            if (UnityEngine.Random.value >= chance) return;
            // Crits multiply the existing multiplier by CritMult, floored at 1, so a crit never
            // weakens the shot.
            mult *= Mathf.Max(1f, SxCfg.CritMult.Value);
            Vector2 at = victim.transform.position;
            SxCritFx(at.x, at.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SxStyanax), "SxCritFx", new object[] { at.x, at.y });
            FrLog.Once("STYANAX", "crit", "Styanax: a bullet crit.");
        }

        [UnboundRPC]
        public static void SxCritFx(float x, float y)
        {
            Vector2 p = new Vector2(x, y);
            Fx.Star(p + Vector2.up * .4f, 1.4f, SxColors.Gold, .3f);
            Fx.Ring(p, .2f, 1.6f, FrColors.A(SxColors.Spectral, 0.85f), .2f);
            Sfx.Play("fr_sx_crit", 0.55f, UnityEngine.Random.Range(0.95f, 1.1f));
        }

        protected override bool Cast()
        {
            // The javelin spawns 0.8 ahead of the owner along the aim.
            Vector2 aim = Aim;
            Vector2 pos = Technique.Ahead(transform.position, aim, 0.8f);
            int id = FrProj.NewId(player);
            SxThrow(player.playerID, id, pos.x, pos.y, aim.x, aim.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SxStyanax), "SxThrow", new object[] { player.playerID, id, pos.x, pos.y, aim.x, aim.y });
            FrLog.Once("STYANAX", "javelin", "Axios Javelin thrown.");
            return true;
        }

        [UnboundRPC]
        public static void SxThrow(int playerID, int id, float x, float y, float dx, float dy)
        {
            Player owner = Players.ById(playerID); if (owner == null) return;
            Vector2 dir = new Vector2(dx, dy).normalized;
            FrProj p = FrProj.Spawn(id, owner, new Vector2(x, y), dir * Mathf.Max(5f, SxCfg.JvSpeed.Value), FrFx.Get("sx_javelin", Visuals.GlowSprite), 2.2f, Color.white, FrColors.A(SxColors.Gold, 0.35f));
            // Gravity 6 makes the javelin arc; speed is floored at 5, and its life is 1.4 s.
            p.Gravity = 6f; p.Radius = .3f; p.Life = 1.4f;
            p.Trail = FrColors.A(SxColors.Gold, 0.8f);
            p.OnWall = delegate(FrProj q, Vector2 at, Vector2 nrm)
            {
                // The stuck javelin is drawn on every client. The vortex opens only from the
                // owner's copy, 0.6 out from the wall along its normal.
                Stuck(at, q.Vel);
                if (q.OwnerCopy) OwnerVortex(q.Owner, at + nrm * .6f, null);
            };
            p.OnPlayer = delegate(FrProj q, Player victim)
            {
                float d = Mathf.Max(0f, SxCfg.JvDamage.Value) * FrNet.GunScale(q.Owner);
                // The Hold pin follows only a landed hit, while the vortex opens at the victim
                // either way. The victim is passed as pinned, so the vortex does not pull it.
                if (FrNet.Damage(victim, q.Owner, q.Vel, d))
                {
                    FrStatus.Apply(victim, FrStatus.Hold, 1f, Mathf.Clamp(SxCfg.JvPin.Value, 0f, 2f));
                    FrLog.Once("STYANAX", "pin", "Axios Javelin pinned a foe.");
                }
                OwnerVortex(q.Owner, victim.transform.position, victim);
            };
            Sfx.Play("fr_sx_throw", 0.85f);
        }

        // a javelin left stuck in the terrain
        private static void Stuck(Vector2 at, Vector2 vel)
        {
            // The stuck sprite is rotated to the flight angle and set 0.5 back along the velocity,
            // so it appears embedded at the impact point.
            float ang = Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg;
            Fx.Spawn(FrFx.Get("sx_javelin", Visuals.GlowSprite), at - vel.normalized * .5f, ang, 2.2f, 2.2f, Color.white, 1f, 17);
            Fx.Sparks(at, -vel, 80f, 10, 4f, 11f, SxColors.Gold, .3f, .11f);
        }

        internal static void OwnerVortex(Player owner, Vector2 at, Player pinned)
        {
            // Called on the owner's client. Effects are broadcast, and enemies in range that are
            // not blocking get a pull RPC. The delayed burst needs the owner's SxStyanax; without
            // one, no burst follows.
            if (owner == null) return;
            SxStyanax self = owner.GetComponent<SxStyanax>();
            float secs = Mathf.Clamp(SxCfg.VxSeconds.Value, 0.1f, 3f);
            float r = Mathf.Max(.5f, SxCfg.VxRadius.Value);
            SxVortexFx(at.x, at.y, secs);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SxStyanax), "SxVortexFx", new object[] { at.x, at.y, secs });
            foreach (Player t in FrAim.Enemies(owner))
            {
                if (t == pinned) continue;
                if (Vector2.Distance(t.transform.position, at) > r + Players.Radius(t)) continue;
                if (FrNet.Blocking(t)) continue;
                SxPull(t.playerID, at.x, at.y, Mathf.Max(0f, SxCfg.VxPull.Value), secs);
                // Sent to all clients, but SxPull acts only where the target is locally
                // controlled.
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(SxStyanax), "SxPull", new object[] { t.playerID, at.x, at.y, Mathf.Max(0f, SxCfg.VxPull.Value), secs });
            }
            if (self != null) self.StartCoroutine(self.Burst(at, secs, r));
        }

        /// <summary>
        /// After delay seconds the burst deals damage within 0.7 of the vortex radius plus body
        /// radius. Nothing happens if the owner died while waiting.
        /// </summary>
        private IEnumerator Burst(Vector2 at, float delay, float r)
        {
            yield return new WaitForSeconds(delay);
            if (!Alive) yield break;
            SxBurstFx(at.x, at.y, r);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SxStyanax), "SxBurstFx", new object[] { at.x, at.y, r });
            foreach (Player t in FrAim.Enemies(player))
            {
                Vector2 off = (Vector2)t.transform.position - at;
                if (off.magnitude > r * .7f + Players.Radius(t)) continue;
                FrNet.Damage(t, player, off, Dmg(SxCfg.VxBurst.Value));
            }
        }

        [UnboundRPC]
        public static void SxPull(int targetID, float x, float y, float strength, float seconds)
        {
            Player target = Players.ById(targetID);
            // Only the client that controls the target applies the pull, which keeps movement
            // authority with that player.
            if (target == null || target.data == null || !Players.IsLocal(target.data)) return;
            FrMove.SetPull(target, new Vector2(x, y), strength, seconds);
        }

        [UnboundRPC]
        public static void SxVortexFx(float x, float y, float seconds)
        {
            Vector2 p = new Vector2(x, y);
            float r = Mathf.Max(.5f, SxCfg.VxRadius.Value);
            // Two spinners turn in opposite directions at 420 and -300, and all three visuals last
            // as long as the pull.
            Fx.Spinner(FrFx.Get("sx_vortex", Fx.RingSprite), p, r * 2f, FrColors.A(SxColors.Spectral, 0.85f), seconds, 420f, 14);
            Fx.Spinner(Fx.RingSprite, p, r * 1.3f, FrColors.A(SxColors.Gold, 0.8f), seconds, -300f, 15);
            Fx.Ring(p, r * 2.2f, .3f, FrColors.A(SxColors.Spectral, 0.7f), seconds);
            Sfx.Play("fr_sx_vortex", 0.8f);
        }

        [UnboundRPC]
        public static void SxBurstFx(float x, float y, float r)
        {
            // The shock visual uses 0.8 of the radius, while the damage check uses 0.7.
            FrFx.Shock(new Vector2(x, y), r * .8f, SxColors.Spectral, SxColors.Gold, .3f);
            Sfx.Play("fr_sx_burst", 0.8f);
        }
    }
}
