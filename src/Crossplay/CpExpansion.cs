/*
 * Adds effects for cross-pack card pairings: a limited flask that heals when health is low or when
 * the player stands still, a delayed kick that bounces coin ricochets into the nearest enemy, a
 * pull that bends fast rounds toward the owner's own armed coins, a fuse that bursts once after a
 * bullet's closest pass by a target, a moon wave with two crescents on every Nth shot, faster
 * Glintblade refill with a sword rain on each volley, and a Harmony prefix that quiets another
 * pack's Excalibur. Gameplay is decided on the owner's client, which calls a static [UnboundRPC]
 * method directly and sends the same call to others with RPC_Others, so every client plays the
 * heal, sound and visuals. Per-round counters live on the components and are cleared by the static
 * ResetAll methods.
 */
using System;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using ElnoTix.Core;
using ElnoTix.Util;
using ElnoTix.Sections.Blasphemous;
using ElnoTix.Sections.DarkSouls;
using ElnoTix.Sections.Ultrakill;
using ElnoTix.Sections.EldenRing;

namespace ElnoTix.Sections.Crossplay
{
    // ------------------------------ Ashen Bile Flask (+ Ember Flask, Royal Estus) ------------------
    public class CpFlaskEffect : Technique
    {
        /// <summary>
        /// -1 means the charge count is not set yet; the first local Update fills it from
        /// MaxCharges, and ResetAll puts it back to -1 so the next round refills.
        /// </summary>
        private int charges = -1;
        /// <summary>
        /// Seconds spent standing still while a sip is allowed; it goes back to zero whenever any
        /// condition breaks, so the wait must be unbroken.
        /// </summary>
        private float still;
        /// <summary>
        /// Time.time before which no drink can happen; Drink sets it to now plus the gap, which is
        /// at least 0.2 s.
        /// </summary>
        private float readyAt;
        /// <summary>
        /// Both sprites are made together on the first visible ShowMeter call, so they are either
        /// both null or both set.
        /// </summary>
        private SpriteRenderer meter, fill;

        internal static void ResetAll()
        {
            foreach (var c in UnityEngine.Object.FindObjectsOfType<CpFlaskEffect>())
            {
                c.charges = -1;
                c.still = 0f;
                c.readyAt = 0f;
            }
        }

        /// <summary>
        /// Adds the BlFlask charges, the Royal Estus block and the bonus swigs, then clamps the
        /// total to between 1 and AfMaxSwigs, so it returns at least 1 even with no source.
        /// Example: EstusCharges 3, per copy 1 and two copies give min(3+1, EstusMaxCharges 5) = 4;
        /// with 2 bile charges and 1 bonus that is 7, and an AfMaxSwigs of 6 brings it down to 6.
        /// </summary>
        internal int MaxCharges()
        {
            int fromBile = 0, fromDark = 0;
            var bl = GetComponent<BlFlask>();
            if (bl != null) fromBile = bl.MaxCharges();
            // Royal Estus in the same pile adds its own block of charges.
            if (GetComponent<DkEstus>() != null)
            {
                // The first copy gives only the base block, so extra charges come from copies - 1.
                int copies = Cards.Copies.Of<DkEstus>(player);
                fromDark = Mathf.Min(Mathf.Max(0, DkConfig.EstusCharges.Value)
                             + Mathf.Max(0, DkConfig.EstusChargesPerCopy.Value) * Mathf.Max(0, copies - 1),
                             Mathf.Max(1, DkConfig.EstusMaxCharges.Value));
            }
            return Mathf.Clamp(fromBile + fromDark + Mathf.Max(0, CpCfg.AfBonusSwigs.Value), 1, Mathf.Max(1, CpCfg.AfMaxSwigs.Value));
        }

        /// <summary>
        /// Only the local owner drinks. A low-health drink happens at once and ignores movement.
        /// Otherwise the player must stand still for AfStillSeconds while a sip is allowed.
        /// </summary>
        private void Update()
        {
            // On other clients the meter stays hidden, and the heal arrives through CpRpcFlask.
            if (!IsLocal) { ShowMeter(0f); return; }
            if (charges < 0) charges = MaxCharges();
            // Skips when dead, out of charges or cooling down. The maxHealth check also guards the
            // division on the next line.
            if (!Alive || charges <= 0 || data.maxHealth <= 0f || Time.time < readyAt)
            { still = 0f; ShowMeter(0f); return; }
            float hp = data.health / data.maxHealth;
            // hp > 0 keeps a zero-health body from drinking. Example: AfAutoBelow 0.25 and 20/100
            // health gives 0.2, so the player drinks right away while moving.
            if (hp > 0f && hp < Mathf.Clamp01(CpCfg.AfAutoBelow.Value)) { Drink("low health"); return; }
            if (!CanSip(hp)) { still = 0f; ShowMeter(0f); return; }
            still += TimeHandler.deltaTime;
            float need = Mathf.Max(0.05f, CpCfg.AfStillSeconds.Value);
            // Example: need 1.5 s and still 0.75 s give a half-full meter.
            ShowMeter(Mathf.Clamp01(still / need));
            if (still >= need) Drink("standing still");
        }

        /// <summary>
        /// True only when health is below the still threshold, the player is grounded and not
        /// stunned, horizontal input is within ±0.1, and neither jump nor shoot is held.
        /// </summary>
        private bool CanSip(float hp)
        {
            var input = data.input;
            if (input == null || hp >= Mathf.Clamp01(CpCfg.AfStillBelow.Value)) return false;
            if (!data.isGrounded || data.isStunned || input.stunnedInput) return false;
            return Mathf.Abs(input.direction.x) <= 0.1f && !input.jumpIsPressed && !input.shootIsPressed;
        }

        /// <summary>
        /// Spends one charge, starts the cooldown, heals everyone's copy of the player, reloads the
        /// gun and opens a Frenzy window, in that order.
        /// </summary>
        private void Drink(string how)
        {
            still = 0f;
            charges--;
            readyAt = Time.time + Mathf.Max(0.2f, CpCfg.AfGap.Value);
            // The heal is a share of max health. Example: AfHeal 0.3 and maxHealth 100 give a heal
            // of 30.
            float heal = Mathf.Clamp01(CpCfg.AfHeal.Value) * data.maxHealth;
            // The direct call heals this client; RPC_Others repeats it on the others when the game
            // is networked.
            CpRpcFlask(player.playerID, heal, charges);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(CpFlaskEffect), nameof(CpRpcFlask), player.playerID, heal, charges);
            bool reloaded = CpNet.Reload(player);
            CpShots.Open(player, CpShots.Frenzy, Mathf.Max(0f, CpCfg.AfFrenzySeconds.Value), false);
            CpLog.First("flask", $"Ashen Bile Flask drunk for the first time ({how}, healed {heal:0}, reloaded {reloaded}, {charges} swigs left).");
        }

        /// <summary>
        /// Runs on every client. A throwing Heal is logged instead of rethrown, so the sound and
        /// visuals still play.
        /// </summary>
        [UnboundRPC]
        public static void CpRpcFlask(int playerID, float heal, int left)
        {
            var p = Players.ById(playerID);
            if (!CpNet.Alive(p)) return;
            try { if (heal > 0f && p.data.healthHandler != null) p.data.healthHandler.Heal(heal); }
            catch (Exception e) { CpLog.Warn("flaskheal", "Flask heal: " + e.Message); }
            Sfx.Play("cp_flask", 0.85f, UnityEngine.Random.Range(0.96f, 1.05f));
            // The sound plays even for a hidden body; only the visuals are skipped.
            if (!BodyVisibility.Visible(p)) return;
            Vector2 pos = p.transform.position;
            // All the effect sizes below scale with the player's radius.
            float r = Players.Radius(p);
            Fx.Flash(pos, r * 5f, CpColors.A(CpColors.Estus, 0.7f), 0.3f);
            Fx.Ring(pos, r * 0.8f, r * 4.5f, CpColors.A(CpColors.Bile, 0.85f), 0.40f);
            Fx.Ring(pos, r * 0.5f, r * 3.2f, CpColors.A(CpColors.Gold, 0.8f), 0.32f);
            CpFx.Motes(pos, r, 10, CpColors.A(CpColors.Bile, 0.85f), 0.7f, 3.0f, 0.16f);
            CpFx.Motes(pos, r, 8, CpColors.A(CpColors.Estus, 0.85f), 0.8f, 2.4f, 0.18f);
            Fx.Drift(CpFx.Sprite("cp_flask", Visuals.GlowSprite, 0.5f, 0.30f), pos + Vector2.up * (r + 0.7f), Vector2.up * 2.4f, 0.8f, Color.white, 0.70f, 30f);
        }

        /// <summary>
        /// k is the fill fraction from 0 to 1. At 0.02 or less, or while the body is hidden, the
        /// sprites are disabled rather than destroyed, so they can be reused later.
        /// </summary>
        private void ShowMeter(float k)
        {
            if (k <= 0.02f || !BodyVisibility.Visible(player))
            {
                if (meter != null) meter.enabled = false;
                if (fill != null) fill.enabled = false;
                return;
            }
            if (meter == null) { meter = CpFx.Make("FlaskMeter", CpFx.Sprite("cp_flask", Visuals.DotSprite, 0.5f, 0.30f), Color.white, 23); fill = CpFx.Make("FlaskFill", Visuals.GlowSprite, CpColors.Bile, 24); }
            meter.enabled = fill.enabled = true;
            float r = Players.Radius(player);
            Vector2 pos = (Vector2)transform.position + Vector2.up * (r + 0.8f);
            meter.transform.position = pos;
            meter.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
            // Alpha runs from 0.5 when empty to 1 when full.
            meter.color = new Color(1f, 1f, 1f, 0.5f + 0.5f * k);
            fill.transform.position = pos + Vector2.down * 0.05f;
            // The scale grows from 0.25 toward 0.8 with an 8% pulse; at k = 1 it swings between
            // about 0.756 and 0.844.
            float s = 0.25f + 0.55f * k * (1f + 0.08f * Mathf.Sin(Time.time * 20f));
            fill.transform.localScale = new Vector3(s, s, 1f);
            fill.color = Color.Lerp(CpColors.A(CpColors.Bile, 0.5f), CpColors.A(CpColors.Estus, 0.9f), k);
        }

        /// <summary>
        /// Update does not run while disabled, so the wait is cleared and the sprites are hidden
        /// here; otherwise they would stay frozen on screen.
        /// </summary>
        private void OnDisable()
        {
            still = 0f;
            if (meter != null) meter.enabled = false;
            if (fill != null) fill.enabled = false;
        }

        /// <summary>
        /// Removes the meter objects so they do not outlive the effect.
        /// </summary>
        private void OnDestroy()
        {
            if (meter != null) UnityEngine.Object.Destroy(meter.gameObject);
            if (fill != null) UnityEngine.Object.Destroy(fill.gameObject);
        }
    }

    // ------------------------------ Pistols Payday: the ricochet kick ------------------------------
    public class CpPaydayEffect : MonoBehaviour
    {
        /// Called on a coin ricochet for its owner: after a short delay, kick a round from the coin toward the nearest
        /// enemy, at a share of the ORIGINAL damage.
        internal static void OnRicochet(Player owner, Vector2 coinPos, float damage)
        {
            // Only the local owner holding this effect acts, so each ricochet deals its kick
            // damage once, not once per client.
            if (owner == null || owner.GetComponent<CpPaydayEffect>() == null || !Players.IsLocal(owner.data)) return;
            // The search range never drops below 3.
            Player target = UkAim.Nearest(owner, coinPos, Mathf.Max(3f, UkCfg.CoinRange.Value), UkCfg.CoinSight.Value);
            if (target == null) return;
            // The share is clamped to 0–2. Example: 40 damage at a share of 0.5 gives a 20-damage
            // kick.
            float dmg = Mathf.Max(0f, damage) * Mathf.Clamp(CpCfg.PpKickShare.Value, 0f, 2f);
            if (dmg <= 0f) return;
            // The delay is clamped to 0–1 s. The closure keeps the coin position and the chosen
            // target, and checks that both players are still alive when it runs.
            CpLater.After(Mathf.Clamp(CpCfg.PpKickDelay.Value, 0f, 1f), "paydaykick", () =>
            {
                if (!CpNet.Alive(owner) || !CpNet.Alive(target)) return;
                // The target position is read when the kick fires, not when the ricochet happened.
                Vector2 tPos = target.transform.position;
                // If no damage is dealt, nothing is shown or sent.
                if (!CpNet.Damage(owner, target, tPos - coinPos, dmg)) return;
                CpRpcKick(coinPos.x, coinPos.y, tPos.x, tPos.y);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(CpPaydayEffect), nameof(CpRpcKick), coinPos.x, coinPos.y, tPos.x, tPos.y);
                CpLog.First("paydaykick", $"Pistols Payday kicked a ricochet again for {dmg:0}.");
            });
        }

        /// <summary>
        /// Draws a beam from the coin to the target, then six spokes 60° apart that start 1.4 units
        /// out and meet at the target, plus a star. The sound goes through a throttled call.
        /// </summary>
        [UnboundRPC]
        public static void CpRpcKick(float ax, float ay, float bx, float by)
        {
            Vector2 a = new Vector2(ax, ay), b = new Vector2(bx, by);
            Fx.Beam(a, b, 0.14f, CpColors.A(CpColors.Coin, 0.95f), 0.18f);
            for (int i = 0; i < 6; i++)
            {
                float ang = i * 60f * Mathf.Deg2Rad;
                Fx.Beam(b + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * 1.4f, b, 0.08f, CpColors.A(CpColors.Pale, 0.9f), 0.15f);
            }
            Fx.Star(b, 1.6f, CpColors.A(CpColors.Coin, 0.95f), 0.25f);
            CpFx.Throttled("cp_kick", 0.8f, UnityEngine.Random.Range(0.95f, 1.10f));
        }
    }

    // ------------------------------ Pistols' Payday + Soul Coin: the coin magnet ------------------------------
    public class CpCoinMagnet : MonoBehaviour
    {
        private Player owner;
        private MoveTransform move;
        private bool logged;

        /// <summary>
        /// Must be called before Update does anything; MoveTransform is looked up only once here.
        /// </summary>
        internal void Init(Player p) { owner = p; move = GetComponent<MoveTransform>(); }

        /// <summary>
        /// Turns this round's velocity toward the owner's nearest armed coin within range, by at
        /// most PpMagnetTurn degrees per second, and keeps its speed.
        /// </summary>
        private void Update()
        {
            if (move == null || owner == null || Ultrakill.UkCoins.All.Count == 0) return;
            float dt = TimeHandler.deltaTime;
            if (dt <= 0f) return;
            Vector2 v = move.velocity;
            if (v.magnitude < 1f) return;                       // slow rounds are left to fly where they're going
            Vector2 p = transform.position;
            float range = Mathf.Max(0.5f, CpCfg.PpMagnetRange.Value);
            // our nearest armed coin inside range
            Ultrakill.UkCoin best = null;
            // Starting at range² limits the search to coins inside range; on equal distance the
            // later coin wins.
            float bestSqr = range * range;
            foreach (var c in Ultrakill.UkCoins.All)
            {
                if (c == null || c.Owner != owner || !c.Armed) continue;
                float s = (c.Pos - p).sqrMagnitude;
                if (s > bestSqr) continue;
                best = c;
                bestSqr = s;
            }
            if (best == null) return;
            Vector2 to = best.Pos - p;
            // Skips when within 0.02 units of the coin, where the angle has no clear direction.
            if (to.sqrMagnitude < 4e-4f) return;
            float maxTurn = Mathf.Max(0f, CpCfg.PpMagnetTurn.Value);
            // Example: a turn rate of 180°/s and dt 0.02 allow at most 3.6° of turn this frame.
            float a = Mathf.Clamp(Vector2.SignedAngle(v, to), -maxTurn * dt, maxTurn * dt) * Mathf.Deg2Rad;
            float ca = Mathf.Cos(a), sa = Mathf.Sin(a);
            // A 2D rotation of x and y by angle a.
            move.velocity = new Vector3(v.x * ca - v.y * sa, v.x * sa + v.y * ca, move.velocity.z);   // Z untouched
            if (!logged)
            {
                logged = true;
                CpLog.First("coinkick", "Pistols Payday kicked a bullet toward a coin for the first time.");
            }
        }
    }

    // ------------------------------ Smartlink Seekers: the near-miss fuse ------------------------------
    public class CpSmartlinkEffect : MonoBehaviour            // trigger gate: "Smartlink Seekers" owned by this player
    { }

    /// <summary>
    /// Runs on the owner's client only. The bullet follows the nearest enemy, arms once inside the
    /// fuse range, remembers its closest edge distance, and bursts once when it moves 0.3 units
    /// past that best.
    /// </summary>
    public class CpSmartBullet : MonoBehaviour
    {
        private Player owner, target;
        private ProjectileHit hit;
        private bool isOwner, armed, done;
        /// <summary>
        /// retarget starts at 0, so the first Update picks a target. best starts at MaxValue, so
        /// the first armed distance replaces it.
        /// </summary>
        private float retarget, best = float.MaxValue;

        /// <summary>
        /// Ownership is fixed at Init; on other clients Update returns at once.
        /// </summary>
        internal void Init(Player p) { owner = p; hit = GetComponent<ProjectileHit>(); isOwner = p != null && Players.IsLocal(p.data); }

        private void Update()
        {
            if (!isOwner || done || owner == null) return;
            retarget -= Time.deltaTime;
            // Picks a new target every 0.15 s or when the target dies, but only before arming;
            // after arming, a dead target just stops the fuse.
            if (retarget <= 0f || !CpNet.Alive(target)) { retarget = 0.15f; if (!armed) target = CpNet.Nearest(owner, transform.position, 30f, false); }
            if (!CpNet.Alive(target)) return;
            // Distance to the target's edge; it is negative when overlapping.
            float d = Vector2.Distance(transform.position, target.transform.position) - Players.Radius(target);
            float range = Mathf.Max(0.3f, CpCfg.SlFuseRange.Value);
            // Example with range 1: distances 0.8, 0.5, 0.6, 0.85 arm the fuse, set best to 0.5,
            // hold at 0.6, and burst at 0.85 because it is at least 0.5 + 0.3.
            if (d < range) { armed = true; if (d < best) best = d; }
            if (!armed || d < best + 0.3f) return;            // still close to the best pass -> keep watching
            // done is set before the damage, so a failed hit never retries.
            done = true;                                      // moving away after arming -> one burst
            // With no ProjectileHit, 55 is used as the base damage.
            float dmg = (hit != null ? hit.damage : 55f) * Mathf.Clamp(CpCfg.SlFuseShare.Value, 0f, 2f);
            Vector2 pos = transform.position;
            if (!CpNet.Damage(owner, target, (Vector2)target.transform.position - pos, dmg)) return;
            CpRpcFuse(pos.x, pos.y, target.playerID);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(CpSmartBullet), nameof(CpRpcFuse), pos.x, pos.y, target.playerID);
            CpLog.First("smartfuse", $"Smartlink Seekers: a near miss burst beside player {target.playerID} for {dmg:0}.");
        }

        [UnboundRPC]
        public static void CpRpcFuse(float x, float y, int targetID)
        {
            Vector2 p = new Vector2(x, y);
            var t = Players.ById(targetID);
            Fx.Flash(p, 1.8f, CpColors.A(CpColors.Neon, 0.9f), 0.14f);
            Fx.Ring(p, 0.2f, 2.0f, CpColors.A(CpColors.Cyan, 0.9f), 0.20f);
            // The beam is drawn only when the target is found and active on this client.
            if (t != null && t.gameObject.activeInHierarchy)
                Fx.Beam(p, t.transform.position, 0.10f, CpColors.A(CpColors.Neon, 0.9f), 0.15f);
            Fx.Sparks(p, Vector2.up, 360f, 10, 4f, 12f, CpColors.Cyan, 0.25f, 0.11f);
            CpFx.Throttled("cp_fuse", 0.6f, UnityEngine.Random.Range(0.95f, 1.10f));
        }
    }

    // ------------------------------ Crescent Moonveil + Moonveil Blade: the flying moon ------------------------------
    public class CpMoonEffect : CpShotTechnique
    {
        /// <summary>
        /// Counts the owner's shots; ResetAll sets it back to 0.
        /// </summary>
        private int shots;

        internal static void ResetAll()
        {
            foreach (var c in UnityEngine.Object.FindObjectsOfType<CpMoonEffect>()) c.shots = 0;
        }

        /// <summary>
        /// Fires on every CmEvery-th shot. Example: CmEvery 3 fires on shots 3, 6, 9 and so on.
        /// </summary>
        protected override void OnOwnerShot(Vector2 muzzle, Vector2 aim, float bulletDamage)
        {
            shots++;
            if (shots % Mathf.Max(1, CpCfg.CmEvery.Value) != 0) return;
            Vector2 p = transform.position;
            // Starts 0.4 units beyond the player's edge along the aim.
            Vector2 origin = Ahead(p, aim, Players.Radius(player) + 0.4f);
            float wMult = Mathf.Max(0.2f, CpCfg.CmWaveMult.Value);
            float speed = Mathf.Max(5f, ElConfig.MoonSpeed.Value);
            float radius = Mathf.Max(0.2f, ElConfig.MoonRadius.Value);
            // Example: MoonDamage 50, power 1.2 and a wave multiplier of 1.5 give 90 damage.
            float dmg = Mathf.Max(0f, ElConfig.MoonDamage.Value) * ElNet.Power(player) * wMult;
            // the wave itself
            ElBolt.Fire(player, ElBolt.Moon, origin, aim * speed, dmg, radius * wMult, 1f, 0f);
            // two smaller crescents flanking, each fanned out to its own side
            float spread = Mathf.Clamp(CpCfg.CmSpread.Value, 0f, 60f) * Mathf.Deg2Rad;
            float share = Mathf.Clamp01(CpCfg.CmCrescentShare.Value);
            // Only side = -1 and +1, so exactly two crescents.
            for (int side = -1; side <= 1; side += 2)
            {
                float a = spread * side;
                // Rotates the aim by ±spread; with CmSpread 20 the crescents fly 20° to each side.
                Vector2 d = new Vector2(aim.x * Mathf.Cos(a) - aim.y * Mathf.Sin(a), aim.x * Mathf.Sin(a) + aim.y * Mathf.Cos(a));
                // Each crescent is 1.1× faster, has 0.6× the base radius, and deals the clamped
                // share of the wave damage.
                ElBolt.Fire(player, ElBolt.Moon, origin, d * speed * 1.1f, dmg * share, radius * 0.6f, 0.5f, 0.05f);
            }
            CpRpcCrescents(player.playerID, origin.x, origin.y, aim.x, aim.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(CpMoonEffect), nameof(CpRpcCrescents), player.playerID, origin.x, origin.y, aim.x, aim.y);
            CpLog.First("crescent", $"Crescent Moonveil loosed a moonlight wave and two crescents for the first time ({dmg:0} damage).");
        }

        [UnboundRPC]
        public static void CpRpcCrescents(int playerID, float x, float y, float ax, float ay)
        {
            Vector2 p = new Vector2(x, y);
            // The spinner needs the sprite; the ring is drawn even without it.
            Sprite s = CpFx.Sprite("cp_crescent", null, 0.5f, 0.5f);
            if (s != null) Fx.Spinner(s, p, 2.2f, CpColors.A(CpColors.Lunar, 0.9f), 0.35f, -300f);
            Fx.Ring(p, 0.3f, 2.4f, CpColors.A(CpColors.Lunar, 0.8f), 0.25f);
            CpFx.Throttled("cp_crescent", 0.6f, UnityEngine.Random.Range(0.96f, 1.06f));
        }
    }

    // ------------------------------ Glintblade Works + Sword Rain: the traced rain ------------------------------
    public class CpGlintWorksEffect : MonoBehaviour
    {
        /// Extra refill of the owner's Glintblade Phalanx store, clamped to its cap.
        internal static void ExtraTrace(ElGlintPhalanx g)
        {
            // Uses Time.deltaTime, so each call adds one frame of extra refill, on top of the base
            // rate, for players holding this effect.
            if (g == null || g.Owner == null || g.Owner.GetComponent<CpGlintWorksEffect>() == null) return;
            var p = g.Owner;
            if (p.data == null || p.data.dead || !p.data.isPlaying) return;
            // Only the part of the multiplier above 1 is added. Example: a GwRegenMult of 1.5 and
            // a GlintRegen of 2 add 0.5/2 = 0.25 per second.
            float extra = Mathf.Max(0f, CpCfg.GwRegenMult.Value - 1f);
            if (extra <= 0f) return;
            // Capped at ElGlintPhalanx.Max, so the store never goes over.
            g.stored = Mathf.Min(ElGlintPhalanx.Max(p), g.stored + Time.deltaTime * extra / Mathf.Max(0.1f, ElConfig.GlintRegen.Value));
        }

        /// Called for every Glintblade Phalanx volley: a few swords rain down above the owner's nearest enemy,
        /// each at a share of the ORIGINAL blade damage.
        internal static void OnLaunch(int playerID, int n, float bladeDamage)
        {
            Player p = Players.ById(playerID);
            // Only the local, living owner starts the rain, so the swords are not doubled across
            // clients.
            if (p == null || p.GetComponent<CpGlintWorksEffect>() == null || !Players.IsLocal(p.data) || !CpNet.Alive(p)) return;
            Player target = CpNet.Nearest(p, p.transform.position, Mathf.Max(3f, CpCfg.GwRainRange.Value), false);
            if (target == null) return;
            float dmg = bladeDamage * Mathf.Clamp(CpCfg.GwRainShare.Value, 0f, 2f);
            // n = 0 still gives one sword, and more than 10 gives 10.
            n = Mathf.Clamp(n, 1, 10);
            for (int i = 0; i < n; i++)
            {
                // A copy per pass, since C# for-loop closures share the loop variable.
                int idx = i;
                // The swords are 0.08 s apart; for example, the fifth one falls at 0.32 s.
                CpLater.After(0.08f * idx, "swordrain", () =>
                {
                    if (!CpNet.Alive(target) || !CpNet.Alive(p)) return;
                    Vector2 tPos = target.transform.position;
                    // a short sideways stagger and a small staircase of heights
                    Vector2 from = tPos + new Vector2(UnityEngine.Random.Range(-1.4f, 1.4f), 7f + 0.4f * idx);
                    // Aimed at the target's position when it spawns, at speed 30.
                    Vector2 dir = (tPos - from).normalized * 30f;
                    CpBolt.Fire(p, CpBolt.Sword, from, dir, dmg, target, 0.6f);
                });
            }
            CpLog.First("swordrain", $"Glintblade Works rained {n} traced sword(s) for the first time ({dmg:0} each).");
        }
    }

    // ------------------------------ optional partners: stand down next to a rival owner's card ------------------------------
    /// While this pack's Exalted Excalibur is owned, the other pack's Excalibur skips its block hook, so the two never
    /// stack up. Patched by name and only if the other pack is there; if it isn't, nothing is patched.
    internal static class CpPartners
    {
        private const string Asm = "OtherverseCards";
        private const string TypeName = "OtherverseCards.Sections.Fate.FateExcaliburEffect";
        private const string Key = "Excalibur";
        /// <summary>
        /// Attempts are capped at two. Setting tries to 2 stops any further attempt.
        /// </summary>
        private static int tries;
        private static bool done;

        /// <summary>
        /// An absent assembly on the first call allows one more try; a missing method or a thrown
        /// exception ends the attempts at once.
        /// </summary>
        internal static void Install()
        {
            if (done || tries >= 2) return;
            tries++;
            try
            {
                System.Reflection.Assembly asm = FindAssembly(Asm);
                if (asm == null)
                {
                    // Absence is logged only on the last try.
                    if (tries >= 2) CpLog.First("partner_absent", "OtherverseCards isn't loaded: nothing to stand down for Excalibur.");
                    return;
                }
                Type t = asm.GetType(TypeName, false);
                // Only a parameterless OnBlock declared on that exact type is accepted; inherited
                // ones are not.
                var m = t != null ? AccessTools.DeclaredMethod(t, "OnBlock", Type.EmptyTypes) : null;
                if (m == null)
                {
                    tries = 2;
                    CpLog.Warn("partner_missing", "partner hook " + TypeName + ".OnBlock not found: Excalibur keeps firing next to Exalted Excalibur.");
                    return;
                }
                new Harmony("com.dalvovik.rounds.elnotix.crossplay.partners").Patch(m,    // the no-arg hook that fires when the player's block comes up
                    prefix: new HarmonyMethod(AccessTools.Method(typeof(CpPartners), nameof(ExcaliburPre))));
                done = true;
                CpLog.First("partner_hook", "hooked " + TypeName + ".OnBlock: Excalibur stands down while Exalted Excalibur is owned.");
            }
            catch (Exception e)
            {
                tries = 2;
                // Uses the inner exception's message when there is one, since reflection wrappers
                // hide the real cause.
                CpLog.Warn("partner_fail", "hooking Excalibur failed: " + (e.InnerException ?? e).Message);
            }
        }

        /// <summary>
        /// Each assembly is wrapped in its own try, so one that throws from GetName does not stop
        /// the scan.
        /// </summary>
        private static System.Reflection.Assembly FindAssembly(string name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                try { if (a.GetName().Name == name) return a; } catch { }
            }
            return null;
        }

        /// <summary>
        /// A Harmony prefix: returning false skips the original OnBlock. It returns true, so the
        /// original runs, when there is no CpExcaliburEffect on the same object or when the check
        /// throws.
        /// </summary>
        private static bool ExcaliburPre(object __instance)
        {
            try
            {
                var comp = __instance as Component;
                if (comp == null || comp.GetComponent<CpExcaliburEffect>() == null) return true;
                CpLog.First("partner_down", "Excalibur's own block stood down for Exalted Excalibur for the first time.");
                return false;
            }
            catch (Exception e) { CpLog.Warn("partner_run", "Excalibur stand-down check: " + e.Message); return true; }
        }
    }
}
