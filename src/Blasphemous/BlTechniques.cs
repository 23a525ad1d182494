using System.Collections.Generic;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous
{
    // "How long should my tongue produce sacrilege?"
    // Taranto to My Sister: above a fervour threshold, while an enemy is near, the fervour is paid and a volley
    // of lightning bolts comes down, one after another. The bolts are cast at where the target was last seen (it can
    // step out of them); a copy adds more bolts to the volley.
    public class BlTaranto : Technique
    {
        float readyAt;
        float nextBoltAt;
        float nextCheck;
        int boltsLeft;
        Player target;
        Vector2 lastSeen;

        void Start() { BlFervour.EnsureBar(player); }

        internal void ResetForPoint()
        {
            readyAt = 0f;
            boltsLeft = 0;
            target = null;
        }

        void OnDisable() { boltsLeft = 0; }

        void Update()
        {
            // Only the holder's own client decides volleys, and only its first copy (copies add
            // bolts); the bolts then reach every client through BlStrikes.
            if (!IsLocal || !Alive || GetComponent<BlTaranto>() != this) return;

            // in the middle of a volley: cast the next bolt when its beat comes
            if (boltsLeft > 0)
            {
                if (Time.time < nextBoltAt) return;
                FireBolt();
                return;
            }

            // with Saeta Dolorosa held, Taranto does not start a volley on its own
            if (GetComponent<BlSaeta>() != null) return;
            // The 0.1 s recheck spaces out the nearest-enemy search instead of running it every
            // frame.
            if (Time.time < readyAt || Time.time < nextCheck) return;
            nextCheck = Time.time + 0.1f;
            float cost = BlConfig.TarCost.Value;
            if (!BlFervour.Has(player, cost)) return;
            Player t = BlNet.Nearest(player, transform.position, Mathf.Max(1f, BlConfig.TarRange.Value));
            if (t == null) return;
            // Has is checked first so no search is made when fervour is short; TrySpend is still
            // the real gate, in case the spend fails.
            if (!BlFervour.TrySpend(player, cost)) return;
            target = t;
            lastSeen = t.transform.position;
            int copies = Cards.Copies.Capped<BlTaranto>(player, BlConfig.TarMaxCopies.Value);
            // Each copy past the first adds bolts, and the total stays between 1 and 12: with 3
            // bolts, 2 per copy and 3 copies that is 3 + 2·2 = 7.
            boltsLeft = Mathf.Clamp(BlConfig.TarBolts.Value + Mathf.Max(0, BlConfig.TarBoltsPerCopy.Value) * (copies - 1), 1, 12);
            // The cooldown starts when the volley starts, so a long volley eats into it.
            readyAt = Time.time + Mathf.Max(0.5f, BlConfig.TarGap.Value);
            nextBoltAt = Time.time; // the first bolt falls right away
            BlLog.Once("taranto", string.Format("Taranto to My Sister answered for the first time ({0} bolts).", boltsLeft));
        }

        void FireBolt()
        {
            boltsLeft--;
            nextBoltAt = Time.time + Mathf.Max(0.05f, BlConfig.TarInterval.Value);
            // If the target dies or is disabled, the last position is kept and the rest of the
            // volley still falls there.
            if (target != null && target.data != null && !target.data.dead && target.gameObject.activeInHierarchy)
                lastSeen = target.transform.position;
            BlStrikes.Bolt(player, lastSeen, Mathf.Max(0.1f, BlConfig.TarTelegraph.Value), BlConfig.TarDamage.Value, false);
        }
    }

    // The Aubade of the Martyred Woman, Guardian of the Holy Sepulchre: when the holder is hurt by an enemy
    // within reach, the Guardian heaves its blade and calls down a delayed strike on whoever struck it.
    public class BlAubade : Technique
    {
        float readyAt;

        void Start() { BlFervour.EnsureBar(player); }

        internal void ResetForPoint() { readyAt = 0f; }

        // The holder was hurt by an attacker: if the attacker is within reach, the Guardian answers — cooldown and
        // fervour permitting.
        internal void OnHurt(Player attacker)
        {
            // Runs only on the holder's client, while alive and off cooldown.
            if (!IsLocal || !Alive || Time.time < readyAt) return;
            if (GetComponent<BlApodictic>() != null) return; // Apodictic takes its place
            if (!BlNet.Hittable(player, attacker)) return;
            Vector2 at = attacker.transform.position;
            // Reach is measured from the holder to the attacker when the hurt is reported; the
            // range setting is floored at 1.
            if ((at - (Vector2)transform.position).magnitude > Mathf.Max(1f, BlConfig.AubRange.Value)) return;
            // The cooldown is set only after fervour is paid, so a failed payment lets the very
            // next hit try again.
            if (!BlFervour.TrySpend(player, BlConfig.AubCost.Value)) return;
            readyAt = Time.time + Mathf.Max(0.5f, BlConfig.AubCooldown.Value);
            // The holder's own gun scales the blade, same figure as the bolts.
            float scaled = Mathf.Max(0f, BlConfig.AubDamage.Value) * Technique.DamageScale(Gun);
            BlStrikes.Guardian(player, at, Mathf.Max(0.05f, BlConfig.AubWindup.Value),
                scaled, Mathf.Max(0.5f, BlConfig.AubRadius.Value), Mathf.Max(0f, BlConfig.AubKnockback.Value));
            BlLog.Once("aubade", "Guardian's Aubade answered an attacker for the first time.");
        }
    }

    // "Mea Culpa, Mea Culpa, Mea Culpa. Ora pro nobis peccatoribus."
    // The marked shots: a primed blood-forged shot (Mea Culpa), a thunder lance (Debla of the Lights / Saeta Dolorosa),
    // or both at once. The kind travels with the shot as a marker damage multiplier and is turned into the real
    // bullet setup when the bullet is spawned.
    internal static class BlShots
    {
        // Damage multipliers that serve as bullet markers; Setup replaces them with the real multiplier.
        internal const float BloodM = 1.5004883f;   // the primed shot
        /// <summary>
        /// These markers are exact float values carried as the damage multiplier; the kind is
        /// recovered by an == test, so any arithmetic on them first would lose it.
        /// </summary>
        internal const float LanceM = 1.3754883f;   // a thunder lance

        static readonly Dictionary<int, float> PrimedUntil = new Dictionary<int, float>();
        /// <summary>
        /// The lance interval is kept per player ID, so each holder waits on their own.
        /// </summary>
        static readonly Dictionary<int, float> NextLance = new Dictionary<int, float>(); // per player

        internal static void ClearAll() { PrimedUntil.Clear(); NextLance.Clear(); }

        // Prime: the next shot fired within the window is a blood-forged shot.
        internal static void Prime(Player p, float seconds)
        {
            if (p == null) return;
            PrimedUntil[p.playerID] = Time.time + Mathf.Max(0.2f, seconds);
        }

        internal static bool IsPrimed(Player p)
        {
            float until;
            return p != null && PrimedUntil.TryGetValue(p.playerID, out until) && Time.time < until;
        }

        internal static float PrimedLeft(Player p)
        {
            float until;
            if (p == null || !PrimedUntil.TryGetValue(p.playerID, out until)) return 0f;
            return Mathf.Max(0f, until - Time.time);
        }

        // Drops the prime and hides its glow.
        internal static void Unprime(Player p)
        {
            PrimedUntil.Remove(p.playerID);
            BlPrimedGlow g = p.GetComponent<BlPrimedGlow>();
            if (g != null) g.Hide();
        }

        // Decides the kind of the next shot: bit 0 = primed, bit 1 = a lance due and its fervour available.
        internal static int Decide(Player p)
        {
            int kind = 0;
            // Kind is a bit set: 1 primed, 2 lance, 3 both, matching KindOf and MarkerFor.
            if (IsPrimed(p)) kind |= 1;
            if (p.GetComponent<BlDebla>() != null)
            {
                float next;
                if (!NextLance.TryGetValue(p.playerID, out next) || Time.time >= next)
                    if (BlFervour.Has(p, LanceCost(p))) kind |= 2;
            }
            return kind;
        }

        internal static float LanceCost(Player p)
        {
            return p.GetComponent<BlSaeta>() != null ? BlConfig.SaetaCost.Value : BlConfig.DeblaCost.Value;
        }

        // A shot left the gun: spend what was due — the prime, the fervour and the lance's interval.
        internal static void Consume(Player p, int kind)
        {
            if ((kind & 1) != 0)
            {
                Unprime(p);
                BlLog.Once("bloodshot", "Mea Culpa primed shot fired (blood-forged) for the first time.");
            }
            if ((kind & 2) != 0)
            {
                // The spend's result is not checked, so the lance flies even if fervour ran short
                // since Decide.
                BlFervour.TrySpend(p, LanceCost(p));
                NextLance[p.playerID] = Time.time + Mathf.Max(0.05f, BlConfig.DeblaInterval.Value);
                bool saeta = p.GetComponent<BlSaeta>() != null;
                BlLog.Once(saeta ? "saetashot" : "deblashot", saeta
                    ? "Saeta Dolorosa thunder lance fired for the first time."
                    : "Debla of the Lights lance fired for the first time.");
            }
        }

        // Any marked shot: its damage becomes the configured one; a lance flies at its own speed and may ignore walls;
        // a primed shot becomes a blood-forged bullet or, with CUT & THROW, a thrown blade.
        // Markers are checked as exact floats; damage is never otherwise this value.
        internal static void Setup(Gun gun, GameObject bullet, float damageM)
        {
            Player p = gun.player;
            if (p == null || bullet == null) return;
            int kind = KindOf(damageM);
            ProjectileHit hit = bullet.GetComponent<ProjectileHit>();
            MoveTransform m = bullet.GetComponent<MoveTransform>();

            if (kind != 0 && hit != null)
            {
                // Each active kind multiplies in its own factor: with blood 2 and lance 1.5, a
                // shot with both hits for 3 times the base.
                float factor = ((kind & 1) != 0 ? Mathf.Max(0f, BlConfig.MeaBloodShot.Value) : 1f)
                         * ((kind & 2) != 0 ? Mathf.Max(0f, BlConfig.DeblaDamage.Value) : 1f); // a lance hits hot
                // Dividing by the marker undoes the marker already applied to the damage, leaving
                // exactly the configured factor.
                hit.damage *= factor / damageM;
            }

            if ((kind & 2) != 0) // a thunder lance: its own speed, and (not with Saeta) through walls
            {
                bool saeta = p.GetComponent<BlSaeta>() != null;
                if (m != null) m.localForce *= Mathf.Max(0.2f, BlConfig.DeblaSpeed.Value);
                if (!saeta && BlConfig.DeblaPierce.Value)
                {
                    RayCastTrail ray = bullet.GetComponent<RayCastTrail>();
                    // The wall-free mask is used only when the lance ignores walls; a Saeta lance
                    // never does.
                    if (ray != null) ray.mask = ray.ignoreWallsMask; // the mask that leaves out walls
                }
                bullet.AddComponent<BlLanceBullet>().Init(p, saeta);
            }

            if ((kind & 1) != 0) // a blood-forged shot: the glow goes out at the trigger
            {
                BlPrimedGlow glow = p.GetComponent<BlPrimedGlow>();
                if (glow != null) glow.Hide();
                if (p.GetComponent<BlThrow>() != null) // CUT & THROW — it leaves as a sword, not a shot
                {
                    if (m != null) m.localForce *= Mathf.Max(0.2f, BlConfig.ThrowSpeed.Value);
                    if (hit != null) hit.force *= Mathf.Max(0f, BlConfig.ThrowKnockback.Value);
                    bullet.AddComponent<BlThrownBlade>().Init(p);
                }
                else
                    bullet.AddComponent<BlBloodBullet>();
            }
        }

        // A marked shot hit: a lance gets its impact; a blood-forged shot or a thrown blade flashes crimson where it struck.
        internal static void OnHit(ProjectileHit ph, bool control, Vector2 point, Vector2 vel, int viewID, bool wasBlocked)
        {
            if (ph.ownPlayer == null) return;
            BlLanceBullet lance = ph.GetComponent<BlLanceBullet>();
            if (lance != null) lance.Impact(control, point);
            if (ph.GetComponent<BlBloodBullet>() != null || ph.GetComponent<BlThrownBlade>() != null)
            {
                Fx.Flash(point, 1.6f, BlColors.A(BlColors.Crimson, 0.85f), 0.14f);
                Fx.Sparks(point, -vel, 120f, 8, 4f, 10f, BlColors.Crimson, 0.25f, 0.12f);
            }
        }

        internal const float BothM = 1.8754883f; // the primed shot and the lance together
        internal const int KindBlood = 1;
        internal const int KindLance = 2;

        internal static int KindOf(float damageM)
        {
            // Exact comparison is deliberate: only the marker values themselves count, and any
            // other multiplier is an ordinary shot.
            if (damageM == BloodM) return 1;       // blood-forged only
            if (damageM == LanceM) return 2;       // thunder lance only
            if (damageM == BothM) return 3;        // both at once
            return 0;                              // ordinary shot
        }

        internal static float MarkerFor(int kind)
        {
            switch (kind)
            {
                case 1: return BloodM;
                case 2: return LanceM;
                case 3: return BothM;
                // Unknown kinds fall back to 1 so an ordinary shot's damage is unchanged.
                default: return 1f;                // ordinary: scales by 1
            }
        }
    }
}
