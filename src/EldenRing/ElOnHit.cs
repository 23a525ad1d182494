/*
 * Runs the on-hit mechanics for bullets whose shooter carries the bleed or flame components, and
 * draws their effects. A Harmony postfix on the game's hit handler passes each enemy hit to Apply.
 * Apply feeds a bleed gauge and may start a burn. Bleed gauges and ignite cooldowns are kept in
 * static dictionaries keyed by the (dealer, target) pair. Every client that runs the hit adds to
 * the gauge so its meter can draw, but only the client that controls the shooter triggers a
 * hemorrhage or a burn. That client then relays the effect to the others by RPC. Three
 * MonoBehaviours show the burn, the gauge meter and blessing auras.
 */
using System;
using System.Collections.Generic;
using ElnoTix.Core;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.EldenRing
{
    /// <summary>Bleed build-up, hemorrhage and black flame - the only mechanics that touch an enemy that is not my own.</summary>
    public static class ElOnHit
    {
        /// <summary>One bleed build-up per (dealer, target): shared between Rivers and Bloodflame.</summary>
        private sealed class Bleed
        {
            /// <summary>
            /// Value is the gauge, where 1 triggers a hemorrhage. LastHit starts the decay delay,
            /// LastUpdate marks how far decay has already been taken off, and LockUntil blocks new
            /// build-up until that time.
            /// </summary>
            public float Value, LastHit, LastUpdate, LockUntil;
        }
        /// <summary>
        /// Entries are added on first hit and are only removed by ClearAll, so a pair keeps its
        /// entry for the rest of a round.
        /// </summary>
        private static readonly Dictionary<long, Bleed> BleedState = new Dictionary<long, Bleed>();
        /// <summary>
        /// Maps a (dealer, target) pair to the earliest Time.time at which that dealer may ignite
        /// that target again.
        /// </summary>
        private static readonly Dictionary<long, float> IgniteReady = new Dictionary<long, float>();

        private static long Key(Player dealer, Player target)
        {
            // Packs the dealer ID into the high 32 bits and the target ID into the low 32. For
            // example, dealer 1 and target 3 give (1 << 32) | 3 = 4294967299. Casting the target
            // to uint stops a negative ID from sign-extending over the dealer half, and Buildup
            // reads the target back with the low mask.
            return ((long)dealer.playerID << 32) | (uint)target.playerID;
        }

        internal static bool Interested(Player p)
        {
            // The hit patch uses this as a cheap early exit, so shooters without any of the three
            // components cost only these lookups.
            return p != null && (p.GetComponent<ElRivers>() != null || p.GetComponent<ElBlackFlame>() != null || p.GetComponent<ElBloodflame>() != null);
        }

        internal static bool Blade(Player p)
        {
            return p != null && p.GetComponent<ElBloodflame>() != null;
        }

        internal static void ClearAll()
        {
            // Drops all gauges and cooldowns at once. Without it, stale build-up or cooldowns
            // would carry over to the same player IDs.
            BleedState.Clear();
            IgniteReady.Clear();
        }

        /// <param name="share">Share of the hit the shooter dealt - a particle of a shotgun pellet or a gattling round is smaller than a solid bullet.</param>
        /// <param name="controller">Only the client that owns the shooter runs this, or the owner and the host would both stack it.</param>
        internal static void Apply(Player shooter, Player target, float damage, float share, bool controller)
        {
            // A zero or negative share means no part of the hit counts, so nothing is added.
            if (shooter == null || target == null || target.data == null || target.data.dead || share <= 0f) return;
            // Teammates and self-hits are ignored here, even though the hit patch already checks
            // the team.
            if (shooter == target || shooter.teamID == target.teamID) return;

            bool blade = Blade(shooter);
            if (blade || shooter.GetComponent<ElRivers>() != null)
            {
                // Build-up scales with the hit's damage against a 55 reference, clamped to 0.3 to
                // 2 times. With BloodPerHit at 0.2, a 110 damage round adds 0.2 × 2 = 0.4 and a 10
                // damage round adds 0.2 × 0.3 = 0.06, before share is applied.
                float amount = Mathf.Max(0f, ElConfig.BloodPerHit.Value) * Mathf.Clamp(damage / 55f, 0.3f, 2f) * share;
                // Bloodflame adds to the same gauge as Rivers, but it is scaled by its own
                // multiplier.
                if (blade) amount *= Mathf.Max(0f, ElConfig.BfBleedMult.Value);
                AddBleed(shooter, target, amount, controller, blade);
            }
            // Ignite is gated on controller here, while bleed is not. Bleed still builds on remote
            // clients so their meters move, but only the controller may trigger the hemorrhage.
            if (controller && (blade || shooter.GetComponent<ElBlackFlame>() != null))
                TryIgnite(shooter, target, share, blade, false);
        }

        /// <summary>The build-up drains in real time, so a body that takes no more hits goes back to ground.</summary>
        private static float Current(Bleed b)
        {
            float now = Time.time;
            // Decay counts only from the later of two times: the end of the delay after the last
            // hit, and the last time decay was taken off. This stops the same stretch from being
            // subtracted twice. For example, with a 1s delay and 0.5/s decay, a 0.8 gauge hit at
            // t=10 reads 0.3 at t=12, since decay runs from t=11.
            float from = Mathf.Max(b.LastHit + Mathf.Max(0f, ElConfig.BloodDecayDelay.Value), b.LastUpdate);
            if (now > from)
                b.Value = Mathf.Max(0f, b.Value - Mathf.Max(0f, ElConfig.BloodDecay.Value) * (now - from));
            // LastUpdate is moved forward even during the delay, so the next read starts decay
            // from the later of this moment and the delay's end.
            b.LastUpdate = now;
            return b.Value;
        }

        internal static float Buildup(Player target, out bool blade)
        {
            blade = false;
            float best = 0f;
            if (target == null) return 0f;
            foreach (KeyValuePair<long, Bleed> kv in BleedState)
            {
                // Skips entries whose low 32 bits are not this target, which leaves the gauges
                // this target holds from every dealer.
                if ((int)(kv.Key & 0xFFFFFFFFL) != target.playerID) continue;
                float v = Current(kv.Value);
                // Reports the largest gauge across dealers. Blade follows whichever dealer holds
                // that largest gauge, so the meter colour can change when another dealer
                // overtakes.
                if (v > best) { best = v; blade = Blade(Util.Players.ById((int)(kv.Key >> 32))); }
            }
            // The gauge can go past 1 between hits on clients that do not trigger, so it is
            // clamped for display.
            return Mathf.Clamp01(best);
        }

        private static void AddBleed(Player dealer, Player target, float amount, bool controller, bool blade)
        {
            long key = Key(dealer, target);
            Bleed b;
            if (!BleedState.TryGetValue(key, out b))
                BleedState[key] = b = new Bleed { LastUpdate = Time.time };
            // During the lockout after a burst, hits add nothing and show no meter or sparks.
            if (Time.time < b.LockUntil) return;

            // Decay up to now is applied first so the new amount is added to the current value,
            // not to a stale one.
            Current(b);
            b.Value += amount;
            b.LastHit = Time.time;

            ElBleedMeter.Show(target);
            Vector2 pos = target.transform.position;
            if (BodyVisibility.Visible(target))
                Fx.Sparks(pos, Vector2.up, 160f, 4, 3f, 8f, blade ? ElColors.Amber : ElColors.Blood, 0.3f, 0.1f);

            // Only the controlling client bursts. Elsewhere the gauge may sit at 1 or above until
            // the hemorrhage RPC arrives and zeroes it.
            if (!controller || b.Value < 1f) return;
            b.Value = 0f;
            // A short lock is set here, before the burst runs. OnHemorrhage then replaces
            // LockUntil with the configured BloodLockout.
            b.LockUntil = Time.time + 0.4f;

            Hemorrhage(dealer, target, blade);
        }

        /// <summary>Applies the trigger, and for bloodflame the blast, on the controlling client, then shows the burst on every client.</summary>
        private static void Hemorrhage(Player dealer, Player target, bool blade)
        {
            // Max health is floored at 1, so the percent part stays positive even for a zero or
            // missing max.
            float maxHp = Mathf.Max(1f, target.data.maxHealth);
            // Damage is tuned to the shooter's own round.
            Gun scaleGun = dealer.data != null && dealer.data.weaponHandler != null ? dealer.data.weaponHandler.gun : null;
            // The damage is a percent of the target's max health plus a flat amount scaled to the
            // dealer's gun, all multiplied by the dealer's buffs. For example, with 10% of 100 max
            // health and a flat 20 at scale 1, it comes to 30 before buffs.
            float dmg = (Mathf.Max(0f, ElConfig.BloodPct.Value) * maxHp + Mathf.Max(0f, ElConfig.BloodFlat.Value) * Core.Technique.DamageScale(scaleGun)) * ElBuffs.DamageMult(dealer);
            if (blade) dmg *= Mathf.Max(0f, ElConfig.BfHemoMult.Value);

            Vector2 pos = target.transform.position;
            HealthHandler hh = target.data.healthHandler;
            if (hh != null)
                hh.CallTakeDamage(Vector2.up * dmg, pos, null, dealer, true);

            if (blade)
            {
                float r = Mathf.Max(0.5f, ElConfig.BfBlastRadius.Value);
                foreach (Player other in ElNet.Enemies(dealer))
                {
                    // The radius is compared as a squared distance, so no square root is needed.
                    // Enemies exactly on the edge still count.
                    if (((Vector2)other.transform.position - pos).sqrMagnitude > r * r) continue;
                    // The main target already took full damage, so only the others in range take
                    // half.
                    if (other != target && other.data.healthHandler != null)
                        other.data.healthHandler.CallTakeDamage(Vector2.up * dmg * 0.5f, other.transform.position, null, dealer, true);
                    // Every enemy in range, the main target included, is ignited with force, which
                    // skips the reignite cooldown. A full share is used.
                    TryIgnite(dealer, other, 1f, true, true);
                }
            }

            // The burst runs locally first, which also resets this client's gauge, and is then
            // sent to the other clients. The damage itself is not sent, because OnHemorrhage only
            // plays effects.
            ElRpcHemorrhage(target.playerID, dealer.playerID, dmg, blade);
            if (Util.Players.Networked) NetworkingManager.RPC_Others(typeof(ElOnHit), nameof(ElRpcHemorrhage), target.playerID, dealer.playerID, dmg, blade);
            ElLog.First("hemorrhage", "Hemorrhage triggered for the first time (" + dmg.ToString("0") + " damage" + (blade ? ", bloodflame blast" : "") + ").");
        }

        /// <summary>The effect only. Damage is taken by whoever detected the crimson - this runs remotely too, so it cannot take it.</summary>
        internal static void OnHemorrhage(Player target, Player dealer, float dmg, bool blade)
        {
            if (target == null) return;

            // The burst consumed the gauge - without the reset it sat above the threshold and the very next hit burst again.
            Bleed spent;
            // The gauge is reset on every client that receives the burst, including remote ones
            // that never trigger it themselves.
            if (dealer != null && BleedState.TryGetValue(Key(dealer, target), out spent))
            {
                spent.Value = 0f;
                // This lockout replaces the 0.4s one set in AddBleed, and it is not floored beyond
                // 0.
                spent.LockUntil = Time.time + Mathf.Max(0f, ElConfig.BloodLockout.Value);
            }

            Vector2 pos = target.transform.position;
            Color c = blade ? ElColors.Amber : ElColors.Blood;

            Util.Sfx.Play("el_bleed", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f));
            Fx.Flash(pos, blade ? 4.5f : 3.4f, ElColors.A(c, 0.95f), 0.22f);
            // The bloodflame ring reaches twice the blast radius, with a floor of 1. The plain
            // burst uses a fixed 4.
            Fx.Ring(pos, 0.4f, blade ? Mathf.Max(1f, ElConfig.BfBlastRadius.Value) * 2f : 4f, ElColors.A(ElColors.Blood, 0.8f), 0.35f);
            for (int i = 0; i < 16; i++)
            {
                // Sixteen sparks spaced 22.5° apart make a full 360° circle, each nudged by up to
                // ±0.15 rad.
                float a = i * 22.5f * Mathf.Deg2Rad + UnityEngine.Random.Range(-0.15f, 0.15f);
                Fx.Spark(pos, new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * UnityEngine.Random.Range(8f, 16f), 0.2f, i % 3 == 0 ? ElColors.BloodDark : ElColors.Blood, 0.4f);
            }
            if (blade)
            {
                Fx.Sparks(pos, Vector2.up, 360f, 18, 5f, 13f, ElColors.Amber, 0.45f, 0.16f);
                Util.Sfx.Play("el_blackflame", 0.8f, 0.8f);
            }
            Fx.Shake(Vector2.up * 1.2f);

            // The blessing runs on every client that gets the burst, since it only needs the
            // dealer to carry the Mohg component.
            if (dealer != null && dealer.GetComponent<ElMohg>() != null)
                ElMohgBless(dealer);
        }

        /// <summary>Mohg's blessing: a short damage surge and a heal. The heal is a fraction of max health, so it scales to whatever the player is already carrying.</summary>
        private static void ElMohgBless(Player dealer)
        {
            // The buff is stored under the "mohg" key, so a new blessing overwrites the active one
            // instead of stacking.
            ElBuffs.Set(dealer.playerID, "mohg", ElConfig.MohgSeconds.Value, ElConfig.MohgDamage.Value);
            // For example, a MohgHeal of 0.1 on a player with 200 max health heals 20.
            float heal = Mathf.Max(0f, ElConfig.MohgHeal.Value) * Mathf.Max(1f, dealer.data.maxHealth);
            if (heal > 0f && dealer.data.healthHandler != null && !dealer.data.dead)
                dealer.data.healthHandler.Heal(heal);

            ElAura.Show(dealer, "mohg", ElColors.Blood, ElConfig.MohgSeconds.Value, 2.6f);
            Util.Sfx.Play("el_mohg", 0.75f);
            if (BodyVisibility.Visible(dealer))
                Fx.Ring(dealer.transform.position, 0.5f, 3.5f, ElColors.A(ElColors.Blood, 0.85f), 0.4f);
            ElLog.First("mohg", "Mohg's Great Rune blessed its owner for the first time (heal " + heal.ToString("0") + ").");
        }

        /// <summary>Only on the client that owns the dealer - every hit could otherwise burn the target several times.</summary>
        private static void TryIgnite(Player dealer, Player target, float share, bool blade, bool force)
        {
            if (target == null || target.data == null || target.data.dead) return;
            long key = Key(dealer, target);
            float ready;
            // A forced ignite skips the cooldown check, but it still sets a new cooldown below.
            if (!force && IgniteReady.TryGetValue(key, out ready) && Time.time < ready) return;
            // The cooldown is set before the total is checked, so an ignite that ends up dealing
            // nothing still blocks the next one.
            IgniteReady[key] = Time.time + Mathf.Max(0.1f, ElConfig.FlameReignite.Value);

            float secs = Mathf.Max(0.25f, ElConfig.FlameSeconds.Value);
            // Scaled to the shooter's own round.
            Gun scaleGun = dealer.data != null && dealer.data.weaponHandler != null ? dealer.data.weaponHandler.gun : null;
            // The total burn is a per-second percent of max health plus a flat part scaled to the
            // gun, multiplied by the duration, the share and the buffs. For example, 2%/s of 100
            // plus 5/s flat at scale 1 over 3s comes to 21.
            float total = (Mathf.Max(0f, ElConfig.FlamePctPerSec.Value) * Mathf.Max(1f, target.data.maxHealth)
                + Mathf.Max(0f, ElConfig.FlameFlatPerSec.Value) * Core.Technique.DamageScale(scaleGun)) * secs * share * ElBuffs.DamageMult(dealer);
            if (blade) total *= Mathf.Max(0f, ElConfig.BfBurnMult.Value);
            // A zero total sends nothing and plays no effect.
            if (total <= 0f) return;

            // The burn is applied locally and then on the other clients. Each of them runs
            // TakeDamageOverTime, as the summary says.
            ElRpcBlackFlame(target.playerID, dealer.playerID, total, secs, blade);
            if (Util.Players.Networked) NetworkingManager.RPC_Others(typeof(ElOnHit), nameof(ElRpcBlackFlame), target.playerID, dealer.playerID, total, secs, blade);
            ElLog.First("ignite", (blade ? "Bloodflame" : "Black Flame") + " ignited an enemy for the first time (" + total.ToString("0") + " over " + secs.ToString("0.0") + "s).");
        }

        /// <summary>The burn rides the game's own damage-over-time, so it stops on death and is taken by whoever runs this.</summary>
        [UnboundRPC] public static void ElRpcBlackFlame(int targetID, int dealerID, float total, float seconds, bool blade)
        {
            Player target = Util.Players.ById(targetID);
            // If the target has already died by the time the RPC arrives, it is dropped without
            // any effect.
            if (target == null || target.data == null || target.data.dead) return;
            Player dealer = Util.Players.ById(dealerID);
            try
            {
                HealthHandler hh = target.data.healthHandler;
                Vector2 pos = target.transform.position;
                // Origin behind the target so the burn does not kick it toward the shooter.
                Vector2 away = dealer != null ? (pos - (Vector2)dealer.transform.position) : Vector2.down;
                // When the two positions almost match, the direction would normalise to nothing,
                // so down is used instead.
                if (away.sqrMagnitude < 0.0001f) away = Vector2.down;
                if (hh != null)
                    hh.TakeDamageOverTime(away.normalized * total, pos, seconds, 0.25f,
                        blade ? new Color(0.9f, 0.15f, 0.1f, 1f) : new Color(0.25f, 0.15f, 0.3f, 1f), null, dealer, true);
            }
            catch (Exception ex) { ElLog.Warn("blackflame", "Black Flame burn failed: " + ex.Message); }

            ElBurnFx.Refresh(target, seconds, blade);
            Util.Sfx.Play("el_blackflame", 0.55f, UnityEngine.Random.Range(0.95f, 1.1f));
        }

        /// <summary>Runs on every client. A failure here only loses the burst effect.</summary>
        [UnboundRPC] public static void ElRpcHemorrhage(int targetID, int dealerID, float damage, bool blade)
        {
            try { OnHemorrhage(Util.Players.ById(targetID), Util.Players.ById(dealerID), damage, blade); }
            catch (Exception ex) { ElLog.Warn("hemorrhagerpc", "Hemorrhage fx failed: " + ex.Message); }
        }
    }

    /// <summary>Fire over an enemy for as long as their black flame burns.</summary>
    public class ElBurnFx : MonoBehaviour
    {
        private Player player;
        private float until, next;
        private bool blade;

        internal static void Refresh(Player p, float seconds, bool blade)
        {
            if (p == null) return;
            // Each player keeps one component, which is reused on later ignites.
            ElBurnFx b = p.GetComponent<ElBurnFx>() ?? p.gameObject.AddComponent<ElBurnFx>();
            b.player = p;
            // A new burn can lengthen the remaining time but never shorten it. The colour follows
            // the latest burn.
            b.until = Mathf.Max(b.until, Time.time + Mathf.Max(0.2f, seconds));
            b.blade = blade;
            if (BodyVisibility.Visible(p))
            {
                Vector2 pos = p.transform.position;
                Fx.Flash(pos, 2.6f, blade ? ElColors.A(ElColors.Blood, 0.8f) : ElColors.A(ElColors.Black, 0.85f), 0.2f);
                Fx.Sparks(pos, Vector2.up, 120f, 10, 4f, 9f, ElColors.Amber, 0.35f, 0.1f);
            }
        }

        private void Update()
        {
            // The component removes itself when the burn ends or the player dies or goes away, so
            // no cleanup call is needed.
            if (player == null || Time.time >= until || player.data == null || player.data.dead)
            {
                UnityEngine.Object.Destroy(this);
                return;
            }
            if (Time.time < next || !BodyVisibility.Visible(player)) return;
            // Limits the flames to one spawn every 0.05s, about 20 per second, no matter the frame
            // rate.
            next = Time.time + 0.05f;

            float r = Util.Players.Radius(player);
            // Flames start below the centre, spread across the body's width, and drift up.
            Vector2 pos = (Vector2)player.transform.position + new Vector2(UnityEngine.Random.Range(-r, r), -r * 0.6f);
            Sprite sp = ElFx.Sprite("el_blackflame", Util.Visuals.GlowSprite, 0.5f, 0.1f);
            Color c = blade ? new Color(1f, 0.4f, 0.4f, 0.95f) : new Color(1f, 1f, 1f, 0.95f);
            Fx.Drift(sp, pos, new Vector2(UnityEngine.Random.Range(-0.5f, 0.5f), UnityEngine.Random.Range(3f, 5f)), UnityEngine.Random.Range(0.55f, 0.9f), c, 0.45f, UnityEngine.Random.Range(-40f, 40f));
            if (UnityEngine.Random.value < 0.5f)
                Fx.Spark(pos, new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(3f, 6f)), 0.08f, ElColors.Amber, 0.4f);
        }
    }

    /// <summary>Meter over the head of a target - the bar the dealer watches to see a hemorrhage coming.</summary>
    public class ElBleedMeter : MonoBehaviour
    {
        private Player player;
        private SpriteRenderer back, fill;

        internal static void Show(Player p)
        {
            if (p == null) return;
            // Calling this again only reattaches the player. The gauge itself lives in ElOnHit.
            ElBleedMeter m = p.GetComponent<ElBleedMeter>() ?? p.gameObject.AddComponent<ElBleedMeter>();
            m.player = p;
        }

        private void LateUpdate()
        {
            if (player == null) return;
            bool blade;
            float v = ElOnHit.Buildup(player, out blade);
            // Below 0.01 the bar is hidden. Below 0.001 the component is destroyed as well. The
            // gap keeps it alive while a gauge decays through the last traces.
            if (v <= 0.01f || !BodyVisibility.Visible(player))
            {
                SetVisible(false);
                if (v <= 0.001f) UnityEngine.Object.Destroy(this);
                return;
            }
            if (back == null)
            {
                // The sprites are created on first visible use, so a meter that is shown and then
                // drained never creates them. Sort orders 20 and 21 draw the fill over the back.
                back = Fx.MakeSprite("GV_ElBleedBack", Fx.BeamSprite, new Color(0.1f, 0.02f, 0.03f, 0.75f), 20, null);
                fill = Fx.MakeSprite("GV_ElBleedFill", Fx.BeamSprite, ElColors.Blood, 21, null);
            }
            SetVisible(true);

            float r = Util.Players.Radius(player);
            Vector2 a = (Vector2)player.transform.position + new Vector2(-0.9f, r + 0.75f);
            Fx.Stretch(back, a, a + Vector2.right * 1.8f, 0.26f);
            // The fill spans 1.8 × v of the 1.8-unit back, with a floor of 0.02. For example, v =
            // 0.5 fills 0.9 units.
            Fx.Stretch(fill, a, a + Vector2.right * Mathf.Max(0.02f, 1.8f * v), 0.2f);
            // Above 0.75 the fill throbs between 50% and 100% brightness, to warn that a burst is
            // near.
            float pulse = v > 0.75f ? 0.75f + 0.25f * Mathf.Sin(Time.time * 25f) : 1f;
            Color c = blade ? ElColors.Amber : ElColors.Blood;
            fill.color = new Color(c.r * pulse, c.g * pulse, c.b * pulse, 1f);
        }

        private void SetVisible(bool on)
        {
            if (back != null) back.enabled = on;
            if (fill != null) fill.enabled = on;
        }

        private void OnDisable()
        {
            // Hides the sprites when the component is disabled, since they are separate objects
            // that would otherwise stay on screen.
            SetVisible(false);
        }

        private void OnDestroy()
        {
            // The sprites live on their own objects, so they are destroyed with the meter.
            if (back != null) UnityEngine.Object.Destroy(back.gameObject);
            if (fill != null) UnityEngine.Object.Destroy(fill.gameObject);
        }
    }

    /// <summary>A ring of light that follows a player around for as long as a blessing lasts.</summary>
    public class ElAura : MonoBehaviour
    {
        private Player player;
        private string auraTag;
        private Color color;
        private float until;
        private float size;
        private float nextMote;
        private SpriteRenderer glow, halo;

        internal static void Show(Player p, string tag, Color c, float seconds, float size)
        {
            if (p == null) return;
            ElAura found = null;
            // Each tag keeps one aura, and a matching aura is refreshed. If several share a tag,
            // the last one found is used.
            foreach (ElAura a in p.GetComponents<ElAura>())
                if (a.auraTag == tag) found = a;
            if (found == null) found = p.gameObject.AddComponent<ElAura>();
            found.player = p;
            found.auraTag = tag;
            found.color = c;
            found.size = size;
            // The duration is reset outright, unlike the burn, so a shorter call shortens it. It
            // is floored at 0.1s.
            found.until = Time.time + Mathf.Max(0.1f, seconds);
        }

        private void LateUpdate()
        {
            // The aura is destroyed when it runs out or the player dies, and OnDestroy removes the
            // sprites.
            if (player == null || Time.time >= until || player.data == null || player.data.dead)
            {
                UnityEngine.Object.Destroy(this);
                return;
            }
            if (glow == null)
            {
                glow = Fx.MakeSprite("GV_ElAuraGlow", Util.Visuals.GlowSprite, ElColors.A(color, 0.4f), 11, null);
                halo = Fx.MakeSprite("GV_ElAuraHalo", Fx.RingSprite, ElColors.A(color, 0.6f), 12, null);
            }
            bool visible = BodyVisibility.Visible(player);
            glow.enabled = halo.enabled = visible;
            if (!visible) return;

            // Fades over the last 0.4s. For example, with 0.2s left both sprites are at half their
            // alpha.
            float left = Mathf.Clamp01((until - Time.time) / 0.4f);
            Vector3 pos = player.transform.position;
            // The size swells by ±8% at 9 rad/s. The glow is drawn 1.3 times the size of the halo.
            float pulse = size * (1f + 0.08f * Mathf.Sin(Time.time * 9f));
            glow.transform.position = halo.transform.position = pos;
            glow.transform.localScale = new Vector3(pulse * 1.3f, pulse * 1.3f, 1f);
            halo.transform.localScale = new Vector3(pulse, pulse, 1f);
            halo.transform.rotation = Quaternion.Euler(0f, 0f, Time.time * 60f);
            glow.color = ElColors.A(color, 0.35f * left);
            halo.color = ElColors.A(color, 0.6f * left);
            if (Time.time >= nextMote)
            {
                // Emits one mote every 0.08s while the aura is visible.
                nextMote = Time.time + 0.08f;
                ElFx.Motes(pos, size * 0.4f, 1, ElColors.A(color, 0.9f), 0.6f, 2.5f, 0.12f);
            }
        }

        private void OnDisable()
        {
            if (glow != null) glow.enabled = false;
            if (halo != null) halo.enabled = false;
        }

        private void OnDestroy()
        {
            if (glow != null) UnityEngine.Object.Destroy(glow.gameObject);
            if (halo != null) UnityEngine.Object.Destroy(halo.gameObject);
        }
    }

    /// <summary>Runs the on-hit mechanics when a bullet hits a player of another team.</summary>
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class ElBulletHitPatch
    {
        private static void Postfix(ProjectileHit __instance, bool ___hasControl, int viewID, bool wasBlocked)
        {
            // A viewID of -1 or a blocked hit is skipped.
            if (__instance == null || viewID == -1 || wasBlocked) return;
            try
            {
                Player owner = __instance.ownPlayer;
                // Shooters without the on-hit components stop here, before the view lookup.
                if (!ElOnHit.Interested(owner)) return;
                PhotonView view = PhotonView.Find(viewID);
                Player target = view != null ? view.GetComponent<Player>() : null;
                if (target == null || target == owner || target.teamID == owner.teamID) return;
                // A solid bullet counts as a full share. The client's control of the bullet
                // decides which client bursts and ignites.
                ElOnHit.Apply(owner, target, __instance.damage, 1f, ___hasControl);
            }
            catch (Exception ex) { ElLog.Warn("bullethit", "Bullet hit: " + ex.Message); }
        }
    }

    /// <summary>Scales a bullet's damage by its owner's buffs and marks the bullets of a Night's Cavalry owner.</summary>
    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class ElBulletSetupPatch
    {
        private static void Postfix(Gun __instance, GameObject obj)
        {
            if (obj == null || __instance == null) return;
            Player owner = __instance.player;
            if (owner == null) return;
            try
            {
                // The buff multiplier is applied to each projectile's damage once, as it is set
                // up.
                float mult = ElBuffs.DamageMult(owner);
                if (mult != 1f)
                {
                    ProjectileHit h = obj.GetComponent<ProjectileHit>();
                    if (h != null) h.damage *= mult;
                }

                // The component check stops the Night marker from being added twice to the same
                // object.
                if (owner.GetComponent<ElNightComet>() != null && obj.GetComponent<ElNightBullet>() == null)
                    obj.AddComponent<ElNightBullet>().Init(owner);
            }
            catch (Exception ex) { ElLog.Warn("bulletsetup", "Bullet setup: " + ex.Message); }
        }
    }
}
