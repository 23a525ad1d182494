/*
 * Implements several player card effects: hits that heal the shooter, a charge-based dash with
 * short invulnerability, a rail shot that can bounce through coins, and an explosive core thrown
 * when the magazine empties. The dash, rail and core each check IsLocal before deciding to act.
 * Each effect then calls its [UnboundRPC] method directly and, when networked, sends the same call
 * to the other clients. As a result, healing, charge spending, cooldowns and coin pops are applied
 * on every client by the same code. Static state such as the dash deadlines is shared by all
 * instances, and the RefillAll/RearmAll methods reset charges, deadlines and cooldowns across
 * every component found.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;
using UnityEngine;
using UnityEngine.UI;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Ultrakill
{
    // Blood Is Fuel: hits on enemies heal the shooter, with a droplet effect.
    public class UkBloodFuel : MonoBehaviour
    {
        // Heal is a share of the damage dealt: the close share within range, the far
        // share otherwise, raised by each extra copy of the card.
        internal static void OnHit(Player shooter, Player target, float damage)
        {
            // Bails out on missing players, non-positive damage or a dead shooter, so no heal is
            // computed for a corpse.
            if (shooter == null || target == null || damage <= 0f || shooter.data == null || shooter.data.dead) return;
            // Distance is measured in 2D, and the range is floored at 0.5, so a zero or negative
            // setting still counts hits within half a unit as close.
            bool close = ((Vector2)target.transform.position - (Vector2)shooter.transform.position).magnitude
                <= Mathf.Max(0.5f, UkCfg.BfRange.Value);
            // Negative fractions are clamped to zero so a bad setting can never turn the heal into
            // damage.
            float fraction = Mathf.Max(0f, close ? UkCfg.BfClose.Value : UkCfg.BfFar.Value);
            // Example: damage 50, fraction 0.1, BfPerCopy 0.5 and 3 copies give 50 × 0.1 × (1 +
            // 0.5 × 2) = 10 health.
            int copies = UkStack.Copies(shooter, "Blood Is Fuel", UkCfg.BfMaxCopies.Value);
            // one extra share per copy beyond the first
            float heal = damage * fraction * (1f + Mathf.Max(0f, UkCfg.BfPerCopy.Value) * (copies - 1));
            // Heals below half a point are dropped entirely: no effect, no RPC.
            if (heal < 0.5f) return;
            // Runs the heal and effects locally first; the mirrored call makes each other client
            // apply the same Heal itself.
            UkBloodFx(shooter.playerID, target.playerID, heal, close);
            if (Util.Players.Networked)
            {
                // Mirror to the other clients.
                NetworkingManager.RPC_Others(typeof(UkBloodFuel), nameof(UkBloodFx), new object[]
                {
                    shooter.playerID, target.playerID, heal, close
                });
            }
            UkLog.Once(close ? "blood_close" : "blood_far", $"Blood Is Fuel healed {heal:0.#} from a {(close ? "close" : "far")} hit for the first time.");
        }

        // Heals the shooter, then draws droplets drifting from the target to the shooter.
        [UnboundRPC]
        public static void UkBloodFx(int shooterId, int targetId, float heal, bool close)
        {
            // Players are looked up by id because the RPC carries only ints.
            Player shooter = Util.Players.ById(shooterId);
            if (shooter == null || shooter.data == null || shooter.data.dead || shooter.data.healthHandler == null) return;
            // A throwing Heal is logged and swallowed so the droplets still play.
            try { shooter.data.healthHandler.Heal(heal); } catch (Exception e) { UkLog.Warn("Blood Is Fuel heal", e); }
            Player tgt = Util.Players.ById(targetId);
            // A missing target skips only the visuals; the heal has already been applied.
            if (tgt == null) return;
            Vector2 to = tgt.transform.position;
            Vector2 from = shooter.transform.position;
            // Close hits draw 9 droplets and far hits 4.
            int n = close ? 9 : 4;
            for (int i = 0; i < n; i++)
            {
                // Velocity points from the target toward the shooter, scaled 1.4–2.4 times their
                // separation, plus up to 5 units of random scatter.
                Vector2 vel = (from - to) * UnityEngine.Random.Range(1.4f, 2.4f) + UnityEngine.Random.insideUnitCircle * 5f;
                // Every third droplet (i = 0, 3, 6) uses Red instead of Blood.
                Fx.Drift(Visuals.DotSprite, to + UnityEngine.Random.insideUnitCircle * 0.4f, vel, UnityEngine.Random.Range(0.14f, 0.26f),
                    UkColors.A(i % 3 == 0 ? UkColors.Red : UkColors.Blood, 0.95f), 0.45f, 0f, 16);
            }
            // small red droplets burst off the target
            Fx.Sparks(to, Vector2.up, 200f, close ? 8 : 4, 3f, 9f, UkColors.Blood, 0.35f, 0.12f);
            // Only the flash and the sound wait on the shooter being visible; droplets and sparks
            // above are always drawn.
            if (!BodyVisibility.Visible(shooter)) return;
            Fx.Flash(from, close ? 2.4f : 1.6f, UkColors.A(UkColors.Red, close ? 0.45f : 0.3f), 0.2f);
            // The blood sound plays only for close hits.
            if (close) Sfx.Play("uk_blood", 0.5f, UnityEngine.Random.Range(0.92f, 1.08f));
        }
    }

    /// <summary>
    /// Stamina Dash: a fresh diagonal-down press on the local player dashes horizontally. The dash
    /// spends a charge that regenerates over time and grants a short window in which Untouchable
    /// reports true.
    /// </summary>
    public class UkDash : Technique
    {
        // -1 until the first Update fills the charges
        private float charges = -1f;
        /// <summary>
        /// Next time an afterimage may spawn during i-frames, throttling them to one per 0.03 s.
        /// </summary>
        private float nextGhost;
        /// <summary>
        /// The charge cap is clamped to 1–5 whatever the config says.
        /// </summary>
        private static int MaxCharges { get { return Mathf.Clamp(UkCfg.SdCharges.Value, 1, 5); } }
        // Per-player i-frame deadlines.
        internal static readonly Dictionary<int, float> Until = new Dictionary<int, float>();

        /// <summary>
        /// True only while Time.time is before the stored deadline; expired entries are not
        /// removed, just ignored until overwritten or cleared.
        /// </summary>
        internal static bool Untouchable(Player p) { float t; return p != null && Until.Count > 0 && Until.TryGetValue(p.playerID, out t) && Time.time < t; }

        internal static void RefillAll()
        {
            // Clears deadlines and seen bullets for every player, then fills every dash component
            // to the cap.
            Until.Clear(); Passed.Clear();
            foreach (UkDash d in UnityEngine.Object.FindObjectsOfType<UkDash>()) d.charges = MaxCharges;
        }

        // one-shot dedup id per bullet
        private static readonly HashSet<int> Passed = new HashSet<int>();
        /// <summary>
        /// One bar sprite per charge, created lazily in DrawFx and reused.
        /// </summary>
        private readonly List<SpriteRenderer> bars = new List<SpriteRenderer>();

        private void Update()
        {
            // The first Update fills a fresh component to the cap.
            if (charges < 0f) charges = MaxCharges;
            // Regains one charge every SdRegen seconds (floored at 0.2 s); with SdRegen 2, going
            // from 0 to 3 charges takes 6 s.
            charges = Mathf.Min(MaxCharges, charges + Time.deltaTime / Mathf.Max(0.2f, UkCfg.SdRegen.Value));
            ReadInput();
            DrawFx();
        }

        /// <summary>
        /// Last frame's combo state, used to detect a new press.
        /// </summary>
        private bool wasCombo;
        private void ReadInput()
        {
            // Only the owning client reads input; other clients see the dash through UkDashGo.
            if (!IsLocal || data == null || data.input == null) return;
            Vector3 d = data.input.direction;
            // Needs |x| ≥ 0.5 and y ≤ −0.5 on the stick or keys.
            bool combo = Mathf.Abs(d.x) >= 0.5f && d.y <= -0.5f;       // diagonal down
            bool pressed = combo && !wasCombo;                         // ONE dash per PRESS
            wasCombo = combo;
            // wasCombo is updated before these checks, so a press rejected for lack of charge will
            // not fire later when the charge refills. The player must release and press again.
            if (!pressed || charges < 1f || !Alive || data.isStunned || data.input.stunnedInput || UkMover.IsMoving(player)) return;
            // The dash is purely horizontal, following the sign of x; the downward part only
            // triggers it.
            Vector2 dirn = new Vector2(Mathf.Sign(d.x), 0f);
            // If the mover refuses the dash, no charge is spent and no i-frames are granted.
            if (!UkMover.For(player).BeginDash(dirn, Mathf.Max(0.5f, UkCfg.SdDistance.Value), Mathf.Max(5f, UkCfg.SdSpeed.Value), "Stamina Dash")) return;
            // short i-frames covering the dash
            float iframes = Mathf.Clamp(UkCfg.SdIFrames.Value, 0f, 1.5f);
            // UkDashGo, not this method, spends the charge, so every client does the same
            // bookkeeping.
            UkDashGo(player.playerID, dirn.x, iframes);
            if (Util.Players.Networked)
            {
                // Mirror to the other clients.
                NetworkingManager.RPC_Others(typeof(UkDash), nameof(UkDashGo), new object[] { player.playerID, dirn.x, iframes });
            }
            UkLog.Once("dash", "Stamina Dash fired for the first time.");
        }

        // Spends a charge, sets the i-frame deadline and plays the dash effects.
        [UnboundRPC]
        public static void UkDashGo(int playerID, float dx, float iframes)
        {
            Player p = Util.Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead) return;
            UkDash d = p.GetComponent<UkDash>();
            // A component whose Update has not yet run (charges still −1) is treated as full
            // before the charge is subtracted. The result is floored at 0.
            if (d != null) d.charges = Mathf.Max(0f, (d.charges < 0f ? MaxCharges : d.charges) - 1f);
            // Zero i-frames leave any existing deadline untouched.
            if (iframes > 0f) Until[playerID] = Time.time + iframes;
            // The sound plays even when the body is hidden; only the visuals below wait on
            // visibility.
            Sfx.Play("uk_dash", 0.75f, UnityEngine.Random.Range(0.95f, 1.08f));
            if (!BodyVisibility.Visible(p)) return;
            float k = UkAim.Scale(p);
            Fx.Flash((Vector2)p.transform.position, 2.6f * k, UkColors.A(UkColors.Blue, 0.6f), 0.16f);
            // Sparks fly opposite the dash direction, trailing behind the player.
            Fx.Sparks((Vector2)p.transform.position, new Vector2(-Mathf.Sign(dx), 0f), 50f, 10, 8f, 18f, UkColors.Cyan, 0.3f, 0.12f);
        }

        // one-shot per bullet
        internal static void OnPass(Player target, ProjectileHit bullet)
        {
            // HashSet.Add returns false for an instance id already seen, so each bullet reports
            // only once.
            if (!Passed.Add(bullet.GetInstanceID())) return;
            // Past 512 entries the whole set is cleared, after which an earlier bullet could
            // report a second time.
            if (Passed.Count > 512) Passed.Clear();
            UkLog.Once("dash_pass", "Stamina Dash let an enemy bullet pass through for the first time.");
            // The ring marks the bullet's position, not the player's.
            if (BodyVisibility.Visible(target)) Fx.Ring(bullet.transform.position, 0.3f, 2f, UkColors.A(UkColors.Cyan, 0.7f), 0.25f);
        }

        private void OnDisable()
        {
            // Disabling removes the i-frame entry and hides the bars but keeps them for when the
            // component is enabled again.
            if (player != null) Until.Remove(player.playerID);
            foreach (SpriteRenderer b in bars) if (b != null) b.enabled = false;
        }

        // Drops the i-frame entry, ends any dash in progress and destroys the charge bars.
        private void OnDestroy()
        {
            if (player != null) Until.Remove(player.playerID);
            UkMover m = GetComponent<UkMover>();
            // Ends a dash in progress on the UkMover attached to the same object.
            if (m != null) m.End();
            foreach (SpriteRenderer b in bars) if (b != null) UnityEngine.Object.Destroy(b.gameObject);
            bars.Clear();
        }

        private void DrawFx()
        {
            bool show = Alive && BodyVisibility.Visible(player);
            // Afterimages appear only while the player is untouchable, at most one per 0.03 s.
            if (show && Untouchable(player) && Time.time >= nextGhost)
            {
                nextGhost = Time.time + 0.03f;
                float k = UkAim.Scale(player);
                Fx.Spawn(Visuals.GlowSprite, (Vector2)transform.position, 0f, 1.7f * k, 1.1f * k, UkColors.A(UkColors.Blue, 0.45f), 0.2f, 12);
            }
            int MAX = MaxCharges;
            // Bars are shown only while charges are below the cap (0.01 tolerance) and hidden once
            // full.
            bool showBars = show && charges < MAX - 0.01f;
            while (bars.Count < MAX) bars.Add(Fx.MakeSprite("GV_UkStamina", Fx.BeamSprite, Color.clear, 15));
            float ks = UkAim.Scale(player);
            float w = 0.42f * ks;
            float gap = 0.08f * ks;
            Vector2 barBase = (Vector2)transform.position + Vector2.up * 1.3f * ks;
            for (int i = 0; i < bars.Count; i++)
            {
                SpriteRenderer b = bars[i];
                // The list never shrinks, so the i < MAX check hides extra bars if the cap is
                // lowered at runtime.
                b.enabled = showBars && i < MAX;
                if (!b.enabled) continue;
                // Each bar shows its own share of the charge; with 1.6 charges, bar 0 is full, bar
                // 1 is at 0.6 and bar 2 is empty.
                float filled = Mathf.Clamp01(charges - i);
                // Centres the row: total width is MAX·w + (MAX−1)·gap. With MAX 3 and scale 1 that
                // is 1.42, so bar 0 starts 0.71 left of the player.
                float x0 = barBase.x - (MAX * w + (MAX - 1) * gap) * 0.5f + i * (w + gap);
                // The 0.05 floor keeps an empty bar visible as a stub.
                Fx.Stretch(b, new Vector2(x0, barBase.y), new Vector2(x0 + w * Mathf.Max(0.05f, filled), barBase.y), 0.12f * ks);
                // Full bars turn bright cyan and partial ones dim blue.
                b.color = filled >= 1f ? UkColors.A(UkColors.Cyan, 0.95f) : UkColors.A(UkColors.Blue, 0.5f);
            }
        }
    }

    // Electric Railcannon: a shot off cooldown also fires a piercing rail; with Ricoshot it bounces off coins.
    public class UkRailcannon : Technique
    {
        /// <summary>
        /// Time when the next rail is allowed. It is set locally on a shot and mirrored on remote
        /// clients by UkRailFx.
        /// </summary>
        internal float readyAt;
        private Gun boundGun;
        private float pendingAt = -1f;   // Ricoshot delay: rail fires when this time is reached
        /// <summary>
        /// Throttles the idle ready-sparks to one arc per 0.3 s.
        /// </summary>
        private float sparkAt;

        private void Start()
        {
            Bind();
        }

        private void Bind()
        {
            // Only the first copy's component binds; further copies scale it through UkStack.
            Gun g = GetComponent<UkRailcannon>() == this ? Gun : null;
            // Nothing to do if already bound to the same gun; otherwise the old handler is removed
            // first so OnShoot is never attached twice.
            if (g == boundGun) return;
            Unbind();
            boundGun = g;
            if (boundGun != null) boundGun.ShootPojectileAction += OnShoot;
        }

        private void Unbind()
        {
            if (boundGun != null) boundGun.ShootPojectileAction -= OnShoot;
            boundGun = null;
        }

        private static int CopiesOf(Player p)
        {
            return UkStack.Copies(p, "Electric Railcannon", UkCfg.RcMaxCopies.Value);
        }

        internal static float Cooldown(Player p)
        {
            // Each extra copy multiplies the cooldown by RcCdPerCopy (clamped to 0.1–1), floored
            // at 0.8 s. Example: 6 s base, factor 0.75 and 3 copies give 6 × 0.5625 = 3.375 s.
            return Mathf.Max(0.8f, UkCfg.RcCooldown.Value * Mathf.Pow(Mathf.Clamp(UkCfg.RcCdPerCopy.Value, 0.1f, 1f), CopiesOf(p) - 1));
        }

        internal static void RearmAll()
        {
            // Resetting pendingAt also cancels a deferred Ricoshot rail.
            foreach (UkRailcannon r in UnityEngine.Object.FindObjectsOfType<UkRailcannon>()) { r.readyAt = 0f; r.pendingAt = -1f; }
        }

        private void OnShoot(GameObject bullet)
        {
            try
            {
                // A pending deferred rail blocks new ones until it fires.
                if (!IsLocal || !Alive || Time.time < readyAt || pendingAt >= 0f) return;
                // The cooldown starts when the shot triggers, before any Ricoshot delay.
                readyAt = Time.time + Cooldown(player);
                // Ricoshot: defer the rail a moment before it fires.
                if (player.GetComponent<UkRicoshot>() != null) { pendingAt = Time.time + Mathf.Clamp(UkCfg.RiDelay.Value, 0f, 1f); return; }
                Fire(AimOwner());
            }
            catch (Exception e) { UkLog.Warn("Electric Railcannon", e); }
        }

        private void Fire(Vector2 aim)
        {
            // The rail starts 0.3 beyond the player's radius along the aim.
            Vector2 src = Ahead((Vector2)transform.position, aim, Util.Players.Radius(player) + 0.3f);
            float length = Mathf.Max(5f, UkCfg.RcLength.Value), width = Mathf.Max(0.1f, UkCfg.RcWidth.Value);
            List<Vector2> path = new List<Vector2> { src };
            List<int> ids = new List<int>();
            float mult = Mathf.Max(1f, UkCfg.RiMult.Value);
            bool ricoshot = player.GetComponent<UkRicoshot>() != null;
            // With Ricoshot, a coin inside the rail's corridor wins, falling back to the nearest
            // reachable coin. Without Ricoshot there is no coin.
            UkCoin first = ricoshot ? FirstCoin(src, aim, length, width) ?? NearestCoin(src) : null;
            if (first != null)
            {
                // The first coin is marked consumed and recorded before UkCoins.Chain is handed
                // the id and path lists.
                first.Consumed = true; ids.Add(first.Id); path.Add(first.Pos);
                float chainMult = mult;
                Player last = UkCoins.Chain(player, first.Pos, ids, path, mult, ref chainMult);
                // The last two path points define the final leg, extended 10 units past its end
                // when Chain returned a player and 20 otherwise.
                Vector2 a = path[path.Count - 2], b = path[path.Count - 1], d = b - a;
                // Skips the extension for a near-zero leg, which could not be normalised.
                if (d.sqrMagnitude > 0.0001f) path[path.Count - 1] = b + d.normalized * (last != null ? 10f : 20f);
            }
            else path.Add(src + aim * length);
            // Example: RcDamage 40, damage scale 1, RcDmgPerCopy 0.25 and 2 copies give 40 × 1.25
            // = 50.
            float dmg = Mathf.Max(0f, UkCfg.RcDamage.Value) * Technique.DamageScale(Gun) * (1f + Mathf.Max(0f, UkCfg.RcDmgPerCopy.Value) * (CopiesOf(player) - 1));
            // Each enemy is hit at most once across all legs, taking the multiplier of the first
            // leg that reaches it.
            HashSet<int> hit = new HashSet<int>();
            for (int s = 0; s + 1 < path.Count; s++)
            {
                Vector2 a = path[s], b = path[s + 1];
                // A degenerate leg falls back to the aim direction for knockback.
                Vector2 seg = (b - a).sqrMagnitude > 0.0001f ? (b - a).normalized : aim;
                // With mult 2, the legs deal ×1 from the muzzle, ×2 after the first coin and ×4
                // after the second.
                float legMult = ricoshot ? Mathf.Pow(mult, s) : 1f;   // damage grows per leg after a coin
                foreach (Player q in UkAim.Enemies(player))
                {
                    // An enemy counts as hit when its distance to the leg is at most half the rail
                    // width plus its own radius.
                    if (hit.Contains(q.playerID) || Bullets.DistanceToSegment((Vector2)q.transform.position, a, b) > width * 0.5f + Util.Players.Radius(q)) continue;
                    hit.Add(q.playerID);
                    HitPlayer(q, seg, dmg * legMult, 0f, 0.25f);
                    // Knockback runs along the leg with an extra 4 units of upward lift.
                    UkNet.Launch(q, seg * Mathf.Max(0f, UkCfg.RcLaunch.Value) + Vector2.up * 4f, 0.3f);
                }
            }
            // Path and ids are flattened to strings for the RPC.
            string pathCsv = UkCoins.Path(path), idCsv = UkCoins.Ids(ids);
            UkRailFx(player.playerID, pathCsv, idCsv, width);
            if (Util.Players.Networked)
            {
                // Mirror to the other clients.
                NetworkingManager.RPC_Others(typeof(UkRailcannon), nameof(UkRailFx), new object[] { player.playerID, pathCsv, idCsv, width });
            }
            UkLog.Once("rail", $"Electric Railcannon fired for the first time ({hit.Count} foe(s) pierced, {dmg:0} damage).");
            if (ids.Count > 0) UkLog.Once("ricoshot", $"Ricoshot: a rail ricocheted off {ids.Count} coin(s) for the first time.");
        }

        // Nearest armed Coin inside the rail's corridor
        private UkCoin FirstCoin(Vector2 origin, Vector2 aim, float length, float width)
        {
            // Keeps the coin with the smallest forward distance t along the aim.
            UkCoin best = null;
            float bt = float.MaxValue, band = Mathf.Max(0.2f, UkCfg.CoinRadius.Value) + width * 0.5f;
            foreach (UkCoin c in UkCoins.Armed(player))
            {
                Vector2 d = c.Pos - origin;
                float t = Vector2.Dot(d, aim);
                // Rejects coins behind the muzzle, beyond the rail's length, no nearer than the
                // current best, or farther sideways than the coin radius plus half the width.
                if (t < 0f || t > length || t >= bt || (d - aim * t).magnitude > band) continue;
                best = c; bt = t;
            }
            return best;
        }

        // Ricoshot fallback: the rail still bounces off a Coin when none lies on its own path
        private UkCoin NearestCoin(Vector2 origin)
        {
            UkCoin best = null;
            // Search range is floored at 3; d2 shrinks to each better candidate's squared
            // distance.
            float r = Mathf.Max(3f, UkCfg.CoinRange.Value), d2 = r * r;
            foreach (UkCoin c in UkCoins.Armed(player))
            {
                float d = (c.Pos - origin).sqrMagnitude;
                // When CoinSight is on, coins without a clear line from the muzzle are skipped.
                if (d > d2 || (UkCfg.CoinSight.Value && !UkAim.Clear(origin, c.Pos))) continue;
                best = c; d2 = d;
            }
            return best;
        }

        // Rail effects. The path comes as a CSV of world points, the coin ids as "a,b,c".
        [UnboundRPC]
        public static void UkRailFx(int playerID, string pathCsv, string idCsv, float width)
        {
            Player p = Util.Players.ById(playerID);
            if (p == null || p.data == null) return;
            UkRailcannon rail = p.GetComponent<UkRailcannon>();
            // Remote copies restart the cooldown here because they never ran OnShoot; the owner
            // already set it.
            if (rail != null && !Util.Players.IsLocal(p.data)) rail.readyAt = Time.time + Cooldown(p);   // mirror the cooldown
            // 1) pop the coins the rail hit
            foreach (string part in (idCsv ?? "").Split(','))
            {
                // Parts that are not integers, including an empty id string, are skipped.
                if (!int.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id)) continue;
                UkCoin c = UkCoins.Find(playerID, id);
                // Pops each listed coin belonging to this rail's owner that still exists.
                if (c != null) c.Pop();
            }
            // 2) a wide outer glow + a laser beam per segment, lightning along each, a burst
            //    at the muzzle and a flash + star at every coin
            List<Vector2> path = UkCoins.ParsePath(pathCsv);
            // A path with fewer than two points draws nothing.
            if (path.Count < 2) return;
            // Width from the network is clamped to 0.1–3 before drawing.
            width = Mathf.Clamp(width, 0.1f, 3f);
            for (int i = 0; i + 1 < path.Count; i++)
            {
                Vector2 a = path[i], b = path[i + 1];
                // cyan glow + main beam + white core
                Fx.Beam(a, b, width * 2.6f, UkColors.A(UkColors.Cyan, 0.45f), 0.4f);
                Fx.Beam(a, b, width, UkColors.A(UkColors.Cyan, 0.95f), 0.32f);
                Fx.Beam(a, b, width * 0.45f, Color.white, 0.26f);
                // 3) electric arcs along the segment, roughly one per 7 units
                int n = Mathf.Clamp(Mathf.RoundToInt((b - a).magnitude / 7f), 2, 8);
                // Arc count is about one per 7 units, clamped to 2–8; a 35-unit leg gets 5 and a
                // 3-unit leg gets 2.
                for (int h = 0; h < n; h++)
                {
                    Vector2 p0 = Vector2.Lerp(a, b, UnityEngine.Random.value), p1 = Vector2.Lerp(a, b, UnityEngine.Random.value);
                    UkFx.Lightning(p0, p1, UkColors.A(UkColors.Cyan, 0.9f), 0.08f, 0.2f, 4, width * 1.4f);
                }
                // Every segment start after the muzzle is a bounce point, so it gets the yellow
                // flash and star.
                if (i > 0)
                {
                    Fx.Flash(a, 2.2f, UkColors.A(UkColors.Yellow, 0.95f), 0.16f);
                    Fx.Star(a, 2f, Color.white, 0.24f);
                }
            }
            Fx.Flash(path[0], 2.6f, UkColors.A(UkColors.Cyan, 0.9f), 0.16f);
            Fx.Ring(path[0], 0.3f, 2.8f, UkColors.A(Color.white, 0.8f), 0.22f);
            // The recoil shake runs opposite the first leg's direction.
            Vector2 aim = (path[1] - path[0]).normalized;
            Fx.Sparks(path[0], aim, 50f, 12, 10f, 26f, UkColors.Cyan, 0.3f, 0.12f);
            Fx.Shake(-aim * 1.6f);
            Sfx.Play("uk_rail", 0.95f, UnityEngine.Random.Range(0.97f, 1.04f));
            // The ding plays only when the path bounced, meaning more than two points.
            if (path.Count > 2) Sfx.Play("uk_ding", 0.8f, 1.25f);
        }

        // Fires a deferred Ricoshot rail; sparks around the player while the rail is ready.
        private void Update()
        {
            // Rebinds every 30 frames in case the gun or the first component changes.
            if (Time.frameCount % 30 == 0) Bind();
            if (pendingAt >= 0f && Time.time >= pendingAt)
            {
                // pendingAt is cleared before firing so an exception cannot make the rail fire
                // again each frame.
                pendingAt = -1f;
                try { if (IsLocal && Alive) Fire(AimOwner()); }
                catch (Exception e) { UkLog.Warn("Electric Railcannon (Ricoshot)", e); }
            }
            // Idle sparks appear only while the rail is off cooldown and the body is visible.
            if (!Alive || Time.time < readyAt || Time.time < sparkAt || !BodyVisibility.Visible(player)) return;
            sparkAt = Time.time + 0.3f;
            float rr = Util.Players.Radius(player) * 1.3f;
            // Each arc spans a random 0.8–1.8 rad from a random start angle, on a circle 1.3 times
            // the player's radius.
            float a0 = UnityEngine.Random.Range(0f, Mathf.PI * 2f), a1 = a0 + UnityEngine.Random.Range(0.8f, 1.8f);
            Vector2 c = (Vector2)transform.position;
            UkFx.Lightning(c + new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * rr,
                c + new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * rr,
                UkColors.A(UkColors.Cyan, 0.8f), 0.06f, 0.12f, 3, 0.25f);
        }

        private void OnDestroy()
        {
            Unbind();
        }
    }

    // Behaviourless marker: its presence on a player lets the rail ricochet off coins.
    public class UkRicoshot : MonoBehaviour { }

    // Core Eject: emptying the magazine lobs an explosive core along the aim.
    public class UkCoreEject : Technique
    {
        /// <summary>
        /// Time when the next core may be thrown; it is only set on the owning client.
        /// </summary>
        private float readyAt;
        private CharacterStatModifiers boundStats;

        private void Start()
        {
            Bind();
        }

        private void Bind()
        {
            // Only the first copy's component binds; further copies scale it through UkStack.
            CharacterStatModifiers s = data != null && GetComponent<UkCoreEject>() == this ? data.stats : null;
            if (s == boundStats) return;
            Unbind();
            boundStats = s;
            // OutOfAmmpAction is raised with the magazine size when the magazine is emptied.
            if (boundStats != null) boundStats.OutOfAmmpAction += OnOutOfAmmo;
        }

        private void Unbind()
        {
            if (boundStats != null) boundStats.OutOfAmmpAction -= OnOutOfAmmo;
            boundStats = null;
        }

        internal static void RearmAll()
        {
            foreach (UkCoreEject c in UnityEngine.Object.FindObjectsOfType<UkCoreEject>()) c.readyAt = 0f;
        }

        internal static float DamageMult(Player p)
        {
            // Example: CeDmgPerCopy 0.5 and 3 copies give 1 + 0.5 × 2 = 2.
            return 1f + Mathf.Max(0f, UkCfg.CeDmgPerCopy.Value) * (UkStack.Copies(p, "Core Eject", UkCfg.CeMaxCopies.Value) - 1);
        }

        private void Update()
        {
            // Rebinds every 60 frames in case the stats object changes.
            if (Time.frameCount % 60 == 0) Bind();
        }

        // Runs when the magazine is emptied; throws a core on cooldown.
        private void OnOutOfAmmo(int maxAmmo)
        {
            try
            {
                if (!IsLocal || !Alive || Time.time < readyAt) return;
                // The cooldown is floored at 0.2 s.
                readyAt = Time.time + Mathf.Max(0.2f, UkCfg.CeCooldown.Value);
                Vector2 aim = AimOwner();
                Vector2 p = Ahead((Vector2)transform.position, aim, Util.Players.Radius(player) + 0.3f);
                Vector2 v = aim * Mathf.Max(2f, UkCfg.CeSpeed.Value) + Vector2.up * 4f;   // Core Eject's own lob
                // The id travels in the RPC so every client spawns the core under the same key,
                // which UkCoreBoom later uses to find it.
                int id = UkCoins.NewId();
                UkCoreThrow(player.playerID, id, p.x, p.y, v.x, v.y);
                if (Util.Players.Networked)
                {
                    NetworkingManager.RPC_Others(typeof(UkCoreEject), nameof(UkCoreThrow), new object[]
                        { player.playerID, id, p.x, p.y, v.x, v.y });
                }
                UkLog.Once("core", "Core Eject lobbed a core for the first time (magazine emptied).");
            }
            catch (Exception e) { UkLog.Warn("Core Eject", e); }
        }

        // Core spawn and detonation effects
        [UnboundRPC]
        public static void UkCoreThrow(int playerID, int id, float ox, float oy, float vx, float vy)
        {
            Player p = Util.Players.ById(playerID);
            // Cores are not spawned for a dead or missing owner.
            if (p == null || p.data == null || p.data.dead) return;
            UkCore.Spawn(p, id, new Vector2(ox, oy), new Vector2(vx, vy));
            Sfx.Play("uk_core", 0.8f, UnityEngine.Random.Range(0.95f, 1.05f));
        }

        [UnboundRPC]
        public static void UkCoreBoom(int playerID, int id, float x, float y, bool big, float radius)
        {
            Player p = Util.Players.ById(playerID);
            UkCore c = UkCore.Find(playerID, id);
            // Removes this client's core object if it still exists; the blast effects play
            // regardless.
            if (c != null) UnityEngine.Object.Destroy(c.gameObject);
            Vector2 at = new Vector2(x, y);
            if (big && p != null) UkAim.EraseRemoteCopy(at, 2.5f, e => e.Owner == p, UkColors.A(UkColors.Orange, 0.8f));      // erase the owner's bullets caught in the blast
            // Radius is clamped to 0.5–15 before scaling the flashes and rings.
            radius = Mathf.Clamp(radius, 0.5f, 15f);
            Fx.Flash(at, radius * 1.6f, UkColors.A(UkColors.Hot, 0.95f), 0.18f);
            Fx.Flash(at, radius * 2.2f, UkColors.A(UkColors.Orange, 0.6f), 0.3f);
            Fx.Ring(at, radius * 0.3f, radius * 2.1f, UkColors.A(UkColors.Orange, 0.9f), 0.32f);
            Fx.Ring(at, radius * 0.2f, radius * 1.5f, UkColors.A(UkColors.Yellow, 0.8f), 0.24f);
            Fx.Sparks(at, Vector2.up, 360f, big ? 28 : 18, 6f, big ? 26f : 18f, UkColors.Yellow, 0.4f, 0.15f);
            // Six soot puffs of radius × 0.5 drift upward from near the centre.
            for (int i = 0; i < 6; i++)            // dark soot bursts
                Fx.Drift(Visuals.GlowSprite, at + UnityEngine.Random.insideUnitCircle * radius * 0.4f, UnityEngine.Random.insideUnitCircle * 4f + Vector2.up * 2f,
                    radius * 0.5f, new Color(0.25f, 0.12f, 0.08f, 0.55f), 0.8f, 0f, 12);
            // Big blasts add a white flash and a star on top.
            if (big)
            {
                Fx.Flash(at, radius * 1.1f, UkColors.A(Color.white, 0.95f), 0.1f);
                Fx.Star(at, radius * 0.8f, Color.white, 0.25f);
            }
            Fx.Shake(Vector2.up * (big ? 2.2f : 1.4f));
            // Big blasts use a fixed lower pitch, while small ones get a random pitch between 1
            // and 1.08.
            Sfx.Play("uk_boom", big ? 1f : 0.85f, big ? 0.9f : UnityEngine.Random.Range(1f, 1.08f));
        }
    }
}
