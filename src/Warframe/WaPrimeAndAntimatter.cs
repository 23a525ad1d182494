/*
 * Runs two energy techniques and their visuals. For Molecular Prime, the owner's client checks a
 * bullet hit, spends energy, queues a detonation time in pending, and sends WaPrimeOn so every
 * client sets the Primed state and shows WaPrimeFx. The owner's Update later pops due entries and
 * calls Detonate, which broadcasts the WaPrimeBoom visuals and deals area damage. For Antimatter
 * Drop, WaAntimatterEffect holds the cooldown and the ready halo, and WaAntimatterOrb rides a
 * flagged bullet. The orb eats its owner's bullets to raise its damage and bursts through the same
 * WaPrimeBoom visuals. Static registries let ResetAll and RearmAll reach every live instance.
 */
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using ElnoTix.Cards;
using UnityEngine;

namespace ElnoTix.Sections.Warframe
{
    // =================================================================
    // PRIME EFFECT — MOLECULAR PRIME
    //
    // On a bullet hit, energy is paid from the pool to mark that target
    // Primed for a while — it takes extra damage and moves slower (more
    // per copy), and when the Prime runs out a blast hits every enemy
    // nearby. The timeout clock is owner-driven like every other tick in
    // this library; the Primed state itself is set on every client.
    // =================================================================
    public class WaPrimeEffect : Core.Technique, IWaUser
    {
        /// <summary>
        /// Keyed by victim playerID, with the Time.time at which that victim's blast is due. OnHit
        /// adds an entry and Update removes it once due. While an entry exists, this owner cannot
        /// prime the same victim again.
        /// </summary>
        private readonly Dictionary<int, float> pending = new Dictionary<int, float>();   // victim -> detonate time

        protected override void Awake()
        {
            base.Awake();
            // Registering here lets ResetAll reach this instance; OnDestroy undoes it.
            WaRegistry<WaPrimeEffect>.All.Add(this);
        }

        /// <summary>
        /// Makes sure the owner has an energy pool before OnHit tries to spend from it.
        /// </summary>
        void Start() { WaEnergy.Ensure(player); }

        void OnDestroy() { WaRegistry<WaPrimeEffect>.All.Remove(this); }
        /// <summary>
        /// Queued blasts are dropped rather than fired after the component comes back.
        /// </summary>
        void OnDisable() { pending.Clear(); }
        internal static void ResetAll() { WaRegistry<WaPrimeEffect>.ForEach(e => e.pending.Clear()); }

        /// <summary>
        /// The copy count used by both OnHit and Detonate, as returned by Cards.Copies.Capped with
        /// the MpMaxCopies limit.
        /// </summary>
        private int CopiesN { get { return Cards.Copies.Capped<WaPrimeEffect>(player, WaCfg.MpMaxCopies.Value); } }

        /// <summary>
        /// Reached through WaHits.OnBulletHit for a direct enemy hit. All rejection checks run
        /// before TrySpend, so a hit on an already Primed or already queued target costs no energy.
        /// </summary>
        internal void OnHit(Player target)
        {
            if (!IsLocal || !Alive) return;
            if (WaPrimeState.IsPrimed(target)) return;
            if (pending.ContainsKey(target.playerID)) return;
            var pool = WaEnergy.Of(player);
            if (pool == null || !pool.TrySpend(WaCfg.MpCost.Value)) return;

            int c = CopiesN;
            float sec = Mathf.Max(0.5f, WaCfg.MpSeconds.Value);
            // Worked example: with MpTaken 0.25, MpTakenPerCopy 0.1 and three copies, bonus is
            // 0.25 + 0.1 × 2 = 0.45, which is logged as +45%.
            float bonus = Mathf.Max(0f, WaCfg.MpTaken.Value) + Mathf.Max(0f, WaCfg.MpTakenPerCopy.Value) * (c - 1);
            float slow = Mathf.Clamp01(WaCfg.MpSlow.Value);
            pending[target.playerID] = Time.time + sec;
            // Applied here directly because RPC_Others reaches only the other clients.
            WaPrimeOn(target.playerID, player.playerID, sec, bonus, slow);
            if (Util.Players.Networked) NetworkingManager.RPC_Others(typeof(WaPrimeEffect), nameof(WaPrimeOn),
                target.playerID, player.playerID, sec, bonus, slow);
            WaLog.Once("prime", "Molecular Prime: player " + target.playerID + " primed (" + sec.ToString("0.#") + "s, +" + (bonus * 100f).ToString("0") + "% damage taken).");
        }

        /// <summary>
        /// Only the owner's copy counts down and detonates. Other clients only hold the Primed
        /// state.
        /// </summary>
        void Update()
        {
            if (!IsLocal || pending.Count == 0) return;
            List<int> due = null;
            // Due keys are gathered first because removing from a Dictionary while enumerating it
            // throws InvalidOperationException.
            foreach (var kv in pending)
                if (Time.time >= kv.Value) { if (due == null) due = new List<int>(); due.Add(kv.Key); }
            if (due == null) return;
            foreach (int victim in due)
            {
                pending.Remove(victim);
                Player v = Util.Players.ById(victim);
                // A victim who died, left, or went inactive is dropped with no blast. The entry is
                // already removed above.
                if (v == null || v.data == null || v.data.dead || !v.gameObject.activeInHierarchy) continue;
                if (!Alive) continue;                       // owner no longer alive: no blast
                Detonate(v.transform.position);
            }
        }

        /// <summary>
        /// Worked example: MpBoom 40, GunScale 1, MpBoomPerCopy 0.5 and three copies give 40 × (1 +
        /// 0.5 × 2) = 80 damage. The radius never drops below 0.5.
        /// </summary>
        private void Detonate(Vector2 at)
        {
            int c = CopiesN;
            float dmg = Mathf.Max(0f, WaCfg.MpBoom.Value) * WaNet.GunScale(player) * (1f + Mathf.Max(0f, WaCfg.MpBoomPerCopy.Value) * (c - 1));
            float r = Mathf.Max(0.5f, WaCfg.MpRadius.Value);
            WaPrimeBoom(at.x, at.y, r);
            if (Util.Players.Networked) NetworkingManager.RPC_Others(typeof(WaPrimeEffect), nameof(WaPrimeBoom), at.x, at.y, r);

            // The blast visuals have already gone out, even if no player list exists for damage.
            if (PlayerManager.instance == null) return;
            foreach (var enemy in PlayerManager.instance.players)
            {
                if (!WaAim.IsEnemy(player, enemy)) continue;
                Vector2 delta = (Vector2)enemy.transform.position - at;
                // The enemy's own body radius is added, so touching the edge counts. With r 3 and
                // a body radius 1, any centre within 4 units is hit.
                if (delta.magnitude > r + Util.Players.Radius(enemy)) continue;
                // Enemies who are blocking take no blast damage.
                if (WaNet.Blocking(enemy)) continue;
                // When the enemy sits within 0.1 units of the centre, the delta cannot give a
                // usable push direction, so straight up is used instead.
                WaNet.Damage(enemy, player, delta.sqrMagnitude > 0.01f ? delta : Vector2.up, dmg);
            }
            WaLog.Once("prime_boom", "Molecular Prime detonated for " + dmg.ToString("0") + " (radius " + r.ToString("0.#") + ").");
        }

        /// <summary>
        /// Runs on every client: on the owner through the direct call in OnHit and on the others
        /// through the RPC. It does nothing for a missing or dead target.
        /// </summary>
        [UnboundRPC]
        public static void WaPrimeOn(int targetID, int byID, float seconds, float bonus, float slow)
        {
            Player v = Util.Players.ById(targetID);
            if (v == null || v.data == null || v.data.dead) return;
            WaPrimeState.Set(v, byID, seconds, bonus, slow);
            WaPrimeFx.Show(v, seconds);
            Util.Sfx.Play("wa_prime", 0.7f, UnityEngine.Random.Range(0.95f, 1.08f));
        }

        /// <summary>
        /// Purely cosmetic, with no damage. WaAntimatterOrb.Burst also calls it locally for the
        /// orb's burst.
        /// </summary>
        [UnboundRPC]
        public static void WaPrimeBoom(float x, float y, float radius)
        {
            Vector2 at = new Vector2(x, y);
            Core.Fx.Flash(at, radius * 1.6f, WaColors.A(WaColors.Antimatter, 0.9f), 0.2f);
            Core.Fx.Flash(at, radius * 0.8f, WaColors.A(Color.white, 0.95f), 0.12f);
            Core.Fx.Ring(at, 0.3f, radius * 2f, WaColors.A(WaColors.Violet, 0.9f), 0.32f);
            Core.Fx.Ring(at, 0.2f, radius * 1.4f, WaColors.A(WaColors.Gold, 0.8f), 0.25f);
            WaFx.Rays(at, 10, 0.4f, radius * 1.1f, WaColors.A(WaColors.Antimatter, 0.9f), 0.12f, 0.2f);
            Core.Fx.Sparks(at, Vector2.up, 360f, 18, 6f, 15f, WaColors.Antimatter, 0.35f, 0.13f);
            Core.Fx.Shake(Vector2.up * 1.2f);
            Util.Sfx.Play("wa_boom", 0.9f, 1f);
        }
    }

    // === prime hold presentation ===============================
    /// <summary>
    /// Three motes orbiting the Primed player inside a violet haze, spinning
    /// faster as the blast nears, until the Prime runs out.
    /// </summary>
    public class WaPrimeFx : MonoBehaviour
    {
        Player player;
        float until;
        float age;
        WaSprites sprites = new WaSprites();
        SpriteRenderer haze;
        SpriteRenderer[] motes = new SpriteRenderer[3];

        internal static void Show(Player p, float seconds)
        {
            // Re-priming reuses the existing component, so only the end time is refreshed.
            WaPrimeFx fx = p.GetComponent<WaPrimeFx>() ?? p.gameObject.AddComponent<WaPrimeFx>();
            fx.player = p;
            fx.until = Time.time + seconds;
            // Sprites are built once per component. A repeat Show returns here after extending
            // until.
            if (fx.haze != null) return;
            fx.haze = fx.sprites.Add("PrimeHaze", WaFx.Glow, WaColors.A(WaColors.Violet, .30f), 12);
            for (int i = 0; i < 3; i++)
                fx.motes[i] = fx.sprites.Add("PrimeMote", WaFx.Orb, WaColors.Antimatter, 18);
        }

        void Update()
        {
            age += Time.deltaTime;
            // Removes itself when the Prime times out or the player is gone, and OnDestroy then
            // frees the sprites.
            if (player == null || Time.time >= until) { Destroy(this); return; }
            bool want = Core.BodyVisibility.Visible(player);
            sprites.Show(want);
            if (!want) return;
            float s = WaAim.Scale(player);
            Vector2 c = player.transform.position;
            float left = until - Time.time;
            // Speed is 1 while 1.2 s or more remain, rises to 2.5 with 0.6 s left, and reaches 4
            // at expiry.
            float speed = 1f + 3f * Mathf.Clamp01(1f - left / 1.2f);     // spin picks up as the blast nears
            for (int i = 0; i < 3; i++)
            {
                // The three motes sit 120° apart and circle at 220° per second times speed.
                float ang = (age * 220f * speed + i * 120f) * Mathf.Deg2Rad;
                float rad = 0.85f * s;
                motes[i].transform.position = new Vector3(
                    c.x + Mathf.Cos(ang) * rad,
                    c.y + Mathf.Sin(ang) * rad * 0.6f, 0f);
                float sc = 0.32f * s * (1f + 0.2f * Mathf.Sin(age * 12f + i));
                motes[i].transform.localScale = new Vector3(sc, sc, 1f);
            }
            haze.transform.position = new Vector3(c.x, c.y, 0f);
            float hs = 2.2f * s * (1f + 0.1f * Mathf.Sin(age * 10f * speed));
            haze.transform.localScale = new Vector3(hs, hs, 1f);
            haze.color = WaColors.A(WaColors.Violet, .22f + .15f * Mathf.Sin(age * 14f * speed));
        }

        void OnDisable() { sprites.Show(false); }
        void OnDestroy() { sprites.Destroy(); }
    }

    // =================================================================
    // ANTIMATTER EFFECT — ANTIMATTER DROP
    //
    // While the cast is ready, a normal shot carries an Antimatter Orb and
    // firing it starts the cooldown. The orb flies slower, swallows its
    // owner's other bullets inside its radius — each adds damage, up to a
    // cap — and bursts on contact, splashing every other enemy nearby (dealt
    // by the controlling client only). All of it rides the ordinary
    // projectile flow, so the orb needs no netcode of its own.
    // =================================================================
    public class WaAntimatterEffect : Core.Technique, IWaUser
    {
        /// <summary>
        /// The Time.time when the next cast becomes available. At 0 the cast is ready, and RearmAll
        /// sets that value.
        /// </summary>
        internal float readyAt;
        SpriteRenderer mote;

        protected override void Awake()
        {
            base.Awake();
            WaRegistry<WaAntimatterEffect>.All.Add(this);
        }

        void Start() { WaEnergy.Ensure(player); }

        /// <summary>
        /// Sets every registered instance back to ready at once.
        /// </summary>
        internal static void RearmAll() { WaRegistry<WaAntimatterEffect>.ForEach(e => e.readyAt = 0f); }

        /// <summary>A cast exists right now (local copy alive, cooldown elapsed).</summary>
        internal bool Ready { get { return IsLocal && Alive && Time.time >= readyAt; } }

        /// <summary>
        /// Called by WaShots.Consume only after Gun.Attack reports that a shot fired with the Orb
        /// flag. The cooldown is at least 0.5 s.
        /// </summary>
        internal void Spent()
        {
            readyAt = Time.time + Mathf.Max(0.5f, WaCfg.AdCooldown.Value);
            WaLog.Once("orb", "Antimatter Drop fired for the first time.");
        }

        // The halo only shows while a cast is actually waiting.
        void LateUpdate()
        {
            bool want = Ready && Core.BodyVisibility.Visible(player);
            // The halo sprite is created lazily, the first time it is wanted.
            if (mote == null)
            {
                if (!want) return;
                mote = WaFx.Make("OrbReady", WaFx.Orb, WaColors.Antimatter, 19, null);
            }
            mote.enabled = want;
            if (!want) return;
            float s = WaAim.Scale(player);
            float ang = Time.time * 4f;
            // The halo circles at 4 rad/s on an ellipse 0.95 wide and 0.35 tall, centred 0.35
            // above the player and scaled by the player's size.
            Vector2 pos = (Vector2)transform.position + new Vector2(Mathf.Cos(ang) * 0.95f, 0.35f + Mathf.Sin(ang) * 0.35f) * s;
            mote.transform.position = new Vector3(pos.x, pos.y, 0f);
            float sc = 0.3f * s * (1f + 0.15f * Mathf.Sin(Time.time * 9f));
            mote.transform.localScale = new Vector3(sc, sc, 1f);
        }

        void OnDisable() { if (mote != null) mote.enabled = false; }

        /// <summary>
        /// Leaves the registry and destroys the halo object, which is not parented to this player.
        /// </summary>
        void OnDestroy()
        {
            WaRegistry<WaAntimatterEffect>.All.Remove(this);
            if (mote != null) Destroy(mote.gameObject);
        }
    }

    // === the orb itself ========================================
    /// <summary>
    /// Riding the bullet: slows its flight once, spins a glowing core that grows
    /// with what it has eaten, and swallows its owner's other bullets inside its
    /// radius — each catch adds AdAbsorb of damage up to the cap. On contact it
    /// bursts once, splashing every enemy nearby except the one hit directly.
    /// </summary>
    public class WaAntimatterOrb : MonoBehaviour
    {
        Player owner;
        ProjectileHit hit;
        MoveTransform move;
        float baseDamage;
        float bonus;
        float age;
        bool slowed;
        bool burst;
        SpriteRenderer core;
        SpriteRenderer halo;

        /// <summary>
        /// Called from the bullet-setup patch after hit.damage is set. baseDamage snapshots that
        /// value, so the absorb bonus scales it rather than compounding on itself. The halo and
        /// core are parented to the bullet and vanish with it.
        /// </summary>
        internal void Init(Player shooter, ProjectileHit h)
        {
            owner = shooter;
            hit = h;
            move = GetComponent<MoveTransform>();
            baseDamage = h.damage;
            halo = WaFx.Make("OrbHalo", WaFx.Glow, WaColors.A(WaColors.Violet, 0.6f), 15, transform);
            core = WaFx.Make("OrbCore", WaFx.Orb, Color.white, 16, transform);
            Util.Sfx.Play("wa_orb", 0.75f, 1f);
        }

        void Update()
        {
            age += Time.deltaTime;
            // The slow is applied once, at the first frame with real velocity. Gravity is scaled
            // by k² so the arc keeps its shape at the lower speed; with k 0.5, gravity drops to a
            // quarter.
            if (!slowed && move != null && move.velocity.sqrMagnitude > 0.01f)
            {
                slowed = true;
                float k = Mathf.Clamp(WaCfg.AdSpeed.Value, 0.05f, 1f);
                move.velocity *= k;
                move.gravity *= k * k;
            }
            Absorb();
            float grow = 1f + bonus * 0.35f;
            Vector3 w = transform.lossyScale;
            // Dividing by the bullet's world scale keeps the sprites a fixed world size. Near-zero
            // scale falls back to 1 to avoid dividing by zero.
            float inv = Mathf.Abs(w.x) > 0.001f ? 1f / Mathf.Abs(w.x) : 1f;
            float sc = 0.9f * grow * (1f + 0.08f * Mathf.Sin(age * 18f));
            if (core != null)
            {
                core.transform.localScale = new Vector3(sc * inv, sc * inv, 1f);
                core.transform.localRotation = Quaternion.Euler(0f, 0f, age * 240f);
            }
            if (halo != null)
                halo.transform.localScale = new Vector3(sc * 2f * inv, sc * 2f * inv, 1f);
        }

        /// <summary>
        /// The radius grows with bonus. At bonus 1 it is 0.55 × 1.35 ≈ 0.74.
        /// </summary>
        float Radius { get { return 0.55f * (1f + bonus * 0.35f); } }

        void Absorb()
        {
            float cap = Mathf.Max(0f, WaCfg.AdAbsorbMax.Value);
            Vector2 at = transform.position;
            foreach (Core.Bullets.Entry b in Core.Bullets.All())
            {
                // The orb skips itself, other players' bullets and any other orb, so two orbs
                // never eat each other.
                if (b.Go == null || b.Go == gameObject || b.Owner != owner || b.Go.GetComponent<WaAntimatterOrb>() != null) continue;
                if (((Vector2)b.Go.transform.position - at).sqrMagnitude > Radius * Radius) continue;
                // The bullet is erased even at the cap; only the damage gain stops.
                Core.Bullets.Erase(b, WaColors.Antimatter);
                if (bonus < cap)
                {
                    bonus = Mathf.Min(cap, bonus + Mathf.Max(0f, WaCfg.AdAbsorb.Value));
                    // With AdAbsorb 0.25 and AdAbsorbMax 1, four catches reach bonus 1, and the
                    // hit damage becomes twice the base.
                    if (hit != null) hit.damage = baseDamage * (1f + bonus);
                }
                Core.Fx.Ring(at, 0.2f, 1.6f, WaColors.A(WaColors.Antimatter, 0.8f), 0.18f);
                WaLog.Once("orb_absorb", "Antimatter Drop swallowed a bullet for the first time.");
            }
        }

        internal void Burst(Vector2 at, bool hasControl, Player directTarget)
        {
            // A second hit on the same bullet does nothing.
            if (burst) return;
            burst = true;
            // With AdRadius 2 and bonus 1, the burst radius is 2 × 1.2 = 2.4.
            float r = Mathf.Max(0.5f, WaCfg.AdRadius.Value) * (1f + bonus * 0.2f);
            WaPrimeEffect.WaPrimeBoom(at.x, at.y, r);
            // Every client that runs the hit shows the burst, but only the controlling client
            // deals splash.
            if (!hasControl || owner == null || PlayerManager.instance == null) return;
            // Splash is the current hit damage, absorbed bonus included, times AdSplash.
            float dmg = (hit != null ? hit.damage : baseDamage) * Mathf.Max(0f, WaCfg.AdSplash.Value);
            foreach (var enemy in PlayerManager.instance.players)
            {
                // The directly hit target is excluded, since it already took the bullet itself.
                if (!WaAim.IsEnemy(owner, enemy) || enemy == directTarget) continue;
                Vector2 delta = (Vector2)enemy.transform.position - at;
                if (delta.magnitude > r + Util.Players.Radius(enemy)) continue;
                if (WaNet.Blocking(enemy)) continue;
                WaNet.Damage(enemy, owner, delta.sqrMagnitude > 0.01f ? delta : Vector2.up, dmg);
            }
            WaLog.Once("orb_burst", "Antimatter Drop burst (splash " + dmg.ToString("0") + ", bonus +" + (bonus * 100f).ToString("0") + "%).");
        }
    }
}
