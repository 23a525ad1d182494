/*
 * Plays a dematerializer shot as a self-driving scene object. Begin records the geometry,
 * registers the shot and runs the first Step at once, and Update then advances its age every
 * frame. Step moves through phases by age: flight, where the bolt slides from the start toward the
 * stick point leaving beam segments; then, for a miss, a fizzle and destruction; or, for a hit, an
 * arming period, a capsule carve between a and b, and a fading after-glow before destruction. The
 * static Live list lets ClearAll remove every shot and optionally force pending carves, and
 * OnDestroy keeps that list and the sprites tidy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElnoTix.Sections.TheFinals
{
    // Dematerializer shot: a bolt flies to the impact point, a device sticks there,
    // arms briefly and then carves a capsule out of the terrain. A miss fizzles.
    public class TfDematShot : MonoBehaviour
    {
        /// <summary>
        /// Seconds after landing before the carve happens; also the span over which the glow and
        /// ring grow in DrawDevice.
        /// </summary>
        private const float ArmTime = 0.25f;
        /// <summary>
        /// Seconds the device stays, fading, after the carve, so a hit shot lives flight + ArmTime
        /// + AfterLife seconds in total.
        /// </summary>
        private const float AfterLife = 1.4f;

        /// <summary>
        /// Shots not yet destroyed: added in Begin and removed in OnDestroy, so ClearAll can reach
        /// them.
        /// </summary>
        private static readonly List<TfDematShot> Live = new List<TfDematShot>();

        /// <summary>
        /// from is the bolt's start, stick where the device lands, a and b the capsule ends, into
        /// the unit direction that orients the device, and last the bolt's previous drawn position
        /// for its trail.
        /// </summary>
        private UnityEngine.Vector2 from, stick, a, b, into, last;
        private float radius, flight, age;
        private bool hit, carved;
        private UnityEngine.SpriteRenderer bolt, device, core, glow, ring;

        internal static void Begin(bool hit, UnityEngine.Vector2 from, UnityEngine.Vector2 a, UnityEngine.Vector2 b, float radius, float flight)
        {
            var shot = new GameObject("GV_TfDematShot").AddComponent<TfDematShot>();
            shot.hit = hit;
            shot.from = shot.last = from;
            shot.a = a; shot.b = b; shot.radius = radius; shot.flight = flight;
            UnityEngine.Vector2 span = b - a;
            UnityEngine.Vector2 approach = a - from;
            // The direction falls back from the capsule axis to the approach direction and then to
            // straight down, so it is always a unit vector; a, b and from all equal gives
            // Vector2.down.
            shot.into = span.sqrMagnitude > 1e-06f ? span.normalized
                : approach.sqrMagnitude > 1e-06f ? approach.normalized : UnityEngine.Vector2.down;
            // A hit embeds the device 0.3 units past a along into; a miss stays at a.
            shot.stick = hit ? a + shot.into * 0.3f : a;
            Live.Add(shot);
            // With a positive flight this draws the bolt at from on the spawn frame; with zero
            // flight it goes straight to the landing phases.
            shot.Step();
        }

        internal static void ClearAll(bool finishCarves)
        {
            // A copy of the list is iterated, and entries whose objects are already destroyed
            // compare equal to null and are skipped.
            foreach (var s in Live.ToArray())
            {
                if (s == null) continue;
                // With finishCarves set, a hit shot still flying or arming carves its terrain now
                // without effects, so the terrain change still happens although the shot is
                // removed.
                if (finishCarves && s.hit && !s.carved) s.Carve(false);
                UnityEngine.Object.Destroy(s.gameObject);
            }
            Live.Clear();
        }

        private void Update()
        {
            age += UnityEngine.Time.deltaTime;
            Step();
        }

        private void Step()
        {
            if (age < flight)
            {
                // Progress is age / flight; flight 0.5 and age 0.2 puts the bolt 40% of the way.
                // The guard keeps the division away from zero.
                Fly(UnityEngine.Vector2.Lerp(from, stick, flight > 0f ? age / flight : 1f));
                return;
            }
            // Once landed, the bolt is hidden; OnDestroy removes it with the shot.
            if (bolt != null) bolt.enabled = false;
            if (!hit)
            {
                Fizzle();
                Destroy(gameObject);
                return;
            }
            // t is the time since landing; flight 0.5 and age 0.8 give t 0.3, past ArmTime 0.25,
            // so the carve fires on that step, and the shot ends at t 1.65. The carved flag keeps
            // the carve to one, including after ClearAll.
            float t = age - flight;
            if (!carved && t >= ArmTime) Carve(true);
            if (t >= ArmTime + AfterLife) { Destroy(gameObject); return; }
            DrawDevice(t);
        }

        private void Fly(UnityEngine.Vector2 at)
        {
            // The bolt sprite is created lazily on the first flight step.
            if (bolt == null)
                bolt = ElnoTix.Core.Fx.MakeSprite("GV_TfDematBolt", ElnoTix.Util.Visuals.GlowSprite,
                    TfColors.A(TfColors.Violet, 0.95f), 17);
            bolt.transform.position = at;
            bolt.transform.localScale = UnityEngine.Vector3.one * 0.7f;
            // A beam segment is drawn only when the bolt moved more than 0.01 units since the
            // previous step, building a trail of short beams.
            if ((at - last).sqrMagnitude > 0.0001f)
                ElnoTix.Core.Fx.Beam(last, at, 0.14f, TfColors.A(TfColors.Cyan, 0.8f), 0.12f);
            last = at;
        }

        private void DrawDevice(float t)
        {
            // Device, core, glow and ring are made together on the first step after landing, with
            // the landing sound and sparks thrown back along -into; device stands in as the marker
            // for all four.
            if (device == null)
            {
                glow = ElnoTix.Core.Fx.MakeSprite("GV_TfDematGlow", ElnoTix.Util.Visuals.GlowSprite,
                    TfColors.A(TfColors.Violet, 0.6f), 15);
                ring = ElnoTix.Core.Fx.MakeSprite("GV_TfDematRing",
                    ElnoTix.Core.Fx.Sprite("tf_phase") ?? ElnoTix.Core.Fx.RingSprite,
                    TfColors.A(TfColors.Violet, 0.9f), 16);
                device = ElnoTix.Core.Fx.MakeSprite("GV_TfDematDevice", ElnoTix.Util.Visuals.DotSprite,
                    new UnityEngine.Color(0.16f, 0.15f, 0.2f, 1f), 17);
                core = ElnoTix.Core.Fx.MakeSprite("GV_TfDematCore", ElnoTix.Util.Visuals.DotSprite,
                    UnityEngine.Color.white, 18);
                ElnoTix.Util.Sfx.Play("tf_hook", 0.45f, 1.5f);
                ElnoTix.Core.Fx.Sparks(stick, -into, 120f, 8, 3f, 8f, TfColors.Cyan, 0.25f, 0.1f);
            }
            // arm rises 0 to 1 over ArmTime; fade stays 1 until the carve, then falls to 0 over
            // AfterLife, e.g. t 0.95 gives 1 - 0.7 / 1.4 = 0.5.
            float arm = UnityEngine.Mathf.Clamp01(t / ArmTime);
            float fade = carved ? UnityEngine.Mathf.Clamp01(1f - (t - ArmTime) / AfterLife) : 1f;
            // Rotates the device to point along into; into (0, -1) gives -90 degrees.
            float angle = UnityEngine.Mathf.Atan2(into.y, into.x) * UnityEngine.Mathf.Rad2Deg;

            device.transform.position = stick;
            device.transform.rotation = UnityEngine.Quaternion.Euler(0f, 0f, angle);
            device.transform.localScale = new UnityEngine.Vector3(0.32f, 0.6f, 1f);
            device.color = new UnityEngine.Color(0.16f, 0.15f, 0.2f, fade);

            core.transform.position = stick;
            core.transform.localScale = UnityEngine.Vector3.one * (0.2f + 0.08f * UnityEngine.Mathf.Sin(age * 40f));
            // The core flickers between violet and white, switching every 3 frames.
            core.color = TfColors.A(UnityEngine.Time.frameCount % 6 < 3 ? TfColors.Violet : UnityEngine.Color.white, fade);

            glow.transform.position = stick;
            // The glow grows from 1.2 to 1.2 + radius while arming and pulses by ±10%.
            glow.transform.localScale = UnityEngine.Vector3.one * (1.2f + radius * arm) * (0.9f + 0.1f * UnityEngine.Mathf.Sin(age * 25f));
            glow.color = TfColors.A(TfColors.Violet, 0.55f * fade);

            // Before the carve the ring sits on the device; from the carve on it sits at the
            // capsule midpoint.
            ring.transform.position = UnityEngine.Vector2.Lerp(stick, (a + b) * 0.5f, carved ? 1f : 0f);
            ring.transform.rotation = UnityEngine.Quaternion.Euler(0f, 0f, age * 220f);
            // The ring grows from 0.4 to radius * 2.2 while arming, then holds that size.
            float size = carved ? radius * 2.2f : UnityEngine.Mathf.Lerp(0.4f, radius * 2.2f, arm);
            ring.transform.localScale = new UnityEngine.Vector3(size, size, 1f);
            ring.color = TfColors.A(UnityEngine.Time.frameCount % 8 < 4 ? TfColors.Violet : TfColors.Cyan, 0.9f * fade);
        }

        private void Carve(bool effects)
        {
            // Set first so neither Step nor ClearAll carves this shot twice.
            carved = true;
            // When the capsule call returns 0, ExplainNoCarve is shown just past the device.
            if (TfTerrain.Capsule(a, b, radius, "Dematerializer") == 0)
                TfTerrain.ExplainNoCarve(stick + into * 0.15f, "Dematerializer");
            // ClearAll passes false, so forced carves change terrain without flashes, particles or
            // sound.
            if (!effects) return;

            UnityEngine.Vector2 mid = (a + b) * 0.5f;
            ElnoTix.Core.Fx.Flash(stick, radius * 2.4f, TfColors.A(TfColors.Violet, 0.8f), 0.25f);
            ElnoTix.Core.Fx.Ring(stick, 0.3f, radius * 2.4f, TfColors.A(TfColors.Cyan, 0.85f), 0.35f);
            ElnoTix.Core.Fx.Ring(mid, 0.3f, radius * 2.2f, TfColors.A(TfColors.Violet, 0.8f), 0.45f);
            float len = UnityEngine.Vector2.Distance(a, b);
            for (int i = 0; i < 22; i++)
            {
                // Particles are scattered along into from a over the capsule length, within radius
                // of that axis, and drift back along -into.
                UnityEngine.Vector2 p = a + into * UnityEngine.Random.Range(0f, len) + UnityEngine.Random.insideUnitCircle * radius;
                UnityEngine.Color c = i % 3 == 0 ? TfColors.Cyan : TfColors.Violet;
                ElnoTix.Core.Fx.Drift(ElnoTix.Util.Visuals.DotSprite, p,
                    -into * UnityEngine.Random.Range(0.5f, 2.5f) + UnityEngine.Random.insideUnitCircle * 1.2f,
                    UnityEngine.Random.Range(0.1f, 0.24f), TfColors.A(c, 0.9f), UnityEngine.Random.Range(0.5f, 1f), 0f, 17);
            }
            ElnoTix.Util.Sfx.Play("tf_demat", 0.85f, UnityEngine.Random.Range(0.94f, 1.04f));
        }

        private void Fizzle()
        {
            ElnoTix.Core.Fx.Ring(stick, 0.2f, 1.1f, TfColors.A(TfColors.Violet, 0.8f), 0.25f);
            ElnoTix.Core.Fx.Sparks(stick, into, 360f, 8, 2f, 5f, TfColors.Violet, 0.3f, 0.09f);
        }

        private void OnDestroy()
        {
            // Removing here keeps Live accurate however the shot ends; the sprites are separate
            // objects, so each is destroyed explicitly.
            Live.Remove(this);
            if (bolt != null) Destroy(bolt.gameObject);
            if (device != null) Destroy(device.gameObject);
            if (core != null) Destroy(core.gameObject);
            if (glow != null) Destroy(glow.gameObject);
            if (ring != null) Destroy(ring.gameObject);
        }
    }
}
