/*
 * Implements the Dark Souls shot effects by patching the gun. Before Gun.Attack, the prefix asks
 * DkShots.Compute which flags the next shot earns (riposte, crystal spear or darkmoon crescent)
 * and swaps the damage multiplier for an encoded carrier. After a successful attack, the postfix
 * calls Consume to advance the per-player shot count. When ApplyProjectileStats configures each
 * bullet, Setup decodes the carrier and applies the flagged damage and speed. It also attaches
 * marker components, glows and Soul Arrow homing. On RPCA_DoHit, OnHit reads those markers to play
 * impacts and trigger parries, riposte blasts and Sunlight smites, with damage only where the hit
 * has control. Per-player state lives in static dictionaries keyed by player id.
 */
using System;
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.DarkSouls
{
    // A shot's special flags ride on its damage multiplier: the prefix on Gun.Attack writes an
    // encoded value just above 1, and the bullet setup decodes it and restores the real damage.
    internal static class DkShots
    {
        /// <summary>
        /// Flags are separate bits, so one shot can carry several at once; the largest combination
        /// is 7.
        /// </summary>
        internal const int Riposte = 1;
        internal const int Spear = 2;
        internal const int Moon = 4;
        private const int Counted = 1 << 8;
        private const float Base = 1.0039062f;
        private const float Step = 0.0000152587890625f;

        /// <summary>
        /// Holds the time each player's riposte window closes.
        /// </summary>
        private static readonly Dictionary<int, float> RiposteUntil = new Dictionary<int, float>();
        /// <summary>
        /// Shots counted per player id, advanced only by Consume.
        /// </summary>
        private static readonly Dictionary<int, int> ShotCount = new Dictionary<int, int>();
        private static readonly Dictionary<string, float> LastSound = new Dictionary<string, float>();
        /// <summary>
        /// Holds the next time each shooter and target pair may be smitten.
        /// </summary>
        private static readonly Dictionary<long, float> NextSmite = new Dictionary<long, float>();

        /// <summary>
        /// Maps a flag set to Base plus that many steps; Riposte plus Moon is 5, giving Base plus 5
        /// steps.
        /// </summary>
        internal static float Encode(int flags) => Base + flags * Step;

        internal static int Decode(float damageM)
        {
            // Values outside the narrow carrier band, including the plain multiplier 1, decode to
            // no flags.
            if (damageM < Base || damageM > 1.00402832f) return 0;
            // Rounding recovers the step count, so Base plus 5 steps decodes to 5.
            int flags = Mathf.RoundToInt((damageM - Base) / Step);
            // Counts outside 1 to 7 are not valid flag sets.
            if (flags <= 0 || flags > 7) return 0;
            return Encode(flags) == damageM ? flags : 0; // the carrier must round-trip exactly
        }

        /// <summary>
        /// Resets the riposte windows and shot counts, while the sound and smite timers keep their
        /// entries.
        /// </summary>
        internal static void ClearAll()
        {
            RiposteUntil.Clear();
            ShotCount.Clear();
        }

        internal static void ArmRiposte(Player p, float seconds)
        {
            // The riposte window lasts at least 0.2 s from now.
            if (p != null) RiposteUntil[p.playerID] = Time.time + Mathf.Max(0.2f, seconds);
        }

        internal static bool RiposteArmed(Player p) => p != null && RiposteUntil.TryGetValue(p.playerID, out float until) && Time.time < until;

        internal static void ClearRiposte(Player p)
        {
            if (p != null) RiposteUntil.Remove(p.playerID);
        }

        // Reads the next shot's flags without moving the count; Consume advances it once the shot has fired.
        internal static int Compute(Player p)
        {
            int flags = 0;
            // Riposte needs both an open window and DkParry on the player.
            if (RiposteArmed(p) && p.GetComponent<DkParry>() != null) flags |= Riposte;

            // This peeks at the count the shot would reach. A missing entry reads as 0, so the
            // first shot is number 1.
            ShotCount.TryGetValue(p.playerID, out int n);
            n += 1;
            // Darkmoon takes precedence, so a player holding it never gets Spear even with Crystal
            // Spear. With MoonEvery set to 3, shots 3, 6 and 9 carry Moon.
            if (p.GetComponent<DkDarkmoon>() != null)
            {
                if (n % Mathf.Max(1, DkConfig.MoonEvery.Value) == 0) flags |= Moon;
            }
            else if (p.GetComponent<DkCrystalSpear>() != null && n % Mathf.Max(1, DkConfig.SpearEvery.Value) == 0)
            {
                flags |= Spear;
            }
            return flags;
        }

        /// <summary>
        /// Called from the attack postfix once the gun fired. It stores the count Compute peeked
        /// at, so the next Compute looks one shot further.
        /// </summary>
        internal static void Consume(Player p, int flags)
        {
            ShotCount.TryGetValue(p.playerID, out int n);
            ShotCount[p.playerID] = n + 1;
            if ((flags & Riposte) != 0) DkLog.Once("riposte", "Riposte shot fired for the first time.");
            if ((flags & Spear) != 0) DkLog.Once("spear", "Crystal Soul Spear shot fired for the first time.");
            if ((flags & Moon) != 0)
            {
                // The crescent is released here, on the shooter's client, once the shot is
                // confirmed.
                DkMoonWave.Loose(p);
                DkLog.Once("moon", "Darkmoon Greatsword crescent loosed for the first time.");
            }
        }

        internal static void Setup(Gun gun, GameObject bullet, float damageM)
        {
            Player owner = gun.player;
            if (owner == null || bullet == null) return;
            // This is zero when damageM is an ordinary multiplier, so only encoded shots get the
            // flag changes below.
            int procs = Decode(damageM);

            var hit = bullet.GetComponent<ProjectileHit>();
            var move = bullet.GetComponent<MoveTransform>();

            // As an example, a Spear shot with SpearDamage 2 arrives carrying the encoded
            // multiplier. Multiplying by 2 over the carrier leaves exactly twice the unencoded
            // damage.
            if (procs != 0 && hit != null)
            {
                // With Chaos Blade, the riposte uses the blade's damage value and chaos colours.
                bool blade = owner.GetComponent<DkChaosBlade>() != null;
                float dm = 1f, speed = 1f;

                if ((procs & Riposte) != 0)
                {
                    dm *= Mathf.Max(0f, blade ? DkConfig.CbRiposte.Value : DkConfig.RiposteDamage.Value);
                    // Speed factors never drop below 0.2 and damage factors never below 0; when
                    // flags combine, their factors multiply.
                    speed *= Mathf.Max(0.2f, DkConfig.RiposteSpeed.Value);
                    // Using the riposte closes its window, so one armed window gives one riposte
                    // shot.
                    ClearRiposte(owner);
                    bullet.AddComponent<DkRiposteBullet>().Blade = blade;
                    DkBulletGlow.Attach(bullet, blade ? DkColors.A(DkColors.Chaos, 0.9f) : DkColors.A(DkColors.Crimson, 0.9f), 1.3f, DkFx.EmberSprite, 0.025f);
                    Throttled("dk_riposte", 0.9f, 1f);
                }
                if ((procs & Spear) != 0)
                {
                    dm *= Mathf.Max(0f, DkConfig.SpearDamage.Value);
                    speed *= Mathf.Max(0.2f, DkConfig.SpearSpeed.Value);
                    if (DkConfig.SpearPierce.Value)
                    {
                        var trail = bullet.GetComponent<RayCastTrail>();
                        if (trail != null) trail.mask = trail.ignoreWallsMask; // passes through walls
                    }
                    bullet.AddComponent<DkSpearBullet>();
                    DkBulletGlow.Attach(bullet, DkColors.A(DkColors.Crystal, 0.9f), 1.2f, DkFx.ShardSprite, 0.02f);
                    Throttled("dk_crystal", 0.75f, UnityEngine.Random.Range(0.95f, 1.08f));
                }
                if ((procs & Moon) != 0)
                {
                    dm *= Mathf.Max(0f, DkConfig.MoonBullet.Value);
                    bullet.AddComponent<DkMoonBullet>();
                    DkBulletGlow.Attach(bullet, DkColors.A(DkColors.Moon, 0.85f), 1.1f, Visuals.StarSprite, 0.04f);
                }

                // Scale from the current value: dividing by the carrier undoes the encoded multiplier.
                hit.damage *= dm / damageM;
                // localForce is rescaled only when some flag changed the speed.
                if (move != null && speed != 1f) move.localForce *= speed;
            }

            // Soul Arrow: every bullet the carrier fires bends toward the nearest enemy in flight.
            if (owner.GetComponent<DkSoulArrow>() != null && bullet.GetComponent<DkSoulBullet>() == null)
            {
                // This is skipped when the bullet already has DkSoulBullet, so a bullet never gets
                // two homing components.
                bullet.AddComponent<DkSoulBullet>().Init(owner);
                // Flagged shots already carry their own glow, so the soul glow goes only on plain
                // shots.
                if (procs == 0) DkBulletGlow.Attach(bullet, DkColors.A(DkColors.Soul, 0.6f), 0.7f, null, 0.03f);
                DkLog.Once("soul", "Soul Arrow homing attached to a bullet for the first time.");
            }
            // The Power Within ember glow likewise marks only unflagged shots.
            if (DkPowerWithin.Burning(owner) && procs == 0)
                DkBulletGlow.Attach(bullet, DkColors.A(DkColors.Ember, 0.75f), 0.9f, DkFx.EmberSprite, 0.05f);
        }

        internal static void Throttled(string name, float volume, float pitch)
        {
            // The same sound name played within 0.08 s of its last play is dropped, so bursts of
            // bullets do not stack it.
            if (LastSound.TryGetValue(name, out float at) && Time.time - at < 0.08f) return;
            LastSound[name] = Time.time;
            Sfx.Play(name, volume, pitch, 0f);
        }

        internal static void OnHit(ProjectileHit ph, bool control, Vector2 point, Vector2 vel, int viewID, bool wasBlocked)
        {
            Player owner = ph.ownPlayer;
            if (owner == null) return;

            Player target = null;
            // A viewID of -1 skips the lookup and leaves the target null.
            if (viewID != -1)
            {
                PhotonView view = PhotonView.Find(viewID);
                target = view != null ? view.GetComponent<Player>() : null;
            }
            // A valid target is another player on a different team.
            bool valid = target != null && target != owner && target.teamID != owner.teamID;

            // A blocked shot on a DkParry holder lets the blocker try a parry, but only on the
            // client in control of the hit.
            if (wasBlocked && valid && control && target.GetComponent<DkParry>() != null)
                DkParry.TryParry(target, owner);

            Vector2 dir = vel.sqrMagnitude > 0.01f ? vel.normalized : Vector2.right;

            // The Spear and Moon impact visuals play on every client, even for blocked or invalid
            // hits, because they come before the validity check.
            if (ph.GetComponent<DkSpearBullet>() != null)
            {
                Fx.Flash(point, 1.8f, DkColors.A(DkColors.Crystal, 0.85f), 0.14f);
                // Six shards drift mostly backward against the bullet's direction.
                for (int i = 0; i < 6; i++)
                    Fx.Drift(DkFx.ShardSprite, point, (UnityEngine.Random.insideUnitCircle - dir * 0.6f) * 8f, 0.3f, DkColors.Crystal, 0.4f, 600f);
            }
            if (ph.GetComponent<DkMoonBullet>() != null) Fx.Ring(point, 0.3f, 1.8f, DkColors.A(DkColors.Moon, 0.8f), 0.3f);

            // Riposte and smite effects need an unblocked hit on a valid enemy.
            if (!valid || wasBlocked) return;

            var riposte = ph.GetComponent<DkRiposteBullet>();
            // Riposte visuals run on every client, but RiposteImpact deals its blast only when
            // control is true.
            if (riposte != null) RiposteImpact(owner, target, point, dir, riposte.Blade, control);
            if (!control) return;
            // Sunlight smites need control and are disabled while the shooter holds Darkmoon.
            if (owner.GetComponent<DkSunlight>() != null && owner.GetComponent<DkDarkmoon>() == null) TrySmite(owner, target);
        }

        private static void RiposteImpact(Player shooter, Player target, Vector2 point, Vector2 d, bool blade, bool control)
        {
            Fx.Flash(point, 2.6f, DkColors.A(blade ? DkColors.Chaos : DkColors.Crimson, 0.9f), 0.18f);
            Fx.Sparks(point, d, 90f, 14, 6f, 16f, blade ? DkColors.Flame : DkColors.Crimson, 0.35f, 0.14f);
            Fx.Star(point, 2.2f, DkColors.Hot, 0.25f);
            Sfx.Play("dk_stab", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);

            // A plain riposte stops after its flash, sparks and sound. With Chaos Blade it adds
            // the pillar, ring, embers, shake and blast.
            if (!blade) return;
            float radius = Mathf.Max(0.5f, DkConfig.CbRadius.Value);
            DkFx.Pillar(point + Vector2.down * 0.8f, 1.6f, 4.5f, 0.6f);
            Fx.Ring(point, 0.5f, radius * 2f, DkColors.A(DkColors.Chaos, 0.85f), 0.35f);
            DkFx.Embers(point, 10, radius * 0.5f, DkColors.Chaos, 0.9f, 0.18f);
            Fx.Shake(d * 1.2f);
            Sfx.Play("dk_blast", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);

            if (!control) return;
            float blast = Mathf.Max(0f, DkConfig.CbBlast.Value) * DkUtil.Scale(shooter);
            foreach (Player enemy in DkUtil.Enemies(shooter))
            {
                // Enemies within the blast radius of the impact point, as measured by DkUtil.Gap,
                // take blast damage and a launch.
                if (DkUtil.Gap(enemy, point) > radius) continue;
                Vector2 away = (Vector2)enemy.transform.position - point;
                // An enemy sitting on the point is pushed straight up rather than along a zero
                // vector.
                if (away.sqrMagnitude < 0.01f) away = Vector2.up;
                DkUtil.Damage(shooter, enemy, away, blast);
                // The launch is the push direction tilted up by 0.6, renormalised and scaled by
                // CbLaunch.
                DkNet.Launch(enemy, (away.normalized + Vector2.up * 0.6f).normalized * Mathf.Max(0f, DkConfig.CbLaunch.Value));
            }
            DkLog.Once("chaosblade", "Chaos Blade riposte blast landed for the first time.");
        }

        private static void TrySmite(Player shooter, Player target)
        {
            // The shooter id goes in the high 32 bits and the target id in the low 32. The uint
            // cast keeps a negative id from spilling into the high half.
            long key = ((long)shooter.playerID << 32) | (uint)target.playerID;
            if (NextSmite.TryGetValue(key, out float at) && Time.time < at) return;
            // The cooldown per pair is at least 0.1 s, and the table is wiped once it passes 64
            // entries.
            NextSmite[key] = Time.time + Mathf.Max(0.1f, DkConfig.SunCooldown.Value);
            if (NextSmite.Count > 64) NextSmite.Clear(); // ids recycle

            Smite(shooter, target, Mathf.Max(0f, DkConfig.SunDamage.Value) * DkUtil.Scale(shooter));
            DkLog.Once("sunlight", "Sunlight Spear smote a foe for the first time.");
        }

        /// <summary>
        /// Plays the sun spear at the target's position on this client and the others, then deals
        /// downward damage. A target that is not alive is skipped entirely.
        /// </summary>
        internal static void Smite(Player dealer, Player target, float damage)
        {
            if (!DkUtil.Alive(target)) return;
            Vector2 at = target.transform.position;
            RPCA_DkSmite(at.x, at.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(DkShots), nameof(RPCA_DkSmite), at.x, at.y);
            DkUtil.Damage(dealer, target, Vector2.down, damage);
        }

        [UnboundRPC]
        public static void RPCA_DkSmite(float x, float y)
        {
            try
            {
                DkFx.SunSpear(new Vector2(x, y), 1f);
                Sfx.Play("dk_sunlight", 0.75f, UnityEngine.Random.Range(0.95f, 1.08f), 0f);
            }
            catch (Exception e) { DkLog.Warn("smitefx", "Smite visual: " + e.Message); }
        }
    }

    public class DkRiposteBullet : MonoBehaviour
    {
        /// <summary>
        /// Setup sets this when the riposte was fired with Chaos Blade, and OnHit passes it on to
        /// RiposteImpact.
        /// </summary>
        internal bool Blade;
    }

    /// <summary>
    /// A marker that OnHit reads to play the crystal impact burst.
    /// </summary>
    public class DkSpearBullet : MonoBehaviour { }

    /// <summary>
    /// A marker that OnHit reads to play the moon ring.
    /// </summary>
    public class DkMoonBullet : MonoBehaviour { }

    // Soul Arrow flight: turns the bullet toward the nearest enemy in range, a limited angle per second.
    public class DkSoulBullet : MonoBehaviour
    {
        private MoveTransform move;
        private Player owner;
        private Player target;
        /// <summary>
        /// Seconds left until the next nearest-enemy search.
        /// </summary>
        private float retarget;
        /// <summary>
        /// The maximum turn in degrees per second.
        /// </summary>
        private float turn;

        internal void Init(Player shooter)
        {
            owner = shooter;
            move = GetComponent<MoveTransform>();
            // The turn rate is SaTurn times the capped number of Soul Arrow copies the shooter
            // holds.
            turn = Mathf.Max(0f, DkConfig.SaTurn.Value) * ElnoTix.Cards.Copies.Capped<DkSoulArrow>(shooter, DkConfig.SaMaxCopies.Value);
        }

        private void Update()
        {
            // A zero turn rate disables homing.
            if (move == null || owner == null || turn <= 0f) return;
            float dt = TimeHandler.deltaTime;
            if (dt <= 0f) return;

            Vector2 vel = move.velocity;
            // Bullets slower than 1 unit per second are left alone.
            if (vel.sqrMagnitude < 1f) return;

            retarget -= dt;
            // Searches again every 0.1 s, or at once when the current target is gone or dead.
            if (retarget <= 0f || !DkUtil.Alive(target))
            {
                retarget = 0.1f;
                target = Nearest();
            }
            if (target == null) return;

            Vector2 to = (Vector2)target.transform.position - (Vector2)transform.position;
            if (to.sqrMagnitude < 0.01f) return;

            // Bends toward the target by at most turn times dt; at 180 degrees per second and a dt
            // of 0.02, that is 3.6 degrees this frame. The rotation keeps both the speed and the z
            // component.
            float bendAngle = Mathf.Clamp(Vector2.SignedAngle(vel, to), -turn * dt, turn * dt) * Mathf.Deg2Rad;
            float sin = Mathf.Sin(bendAngle);
            float cos = Mathf.Cos(bendAngle);
            move.velocity = new Vector3(vel.x * cos - vel.y * sin, vel.x * sin + vel.y * cos, move.velocity.z);
        }

        private Player Nearest()
        {
            // Starting from range squared means only enemies strictly inside the range are picked,
            // and a range of 0 finds none.
            float best = Mathf.Max(0f, DkConfig.SaRange.Value);
            best *= best;
            Player found = null;
            Vector2 here = transform.position;
            foreach (Player e in DkUtil.Enemies(owner))
            {
                float d = ((Vector2)e.transform.position - here).sqrMagnitude;
                if (d < best) { best = d; found = e; }
            }
            return found;
        }
    }

    // Decides the shot's flags before Gun.Attack runs, and advances the shot count only if the gun fired.
    [HarmonyLib.HarmonyPatch(typeof(Gun), "Attack")]
    internal static class DkGunAttackPatch
    {
        /// <summary>
        /// Harmony runs higher-priority prefixes first, so at 200 this one sees damageM after they
        /// have run.
        /// </summary>
        [HarmonyLib.HarmonyPriority(200)]
        private static void Prefix(Gun __instance, bool forceAttack, ref float damageM, out int __state)
        {
            __state = 0;
            // Forced attacks and shots whose multiplier is already changed are left alone, so the
            // carrier never overwrites another multiplier.
            if (forceAttack || damageM != 1f || __instance == null) return;
            try
            {
                Player p = __instance.player;
                if (p == null || p.data == null || !Players.IsLocal(p.data)) return; // only the shooter's own client decides
                // No flags are computed for a gun that is reloading or not ready.
                if (__instance.isReloading || !__instance.IsReady()) return;

                // Players without Parry, Crystal Spear or Darkmoon skip counting entirely.
                if (p.GetComponent<DkParry>() == null && p.GetComponent<DkCrystalSpear>() == null && p.GetComponent<DkDarkmoon>() == null) return;

                int procs = DkShots.Compute(p);
                // Unflagged shots keep damageM at 1.
                if (procs != 0) damageM = DkShots.Encode(procs);
                __state = procs | (1 << 8); // marks the shot as counted even without flags
            }
            catch (Exception e) { DkLog.Warn("attack", "Shot flags: " + e.Message); }
        }

        private static void Postfix(Gun __instance, bool __result, int __state)
        {
            if (__state == 0 || !__result || __instance == null || __instance.player == null) return; // nothing left the barrel, and the count must not move
            // Only the low 8 bits are flags, so the marker bit is stripped here.
            try { DkShots.Consume(__instance.player, __state & 0xFF); }
            catch (Exception e) { DkLog.Warn("consume", "Shot consume: " + e.Message); }
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class DkBulletSetupPatch
    {
        /// <summary>
        /// Runs for each bullet the gun configures. Here damageM is the value the attack prefix may
        /// have encoded.
        /// </summary>
        private static void Postfix(Gun __instance, GameObject obj, float damageM)
        {
            if (obj == null || __instance == null || __instance.player == null) return;
            try { DkShots.Setup(__instance, obj, damageM); }
            catch (Exception e) { DkLog.Warn("setup", "Bullet setup: " + e.Message); }
        }
    }

    // Runs the hit effects only when the original hit handler was allowed to run.
    [HarmonyLib.HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class DkHitPatch
    {
        /// <summary>
        /// Priority 0 makes this prefix run after the others, so __runOriginal shows whether any of
        /// them chose to skip the original.
        /// </summary>
        [HarmonyLib.HarmonyPriority(0)]
        private static void Prefix(bool __runOriginal, out bool __state)
        {
            __state = __runOriginal;
        }

        /// <summary>
        /// ___hasControl is the hit's private hasControl field, read through Harmony's field
        /// injection.
        /// </summary>
        private static void Postfix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint, Vector2 vel, int viewID, bool wasBlocked, bool __state)
        {
            if (!__state || __instance == null) return;
            try { DkShots.OnHit(__instance, ___hasControl, hitPoint, vel, viewID, wasBlocked); }
            catch (Exception e) { DkLog.Warn("hit", "Bullet hit: " + e.Message); }
        }
    }
}
