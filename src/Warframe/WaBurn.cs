/*
 * Damage over time and fireball attacks for the warframe section. WaBurn starts a burn on the
 * calling client and mirrors it to the other clients by RPC; each client then starts the game's
 * damage over time and attaches WaBurnFx for the smoke. WaWorldOnFireEffect decides on the owner's
 * client when to fire, pays from WaEnergy and broadcasts the launch. WaFireballFall animates the
 * fireball on every client and, on the owner's client only, scans the blast area and deals damage.
 * Each fireball hit is passed to WaFrenzyEffect, which turns a share of that damage into a burn
 * through WaBurn.
 */
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Warframe
{
    public static class WaBurn
    {
        internal static void OwnerApply(Player target, Player dealer, float total, float seconds)
        {
            // Totals of 0.5 or less are dropped, and the duration is raised to at least half a
            // second, so a 0.2 s burn of 10 becomes 10 over 0.5 s.
            if (target == null || dealer == null || total <= 0.5f)
            {
                return;
            }

            seconds = Mathf.Max(0.5f, seconds);
            // The RPC body runs locally first, and then the same arguments are sent to the others,
            // so every client, including this one, starts the burn.
            WaBurnOn(target.playerID, dealer.playerID, total, seconds);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(WaBurn), nameof(WaBurnOn), target.playerID,
                    dealer.playerID, total, seconds);
            }

            WaLog.Once("burn", string.Format("Burn applied for the first time ({0:0} over {1:0.#}s).", total, seconds));
        }

        [UnboundRPC]
        public static void WaBurnOn(int targetID, int dealerID, float total, float seconds)
        {
            Player target = Players.ById(targetID);
            // Each receiving client resolves both ids itself. A target that is missing, dead or
            // without a health handler gets neither damage nor smoke.
            if (target == null || target.data == null || target.data.dead || target.data.healthHandler == null)
            {
                return;
            }

            try
            {
                // The damage is passed as a downward vector whose length is total.
                target.data.healthHandler.TakeDamageOverTime(Vector2.down * total, target.transform.position,
                    seconds, 0.5f, new Color(1f, 0.45f, 0.1f, 1f), null, Players.ById(dealerID), true);
            }
            catch (System.Exception e)
            {
                // A failure here is logged and swallowed, and the smoke below is still shown.
                WaLog.Warn("Burn", e);
            }

            WaBurnFx.Show(target, seconds);
        }
    }

    // Short-lived burn smoke on whoever is burning.
    public class WaBurnFx : MonoBehaviour
    {
        private Player player;
        private float until;
        private float timer;

        internal static void Show(Player p, float seconds)
        {
            // An existing component is reused, so overlapping burns share one smoke emitter.
            // Taking the max means a short new burn cannot cut a longer one short: with 3 s left,
            // a new 1 s burn still ends in 3 s.
            WaBurnFx fx = p.GetComponent<WaBurnFx>() ?? p.gameObject.AddComponent<WaBurnFx>();
            fx.player = p;
            fx.until = Mathf.Max(fx.until, Time.time + seconds);
        }

        private void Update()
        {
            if (player == null || Time.time >= until)
            {
                Destroy(this);
                return;
            }

            timer -= Time.deltaTime;
            // timer starts at 0, so the first visible frame emits at once. While the body is
            // hidden the timer keeps counting down, but nothing is emitted.
            if (timer > 0f || !BodyVisibility.Visible(player))
            {
                return;
            }

            // About one puff every 0.06 s, placed in a box around the body scaled by the player's
            // size and drifting upward at 2 to 4 units per second.
            timer = 0.06f;
            float sc = WaAim.Scale(player);
            Vector2 at = (Vector2)player.transform.position +
                new Vector2(Random.Range(-0.5f, 0.5f), Random.Range(-0.4f, 0.2f)) * sc;
            Fx.Drift(WaFx.Glow, at, new Vector2(Random.Range(-0.5f, 0.5f), Random.Range(2f, 4f)),
                0.45f * sc, WaColors.A(Random.value < 0.5f ? WaColors.Ember : WaColors.Flame, 0.8f),
                0.4f, 0f, 18);
        }
    }

    // Hurls a heavy fireball onto the nearest enemy in range every few seconds while alive.
    //   * The OWNER computes timing and target, then broadcasts the launch so every
    //     client sees the same fireball falling to the same impact.
    //   * When the fireball reaches its impact point, the owner scans the blast radius itself
    //     and damages what it finds (never relying on projectile physics).
    public class WaWorldOnFireEffect : Technique, IWaUser
    {
        /// <summary>
        /// Time.time at which the owner may hurl again. It is written only after energy is actually
        /// spent, and RearmAll resets it.
        /// </summary>
        private float nextAt;
        private float emberTimer;

        protected override void Awake()
        {
            base.Awake();
            // Registration lets RearmAll reach every live instance; OnDestroy removes it again.
            WaRegistry<WaWorldOnFireEffect>.All.Add(this);
        }

        private void Start()
        {
            WaEnergy.Ensure(player);
        }

        private void OnDestroy()
        {
            WaRegistry<WaWorldOnFireEffect>.All.Remove(this);
        }

        internal static void RearmAll()
        {
            // Gives every instance a half-second grace before its next shot, whatever its previous
            // cooldown was.
            WaRegistry<WaWorldOnFireEffect>.ForEach(e => e.nextAt = Time.time + 0.5f);
        }

        /// <summary>
        /// While a WaChromaticBladeEffect sits on the same object, this effect neither emits embers
        /// nor fires.
        /// </summary>
        private bool Merged => GetComponent<WaChromaticBladeEffect>() != null;

        private void Update()
        {
            // One fire per player: extra copies scale its fireballs.
            if (GetComponent<WaWorldOnFireEffect>() != this) return;
            // Embers run on every client, but the firing logic below runs only on the owner's
            // machine.
            Embers();
            if (!IsLocal || !Alive || Merged || Time.time < nextAt)
            {
                return;
            }

            Player target = WaAim.Nearest(player, transform.position, Mathf.Max(1f, WaCfg.WfRadius.Value));
            if (target == null)
            {
                return; // don't charge the energy for nothing in range
            }

            WaEnergy en = WaEnergy.Of(player);
            // When the pool is short, nextAt is left alone, so the attempt repeats every frame
            // until enough energy builds up.
            if (en == null || !en.TrySpend(WaCfg.WfCost.Value))
            {
                return;
            }

            // The interval has a floor of 0.2 s, so a configured interval of 0 still gives at most
            // five shots per second.
            nextAt = Time.time + Mathf.Max(0.2f, WaCfg.WfInterval.Value);
            OwnerHurl(player, target.transform.position);
            WaLog.Once("wof", "World on Fire hurled a fireball.");
        }

        private void Embers()
        {
            // Emits two glow particles every 0.05 s at opposite points of a circle of radius 1.15
            // times the player's scale, moving along the circle plus upward, with the phase
            // turning over time. It does so only when this client finds an enemy within the fire
            // radius.
            if (!Alive || Merged || !BodyVisibility.Visible(player))
            {
                return;
            }

            emberTimer -= Time.deltaTime;
            if (emberTimer > 0f)
            {
                return;
            }

            emberTimer = 0.05f;
            if (WaAim.Nearest(player, transform.position, Mathf.Max(1f, WaCfg.WfRadius.Value)) == null)
            {
                return; // no enemy in range → no passive fire
            }

            float sc = WaAim.Scale(player);
            float phase = Time.time * 5f + Random.Range(0f, 0.6f);
            for (int k = 0; k < 2; k++)
            {
                float a = phase + k * Mathf.PI;
                Vector2 at = (Vector2)transform.position + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 1.15f * sc;
                Fx.Drift(WaFx.Glow, at, new Vector2(-Mathf.Sin(a), Mathf.Cos(a)) * 2f + Vector2.up,
                    0.35f * sc, WaColors.A(k == 0 ? WaColors.Ember : WaColors.Flame, 0.85f), 0.35f, 0f, 17);
            }
        }

        internal static void OwnerHurl(Player owner, Vector2 impact)
        {
            // Falls down almost straight, slightly off to one side so it reads as angled.
            Vector2 from = impact + new Vector2(Random.Range(-3f, 3f), 7.5f);
            // The fall time has a floor of 0.1 s, so WaFireballFall never divides by zero.
            float fall = Mathf.Max(0.1f, WaCfg.WfFall.Value);
            // The random start point is chosen once here and sent as numbers, so every client
            // animates the same path.
            WaFireball(owner.playerID, from.x, from.y, impact.x, impact.y, fall);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(WaWorldOnFireEffect), nameof(WaFireball), owner.playerID,
                    from.x, from.y, impact.x, impact.y, fall);
            }
        }

        internal static void OwnerHurlVolley(Player owner, int count)
        {
            if (owner == null || count <= 0)
            {
                return;
            }

            // Searches 1.5 times the normal radius. With no enemy there, the volley lands 8 units
            // along the owner's aim.
            Player near = WaAim.Nearest(owner, owner.transform.position, Mathf.Max(1f, WaCfg.WfRadius.Value) * 1.5f);
            Vector2 center = near != null ? (Vector2)near.transform.position
                : (Vector2)owner.transform.position + WaAim.AimOf(owner) * 8f;
            for (int k = 0; k < count; k++)
            {
                // Offsets are 1.6 apart and centred: a count of 3 gives -1.6, 0 and 1.6, and a
                // count of 2 gives -0.8 and 0.8.
                float spread = count == 1 ? 0f : (k - (count - 1) * 0.5f) * 1.6f; // side by side
                OwnerHurl(owner, center + new Vector2(spread, 0f));
            }
        }

        [UnboundRPC]
        public static void WaFireball(int playerID, float fx, float fy, float tx, float ty, float fall)
        {
            Player owner = Players.ById(playerID);
            // Runs on every client and drops the launch if the owner cannot be resolved there.
            if (owner == null || owner.data == null)
            {
                return;
            }

            WaFireballFall.Spawn(owner, new Vector2(fx, fy), new Vector2(tx, ty), fall);
        }
    }

    // The projectile itself: a big fireball that falls from the sky and explodes where it lands.
    // Every client animates it; only the owner rolls the blast damage.
    public class WaFireballFall : MonoBehaviour
    {
        /// <summary>
        /// Tracks live fireballs so ClearAll can remove them; OnDestroy removes each entry.
        /// </summary>
        private static readonly List<WaFireballFall> All = new List<WaFireballFall>();

        private Player owner;
        /// <summary>
        /// True only on the client that controls the owner. Blast uses it to decide who deals
        /// damage.
        /// </summary>
        private bool isOwner;
        private Vector2 from;
        private Vector2 to;
        private float fall;
        private float age;
        private float sparkTimer;
        private SpriteRenderer body;
        private SpriteRenderer glow;
        private SpriteRenderer marker;

        internal static void Spawn(Player owner, Vector2 from, Vector2 to, float fall)
        {
            WaFireballFall ball = new GameObject("GV_WaFireball").AddComponent<WaFireballFall>();
            ball.owner = owner;
            ball.isOwner = Players.IsLocal(owner.data);
            ball.from = from;
            ball.to = to;
            ball.fall = fall;
            // The three sprites are held as separate objects and are destroyed explicitly in
            // OnDestroy.
            ball.glow = WaFx.Make("FireGlow", WaFx.Glow, WaColors.A(WaColors.Ember, 0.6f), 15);
            ball.body = WaFx.Make("Fireball", WaFx.Fireball, Color.white, 17);
            ball.marker = WaFx.Make("FireMark", Fx.RingSprite, WaColors.A(WaColors.Ember, 0.6f), 12);
            All.Add(ball);
            Sfx.Play("wa_fireball", 0.55f, Random.Range(0.9f, 1.1f));
        }

        internal static void ClearAll()
        {
            // Iterates a copy of the list and then clears it, so the later OnDestroy calls find
            // nothing left to remove.
            foreach (WaFireballFall b in All.ToArray())
            {
                if (b != null)
                {
                    Destroy(b.gameObject);
                }
            }

            All.Clear();
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (owner == null)
            {
                // If the owner leaves, the ball disappears without exploding.
                Destroy(gameObject);
                return;
            }

            // k is the fraction of the fall time that has passed. At 1 the ball explodes and is
            // destroyed in the same frame.
            float k = Mathf.Clamp01(age / fall);
            if (k >= 1f)
            {
                Blast();
                Destroy(gameObject);
                return;
            }

            Vector2 at = Vector2.Lerp(from, to, k * k); // accelerating fall, like gravity from the sky
            // Because position follows k squared, at k 0.5 the ball has covered only a quarter of
            // the path. The direction stays constant for the whole flight and sets both the
            // sprite's rotation and the spark trail behind it.
            Vector2 d = (to - from).normalized;
            body.transform.position = new Vector3(at.x, at.y, 0f);
            body.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
            body.transform.localScale = new Vector3(1.6f, 1.6f, 1f);
            glow.transform.position = body.transform.position;
            glow.transform.localScale = new Vector3(1.8f, 1.8f, 1f);

            // Landing marker: the impact point shrinks and brightens as the fireball gets close.
            float blastR = Mathf.Max(0.5f, WaCfg.WfBlast.Value) * 2f;
            marker.transform.position = new Vector3(to.x, to.y, 0f);
            // The marker shrinks from 1.2 to 1.0 times blastR while its alpha rises from 0.25 to
            // 0.75. At k 0.5 it is 1.1 times blastR with alpha 0.5.
            marker.transform.localScale = new Vector3(blastR * (1.2f - 0.2f * k), blastR * (1.2f - 0.2f * k), 1f);
            marker.color = WaColors.A(WaColors.Ember, 0.25f + 0.5f * k);

            sparkTimer -= Time.deltaTime;
            if (sparkTimer > 0f)
            {
                return;
            }

            sparkTimer = 0.02f;
            Fx.Spark(at - d * 0.3f, -d * Random.Range(3f, 8f) + Random.insideUnitCircle * 2f,
                0.14f, WaColors.Flame, 0.25f, 16);
        }

        private void Blast()
        {
            float blast = Mathf.Max(0.5f, WaCfg.WfBlast.Value);
            // The explosion visuals and sound play on every client, before the owner check.
            Fx.Flash(to, blast * 2.4f, WaColors.A(WaColors.Ember, 0.9f), 0.2f);
            Fx.Flash(to, blast * 1.2f, WaColors.A(WaColors.Flame, 0.95f), 0.12f);
            Fx.Ring(to, 0.2f, blast * 2.2f, WaColors.A(WaColors.Flame, 0.85f), 0.25f);
            Fx.Sparks(to, Vector2.up, 200f, 12, 5f, 13f, WaColors.Flame, 0.3f, 0.13f);
            Sfx.Play("wa_blast", 0.6f, Random.Range(0.9f, 1.1f));

            if (!isOwner || PlayerManager.instance == null)
            {
                return;
            }

            // Owner-side hit detection (detect-then-inflict): the fireball scans the blast radius.
            int copies = Cards.Copies.Capped<WaWorldOnFireEffect>(owner, WaCfg.WfMaxCopies.Value);
            // Damage is the configured base times the owner's gun scale times a copy bonus. With a
            // per-copy value of 0.5 and 3 capped copies, the bonus is 1 + 0.5 × 2 = 2.
            float dmg = Mathf.Max(0f, WaCfg.WfDamage.Value) * WaNet.GunScale(owner) *
                (1f + Mathf.Max(0f, WaCfg.WfDamagePerCopy.Value) * (copies - 1));
            WaFrenzyEffect frenzy = owner.GetComponent<WaFrenzyEffect>();
            foreach (Player p in PlayerManager.instance.players)
            {
                if (!WaAim.IsEnemy(owner, p))
                {
                    continue;
                }

                Vector2 v = (Vector2)p.transform.position - to;
                // A target is hit when its centre is within the blast radius plus its own radius.
                // Blocking targets are skipped entirely.
                if (v.magnitude > blast + Players.Radius(p) || WaNet.Blocking(p))
                {
                    continue;
                }

                // The damage direction runs from the impact point to the target, falling back to
                // straight up when the target sits on the impact point.
                WaNet.Damage(p, owner, v.sqrMagnitude > 0.01f ? v : Vector2.up, dmg);
                if (frenzy != null)
                {
                    frenzy.OnHit(p, dmg);
                }

                WaLog.Once("wof_hit", string.Format("World on Fire fireball hit player {0} for {1:0}.", p.playerID, dmg));
            }
        }

        private void OnDestroy()
        {
            All.Remove(this);
            // The sprites are destroyed here on every removal path: landing, owner loss or
            // ClearAll.
            if (body != null)
            {
                Destroy(body.gameObject);
            }

            if (glow != null)
            {
                Destroy(glow.gameObject);
            }

            if (marker != null)
            {
                Destroy(marker.gameObject);
            }
        }
    }

    // Fireball Frenzy: every landed hit lights the victim, at most once per gap per target.
    public class WaFrenzyEffect : Technique, IWaUser
    {
        private void Start()
        {
            WaEnergy.Ensure(player);
        }

        internal void OnHit(Player target, float damage)
        {
            // Only the owning client turns hits into burns, and zero damage never ignites.
            if (!IsLocal || target == null || damage <= 0f)
            {
                return;
            }

            float until;
            // A target whose gap has not yet passed is ignored. The gap has a floor of 0.05 s.
            if (nextBurn.TryGetValue(target.playerID, out until) && Time.time < until)
            {
                return;
            }

            nextBurn[target.playerID] = Time.time + Mathf.Max(0.05f, WaCfg.FfGap.Value);
            int copies = Cards.Copies.Capped<WaFrenzyEffect>(player, WaCfg.FfMaxCopies.Value);
            // For example, a 40-damage hit with a share of 0.25 and one copy gives a burn total of
            // 10, which OwnerApply then spreads over the configured seconds.
            float burn = damage * Mathf.Max(0f, WaCfg.FfShare.Value) *
                (1f + Mathf.Max(0f, WaCfg.FfPerCopy.Value) * (copies - 1));
            WaBurn.OwnerApply(target, player, burn, WaCfg.FfSeconds.Value);
            WaLog.Once("frenzy", "Fireball Frenzy ignited an enemy for the first time.");
        }

        /// <summary>
        /// Maps a player id to the Time.time before which that player cannot be ignited again.
        /// </summary>
        private readonly Dictionary<int, float> nextBurn = new Dictionary<int, float>();
    }
}
