using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Crossplay
{
    // Temporary shot windows (shrine, excalibur, drill volley, frenzy) and their bullet modifiers. The open/close edge is
    // broadcast once per window; damage, speed, pierce and the extra fire rate are read locally from the
    // firing player's own window set, so no per-shot traffic.
    internal static class CpShots
    {
        /// <summary>
        /// Kinds stay below 8: the key keeps the kind in its low 8 bits and CpShotMark uses one bit
        /// per kind.
        /// </summary>
        internal const int Shrine = 0, Excalibur = 1, DrillVolley = 2, Frenzy = 3;

        internal sealed class Kind
        {
            public bool Pierce;
            public Color Glow;
            public string Name;
            public float Damage = 1f, Speed = 1f, FireRate = 1f, GlowSize = 1f;
        }

        /// <summary>
        /// Filled lazily on the first Get; the Kind objects are shared and changed in place on
        /// every Get.
        /// </summary>
        static readonly Dictionary<int, Kind> Kinds = new Dictionary<int, Kind>();
        /// <summary>
        /// Keyed by Key(player, kind); the value is the Time.time at which the window closes.
        /// </summary>
        static readonly Dictionary<long, float> Until = new Dictionary<long, float>();
        static readonly Dictionary<long, bool> NextVolley = new Dictionary<long, bool>();
        /// <summary>
        /// Latest end time of any window with a fire rate above 1; before it expires every
        /// usedCooldown read must check the windows.
        /// </summary>
        internal static float AnyFireRateUntil;   // cheap early-out for the usedCooldown postfix

        /// <summary>
        /// PlayerID is shifted up 8 bits and the kind takes the low byte; e.g. player 3, kind 2
        /// gives 770.
        /// </summary>
        static long Key(int playerID, int kind) => ((long)playerID << 8) | (uint)kind;

        internal static Kind Get(int kind)
        {
            // The first call builds the table; afterwards only the tunables below change.
            if (Kinds.Count == 0)
            {
                Kinds[Shrine] = new Kind { Name = "Shrine", Glow = CpColors.A(CpColors.Crimson, 0.85f), GlowSize = 1.0f };
                Kinds[Excalibur] = new Kind { Name = "Excalibur", Pierce = true, Glow = CpColors.A(CpColors.Gold, 0.9f), GlowSize = 1.25f };
                Kinds[DrillVolley] = new Kind { Name = "Drill volley", Pierce = true, Glow = CpColors.A(CpColors.Orange, 0.9f), GlowSize = 1.2f };
                Kinds[Frenzy] = new Kind { Name = "Ashen frenzy", Glow = CpColors.A(CpColors.Bile, 0.75f), GlowSize = 0.9f };
            }
            // An unknown kind yields null; every caller skips null.
            if (!Kinds.TryGetValue(kind, out Kind k)) return null;
            // Tunables are live reads: the kind table is fixed, the values are not.
            switch (kind)
            {
                case Excalibur:
                    // Damage is floored at 0 and speed at 0.2, so a bad config cannot flip a
                    // bullet's direction or halt it.
                    k.Damage = Mathf.Max(0f, CpCfg.ExShotDamage.Value);
                    k.Speed = Mathf.Max(0.2f, CpCfg.ExShotSpeed.Value);
                    break;
                case DrillVolley:
                    k.Damage = Mathf.Max(0f, CpCfg.DsVolleyDamage.Value);
                    break;
                case Frenzy:
                    // Floored at 1, so a frenzy never slows firing; FireRate and the cooldown
                    // patch divide by it.
                    k.FireRate = Mathf.Max(1f, CpCfg.AfFireRate.Value);
                    break;
            }
            return k;
        }

        internal static bool Active(Player p, int kind) =>
            p != null && Until.Count > 0 && Until.TryGetValue(Key(p.playerID, kind), out float u) && Time.time < u;

        internal static void Open(Player owner, int kind, float seconds, bool nextVolley)
        {
            // A non-positive duration opens nothing, since on the receiver it would mean closing.
            if (owner == null || seconds <= 0f) return;
            // Applied locally first, then sent to the other clients, so every client keeps the
            // same window set.
            CpRpcWindow(owner.playerID, kind, seconds, nextVolley);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(CpShots), nameof(CpRpcWindow), owner.playerID, kind, seconds, nextVolley);
        }

        internal static void Close(Player owner, int kind)
        {
            if (owner == null) return;
            // A duration of -1 is the close signal CpRpcWindow understands.
            CpRpcWindow(owner.playerID, kind, -1f, false);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(CpShots), nameof(CpRpcWindow), owner.playerID, kind, -1f, false);
        }

        [UnboundRPC]
        public static void CpRpcWindow(int playerID, int kind, float seconds, bool nextVolley)
        {
            long key = Key(playerID, kind);
            // Any non-positive duration closes the window and drops its volley tag.
            if (seconds <= 0f)
            {
                Until.Remove(key);
                NextVolley.Remove(key);
                return;
            }
            // A reopened window replaces the old end time rather than extending it; e.g. 10 s
            // asked gives Time.time + 6.
            Until[key] = Time.time + Mathf.Min(seconds, 6f);   // no window lasts longer than 6 s
            NextVolley[key] = nextVolley;
            var kd = Get(kind);
            // AnyFireRateUntil only grows here, so closing a window early leaves it later than
            // needed; FireRate still checks each window.
            if (kd != null && kd.FireRate > 1f)
                AnyFireRateUntil = Mathf.Max(AnyFireRateUntil, Until[key]);
        }

        // A tagged window ends shortly after its owner's next shot instead of by clock (the volley).
        internal static void OwnerFired(Player owner)
        {
            if (owner == null || Until.Count == 0) return;
            // Iterates a copy because the loop writes NextVolley while it runs.
            foreach (var kv in new List<KeyValuePair<long, bool>>(NextVolley))
            {
                if (!kv.Value || (int)(kv.Key >> 8) != owner.playerID) continue;
                if (!Until.TryGetValue(kv.Key, out float u) || Time.time >= u) continue;
                int kind = (int)(kv.Key & 0xFF);
                // Cleared at once so further shots in the same 0.1 s do not schedule another
                // close.
                NextVolley[kv.Key] = false;
                // The window ends at most 0.1 s from now; a window already closing sooner keeps
                // its earlier end.
                Until[kv.Key] = Mathf.Min(u, Time.time + 0.1f);   // the rest of this burst still rides the window
                // The close is broadcast after the delay, so other clients drop the window too.
                CpLater.After(0.1f, "volley", () => Close(owner, kind));
            }
        }

        // Every firing window of this player divides his cooldown (stacking, like any fire-rate source).
        internal static float FireRate(Player p)
        {
            // The early-out saves a walk over every window on each cooldown read.
            if (p == null || Time.time >= AnyFireRateUntil) return 1f;
            float m = 1f;
            foreach (var kv in Until)
            {
                if ((int)(kv.Key >> 8) != p.playerID || Time.time >= kv.Value) continue;
                var kd = Get((int)(kv.Key & 0xFF));
                // Multipliers stack; e.g. two windows of 1.5 give 2.25, dividing a 0.45 s cooldown
                // to 0.2 s.
                if (kd != null) m *= kd.FireRate;
            }
            return m;
        }

        // Runs on EVERY client when anyone's bullet spawns (CpBulletSetupPatch): scales the projectile by the
        // firing owner's windows and tags it. The tag is rebuilt wherever the bullet lands, so no RPC needed.
        internal static void Setup(Player owner, GameObject bullet)
        {
            // Setup runs on every client for every bullet, so it returns at once when no window is
            // open.
            if (Until.Count == 0 || owner == null || bullet == null) return;
            var ph = bullet.GetComponent<ProjectileHit>();
            var move = bullet.GetComponent<MoveTransform>();
            foreach (var kv in Until)
            {
                if ((int)(kv.Key >> 8) != owner.playerID || Time.time >= kv.Value) continue;
                int kind = (int)(kv.Key & 0xFF);
                var kd = Get(kind);
                if (kd == null) continue;
                // Damage and speed scale only when the value differs from 1, and several windows
                // multiply together.
                if (ph != null && kd.Damage != 1f) ph.damage *= kd.Damage;
                if (move != null && kd.Speed != 1f) move.localForce *= kd.Speed;
                if (kd.Pierce)
                {
                    var trail = bullet.GetComponent<RayCastTrail>();
                    // Setting the mask to ignoreWallsMask lets the trail raycast skip walls, which
                    // is how these bullets pierce.
                    if (trail != null) trail.mask = trail.ignoreWallsMask;
                }
                // One mark per bullet collects every window it fired under.
                var m = bullet.GetComponent<CpShotMark>() ?? bullet.AddComponent<CpShotMark>();
                m.Add(kind, kd.Glow, kd.GlowSize);
                CpLog.First("window:" + kind, kd.Name + " shot fired for the first time.");
            }
        }

        internal static void ClearAll()
        {
            Until.Clear();
            NextVolley.Clear();
            AnyFireRateUntil = 0f;
        }
    }

    // The glowing outline on a taken shot: one glow sprite on the round, tinted by the windows it
    // carries (red under the Shrine, gold under the sword, orange under the drill volley).
    public class CpShotMark : MonoBehaviour
    {
        internal int Flags;
        float size = 1f;
        SpriteRenderer glow;

        /// <summary>
        /// One bit per kind; e.g. Shrine and DrillVolley give Flags 5.
        /// </summary>
        internal bool Has(int kind) => (Flags & (1 << kind)) != 0;

        internal void Add(int kind, Color c, float glowSize)
        {
            Flags |= 1 << kind;
            // The glow only grows to the largest kind it carries.
            size = Mathf.Max(size, glowSize);
            if (glow == null) glow = CpFx.Make("ShotGlow", Visuals.GlowSprite, c, 16, transform);
            else glow.color = Color.Lerp(glow.color, c, 0.5f);
            glow.transform.localPosition = Vector3.zero;
            // Sets the scale at once so the glow is not drawn at its default scale for a frame.
            Update();
        }

        void Update()
        {
            if (glow == null) return;
            var ps = transform.lossyScale;
            // Divides by the x scale only; near-zero scales fall back to 1 so the division cannot
            // blow up.
            float inv = Mathf.Abs(ps.x) > 0.001f ? 1f / Mathf.Abs(ps.x) : 1f;   // undo the bullet's own scale
            // Pulses between 0.75 and 1.05 of the glow size, 30 rad per second.
            float s = size * (0.9f + 0.15f * Mathf.Sin(Time.time * 30f)) * inv;
            glow.transform.localScale = new Vector3(s, s, 1f);
        }
    }

    // Every bullet that spawns is windowed by its firing owner's current windows.
    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    static class CpBulletSetupPatch
    {
        static void Postfix(Gun __instance, GameObject obj)
        {
            if (obj == null || __instance == null || __instance.player == null) return;
            try
            {
                Player owner = __instance.player;
                CpShots.Setup(owner, obj);
                // The magnet and smart bullet are added at most once per bullet.
                if (owner.GetComponent<CpPaydayEffect>() != null && obj.GetComponent<CpCoinMagnet>() == null)
                    obj.AddComponent<CpCoinMagnet>().Init(owner);
                if (owner.GetComponent<CpSmartlinkEffect>() != null && obj.GetComponent<CpSmartBullet>() == null)
                    obj.AddComponent<CpSmartBullet>().Init(owner);
            }
            catch (System.Exception e) { CpLog.Warn("setup", "Bullet setup: " + e.Message); }
        }
    }

    // A successful, non-forced attack by the local owner ends the volley windows that wait for his next shot.
    [HarmonyPatch(typeof(Gun), "Attack")]
    static class CpGunAttackPatch
    {
        static void Postfix(Gun __instance, bool forceAttack, bool __result)
        {
            // Only a shot that fired, and not a forced one, ends a volley window.
            if (!__result || forceAttack || __instance == null) return;
            try
            {
                Player owner = __instance.player;
                // Only the owner's own client ends the window; the close then reaches everyone by
                // RPC.
                if (owner == null || owner.data == null || !Players.IsLocal(owner.data)) return;
                CpShots.OwnerFired(owner);
            }
            catch (System.Exception e) { CpLog.Warn("attack", "Attack hook: " + e.Message); }
        }
    }

    // The firing windows' multiplier divides Gun.usedCooldown.
    [HarmonyPatch(typeof(Gun), nameof(Gun.usedCooldown), MethodType.Getter)]
    static class CpFireRatePatch
    {
        static void Postfix(Gun __instance, ref float __result)
        {
            // Checked before any other work because this getter is read very often.
            if (Time.time >= CpShots.AnyFireRateUntil || __instance == null || __instance.player == null) return;
            try
            {
                float m = CpShots.FireRate(__instance.player);
                // Only multipliers above 1 apply, so windows never lengthen the cooldown.
                if (m > 1f) __result /= m;
            }
            catch (System.Exception e) { CpLog.Warn("firerate", "Fire rate: " + e.Message); }
        }
    }

    // The hit side of the Shrine: a Shrine-tagged bullet that hits an enemy who isn't blocking
    // triggers the shrine effect. The prefix runs last and records whether the original hit runs.
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    static class CpBulletHitPatch
    {
        /// <summary>
        /// Running last lets __runOriginal reflect every other prefix's decision to skip the hit.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        static void Prefix(bool __runOriginal, out bool __state) => __state = __runOriginal;

        static void Postfix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint, Vector2 vel,
            int viewID, bool wasBlocked, bool __state)
        {
            // Only the client in control of the bullet triggers the shrine, so the effect fires
            // once; viewID -1 means no player was hit.
            if (!__state || __instance == null || !___hasControl || wasBlocked || viewID == -1) return;
            try
            {
                Player owner = __instance.ownPlayer;
                if (owner == null) return;
                var mark = __instance.GetComponent<CpShotMark>();
                if (mark == null || !mark.Has(CpShots.Shrine)) return;
                PhotonView pv = PhotonView.Find(viewID);
                Player target = pv != null ? pv.GetComponent<Player>() : null;
                // Hits on allies or on a blocking target do not trigger the shrine.
                if (!CpNet.IsEnemy(owner, target) || CpNet.Blocking(target)) return;
                CpShrineEffect.OnShotHit(owner, target, hitPoint, vel);
            }
            catch (System.Exception e) { CpLog.Warn("hit", "Bullet hit: " + e.Message); }
        }
    }

    // The shared core of the techniques that react to their owner's own shots: binds to the owner's gun,
    // counts shots within 50 ms as one, and hands over the bullet's damage (or a scaled default).
    public abstract class CpShotTechnique : Technique
    {
        float lastShot = -10f;
        Gun boundGun;
        /// <summary>
        /// Bullets within 50 ms of the last handled one are ignored, so a multi-bullet shot
        /// triggers once.
        /// </summary>
        const float SameShot = 0.05f;   // bullets of one shot arrive together

        // Each subclass reacts to one shot of its owner.
        protected abstract void OnOwnerShot(Vector2 muzzle, Vector2 aim, float bulletDamage);

        protected virtual void Start() => Bind();

        // The gun may change: re-bind every 30 frames, cheap.
        protected virtual void Update()
        {
            // Time.frameCount is global, so every technique re-binds on the same frames.
            if (Time.frameCount % 30 == 0) Bind();
        }

        void Bind()
        {
            Gun g = Gun;
            // Binding the same gun again would add a second handler; the check keeps one
            // subscription.
            if (g == boundGun) return;
            Unbind();
            boundGun = g;
            if (boundGun != null) boundGun.ShootPojectileAction += HandleShoot;
        }

        void Unbind()
        {
            if (boundGun != null) boundGun.ShootPojectileAction -= HandleShoot;
            boundGun = null;
        }

        /// <summary>
        /// Unsubscribing keeps the gun from calling a destroyed component.
        /// </summary>
        protected virtual void OnDestroy() => Unbind();

        void HandleShoot(GameObject bullet)
        {
            try
            {
                // Only the owner's client, with the owner alive, reacts; other clients see the
                // effects through their own sync.
                if (bullet == null || !IsLocal || !Alive) return;
                if (Time.time - lastShot < SameShot) return;
                lastShot = Time.time;
                var ph = bullet.GetComponent<ProjectileHit>();
                // A bullet without ProjectileHit falls back to 55 scaled by the gun's DamageScale.
                OnOwnerShot(bullet.transform.position, AimOwner(),
                            ph != null ? ph.damage : 55f * DamageScale(Gun));
            }
            catch (System.Exception e)
            { CpLog.Warn(GetType().Name + ":shot", GetType().Name + " shot hook: " + e); }
        }
    }
}
