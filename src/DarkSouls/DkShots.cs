/*
 * Declares five empty marker components, which code such as DkParry tests for, and DkMoonWave, the
 * travelling crescent. Loose picks an aim and spawns the wave through RPCA_DkMoonWave locally and
 * on the other clients. Each client then moves its own copy in Update, erasing bullets across each
 * frame's swept capsule. Only the owner's local client runs Cut, which damages, smites and
 * launches each foe at most once per wave. Live lists the waves so ClearAll can destroy them.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.DarkSouls
{
    // Marker components for the dark cards.
    public class DkSoulArrow : MonoBehaviour { }
    public class DkCrystalSpear : MonoBehaviour { }
    public class DkSunlight : MonoBehaviour { }
    public class DkDarkmoon : MonoBehaviour { }
    public class DkChaosBlade : MonoBehaviour { }

    // Darkmoon Blade — a crescent of darkness flies straight along your aim, erases
    // bullets in its path, and each foe it passes takes damage, the dark Smite and a launch.
    public class DkMoonWave : MonoBehaviour
    {
        private Player owner;
        /// <summary>
        /// True only on the owner's own client; it gates Cut so hits are not applied once per
        /// client.
        /// </summary>
        private bool deciding;
        private Vector2 dir;
        private Vector2 pos;
        private float speed;
        private float travelled;
        private float range;
        private float width;
        private float nextTrail;
        /// <summary>
        /// PlayerIDs already hit, so a foe is cut once however many frames it overlaps.
        /// </summary>
        private readonly HashSet<int> cut = new HashSet<int>();
        private SpriteRenderer blade;
        private SpriteRenderer halo;
        /// <summary>
        /// Static, so ClearAll can reach waves from any round; each wave adds itself in Init and
        /// leaves in OnDestroy.
        /// </summary>
        private static readonly List<DkMoonWave> Live = new List<DkMoonWave>();

        internal static void ClearAll()
        {
            // Loops over a copy so Live can be cleared right away; the waves' later OnDestroy
            // calls then find nothing to remove.
            foreach (var w in new List<DkMoonWave>(Live)) if (w != null) Destroy(w.gameObject);
            Live.Clear();
        }

        // Loose from the shooter's own hand; network the spawn.
        internal static void Loose(Player p)
        {
            if (!DkUtil.Alive(p) || p.data.input == null) return;
            Vector2 aim = p.data.input.aimDirection;
            // The fallback order is current aim, then last aim, then right.
            if (aim.sqrMagnitude < 0.01f) aim = p.data.input.lastAimDirection;
            if (aim.sqrMagnitude < 0.01f) aim = Vector2.right;
            aim.Normalize();
            // Starts just outside the body so the crescent does not begin inside the shooter.
            Vector2 start = (Vector2)p.transform.position + aim * (Players.Radius(p) + 0.3f);
            RPCA_DkMoonWave(p.playerID, start.x, start.y, aim.x, aim.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(DkMoonWave), nameof(RPCA_DkMoonWave), p.playerID, start.x, start.y, aim.x, aim.y);
        }

        [UnboundRPC]
        public static void RPCA_DkMoonWave(int playerID, float x, float y, float dx, float dy)
        {
            Player p = Players.ById(playerID);
            // Each client builds its own wave object from the sent start and direction.
            if (p == null) return;
            new GameObject("GV_DkMoonWave").AddComponent<DkMoonWave>()
                .Init(p, new Vector2(x, y), new Vector2(dx, dy));
            Sfx.Play("dk_moon", 0.85f, Random.Range(0.96f, 1.05f));
        }

        private void Init(Player p, Vector2 from, Vector2 d)
        {
            owner = p;
            deciding = Players.IsLocal(p.data);
            dir = d.sqrMagnitude > 0.0001f ? d.normalized : Vector2.right;
            pos = from;
            // Floors on speed, range and width. At speed 20 and range 10, a wave lives 0.5 s.
            speed = Mathf.Max(5f, DkConfig.MoonSpeed.Value);
            range = Mathf.Max(1f, DkConfig.MoonRange.Value);
            width = Mathf.Max(0.5f, DkConfig.MoonWidth.Value);
            Live.Add(this);
            float ang = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            halo = DkFx.Make("MoonHalo", Visuals.GlowSprite, DkColors.A(DkColors.Darkmoon, 0.55f), 15, transform);
            halo.transform.localScale = new Vector3(width * 0.9f, width * 1.5f, 1f);
            var crescent = DkFx.CrescentSprite;
            if (crescent != null)
            {
                blade = DkFx.Make("MoonBlade", crescent, Color.white, 16, transform);
                // Scales the crescent so its height matches the wave's width.
                float f = width / Mathf.Max(0.01f, crescent.bounds.size.y);
                blade.transform.localScale = new Vector3(f, f, 1f);
            }
            else // no crescent art — a pale ring instead
            {
                blade = DkFx.Make("MoonBlade", Fx.RingSprite, DkColors.Moon, 16, transform);
                blade.transform.localScale = new Vector3(width * 0.6f, width, 1f);
            }
            // Turns the object so its x axis points along dir.
            transform.SetPositionAndRotation(pos, Quaternion.Euler(0f, 0f, ang));
            Fx.Flash(pos, width * 1.4f, DkColors.A(DkColors.Moon, 0.8f), 0.16f);
        }

        private void Update()
        {
            float step = speed * TimeHandler.deltaTime;
            // A zero step, as when game time is stopped, skips movement, trail and fading.
            if (step <= 0f) return;
            Vector2 old = pos;
            pos += dir * step;
            travelled += step;
            transform.position = pos;
            float half = width * 0.5f;
            try
            {
                // Erasing runs on every client along the segment moved this frame.
                Bullets.EraseInCapsule(old, pos, half, owner, DkColors.A(DkColors.Moon, 0.8f));
                if (deciding && DkUtil.Alive(owner)) Cut(old, pos, half);
            }
            catch (System.Exception e) { DkLog.Warn("moonwave", "Crescent: " + e.Message); }
            if (Time.time >= nextTrail)
            {
                nextTrail = Time.time + 0.03f;
                Vector2 side = new Vector2(-dir.y, dir.x);
                Fx.Drift(Visuals.StarSprite, pos + side * Random.Range(-half, half), -dir * 3f, 0.3f, Random.value < 0.5f ? DkColors.Moon : DkColors.Darkmoon, 0.4f, 300f, 15);
            }
            // Alpha is left·4, so the wave fades over the last quarter of its range: at 8.5 of 10
            // it is 0.6.
            float left = 1f - travelled / range;
            if (blade != null) blade.color = new Color(1f, 1f, 1f, Mathf.Clamp01(left * 4f));
            if (halo != null) halo.color = DkColors.A(DkColors.Darkmoon, 0.55f * Mathf.Clamp01(left * 4f));
            if (travelled >= range) Destroy(gameObject);
        }

        /// <summary>
        /// A foe is hit when its centre comes within half-width plus its own radius of this frame's
        /// segment.
        /// </summary>
        private void Cut(Vector2 a, Vector2 b, float half)
        {
            foreach (Player foe in DkUtil.Enemies(owner))
            {
                if (cut.Contains(foe.playerID)) continue;
                if (Bullets.DistanceToSegment(foe.transform.position, a, b) > half + Players.Radius(foe)) continue;
                cut.Add(foe.playerID);
                float scale = DkUtil.Scale(owner);
                DkUtil.Damage(owner, foe, dir, Mathf.Max(0f, DkConfig.MoonDamage.Value) * scale);
                float smite = Mathf.Max(0f, DkConfig.MoonSmite.Value) * scale;
                if (smite > 0f) DkShots.Smite(owner, foe, smite);
                // Pushes the foe along the wave with a slight upward tilt, at a fixed strength of
                // 12.
                DkNet.Launch(foe, (dir + Vector2.up * 0.3f).normalized * 12f);
                DkLog.Once("mooncut", "Darkmoon crescent cut a foe for the first time.");
            }
        }

        private void OnDestroy() => Live.Remove(this);
    }
}
