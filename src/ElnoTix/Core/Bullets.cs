/*
 * Records each bullet's components and owner when it is added and keeps them in one shared list.
 * Callers can read that list or destroy bullets near a line segment. Prune drops entries whose
 * GameObject is destroyed or inactive, at most once per frame, when the list is read or reaches
 * 256 entries.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Core
{
    // Registry of live projectiles, filled by the Gun.BulletInit patch below.
    // All returns pruned entries.
    internal static class Bullets
    {
        internal sealed class Entry
        {
            public UnityEngine.GameObject Go;
            public MoveTransform Move;
            public ProjectileHit Hit;
            public Player Owner;
            public int Id;
        }

        private static readonly List<Entry> Live = new List<Entry>();
        private static int lastPruneFrame = -1;

        internal static void Add(UnityEngine.GameObject bullet, Player owner)
        {
            if (bullet == null) return;
            // If a prune already ran this frame, the list can grow past 256 entries until the next
            // frame.
            if (Live.Count >= 256) Prune();
            Live.Add(new Entry
            {
                Go = bullet,
                Move = bullet.GetComponent<MoveTransform>(),
                Hit = bullet.GetComponent<ProjectileHit>(),
                Owner = owner,
                Id = bullet.GetInstanceID(),
            });
        }

        private static void Prune()
        {
            if (lastPruneFrame == Time.frameCount) return;
            lastPruneFrame = Time.frameCount;
            Live.RemoveAll(delegate(Entry e)
            {
                return e.Go == null || !e.Go.activeInHierarchy;
            });
        }

        internal static List<Entry> All()
        {
            Prune();
            // Returns a fresh copy, so callers may keep or change it without touching the
            // registry.
            return new List<Entry>(Live);
        }

        // Live references, no copy. Iterate only, do not retain, not thread-safe.
        internal static List<Entry> AllNoCopy()
        {
            Prune();
            return Live;
        }

        internal static bool IsEnemyOf(Entry e, Player p)
        {
            if (e == null || p == null || Unstoppable.Is(e.Go)) return false;
            // Ownerless bullets count as enemies; bullets of p itself or of its team do not.
            return e.Owner == null || (e.Owner != p && e.Owner.teamID != p.teamID);
        }

        internal static void Erase(Entry e, UnityEngine.Color poof)
        {
            if (e == null || e.Go == null) return;
            ElnoTix.Core.Fx.Flash(e.Go.transform.position, 0.7f, poof, 0.12f);
            // Destroy takes effect at the end of the frame, and a later prune drops the entry once
            // the object reads as null.
            UnityEngine.Object.Destroy(e.Go);
        }

        // Destroys registered bullets within radius of segment ab. If protect is set, bullets it owns or teams with survive.
        internal static int EraseInCapsule(Vector2 a, Vector2 b, float radius, Player protect, UnityEngine.Color poof)
        {
            int n = 0;
            foreach (var e in All())
            {
                if (e.Go == null || Unstoppable.Is(e.Go)) continue;
                // With protect null, every bullet not marked Unstoppable is erased.
                if (protect != null && !IsEnemyOf(e, protect)) continue;
                if (DistanceToSegment(e.Go.transform.position, a, b) > radius) continue;
                Erase(e, poof);
                n++;
            }
            return n;
        }

        internal static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            var ab = b - a;
            float len2 = ab.sqrMagnitude;
            // Segments shorter than about 0.001 fall back to plain point distance.
            if (len2 < 1e-6f) return Vector2.Distance(p, a);
            // The projection is clamped to the segment. With a=(0,0), b=(4,0) and p=(6,3), t=1.5
            // clamps to 1, giving distance √13 ≈ 3.61.
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / len2);
            return Vector2.Distance(p, a + ab * t);
        }
    }

    // Registers every bullet a gun initializes.
    [HarmonyPatch(typeof(Gun), "BulletInit")]
    internal static class BulletInitPatch
    {
        private static void Postfix(Gun __instance, UnityEngine.GameObject bullet)
        {
            // A failure here is logged instead of thrown into the game's bullet setup.
            try
            {
                Bullets.Add(bullet, __instance != null ? __instance.player : null);
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogWarning("Bullet registry: " + ex.Message);
            }
        }
    }
}
