/*
 * Drives dashes and archwing flight by overwriting PlayerVelocity's velocity in a Harmony prefix
 * on its FixedUpdate, while a Gravity prefix skips gravity for any body in either state. Begin
 * registers a dash run keyed by the body's PlayerVelocity, the move patch ticks it each fixed step
 * until distance, time or health runs out, and Finish trims the exit speed. Watchdog and ClearAll
 * end leftover runs. Bullet patches mark pending void rounds at setup and apply void or overload
 * effects on hits the local side controls. Spirit form stores per-player expiry times that a
 * ProjectileHit.Hit prefix checks to let enemy bullets pass, and Transference triggers it locally
 * below a health threshold and replicates it by RPC.
 */
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace ElnoTix.Sections.Tenno
{
    /// <summary>
    /// The movement and survival layer: a dash that glides instead of stopping, archwing flight,
    /// and a spirit form that enemy bullets pass through.
    /// </summary>
    internal static class TnDash
    {
        /// <summary>
        /// Smooth dashes, one per body. Each run drives PlayerVelocity itself on every fixed tick
        /// (TnMovePatch) until its distance or time is used up. The end carries part of the momentum out,
        /// so the body keeps flying instead of stopping dead the moment it lets go.
        /// </summary>
        internal static readonly System.Collections.Generic.Dictionary<PlayerVelocity, TnDashRun> Runs =
            new System.Collections.Generic.Dictionary<PlayerVelocity, TnDashRun>();

        /// <summary>
        /// Starts a dash on p's body and replaces any run already there. Returns false without
        /// touching anything if the body, its velocity or the reflected velocity field is missing.
        /// onStep receives each tick's start point and predicted end point, and onEnd runs only on
        /// a glide finish.
        /// </summary>
        internal static bool Begin(Player p, Vector2 dir, float distance, float speed, float exitKeep, string tag,
            System.Action<Vector2, Vector2> onStep = null, System.Action onEnd = null)
        {
            if (p == null || p.data == null || p.data.playerVel == null || TnNet.VelocityField == null) return false;
            // Distances up to 0.05, speeds up to 0.5 and near-zero directions are rejected, so a
            // run always has something to cover.
            if (distance <= 0.05f || speed <= 0.5f || dir.sqrMagnitude < 0.0001f) return false;
            var pv = p.data.playerVel;
            // The old run ends without glide, so its exit speed is not capped and its end callback
            // does not run.
            if (Runs.TryGetValue(pv, out var old)) Finish(old, false);
            // TimeLeft allows 1.6 times the nominal travel time plus 0.05 s. For example, 6 units
            // at 30 u/s is 0.2 s nominal, so the run is cut off after 0.37 s even if something
            // slowed it. ExitKeep is clamped to 0..1.
            var run = new TnDashRun
            {
                Owner = p,
                Data = p.data,
                Pv = pv,
                Dir = dir.normalized,
                Speed = speed,
                Left = distance,
                TimeLeft = distance / speed * 1.6f + 0.05f,
                ExitKeep = Mathf.Clamp01(exitKeep),
                StartedAt = Time.time,
                StartPos = p.transform.position,
                Tag = tag,
                OnStep = onStep,
                OnEnd = onEnd,
            };
            Runs[pv] = run;
            // The velocity is set at once as well as on every tick.
            TnNet.VelocityField.SetValue(pv, run.Dir * speed);
            TnRunner.Ensure();
            return true;
        }

        /// <summary>
        /// The Count check is a cheap early out before the lookup, since this runs for every body.
        /// </summary>
        internal static bool IsDashing(CharacterData d) =>
            d != null && d.playerVel != null && Runs.Count > 0 && Runs.ContainsKey(d.playerVel);

        /// <summary>One fixed tick of a run (TnMovePatch). False = nothing is running on this body.</summary>
        internal static bool Tick(PlayerVelocity pv)
        {
            // A false result lets the move patch fall through to flight for this body.
            if (!Runs.TryGetValue(pv, out var run)) return false;
            // Seen marks the run as ticked, so Watchdog will not treat it as stalled.
            run.Seen = true;
            var data = run.Data;
            // The run ends as soon as the body is dead, not playing, stunned, not simulated on
            // this side, or inactive.
            var healthy = data != null && !data.dead && data.isPlaying && !data.isStunned && TnNet.Simulated(data)
                          && run.Owner != null && run.Owner.gameObject.activeInHierarchy;
            // Fixed time is scaled by the game's time scale, and a negative scale is treated as 0.
            float dt = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
            // Returning true after finishing stops the move patch from also ticking flight on this
            // step.
            if (run.Left <= 0.001f || run.TimeLeft <= 0f || !healthy) { Finish(run, true); return true; }
            // While time is paused the run is kept but not advanced.
            if (dt <= 0f) return true;
            // The last tick slows down so the dash does not overshoot. With speed 30 and dt 0.02 a
            // tick covers 0.6, but with 0.4 left the step becomes 0.4 / 0.02 = 20, which covers
            // exactly 0.4.
            float step = run.Speed * dt > run.Left ? run.Left / dt : run.Speed;
            TnNet.VelocityField.SetValue(pv, run.Dir * step);
            var from = (Vector2)run.Owner.transform.position;
            // A throwing callback is logged and swallowed here, so it does not reach the move
            // patch's catch, which would drop the dash and flight.
            try { run.OnStep?.Invoke(from, from + run.Dir * step * dt); }
            catch (System.Exception e) { TnLog.Warn("dashstep", "Dash step failed: " + e); }
            // Left shrinks by the planned distance, not the distance actually moved, so a blocked
            // dash still ends by distance or by TimeLeft.
            run.Left -= step * dt;
            run.TimeLeft -= dt;
            run.Ticks++;
            return true;
        }

        /// <summary>Ends a run. A glide end caps the exit speed along the dash and runs the end callback.</summary>
        internal static void Finish(TnDashRun run, bool glide)
        {
            if (run == null) return;
            // The entry is removed only if it still holds this run, so finishing a stale run never
            // removes a newer one.
            if (Runs.TryGetValue(run.Pv, out var cur) && cur == run) Runs.Remove(run.Pv);
            try
            {
                // Only the velocity component along the dash is capped, at Speed times ExitKeep,
                // and sideways motion is kept. With speed 30 and exitKeep 0.4 the cap is 12, so an
                // along-speed of 30 loses 18 along Dir.
                if (glide && run.Pv != null && TnNet.VelocityField != null)
                {
                    var v = (Vector2)TnNet.VelocityField.GetValue(run.Pv);
                    float along = Vector2.Dot(v, run.Dir);
                    float keep = run.Speed * run.ExitKeep;
                    if (along > keep) TnNet.VelocityField.SetValue(run.Pv, v - run.Dir * (along - keep));
                }
                // Only runs ticked at least once report the distance actually covered from the
                // start position.
                if (run.Ticks > 0 && run.Owner != null)
                {
                    float moved = ((Vector2)run.Owner.transform.position - run.StartPos).magnitude;
                    TnLog.First("dash:" + run.Tag,
                        $"{run.Tag} dash OK (TnMovePatch on PlayerVelocity.FixedUpdate is running): moved {moved:0.0} units in {run.Ticks} ticks.");
                }
                // Runs ended by replacement, Watchdog or ClearAll skip the end callback.
                if (glide) run.OnEnd?.Invoke();
            }
            catch (System.Exception e) { TnLog.Warn("dashend", "Dash end failed: " + e.Message); }
        }

        /// <summary>
        /// Safety net: a run whose body is gone, that nothing ticks for a moment (TnMovePatch not running),
        /// or that outlives any dash, is ended here.
        /// </summary>
        internal static void Watchdog()
        {
            // Finished runs are collected first, because Finish removes entries from Runs and the
            // dictionary cannot change during the foreach.
            if (Runs.Count == 0) return;
            System.Collections.Generic.List<TnDashRun> done = null;
            foreach (var r in Runs.Values)
            {
                bool gone = r.Owner == null || r.Pv == null || !r.Owner.gameObject.activeInHierarchy;
                // A run that is not ticked within 0.5 s of starting counts as stalled.
                bool stalled = !r.Seen && Time.time - r.StartedAt > 0.5f;
                if (stalled) TnLog.Warn("dashstall", "A dash started but PlayerVelocity.FixedUpdate never ticked it: TnMovePatch is not running.");
                // Any run older than 3 s is ended, whatever its state.
                if (gone || stalled || Time.time - r.StartedAt > 3f) (done ??= new System.Collections.Generic.List<TnDashRun>()).Add(r);
            }
            if (done != null) foreach (var r in done) Finish(r, false);
        }

        internal static void ClearAll()
        {
            // Iterates over a copy because Finish removes entries. The Clear afterwards empties
            // anything left.
            foreach (var r in new System.Collections.Generic.List<TnDashRun>(Runs.Values)) Finish(r, false);
            Runs.Clear();
        }
    }

    internal static class TnFlight
    {
        /// <summary>Every body currently in archwing, keyed by its movement - what TnMovePatch drives.</summary>
        internal static readonly System.Collections.Generic.Dictionary<PlayerVelocity, TnArchwing> Flying =
            new System.Collections.Generic.Dictionary<PlayerVelocity, TnArchwing>();

        internal static bool IsFlying(CharacterData d) =>
            d != null && d.playerVel != null && Flying.Count > 0 && Flying.ContainsKey(d.playerVel);

        internal static void ClearAll()
        {
            // Iterates over a copy so the dictionary may change during StopFlying. The Clear
            // afterwards empties it regardless.
            foreach (var a in new System.Collections.Generic.List<TnArchwing>(Flying.Values))
                if (a != null) a.StopFlying(false);
            Flying.Clear();
        }
    }

    /// <summary>
    /// Dashes and archwing flight are driven from PlayerVelocity.FixedUpdate, right before the game's own
    /// physics step, so the velocity they set is the one that moves the body. A failing tick drops the
    /// body's dash and flight.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class TnMovePatch
    {
        /// <summary>
        /// A dash takes priority: if a run exists for this body, flight is not ticked on that step.
        /// On an exception both entries are removed directly, with no glide cap or end callback.
        /// </summary>
        private static void Prefix(PlayerVelocity __instance)
        {
            if (__instance == null || (TnDash.Runs.Count == 0 && TnFlight.Flying.Count == 0)) return;
            try
            {
                if (TnDash.Runs.Count > 0 && TnDash.Tick(__instance)) return;
                if (TnFlight.Flying.TryGetValue(__instance, out var a) && a != null) a.TickPhysics(__instance);
            }
            catch (System.Exception e)
            {
                TnDash.Runs.Remove(__instance);
                TnFlight.Flying.Remove(__instance);
                TnLog.Warn("movetick", "Dash/flight tick failed (further errors hidden): " + e);
            }
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    internal static class TnGravityPatch
    {
        /// <summary>
        /// Returning false skips the game's gravity step for a body that is dashing or flying.
        /// Every other body runs it as usual.
        /// </summary>
        private static bool Prefix(Gravity __instance)
        {
            if ((TnDash.Runs.Count == 0 && TnFlight.Flying.Count == 0) || __instance == null) return true;
            var d = __instance.GetComponent<CharacterData>();
            return !TnDash.IsDashing(d) && !TnFlight.IsFlying(d);
        }
    }

    /// <summary>
    /// Catches the bullet the instant it is made, when its view id is known and nothing has hit anything.
    /// ApplyProjectileStats is the last step of a gun setting a bullet up, so this is where a pending void
    /// round is given its marker.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class TnBulletSetupPatch
    {
        /// <summary>
        /// Pending maps a bullet view ID to an expiry time. The entry is consumed by the first
        /// bullet with that ID even if it has expired, and a bullet is never given a second
        /// TnVoidRound.
        /// </summary>
        private static void Postfix(Gun __instance, GameObject obj)
        {
            if (obj == null || __instance == null || __instance.player == null) return;
            try
            {
                if (TnVoidBlast.Pending.Count > 0)
                {
                    var hit = obj.GetComponent<ProjectileHit>();
                    // A bullet without a ProjectileHit or view gets -1 and is never matched.
                    int vid = hit != null && hit.view != null ? hit.view.ViewID : -1;
                    if (vid >= 0 && TnVoidBlast.Pending.TryGetValue(vid, out float until))
                    {
                        TnVoidBlast.Pending.Remove(vid);
                        if (Time.time < until && obj.GetComponent<TnVoidRound>() == null) obj.AddComponent<TnVoidRound>().Init();
                    }
                }
            }
            catch (System.Exception e) { TnLog.Warn("bulletsetup", "Bullet setup: " + e.Message); }
        }
    }

    /// <summary>The blast happens on impact, on the side that controls the bullet.</summary>
    [HarmonyLib.HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class TnBulletHitPatch
    {
        /// <summary>
        /// ___hasControl is the private field Harmony injects, so effects apply only on the side
        /// that controls the bullet. A viewID of -1 means the hit has no view to resolve as a
        /// player.
        /// </summary>
        private static void Postfix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint, Vector2 vel, int viewID, bool wasBlocked)
        {
            if (__instance == null || viewID == -1 || !___hasControl) return;
            try
            {
                Player owner = __instance.ownPlayer;
                if (owner == null) return;
                var voidRound = __instance.GetComponent<TnVoidRound>();
                bool overload = owner.GetComponent<TnOverload>() != null;
                if (voidRound == null && !overload) return;
                var pv = Photon.Pun.PhotonView.Find(viewID);
                var target = pv != null ? pv.GetComponent<Player>() : null;
                // Self-hits, teammates and targets without data are ignored.
                if (target == null || target == owner || target.teamID == owner.teamID || target.data == null) return;
                Vector2 outward = vel.sqrMagnitude > 0.01f ? vel.normalized : Vector2.right;
                // Blocked hits, dead targets and targets currently blocking trigger neither
                // effect.
                if (wasBlocked || target.data.dead || TnNet.Blocking(target)) return;
                if (overload) TnOverload.OnHit(owner, target, __instance, hitPoint, outward);
                // Spent keeps a void round from blasting more than once, even if RPCA_DoHit runs
                // again for it.
                if (voidRound != null && !voidRound.Spent) { voidRound.Spent = true; TnVoidBlast.OnHit(owner, target, hitPoint, outward); }
            }
            catch (System.Exception e) { TnLog.Warn("bullethit", "Bullet hit: " + e.Message); }
        }
    }

    /// <summary>
    /// Spirit form: enemy bullets pass straight through and cannot damage the body. While the body
    /// is blocking, hits are handled as usual.
    /// </summary>
    internal static class TnSpirit
    {
        /// <summary>
        /// Maps playerID to the Time.time when spirit form ends.
        /// </summary>
        internal static readonly System.Collections.Generic.Dictionary<int, float> Until =
            new System.Collections.Generic.Dictionary<int, float>();
        /// <summary>
        /// Instance IDs of bullets already passed through, so repeated Hit calls for one bullet
        /// make one effect. The set is emptied past 512 entries to bound its size.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<int> Passed =
            new System.Collections.Generic.HashSet<int>();
        /// <summary>
        /// Shared across all players, so the pass sound plays at most once every 0.12 s overall.
        /// </summary>
        private static float lastPassSound;

        internal static bool Active(Player p) => p != null && Until.Count > 0
            && Until.TryGetValue(p.playerID, out float u) && Time.time < u;

        internal static void Set(Player p, float seconds)
        {
            if (p == null) return;
            float until = Time.time + Mathf.Max(0.05f, seconds);
            // Set only extends, never shortens. With 2 s left, Set(p, 1) keeps the 2 s, and the
            // minimum duration is 0.05 s.
            if (!Until.TryGetValue(p.playerID, out float cur) || cur < until) Until[p.playerID] = until;
            (p.GetComponent<TnSpiritFx>() ?? p.gameObject.AddComponent<TnSpiritFx>()).Show();
        }

        internal static void End(Player p) { if (p != null) Until.Remove(p.playerID); }
        internal static void ClearAll() { Until.Clear(); Passed.Clear(); }

        internal static void OnPass(Player target, ProjectileHit bullet)
        {
            // A bullet already handled returns here before any effect.
            if (!Passed.Add(bullet.GetInstanceID())) return;
            if (Passed.Count > 512) Passed.Clear();
            TnLog.First("pass", "Spirit form let an enemy bullet pass through for the first time.");
            // Visuals and sound are skipped for a body that is not visible, but the bullet is
            // still recorded.
            if (!ElnoTix.Core.BodyVisibility.Visible(target)) return;
            Vector2 at = bullet.transform.position;
            ElnoTix.Core.Fx.Ring(at, 0.3f, 2.2f, TnColors.A(TnColors.White, 0.7f), 0.35f);
            TnFx.Wisps(at, 3, 4f, TnColors.A(TnColors.Void, 0.7f), 0.35f, 0.14f);
            if (Time.time - lastPassSound > 0.12f)
            {
                lastPassSound = Time.time;
                ElnoTix.Util.Sfx.Play("tn_pass", 0.55f, Random.Range(0.9f, 1.15f));
            }
        }
    }

    /// <summary>The spirit aura shown around a body while its spirit form lasts.</summary>
    public class TnSpiritFx : MonoBehaviour
    {
        private Player player;
        private SpriteRenderer aura, ring;
        private float nextGhost;

        /// <summary>
        /// The sprites are created on the first Show and reused later. Setting enabled restarts
        /// Update after the component has switched itself off.
        /// </summary>
        internal void Show()
        {
            player = GetComponent<Player>();
            if (aura == null) aura = ElnoTix.Core.Fx.MakeSprite("GV_TnSpiritAura",
                ElnoTix.Util.Visuals.GlowSprite, Color.clear, 11);
            if (ring == null) ring = ElnoTix.Core.Fx.MakeSprite("GV_TnSpiritRing",
                ElnoTix.Core.Fx.RingSprite, Color.clear, 12);
            if (player != null)
            {
                ElnoTix.Core.BodyVisibility.SortWithBody(player, aura, true);
                if (ElnoTix.Core.BodyVisibility.Visible(player)) TnFx.VoidPop(player.transform.position, 2f);
            }
            enabled = true;
        }

        private void Update()
        {
            // on requires spirit form active and the body alive, and vis also requires the body to
            // be visible.
            bool on = player != null && TnSpirit.Active(player) && !player.data.dead;
            bool vis = on && ElnoTix.Core.BodyVisibility.Visible(player);
            if (aura != null) aura.enabled = vis;
            if (ring != null) ring.enabled = vis;
            // When the form is over, an expired entry is removed and the component disables
            // itself. OnDisable then ends the form as well.
            if (!on)
            {
                if (player != null && TnSpirit.Until.TryGetValue(player.playerID, out float u) && Time.time >= u) TnSpirit.End(player);
                enabled = false;
                return;
            }
            if (!vis) return;
            float rad = ElnoTix.Util.Players.Radius(player);
            var pos = (Vector2)player.transform.position;
            // The fade covers the last 0.3 s. With 0.15 s left, left is 0.5 and the aura alpha is
            // 0.25.
            float left = Mathf.Clamp01((TnSpirit.Until[player.playerID] - Time.time) / 0.3f);
            // The pulse is ±8%. The aura grows with it while the ring divides by it, so the two
            // breathe in opposite directions.
            float pulse = 1f + 0.08f * Mathf.Sin(Time.time * 16f);
            aura.transform.position = pos;
            aura.transform.localScale = new Vector3(rad * 5f * pulse, rad * 5f * pulse, 1f);
            aura.color = TnColors.A(TnColors.Void, 0.5f * left);
            ring.transform.position = pos;
            float rs = (rad * 3.4f) / pulse;
            ring.transform.localScale = new Vector3(rs, rs, 1f);
            ring.transform.rotation = Quaternion.Euler(0f, 0f, Time.time * 140f);
            ring.color = TnColors.A(TnColors.White, 0.7f * left);
            // Every 0.06 s this leaves a ghost and a spark at 1.6 radii on an angle that turns
            // with time, moving tangentially at 4 u/s.
            if (Time.time >= nextGhost)
            {
                nextGhost = Time.time + 0.06f;
                TnFx.Ghost(player, TnColors.Void, 0.35f, 0.3f);
                float ang = Time.time * 7f;
                ElnoTix.Core.Fx.Spark(pos + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * rad * 1.6f,
                    new Vector2(-Mathf.Sin(ang), Mathf.Cos(ang)) * 4f, 0.12f, TnColors.White, 0.3f, 18);
            }
        }

        private void OnDisable()
        {
            if (aura != null) aura.enabled = false;
            if (ring != null) ring.enabled = false;
            // Disabling the component, including on object deactivation, ends spirit form for this
            // player.
            if (player != null) TnSpirit.End(player);
        }

        private void OnDestroy()
        {
            // The aura and ring are destroyed explicitly together with the component.
            if (aura != null) Destroy(aura.gameObject);
            if (ring != null) Destroy(ring.gameObject);
        }
    }

    /// <summary>
    /// While spirit form is up, enemy bullets that are about to strike its body do nothing.
    /// Checked in a high-priority prefix on ProjectileHit.Hit, so this works no matter which
    /// card put the form up.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(ProjectileHit), nameof(ProjectileHit.Hit),
        new System.Type[] { typeof(HitInfo), typeof(bool) })]
    internal static class TnSpiritHitPatch
    {
        // High priority puts this ahead of normal-priority prefixes. If __runOriginal is already
        // false, an earlier prefix has skipped the original and this one stays out. Unstoppable
        // bullets always hit.
        [HarmonyLib.HarmonyPriority(HarmonyLib.Priority.High)]
        private static bool Prefix(ProjectileHit __instance, HitInfo hit, bool __runOriginal)
        {
            if (Core.Unstoppable.Is(__instance)) return true;
            if (TnSpirit.Until.Count == 0 || !__runOriginal || __instance == null || hit == null
                || hit.transform == null) return true;
            try
            {
                var target = hit.transform.GetComponentInParent<Player>();
                // Blocking bodies take hits as usual, as do bodies without active spirit form.
                if (target == null || !TnSpirit.Active(target) || TnNet.Blocking(target)) return true;
                var shooter = __instance.ownPlayer;
                if (shooter != null)
                    if (shooter == target || shooter.teamID == target.teamID) return true;
                TnSpirit.OnPass(target, __instance);
                // Returning false skips ProjectileHit.Hit entirely, so the bullet does no damage.
                return false;
            }
            catch (System.Exception e) { TnLog.Warn("spirithit", "Spirit form hit check failed: " + e.Message); }
            // On an error the hit goes through as usual.
            return true;
        }
    }

    /// <summary>
    /// Transference: when the bearer's health drops below the threshold they swap into spirit form for
    /// a few seconds and are healed. Limited uses, refreshed each round.
    /// </summary>
    public class TnTransference : Core.Technique
    {
        /// <summary>
        /// epoch records the round the charges belong to. armed is the re-arm latch, so one dip
        /// below the threshold fires at most once.
        /// </summary>
        private int epoch = -1;
        private int charges;
        private bool armed = true;

        /// <summary>
        /// The copy count is capped by the config value, with a cap of at least 1.
        /// </summary>
        internal static int ChargesFor(Player p) =>
            Cards.Copies.Capped<TnTransference>(p, Mathf.Max(1, TnConfig.TrMaxCopies.Value));

        private void Update()
        {
            // One transference per player: ChargesFor already counts every copy.
            if (!IsLocal || !Alive || GetComponent<TnTransference>() != this) return;
            // Charges refill and the latch re-arms whenever TnRound.Epoch changes.
            if (epoch != TnRound.Epoch) { epoch = TnRound.Epoch; charges = ChargesFor(player); armed = true; }
            // Bearers of Void Sling never trigger transference.
            if (Core.CardGate.Has(player, "Void Sling")) return;
            float frac = TnNet.HealthFraction(player);
            float thr = Mathf.Clamp(TnConfig.TrThreshold.Value, 0.05f, 0.95f);
            // Re-arming needs health 0.05 above the threshold. With a threshold of 0.3 it fires
            // below 0.3 and re-arms at 0.35 or more, so hovering near 0.3 cannot spend two
            // charges.
            if (frac >= thr + 0.05f) { armed = true; return; }
            if (!armed || frac >= thr || charges <= 0) return;
            armed = false;
            charges--;
            float spirit = Mathf.Max(0.2f, TnConfig.TrSpirit.Value);
            float heal = Mathf.Clamp01(TnConfig.TrHeal.Value);
            // The effect is applied locally first and then sent to other clients by RPC when
            // networked, so every side sets spirit form and heals.
            TnTransferRpc(player.playerID, spirit, heal);
            if (ElnoTix.Util.Players.Networked)
                UnboundLib.NetworkingManager.RPC_Others(typeof(TnTransference), nameof(TnTransferRpc),
                    player.playerID, spirit, heal);
            TnLog.First("transference", $"Transference fired for the first time ({spirit:0.#}s spirit, heal {heal * 100f:0}%, {charges} left this point).");
        }

        /// <summary>
        /// Ignored for unknown or dead players. The sound plays even when the body is not visible,
        /// but the shell and effects appear only when it is.
        /// </summary>
        [UnboundLib.Networking.UnboundRPC]
        public static void TnTransferRpc(int playerID, float spirit, float heal)
        {
            var p = ElnoTix.Util.Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead) return;
            TnSpirit.Set(p, spirit);
            Heal(p, heal);
            ElnoTix.Util.Sfx.Play("tn_transfer", 0.9f, 1f, 0f);
            if (!ElnoTix.Core.BodyVisibility.Visible(p)) return;
            Vector2 at = p.transform.position;
            TnShell.Leave(at, ElnoTix.Util.Players.Radius(p), spirit);
            ElnoTix.Core.Fx.Flash(at, 4.5f, TnColors.A(TnColors.White, 0.95f), 0.22f);
            ElnoTix.Core.Fx.Ring(at, 0.4f, 6f, TnColors.A(TnColors.Void, 0.8f), 0.45f);
            TnFx.Shards(at, 10, 12f, TnColors.A(TnColors.Void, 0.9f), 0.5f, 0.45f);
            ElnoTix.Core.Fx.Shake(Vector2.up * 1f);
        }

        /// <summary>
        /// Heals a fraction of max health, so 0.5 on 100 max heals 50. A zero or negative fraction
        /// is skipped, and errors are logged and swallowed.
        /// </summary>
        internal static void Heal(Player p, float fraction)
        {
            if (p == null || p.data == null || p.data.healthHandler == null || fraction <= 0f) return;
            try { p.data.healthHandler.Heal(p.data.maxHealth * fraction); }
            catch (System.Exception e) { TnLog.Warn("heal", "Heal failed: " + e.Message); }
        }
    }

    /// <summary>
    /// The body left behind by a transference: a pulsing, fading outline where it happened.
    /// Purely visual - it has no hitbox.
    /// </summary>
    public class TnShell : MonoBehaviour
    {
        private SpriteRenderer outline, glow;
        private float life, age, size;

        /// <summary>
        /// Life is clamped to 0.4–4 s and size is 2.3 radii. Both sprites are children of the shell
        /// object, so destroying it removes them.
        /// </summary>
        internal static void Leave(Vector2 at, float radius, float seconds)
        {
            var go = new GameObject("GV_TnShell");
            go.transform.position = new Vector3(at.x, at.y, 0f);
            var s = go.AddComponent<TnShell>();
            s.life = Mathf.Clamp(seconds, 0.4f, 4f);
            s.size = radius * 2.3f;
            s.glow = ElnoTix.Core.Fx.MakeSprite("GV_TnShellGlow", ElnoTix.Util.Visuals.GlowSprite, Color.clear, 11, go.transform);
            s.outline = ElnoTix.Core.Fx.MakeSprite("GV_TnShellRing", ElnoTix.Core.Fx.RingSprite, Color.clear, 12, go.transform);
        }

        internal static void ClearAll()
        {
            // Destroys every shell in the scene.
            foreach (var s in FindObjectsOfType<TnShell>()) Destroy(s.gameObject);
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= life) { Destroy(gameObject); return; }
            // k falls linearly from 1 to 0 over the shell's life. The pulse ranges from 0.7 to 1.0
            // and dims only the outline.
            float k = 1f - age / life;
            float pulse = 0.85f + 0.15f * Mathf.Sin(age * 30f);
            if (outline != null)
            {
                outline.transform.localScale = new Vector3(size * 1.05f, size * 1.05f, 1f);
                outline.color = TnColors.A(TnColors.White, 0.8f * k * pulse);
            }
            if (glow != null)
            {
                glow.transform.localScale = new Vector3(size * 1.6f, size * 1.6f, 1f);
                glow.color = TnColors.A(TnColors.Deep, 0.45f * k);
            }
            // About one frame in four emits a rising spark within half the size of the centre.
            if (Random.value < 0.25f)
                ElnoTix.Core.Fx.Spark((Vector2)transform.position + Random.insideUnitCircle * size * 0.5f,
                    Vector2.up * 3f, 0.1f, TnColors.Void, 0.4f, 13);
        }
    }
}
