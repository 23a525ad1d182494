/*
 * Implements Revenant's double-tap and ultimate abilities, plus the mist trail that the dash
 * leaves. The double-tap component has two parts. One is a passive pool of charges that cancels
 * incoming hits and stuns the dealer. The other is a Reave dash that damages and drains each foe
 * it crosses. The owning client alone decides charge counts, hits and damage, then repeats the
 * outcome to the other clients through Unbound RPCs, so every client draws the same charge shards,
 * mist walls and beams. Danse Macabre starts a timed window in which four beams are drawn on every
 * client, while only the owner applies damage on each beam's own tick timer.
 */
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Frames.Revenant
{
    /// <summary>Mesmer's Skin — charges that each negate one hit.</summary>
    public class RvMesmerReave : FrAbility, IFrTaking
    {
        /// <summary>
        /// Changed by Update and Taking on the owner, and by the RPCs on the other clients;
        /// LateUpdate reads it to decide how many shards to show.
        /// </summary>
        internal int charges;
        private float nextCharge;
        /// <summary>
        /// False until the first live Update refills the charges; ResetAll clears it again so the
        /// next round starts full.
        /// </summary>
        private bool armed;

        internal override FrSlot Slot { get { return FrSlot.Double; } }
        protected override float Cooldown { get { return RvCfg.RvCooldown.Value; } }
        internal override Color PipColor { get { return RvColors.Magenta; } }

        protected override void Awake()
        {
            base.Awake();
            // Registered so that ResetAll can reach every instance in play.
            FrRegistry<RvMesmerReave>.All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            FrRegistry<RvMesmerReave>.All.Remove(this);
            foreach (SpriteRenderer s in shards)
            {
                if (s != null) Object.Destroy(s.gameObject);
            }
        }

        internal static void ResetAll()
        {
            // Charges drop to zero, and the owner's next live Update refills them to Max and
            // broadcasts the new count.
            FrRegistry<RvMesmerReave>.ForEach(delegate (RvMesmerReave m)
            {
                m.armed = false;
                m.charges = 0;
            });
        }

        /// <summary>Charge capacity from config, clamped to 0–6.</summary>
        private int Max { get { return Mathf.Clamp(RvCfg.MsCharges.Value, 0, 6); } }

        private void Update()
        {
            // Charge bookkeeping runs only on the owner; other clients learn the count through
            // RvMesmerSet.
            if (!IsLocal || !Alive) return;
            if (!armed)
            {
                armed = true;
                SetCharges(Max);
                nextCharge = Time.time + Mathf.Max(0.5f, RvCfg.MsRecharge.Value);
                return;
            }
            // While the pool is full, the timer keeps being pushed forward. The next charge
            // therefore arrives one full recharge after a charge is spent. With a 4 s recharge and
            // a hit at t = 10, a charge comes back near t = 14.
            if (charges >= Max)
            {
                nextCharge = Time.time + Mathf.Max(0.5f, RvCfg.MsRecharge.Value);
                return;
            }
            // The recharge time is floored at 0.5 s, so a zero or negative setting cannot refill
            // every frame.
            if (Time.time < nextCharge) return;
            nextCharge = Time.time + Mathf.Max(0.5f, RvCfg.MsRecharge.Value);
            SetCharges(charges + 1);
        }

        /// <summary>Sets the charge count locally and tells everyone (bars must agree).</summary>
        private void SetCharges(int n)
        {
            // The local copy is updated directly and the same value is sent to the others, so
            // every client holds the same count.
            RvMesmerSet(player.playerID, n);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(RvMesmerReave), nameof(RvMesmerSet), player.playerID, n);
        }

        public bool Taking(Player dealer, bool gun, float damage, ref float mult)
        {
            // Returning false leaves the hit alone. Hits under 1 damage do not spend a charge.
            if (charges <= 0 || damage < 1f || player == null || !Alive) return false;
            charges--;
            // The owner has already decremented, so it passes counted = true. The other clients
            // receive false and decrement their own copy.
            RvMesmerUse(player.playerID, dealer.playerID, true);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(RvMesmerReave), nameof(RvMesmerUse), player.playerID, dealer.playerID, false);
            // The stun length is clamped to 0–2 s.
            FrNet.Stun(dealer, Mathf.Clamp(RvCfg.MsStun.Value, 0f, 2f), RvColors.Magenta);
            FrLog.Once("REVENANT", "mesmer", "Mesmer Skin negated a " + damage.ToString("0") + " hit and stunned player " + dealer.playerID + ".");
            return true;
        }

        [UnboundRPC]
        public static void RvMesmerSet(int playerID, int n)
        {
            Player p = Players.ById(playerID);
            RvMesmerReave m = p == null ? null : p.GetComponent<RvMesmerReave>();
            if (m == null) return;
            // A ring plays only when the count rises, for a recharge or a refill, and not when a
            // charge is spent. The count is then floored at 0.
            if (n > m.charges && BodyVisibility.Visible(p)) Fx.Ring(p.transform.position, 0.3f, 1.6f, FrColors.A(RvColors.Magenta, 0.7f), 0.25f);
            m.charges = Mathf.Max(0, n);
        }

        [UnboundRPC]
        public static void RvMesmerUse(int playerID, int attackerID, bool counted)
        {
            Player p = Players.ById(playerID);
            RvMesmerReave m = p == null ? null : p.GetComponent<RvMesmerReave>();
            if (m == null) return;
            if (!counted) m.charges = Mathf.Max(0, m.charges - 1);
            Vector2 at = p.transform.position;
            Player attacker = Players.ById(attackerID);
            if (BodyVisibility.Visible(p))
            {
                Fx.Ring(at, 0.4f, 2.4f, FrColors.A(RvColors.Magenta, 0.9f), 0.25f);
                FrFx.Pop(FrFx.Get("shard", Visuals.StarSprite), at, 0.4f, 1.2f, RvColors.Teal, 0.25f, 17, Random.Range(0f, 360f));
                if (attacker != null) FrFx.Arc(at, attacker.transform.position, FrColors.A(RvColors.Magenta, 0.8f), 0.07f, 0.18f, 6);
            }
            Sfx.Play("fr_rv_mesmer", 0.7f, Random.Range(0.95f, 1.1f));
        }

        /// <summary>
        /// Dashes along the aim, and the dash calls the callback with segments from a to b. Each
        /// enemy within width × 0.6 plus its radius of a segment is hit at most once, because
        /// hitIds is kept for the whole dash.
        /// </summary>
        protected override bool Cast()
        {
            Vector2 aim = Aim;
            float dist = Mathf.Max(1f, RvCfg.RvDistance.Value);
            float speed = Mathf.Max(5f, RvCfg.RvSpeed.Value);
            HashSet<int> hitIds = new HashSet<int>();
            float width = Mathf.Max(0.3f, RvCfg.RvWidth.Value);
            if (!FrMove.Dash(player, aim, dist, speed, 0.25f, "Reave", delegate (Vector2 a, Vector2 b)
            {
                foreach (Player enemy in FrAim.Enemies(player))
                {
                    if (hitIds.Contains(enemy.playerID)) continue;
                    if (Bullets.DistanceToSegment(enemy.transform.position, a, b) > width * 0.6f + Players.Radius(enemy)) continue;
                    hitIds.Add(enemy.playerID);
                    // Flat damage plus a share of the target's max health: with 100 max health and
                    // a drain of 0.1, the bonus is 10.
                    float dmg = Dmg(RvCfg.RvDamage.Value) + Mathf.Max(0f, enemy.data.maxHealth) * Mathf.Clamp01(RvCfg.RvDrain.Value);
                    // Healing and the drain effect happen only when FrNet.Damage reports the hit
                    // went through.
                    if (FrNet.Damage(enemy, player, aim, dmg))
                    {
                        FrNet.Heal(player, dmg * Mathf.Max(0f, RvCfg.RvHeal.Value));
                        RvDrainFx(player.playerID, enemy.playerID);
                        if (Players.Networked) NetworkingManager.RPC_Others(typeof(RvMesmerReave), nameof(RvDrainFx), player.playerID, enemy.playerID);
                    }
                }
            })) return false;
            // Intangibility covers the dash time plus 0.12 s: a distance of 8 at speed 40 gives
            // 0.2 + 0.12 = 0.32 s.
            float seconds = dist / speed + 0.12f;
            FrStatus.Apply(player, FrStatus.Intangible, 1f, seconds);
            // The wall and sound run on every client, so all players see the same trail.
            RvReave(player.playerID, aim.x, aim.y, seconds);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(RvMesmerReave), nameof(RvReave), player.playerID, aim.x, aim.y, seconds);
            FrLog.Once("REVENANT", "reave", "Reave: mist-wall dash.");
            return true;
        }

        [UnboundRPC]
        public static void RvReave(int playerID, float dx, float dy, float seconds)
        {
            Player p = Players.ById(playerID);
            if (p == null) return;
            RvMistWall.Show(p, new Vector2(dx, dy), seconds);
            Sfx.Play("fr_rv_reave", 0.85f, 1f);
        }

        [UnboundRPC]
        public static void RvDrainFx(int playerID, int targetID)
        {
            Player p = Players.ById(playerID);
            Player t = Players.ById(targetID);
            if (p == null || t == null) return;
            Vector2 at = t.transform.position;
            // Eight glow particles start near the target and drift toward the caster, alternating
            // magenta and teal, at 1.5–3 times the gap between them per second.
            for (int i = 0; i < 8; i++)
                Fx.Drift(Visuals.GlowSprite, at + Random.insideUnitCircle * 0.5f, ((Vector2)p.transform.position - at) * Random.Range(1.5f, 3f), 0.35f, FrColors.A(i % 2 == 0 ? RvColors.Magenta : RvColors.Teal, 0.85f), 0.4f, 0f, 18);
            Fx.Flash(at, 1.6f, FrColors.A(RvColors.Magenta, 0.6f), 0.15f);
        }

        /// <summary>Charge shards — little teal stars circling the revenant, one per remaining charge.</summary>
        private readonly List<SpriteRenderer> shards = new List<SpriteRenderer>();

        private void LateUpdate()
        {
            bool visible = player != null && Alive && BodyVisibility.Visible(player);
            // Shards are created on every client, not just the owner, because LateUpdate draws the
            // charges wherever the player is visible.
            while (shards.Count < Max)
                shards.Add(FrFx.Make("RvShard", FrFx.Get("shard", Visuals.StarSprite), RvColors.Teal, 19));
            float scale = FrAim.Scale(player);
            for (int i = 0; i < shards.Count; i++)
            {
                bool show = visible && i < charges;
                shards[i].enabled = show;
                if (!show) continue;
                // Shards are spaced evenly and turn at 2.4 rad/s: with a Max of 3 they sit 120°
                // apart, 0.95 × scale from the player.
                float ang = Time.time * 2.4f + i * Mathf.PI * 2f / Mathf.Max(1, Max);
                shards[i].transform.position = (Vector2)player.transform.position + new Vector2(Mathf.Cos(ang) * 0.95f, Mathf.Sin(ang) * 0.95f) * scale;
                shards[i].transform.rotation = Quaternion.Euler(0f, 0f, ang * Mathf.Rad2Deg);
                float s = 0.42f * scale;
                shards[i].transform.localScale = new Vector3(s, s, 1f);
                // The colour swings between teal and magenta, offset per shard so that neighbours
                // are out of step.
                shards[i].color = Color.Lerp(RvColors.Teal, RvColors.Magenta, 0.5f + 0.5f * Mathf.Sin(Time.time * 3f + i));
            }
        }

        private void OnDisable()
        {
            foreach (SpriteRenderer s in shards)
            {
                // The shards are only hidden here; OnDestroy removes their objects.
                if (s != null) s.enabled = false;
            }
        }
    }

    /// <summary>The Reave trail — a mist wall that follows the dashing player while it lasts.</summary>
    public class RvMistWall : MonoBehaviour
    {
        internal static void Show(Player p, Vector2 dir, float seconds)
        {
            // Calling Show again while a wall is live reuses the same component and simply
            // restarts its timer and direction.
            RvMistWall w = p.GetComponent<RvMistWall>() ?? p.gameObject.AddComponent<RvMistWall>();
            w.player = p;
            // A near-zero direction falls back to the right, so Atan2 and the particle spread
            // still get a usable axis.
            w.dir = dir.sqrMagnitude > 0.01f ? dir.normalized : Vector2.right;
            w.until = Time.time + seconds + 0.1f;
        }

        private Player player;
        private SpriteRenderer wall;
        private SpriteRenderer glow;
        private float until;
        private float timer;
        private Vector2 dir;

        private void Update()
        {
            // The component removes itself once time runs out, and OnDestroy then disposes of both
            // sprites.
            if (player == null || Time.time >= until)
            {
                Destroy(this);
                return;
            }
            // Both sprites are created on the first Update and are only moved and scaled after
            // that.
            if (wall == null)
            {
                glow = FrFx.Make("RvMistGlow", Visuals.GlowSprite, FrColors.A(RvColors.Violet, 0.55f), 18);
                wall = FrFx.Make("KeepRvMist", FrFx.Get("rv_mist", Visuals.GlowSprite), Color.white, 19);
            }
            float scale = FrAim.Scale(player);
            Vector2 pos = player.transform.position;
            // The wall spans twice the Reave width: a width of 1 at scale 1 gives a length of 2.
            float length = Mathf.Max(0.3f, RvCfg.RvWidth.Value) * 2f * scale;
            wall.transform.position = glow.transform.position = pos;
            float a = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            wall.transform.rotation = Quaternion.Euler(0f, 0f, a);
            wall.transform.localScale = new Vector3(length, length, 1f);
            glow.transform.localScale = new Vector3(length * 1.3f, length * 1.3f, 1f);
            // timer starts at 0, so a particle is emitted on the first frame and then every 0.03
            // s.
            timer -= Time.deltaTime;
            if (timer > 0f) return;
            timer = 0.03f;
            Vector2 side = new Vector2(-dir.y, dir.x) * Random.Range(-length * 0.5f, length * 0.5f);
            // Particles start at a random sideways offset within half the length, and drift
            // backward opposite the dash direction.
            Fx.Drift(Visuals.GlowSprite, pos + side, -dir * Random.Range(2f, 5f), Random.Range(0.4f, 0.8f) * scale, FrColors.A(Random.value < 0.5f ? RvColors.Violet : RvColors.Magenta, 0.6f), 0.45f, 0f, 17);
        }

        private void OnDestroy()
        {
            if (wall != null) Object.Destroy(wall.gameObject);
            if (glow != null) Object.Destroy(glow.gameObject);
        }
    }

    /// <summary>Danse Macabre — four beams, one aimed and three spinning around it.</summary>
    public class RvDanse : FrAbility
    {
        internal override FrSlot Slot { get { return FrSlot.Ult; } }
        /// <summary>
        /// The cooldown uses the raw duration plus the cooldown setting, while Cast clamps the
        /// duration it actually uses to 0.5–5 s.
        /// </summary>
        protected override float Cooldown { get { return RvCfg.DmSeconds.Value + RvCfg.DmCooldown.Value; } }
        internal override Color PipColor { get { return RvColors.Teal; } }

        internal float until;
        internal float started;
        private const float HitWidth = 0.5f;

        /// <summary>
        /// Checked on every client, and it becomes false as soon as the player dies, even with time
        /// remaining.
        /// </summary>
        internal bool Active { get { return Time.time < until && Alive; } }

        protected override void Awake()
        {
            base.Awake();
            FrRegistry<RvDanse>.All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            FrRegistry<RvDanse>.All.Remove(this);
            for (int i = 0; i < 4; i++)
            {
                if (cores[i] != null) Destroy(cores[i].gameObject);
                if (glows[i] != null) Destroy(glows[i].gameObject);
            }
        }

        internal static void StopAll()
        {
            // Setting until to zero ends every active dance at once, and LateUpdate then hides the
            // beams.
            FrRegistry<RvDanse>.ForEach(delegate (RvDanse d) { d.until = 0f; });
        }

        protected override bool Cast()
        {
            float seconds = Mathf.Clamp(RvCfg.DmSeconds.Value, 0.5f, 5f);
            RvDanseOn(player.playerID, seconds);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(RvDanse), nameof(RvDanseOn), player.playerID, seconds);
            // Hold, damage reduction and slow all last exactly as long as the beams.
            FrStatus.Apply(player, FrStatus.Hold, 1f, seconds);
            FrStatus.Apply(player, FrStatus.Reduce, Mathf.Clamp01(RvCfg.DmReduce.Value), seconds);
            FrStatus.Apply(player, FrStatus.Slow, Mathf.Clamp01(RvCfg.DmSlow.Value), seconds);
            // Clearing the tick table lets every beam hit straight away when a new dance starts.
            nextTick.Clear();
            FrLog.Once("REVENANT", "danse", "Danse Macabre: " + seconds.ToString("0.0") + "s of spinning beams.");
            return true;
        }

        [UnboundRPC]
        public static void RvDanseOn(int playerID, float seconds)
        {
            Player p = Players.ById(playerID);
            RvDanse d = p == null ? null : p.GetComponent<RvDanse>();
            if (d == null) return;
            // Every client stores the same start time, so the spin angles in BeamDir agree across
            // clients.
            d.started = Time.time;
            d.until = Time.time + seconds;
            FrFx.Cast(p, RvColors.Violet, RvColors.Teal);
            FrAura.Show(p, "danse", FrColors.A(RvColors.Magenta, 0.9f), seconds, 2.8f);
            Sfx.Play("fr_rv_danse", 0.9f, 1f);
        }

        /// <summary>
        /// Beam 0 follows the aim. Beam i sits i × 90° past the aim plus the spin so far, where the
        /// spin is DmSpin degrees per second. At a spin of 180°/s, 0.5 s in, with the aim at 0°,
        /// beam 1 points at 180°.
        /// </summary>
        private Vector2 BeamDir(int i, Vector2 aim)
        {
            if (i == 0) return aim;
            float spin = (Time.time - started) * RvCfg.DmSpin.Value;
            float baseAngle = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
            return FrAim.Rotate(Vector2.right, baseAngle + i * 90f + spin);
        }

        private void LateUpdate()
        {
            bool show = Active && BodyVisibility.Visible(player);
            for (int i = 0; i < 4; i++)
            {
                // Sprites are made only when the beams are first visible, so hidden dances create
                // no objects.
                if (cores[i] == null)
                {
                    if (!show) continue;
                    glows[i] = FrFx.Make("RvBeamGlow", Fx.BeamSprite, FrColors.A(RvColors.Violet, 0.5f), 18);
                    cores[i] = FrFx.Make("RvBeam", Fx.BeamSprite, RvColors.Teal, 19);
                }
                cores[i].enabled = glows[i].enabled = show;
            }
            if (!Active) return;
            Vector2 from = transform.position;
            Vector2 aim = FrAim.AimOf(player);
            float length = Mathf.Max(1f, RvCfg.DmLength.Value) * FrAim.Scale(player);
            // Fades in over the first 0.15 s and out over the last 0.25 s: 0.1 s after the start,
            // the factor is about 0.67.
            float fade = Mathf.Clamp01((until - Time.time) / 0.25f) * Mathf.Clamp01((Time.time - started) / 0.15f);
            for (int i = 0; i < 4; i++)
            {
                Vector2 dir = BeamDir(i, aim);
                Vector2 origin = Technique.Ahead(from, dir, 0.6f);
                // Each beam is cut short where it meets terrain, and the cut length also bounds
                // its hit segment.
                float end = Technique.CastTerrain(origin, dir, length, out _);
                Vector2 to = origin + dir * end;
                float w = (i == 0 ? 0.6f : 0.5f) * (0.9f + 0.1f * Mathf.Sin(Time.time * 30f + i));
                if (cores[i] != null && show)
                {
                    Fx.Stretch(glows[i], origin, to, w * 2.2f);
                    Fx.Stretch(cores[i], origin, to, w);
                    Color c = i == 0 ? RvColors.Magenta : RvColors.Teal;
                    cores[i].color = FrColors.A(Color.Lerp(c, RvColors.Bone, 0.25f), fade);
                    glows[i].color = FrColors.A(RvColors.Violet, 0.5f * fade);
                    if (Random.value < 0.25f) Fx.Spark(to, Random.insideUnitCircle * 4f, 0.12f, c, 0.2f, 17);
                }
                // All clients draw the beams, but only the owner applies damage.
                if (IsLocal) OwnerTick(i, origin, to, dir);
            }
            sfxTimer -= Time.deltaTime;
            if (sfxTimer <= 0f)
            {
                sfxTimer = 0.5f;
                Sfx.Play("fr_rv_hum", 0.35f, Random.Range(0.95f, 1.05f));
            }
        }

        private float sfxTimer;

        /// <summary>Owner side: every beam taps each foe at most once per tick window.</summary>
        private void OwnerTick(int beam, Vector2 from, Vector2 to, Vector2 dir)
        {
            foreach (Player enemy in FrAim.Enemies(player))
            {
                if (Bullets.DistanceToSegment(enemy.transform.position, from, to) > HitWidth * 0.5f + Players.Radius(enemy)) continue;
                // Unique for each enemy and beam while the beam index stays under 8: enemy 2 on
                // beam 3 gives 19.
                int key = enemy.playerID * 8 + beam;
                float next;
                if (nextTick.TryGetValue(key, out next) && Time.time < next) continue;
                // The tick interval is floored at 0.05 s. The aimed beam uses DmAimedDamage, and
                // the three spinning beams use DmTickDamage.
                nextTick[key] = Time.time + Mathf.Max(0.05f, RvCfg.DmTick.Value);
                FrNet.Damage(enemy, player, dir, Dmg(beam == 0 ? RvCfg.DmAimedDamage.Value : RvCfg.DmTickDamage.Value));
            }
        }

        private readonly SpriteRenderer[] cores = new SpriteRenderer[4];
        private readonly SpriteRenderer[] glows = new SpriteRenderer[4];
        private readonly Dictionary<int, float> nextTick = new Dictionary<int, float>();

        private void OnDisable()
        {
            // Disabling the component ends the dance, so it does not resume when the component is
            // enabled again.
            until = 0f;
            for (int i = 0; i < 4; i++)
            {
                if (cores[i] != null) cores[i].enabled = false;
                if (glows[i] != null) glows[i].enabled = false;
            }
        }
    }
}
