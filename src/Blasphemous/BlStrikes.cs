using System;
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous
{
    // Litany and Decree. Ranged strikes with a delay: the area is marked, then either a lightning bolt crashes
    // down (litany) or the Nameless Guardian's blade falls (decree). The strike is fired once and replayed by every client,
    // so owner and observer see the same thing; the owner's client deals damage to the enemies in the area when it lands.
    public static class BlStrikes
    {
        internal const int KindBolt = 0;     // a circle at the point plus a column rising upward from it
        internal const int KindGuardian = 1; // a circle of the given radius at the point

        // A litany strike: the holder asks for a bolt at a point.
        internal static void Bolt(Player owner, Vector2 at, float delay, float damage, bool saeta)
        {
            if (owner == null) return;

            // The bolt scales with the holder's own gun damage, same as its shots.
            Gun g = owner.data != null && owner.data.weaponHandler != null ? owner.data.weaponHandler.gun : null;
            // Negative configured damage is floored to 0 before scaling, so a bolt never heals.
            float scaled = Mathf.Max(0f, damage) * Technique.DamageScale(g);
            // The splash radius is floored at 0.2 and the column half-width at 0.1, so a zero or
            // negative setting still leaves an area that can be hit.
            Send(owner, KindBolt, at, delay, scaled, Mathf.Max(0.2f, BlConfig.TarSplash.Value), Mathf.Max(0.1f, BlConfig.TarRadius.Value), 0f);
        }

        // A decree strike: the Guardian brings its blade down at a point.
        internal static void Guardian(Player owner, Vector2 at, float windup, float damage, float radius, float knock)
        {
            Send(owner, KindGuardian, at, windup, damage, radius, 0f, knock);
        }

        static void Send(Player owner, int kind, Vector2 at, float delay, float damage, float radius, float width, float knock)
        {
            // The local copy runs first and straight away, so a single-player or offline game gets
            // the strike too; the RPC goes only to others, which keeps the sender from landing it
            // twice.
            BlRpcStrike(owner.playerID, kind, at.x, at.y, delay, damage, radius, width, knock);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(BlStrikes), nameof(BlRpcStrike),
                    new object[] { owner.playerID, kind, at.x, at.y, delay, damage, radius, width, knock });
        }

        [UnboundRPC]
        public static void BlRpcStrike(int ownerID, int kind, float x, float y, float delay, float damage, float radius, float width, float knock)
        {
            // Strikes are keyed by player ID, not by reference, because that is what survives the
            // trip over the network; an unknown ID drops the strike.
            Player owner = Players.ById(ownerID);
            if (owner == null) return;
            if (!Players.IsLocal(owner.data)) BlLog.Once("strikerpc", "Received a prayer strike from another client.");

            BlStrike s = new BlStrike
            {
                OwnerID = ownerID, Kind = kind, Pos = new Vector2(x, y),
                LandAt = Time.time + Mathf.Max(0f, delay),
                Damage = damage, Radius = radius, Width = width, Knock = knock,
            };
            // A failing visual only logs; the strike is still queued so its damage is not lost
            // with the effect.
            try
            {
                // A plain named object carrying the strike's visual; it removes itself after the strike lands.
                GameObject go = new GameObject("GV_BlStrike");
                s.Fx = go.AddComponent<BlStrikeFx>();
                s.Fx.Init(kind, s.Pos, Mathf.Max(0f, delay), radius, width);
            }
            catch (Exception e) { BlLog.Warn("strikefx", "Strike visual: " + e.Message); }

            Pending.Add(s);
            BlRunner.Ensure();
        }

        // Called every frame by BlRunner: flushes the fervour siphon, then lands every strike that has come due.
        internal static void Tick()
        {
            // The fervour flush rides this per-frame tick, so it runs even while no strike is
            // pending.
            BlFervour.FlushAll();
            if (Pending.Count == 0) return;
            float now = Time.time;
            // Walking backwards lets RemoveAt drop a landed strike without skipping the one after
            // it.
            for (int i = Pending.Count - 1; i >= 0; i--)
            {
                BlStrike s = Pending[i];
                if (now < s.LandAt) continue;
                Pending.RemoveAt(i);
                // The landing effect plays on every client, while the damage below is dealt only
                // on the owner's machine, so each hit is counted once.
                if (s.Fx != null) s.Fx.Land();
                Player owner = Players.ById(s.OwnerID);
                // A strike whose owner has left still shows its effect but deals nothing.
                if (owner == null || owner.data == null || !Players.IsLocal(owner.data)) continue; // owner's machine deals the damage
                try { Land(owner, s); } catch (Exception e) { BlLog.Warn("strikeland", "Strike damage: " + e.Message); }
            }
        }

        static void Land(Player owner, BlStrike s)
        {
            foreach (Player p in BlNet.Enemies(owner))
            {
                Vector2 delta = (Vector2)p.transform.position - s.Pos;
                float margin = Players.Radius(p);
                // Both tests widen the area by the target's own radius, so a body that only grazes
                // the edge still counts.
                bool hit;
                // Delta.y >= -margin makes the column open upward without limit, so a bolt hits
                // anyone above the point within its half-width, at any height.
                if (s.Kind == KindBolt)
                    hit = delta.magnitude <= s.Radius + margin                              // close
                        || (Mathf.Abs(delta.x) <= s.Width + margin && delta.y >= -margin);   // anywhere in its column
                else
                    hit = delta.magnitude <= s.Radius + margin;
                if (!hit) continue;

                // A target dead on centre (delta.x of 0) is thrown to the right rather than given
                // a zero sign; a bolt that lands almost on top of a target pushes it straight up
                // instead of along a near-zero vector.
                Vector2 dir = s.Kind == KindGuardian
                    ? new Vector2(Mathf.Sign(delta.x == 0f ? 1f : delta.x), 0.6f)           // a blow: out sideways, up
                    : (delta.sqrMagnitude > 0.01f ? delta : Vector2.up);
                if (BlNet.Deal(owner, p, dir, s.Damage, s.Knock, true))
                    BlLog.Once(s.Kind == KindBolt ? "bolthit" : "guardhit",
                        s.Kind == KindBolt ? "A lightning bolt struck a foe." : "The Nameless Guardian's blade struck a foe.");
            }
        }

        internal static void ClearAll()
        {
            // The visual normally removes itself, so queued strikes must have theirs destroyed
            // here or their markers would stay.
            foreach (var s in Pending) if (s.Fx != null) UnityEngine.Object.Destroy(s.Fx.gameObject);
            Pending.Clear();
        }

        private static readonly List<BlStrike> Pending = new List<BlStrike>();
    }

    // The strike's visual, one per strike: the marker for the whole warning, then the landing effect when it hits.
    // Every sprite falls back to a built-in shape when it is missing.
    public class BlStrikeFx : MonoBehaviour
    {
        const float LandLife = 0.32f; // seconds the mark lingers after it lands

        int kind;
        Vector2 pos;
        float age;
        float delay;
        float radius;
        float width;
        /// <summary>
        /// This doubles as the state flag: below zero the strike is still warning, from zero up it
        /// counts seconds since it landed.
        /// </summary>
        float landedAge = -1f; // < 0 while it is still warning

        SpriteRenderer a; // the rune at the point (bolt) / the Guardian's blade (guardian)
        SpriteRenderer b; // the beam column (bolt) / the gold halo (guardian)
        SpriteRenderer c; // the glow under the guardian's strike

        // whether the bolt's strip sprite runs vertically
        bool vertical;

        internal void Init(int k, Vector2 at, float warn, float r, float w)
        {
            kind = k;
            pos = at;
            delay = warn;
            radius = r;
            width = w;
            if (kind == BlStrikes.KindBolt)
            {
                // the rune (a ring when there is no rune sprite); swells and turns over the warning
                Sprite rune = Fx.Sprite("bl_rune", 0.5f, 0.5f) ?? Fx.RingSprite;
                a = BlFx.Make("Rune", rune, BlColors.A(BlColors.Gold, 0f), 15, null);
                a.transform.position = at;
                // the column that will come: a beam from the point up to above the map
                b = BlFx.Make("Column", Fx.BeamSprite, BlColors.A(BlColors.PaleGold, 0f), 14, null);
                // Width is a half-width (Land tests |dx| <= Width), so the drawn column is twice
                // as wide.
                Fx.Stretch(b, at, new Vector2(at.x, MapBounds.Top + 2f), width * 2f);
                Sfx.Play("bl_rune", 0.45f, UnityEngine.Random.Range(0.95f, 1.08f));
            }
            else
            {
                // the Guardian's blade (a sword or a beam when it is missing), a halo above it and a glow on the ground
                Sprite hand = Fx.Sprite("bl_guardian", 0.5f, 0f) ?? Fx.Sprite("bl_sword", 0.5f, 0.5f) ?? Fx.BeamSprite;
                a = BlFx.Make("Guardian", hand, BlColors.A(Color.white, 0f), 19, null);
                b = BlFx.Make("Halo", Fx.RingSprite, BlColors.A(BlColors.Gold, 0f), 18, null);
                c = BlFx.Make("GuardGlow", Visuals.GlowSprite, BlColors.A(BlColors.PaleGold, 0f), 13, null);
                c.transform.position = at;
                c.transform.localScale = Vector3.one * radius * 2.4f;
                Sfx.Play("bl_choir", 0.8f, 1f);
            }
            // Posing once now keeps the first frame from showing the default transform before
            // Update runs.
            Pose();
        }

        // Called by BlStrikes the moment the strike lands: the effect itself (the damage is dealt where it lands).
        internal void Land()
        {
            landedAge = 0f;
            if (kind == BlStrikes.KindBolt)
            {
                if (a != null) a.enabled = false;
                Vector2 top = new Vector2(pos.x, MapBounds.Top + 2f);
                // the bolt's strip sprite when there is one, otherwise the plain beam
                Sprite strip = Fx.StripSprite("bl_bolt", out vertical);
                if (b != null)
                {
                    if (strip != null)
                    {
                        b.sprite = strip;
                        Fx.PlaceStrip(b, vertical, pos, top, width * 2f);
                        b.color = Color.white;
                    }
                    else
                    {
                        Fx.Stretch(b, pos, top, width * 2f);
                        b.color = BlColors.Holy;
                    }
                }
                Fx.Beam(pos, top, width * 0.7f, BlColors.A(BlColors.Holy, 1f), 0.2f);
                BlFx.Burst(pos, radius * 1.6f, BlColors.Holy, BlColors.Bolt, 16);
                Fx.Shake(Vector2.down * 1.1f);
                Sfx.Play("bl_thunder", 0.85f, UnityEngine.Random.Range(0.92f, 1.08f));
            }
            else
            {
                Sprite slash = Fx.Sprite("bl_slash", 0.5f, 0.5f);
                if (slash != null) Fx.Spawn(slash, pos + Vector2.up * radius * 0.2f, -90f, radius * 1.4f, radius * 2.3f, BlColors.A(BlColors.PaleGold, 1f), 0.3f, 20);
                BlFx.Burst(pos, radius * 1.4f, BlColors.PaleGold, BlColors.Gold, 18);
                Fx.Ring(pos, radius * 0.3f, radius * 2.2f, BlColors.A(BlColors.Holy, 0.9f), 0.35f);
                Fx.Shake(Vector2.down * 1.6f);
                Sfx.Play("bl_heavy", 1f, 0.8f);
            }
        }

        void Update()
        {
            age += Time.deltaTime;
            if (landedAge >= 0f)
            {
                landedAge += Time.deltaTime;
                if (landedAge >= LandLife) { UnityEngine.Object.Destroy(gameObject); return; }
            }
            else if (age > delay + 2f)
            {
                UnityEngine.Object.Destroy(gameObject); // a safety net: the strike should have landed by now
                return;
            }
            Pose();
        }

        void Pose()
        {
            // A near-zero delay counts as fully warned straight away, which avoids dividing by
            // zero.
            float warn = delay > 0.001f ? Mathf.Clamp01(age / delay) : 1f;
            if (kind == BlStrikes.KindBolt)
            {
                if (landedAge < 0f)
                {
                    // a turning rune over a brightening column
                    if (a != null)
                    {
                        // The rune starts at 1.25 times its size and shrinks to 1.0 times when
                        // due; with radius 1 that is 2.75 down to 2.2.
                        float s = radius * 2.2f * (1.25f - 0.25f * warn);
                        a.transform.localScale = new Vector3(s, s, 1f);
                        a.transform.rotation = Quaternion.Euler(0f, 0f, -age * 240f);
                        a.color = BlColors.A(BlColors.Gold, Mathf.Min(1f, warn * 3f));
                    }
                    if (b != null) b.color = BlColors.A(BlColors.PaleGold, 0.12f + 0.18f * warn + 0.08f * Mathf.Sin(age * 40f));
                }
                else if (b != null)
                {
                    float t = 1f - landedAge / LandLife;
                    bool on = Mathf.Sin(landedAge * 90f) > -0.3f; // flicker bright
                    b.color = new Color(1f, 1f, 1f, on ? t : t * 0.4f);
                }
            }
            else
            {
                // the blade falls: from above to the ground over the warning, then fades after it lands
                float drop = landedAge >= 0f ? 1f : warn * warn * warn;
                float height = 9f * (1f - drop);
                float size = Mathf.Max(1.2f, radius * 0.95f);
                if (a != null)
                {
                    a.transform.position = pos + Vector2.up * (height + 0.2f);
                    a.transform.localScale = new Vector3(size, size, 1f);
                    float al = landedAge >= 0f ? 1f - landedAge / LandLife : Mathf.Min(0.9f, warn * 2f);
                    a.color = BlColors.A(Color.white, al);
                }
                if (b != null)
                {
                    b.transform.position = pos + Vector2.up * (height + size * 2.6f);
                    float hs = size * (1.3f + 0.08f * Mathf.Sin(age * 12f));
                    b.transform.localScale = new Vector3(hs, hs * 0.45f, 1f);
                    b.color = BlColors.A(BlColors.Gold, landedAge >= 0f ? 0f : Mathf.Min(0.95f, warn * 2f));
                }
                if (c != null) c.color = BlColors.A(BlColors.PaleGold, landedAge >= 0f ? 0.4f * (1f - landedAge / LandLife) : 0.25f * warn);
            }
        }

        void OnDestroy()
        {
            // The renderers are separate objects, not children of this one, so they must be
            // destroyed here or they would outlive the strike.
            foreach (var r in new[] { a, b, c })
                if (r != null) UnityEngine.Object.Destroy(r.gameObject);
        }
    }
}
