/*
 * Runs Atlas's ultimate, which summons two golems. Cast clamps the golem lifetime, then runs
 * AtSummon locally and through an RPC so every machine spawns both golems. Each AtGolem then runs
 * on its own in Update: it leaps at the nearest foe on a timer, lands with effects, and crumbles
 * when its time runs out or its owner is gone. Only the owner's local machine applies landing
 * damage and the heal on crumble. A static Live list tracks golems so ClearAll can remove them.
 */
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace ElnoTix.Sections.Frames.Atlas
{
    // Two stone golems erupt to either side of the Atlas and leap into the nearest foes,
    // smashing the ground for damage to enemies only.
    public class AtRumblers : FrAbility
    {
        internal override FrSlot Slot { get { return FrSlot.Ult; } }
        /// <summary>
        /// Counting the golems' lifetime into the cooldown means the RmCooldown wait effectively
        /// starts when they expire. Cast clamps the lifetime to 1–10 s, but this sum uses the raw
        /// RmSeconds entry.
        /// </summary>
        protected override float Cooldown
        {
            get { return AtCfg.RmSeconds.Value + AtCfg.RmCooldown.Value; }
        }
        internal override Color PipColor { get { return AtColors.Gold; } }

        protected override bool Cast()
        {
            float life = Mathf.Clamp(AtCfg.RmSeconds.Value, 1f, 10f);
            AtSummon(player.playerID, life);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(AtRumblers), "AtSummon", player.playerID, life);
            FrLog.Once("ATLAS", "rumblers", "Rumblers: two golems summoned.");
            return true;
        }

        [UnboundRPC]
        public static void AtSummon(int playerID, float seconds)
        {
            var p = Players.ById(playerID);
            if (p == null) return;
            Vector2 origin = p.transform.position;
            AtGolem.Spawn(p, origin + new Vector2(-1.6f, 0.2f), 0, seconds);
            AtGolem.Spawn(p, origin + new Vector2(1.6f, 0.2f), 1, seconds);
            FrFx.Quake(origin, 2.5f, AtColors.Stone, AtColors.Amber);
            Sfx.Play("fr_at_summon", 0.9f);
        }
    }

    // One golem: leaps into the nearest foe on a timer, landing with damage and knockback
    // to enemies only. It crumbles to rubble when time is up or when the Atlas dies.
    public class AtGolem : MonoBehaviour
    {
        /// <summary>
        /// Golems alive on this machine. Entries are removed in Crumble and OnDestroy.
        /// </summary>
        private static readonly List<AtGolem> Live = new List<AtGolem>();

        internal static void Spawn(Player p, Vector2 at, int index, float seconds)
        {
            var g = new GameObject("GV_FrAtGolem").AddComponent<AtGolem>();
            g.owner = p;
            g.index = index;
            g.pos = at;
            g.born = Time.time;
            g.until = Time.time + seconds;
            // The first leaps are staggered: index 0 leaps after 0.45 s and index 1 after 0.80 s.
            g.nextLeap = Time.time + 0.45f + index * 0.35f;
            g.glow = FrFx.Make("AtGolemGlow", Visuals.GlowSprite,
                FrColors.A(AtColors.Amber, 0.35f), 15);
            g.body = FrFx.Make("AtGolem", FrFx.Get("at_golem", Visuals.DotSprite), Color.white, 16);
            Live.Add(g);
        }

        internal static void ClearAll()
        {
            // Iterates over a copy and then clears the list, so removals in OnDestroy can't
            // disturb the loop.
            foreach (var g in Live.ToArray())
                if (g != null) Destroy(g.gameObject);
            Live.Clear();
        }

        private Player owner;
        private int index;
        private SpriteRenderer body;
        private SpriteRenderer glow;
        private Vector2 pos;
        /// <summary>
        /// A negative value means the golem is not mid-leap. Otherwise it holds the leap's start
        /// time.
        /// </summary>
        private float leapStart = -1f;
        private Vector2 from;
        private Vector2 to;
        private float born;
        private float until;
        private float nextLeap;
        private int leaps;
        private const float LeapTime = 0.55f;

        private void Update()
        {
            // The golem crumbles as soon as its owner is missing or dead, or its time is up.
            if (owner == null || owner.data == null || owner.data.dead || Time.time >= until)
            { Crumble(); return; }

            float now = Time.time;
            // A new leap starts only when idle and due, and while the leap count is below RmLeaps
            // (at least 1). With no foe within 40 units, it retries in 0.3 s.
            if (leapStart < 0f && now >= nextLeap && leaps < Mathf.Max(1, AtCfg.RmLeaps.Value))
            {
                Player t = FrAim.Nearest(owner, pos, 40f);
                if (t != null)
                {
                    from = pos;
                    // The golem aims half a unit beside the target: index 0 to the left, index 1
                    // to the right.
                    to = (Vector2)t.transform.position + Vector2.right * (index == 0 ? -0.5f : 0.5f);
                    // Settle the landing point on the ground below the target.
                    Vector2 ground;
                    float drop = Technique.CastTerrain(to + Vector2.up * 0.3f, Vector2.down, 5f, out ground);
                    // If ground lies within 5 units below, the golem lands 0.7 above it. For
                    // example, with the target at y = 2 and ground at y = 0, the cast starts at
                    // 2.3, drop is 2.3, and the landing y is 0.7. Otherwise it lands at the raw
                    // point.
                    if (drop < 5f) to = to + Vector2.up * 0.3f + Vector2.down * drop + Vector2.up * 0.7f;
                    leapStart = now;
                    Sfx.Play("fr_at_whoosh", 0.4f, 0.7f);
                }
                else nextLeap = now + 0.3f;
            }

            if (leapStart >= 0f)
            {
                // u runs from 0 to 1 over 0.55 s. The term 4u(1−u) peaks at 1 when u = 0.5, so arc
                // is the peak height above the straight line. A 10-unit leap gives an arc of
                // max(2.5, 3.5) = 3.5.
                float u = Mathf.Clamp01((now - leapStart) / LeapTime);
                float arc = Mathf.Max(2.5f, Vector2.Distance(from, to) * 0.35f);
                pos = Vector2.Lerp(from, to, u) + Vector2.up * arc * 4f * u * (1f - u);
                if (u >= 1f)
                {
                    leapStart = -1f;
                    leaps++;
                    // The next leap waits RmEvery seconds, floored at 0.4.
                    nextLeap = now + Mathf.Max(0.4f, AtCfg.RmEvery.Value);
                    Land();
                }
            }

            // The body grows to a scale of 1.7 over its first 0.3 s. It holds a stretched squash
            // while leaping and bobs gently while idle. A negative x scale mirrors golem 1.
            float grow = Mathf.Clamp01((now - born) / 0.3f);
            float s = 1.7f * grow;
            float squash = leapStart >= 0f ? 1.08f : 1f + 0.04f * Mathf.Sin(now * 8f + index);
            body.transform.position = pos;
            body.transform.localScale = new Vector3(s * (index == 0 ? 1f : -1f) / squash, s * squash, 1f);
            glow.transform.position = pos;
            glow.transform.localScale = new Vector3(s * 1.6f, s * 1.6f, 1f);
        }

        /// <summary>
        /// The effects play on every machine. Damage and launch run only on the owner's local
        /// machine, and only for enemies within the radius plus their body radius.
        /// </summary>
        private void Land()
        {
            float radius = Mathf.Max(0.5f, AtCfg.RmRadius.Value);
            FrFx.Quake(pos + Vector2.down * 0.6f, radius, AtColors.Stone, AtColors.Amber);
            Sfx.Play("fr_at_punch", 0.6f, 0.7f);
            if (owner == null || !Players.IsLocal(owner.data)) return;
            foreach (var e in FrAim.Enemies(owner))
            {
                var off = (Vector2)e.transform.position - pos;
                if (off.magnitude > radius + Players.Radius(e)) continue;
                if (FrNet.Damage(e, owner, off, Mathf.Max(0f, AtCfg.RmDamage.Value) * FrNet.GunScale(owner)))
                    FrNet.Launch(e, (off.normalized + Vector2.up).normalized * 9f);
            }
        }

        /// <summary>
        /// Rubble appears only while the owner's object is active. The heal is applied locally, and
        /// only if the owner is alive.
        /// </summary>
        private void Crumble()
        {
            Live.Remove(this);
            if (owner != null && owner.gameObject.activeInHierarchy)
            {
                AtWall.Rubble(pos, 1.1f);
                if (Players.IsLocal(owner.data) && !owner.data.dead)
                    FrNet.Heal(owner, Mathf.Max(0f, AtCfg.RmHeal.Value));
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// Also covers destruction through ClearAll. The sprites are separate objects, so they are
        /// destroyed here too.
        /// </summary>
        private void OnDestroy()
        {
            Live.Remove(this);
            if (body != null) Destroy(body.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }
    }
}
