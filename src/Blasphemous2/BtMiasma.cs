/*
 * Surrounds the holder with a miasma cloud that damages enemy players on a fixed tick. Radius and
 * damage rate both grow with the capped copy count. Only the first copy works: it draws the ring,
 * haze and drifting motes on every client. On the owner's client it also deals damage each tick to
 * enemies whose body edge reaches the cloud, unless they are blocking.
 */
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous2
{
    /// <summary>Polluted Heart: an endless radius of miasma around the holder, ticking everyone else.</summary>
    public class BtMiasma : Technique
    {
        private float nextTick;
        private float moteTimer;
        private SpriteRenderer ring;
        private SpriteRenderer haze;

        internal float Radius
        {
            // Example: radius 3, 0.5 per copy, 3 copies gives 4; the result is never below 0.5.
            get { int n = Copies.Capped<BtMiasma>(player, BtConfig.MiMaxCopies.Value); return Mathf.Max(0.5f, BtConfig.MiRadius.Value + Mathf.Max(0f, BtConfig.MiRadiusPerCopy.Value) * (n - 1)); }
        }

        internal float Dps
        {
            get { int n = Copies.Capped<BtMiasma>(player, BtConfig.MiMaxCopies.Value); return Mathf.Max(0f, BtConfig.MiDps.Value + Mathf.Max(0f, BtConfig.MiDpsPerCopy.Value) * (n - 1)); }
        }

        private void Update()
        {
            // One aura per player: the first copy draws and deals it, sized by the copy count.
            if (GetComponent<BtMiasma>() != this) return;
            bool on = Alive && BodyVisibility.Visible(player);
            DrawAura(on);

            if (!IsLocal || !Alive || Time.time < nextTick) return;
            float interval = Mathf.Max(0.1f, BtConfig.MiTick.Value);
            nextTick = Time.time + interval;
            // Damage per tick is rate × interval × gun scale. At 10/s with a 0.5 s tick and scale
            // 1, each foe takes 5 per tick; the interval is floored at 0.1 s.
            float dmg = Dps * interval * DamageScale(Gun);
            if (dmg <= 0f) return;
            float radius = Radius;
            Vector2 origin = transform.position;
            foreach (Player q in BtPlayers.All())
            {
                if (!BtPlayers.IsEnemy(player, q)) continue;
                Vector2 d = (Vector2)q.transform.position - origin;
                // Measures to the foe's body edge, so a large body on the cloud's rim is still
                // hit.
                if (d.magnitude - Players.Radius(q) > radius) continue;       // beyond the cloud
                if (BtPlayers.Blocking(q) || q.data.healthHandler == null) continue; // a guarded foe shrugs it off
                // Pushes away from the holder, or upward when both stand on nearly the same point.
                q.data.healthHandler.CallTakeDamage((d.sqrMagnitude > 0.01f ? d.normalized : Vector2.up) * dmg, q.transform.position, null, player, true);
                BtLog.Once("miasma", "Polluted Heart's miasma hurt player " + q.playerID + " (" + Dps.ToString("0") + "/s, radius " + radius.ToString("0.0") + ").");
            }
        }

        private void DrawAura(bool visible)
        {
            if (!visible)
            {
                if (ring != null) ring.enabled = false;
                if (haze != null) haze.enabled = false;
                return;
            }
            if (ring == null) ring = BtFx.Make("MiasmaRing", Fx.RingSprite, BtColors.A(BtColors.Miasma, 0.45f), 3);
            if (haze == null) haze = BtFx.Make("MiasmaHaze", Visuals.GlowSprite, BtColors.A(BtColors.Rot, 0.16f), 2);
            ring.enabled = haze.enabled = true;
            Vector2 pos = transform.position;
            float radius = Radius;
            float pulse = 1f + 0.03f * Mathf.Sin(Time.time * 3f);
            ring.transform.position = pos;
            // Ring diameter tracks the radius with a 3% breathing pulse and a slow spin; the haze
            // is drawn slightly larger, at 2.2 radii.
            ring.transform.localScale = new Vector3(radius * 2f * pulse, radius * 2f * pulse, 1f);
            ring.transform.rotation = Quaternion.Euler(0f, 0f, Time.time * 20f);
            haze.transform.position = pos;
            haze.transform.localScale = Vector3.one * radius * 2.2f;

            moteTimer -= Time.deltaTime;
            if (moteTimer > 0f) return;
            // A mote is spawned about every 0.07 s inside 90% of the radius, drifting upward; 60%
            // use the miasma colour and the rest the rot colour.
            moteTimer = 0.07f;
            Vector2 at = pos + UnityEngine.Random.insideUnitCircle * radius * 0.9f;
            Fx.Drift(Visuals.GlowSprite, at, new Vector2(UnityEngine.Random.Range(-0.4f, 0.4f), UnityEngine.Random.Range(0.6f, 1.6f)),
                     UnityEngine.Random.Range(0.35f, 0.7f), UnityEngine.Random.value < 0.6f ? BtColors.A(BtColors.Miasma, 0.55f) : BtColors.A(BtColors.Rot, 0.6f),
                     UnityEngine.Random.Range(0.6f, 1.1f));
        }

        private void OnDisable()
        {
            // Destroying the visuals here lets DrawAura recreate them lazily when the aura is
            // shown again.
            if (ring != null) UnityEngine.Object.Destroy(ring.gameObject);
            if (haze != null) UnityEngine.Object.Destroy(haze.gameObject);
            ring = null;
            haze = null;
        }

        private void OnDestroy() { OnDisable(); }
    }
}
