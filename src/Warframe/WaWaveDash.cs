/*
 * Creates and runs travelling waves for the Exalted Blade ability, and reports whether a player
 * holds another weapon card. Spawn builds a WaWave with speed, range, height and damage taken from
 * config, with damage scaled by the owner's gun scale and, for fire waves, by a multiplier. Each
 * frame, Update tests hits over the span the wave is about to cover, then moves it and redraws its
 * two unparented sprites. A static list tracks live waves so ClearAll can remove them.
 * WaWeapon.OwnsOtherWeapon checks gun-replacer cards plus a fixed pair of names, skipping the
 * caller's own card.
 */
using System;
using System.Collections.Generic;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using ElnoTix.Weapons;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Warframe
{
    // ------------------------------------------------------------------
    //  Exalted Blade — Wave Dash. A prolonged cleave released under the
    //  aim cone: a lingering damaging wave that advances through the mark
    //  and passes through walls. On Mea Culpa the greatsword is wreathed
    //  in Solar Rail flame and the wave burns.
    // ------------------------------------------------------------------

    /// <summary>A travelling wave. Pure local simulation: every client creates it and hit detection runs
    /// only on the wielder's client, damage syncing through the ordinary launch/damage paths.
    /// No per-frame networking, no server object.</summary>
    public class WaWave : MonoBehaviour
    {
        internal static void Spawn(Player owner, Vector2 from, Vector2 dir, bool fire)
        {
            var go = new GameObject("GV_WaWave");
            var w = go.AddComponent<WaWave>();
            w.owner = owner;
            // Whether this client owns the wave is decided once, at spawn.
            w.isOwner = Players.IsLocal(owner.data);
            w.fire = fire;
            w.pos = from;
            w.dir = dir;
            float s = WaAim.Scale(owner);
            w.speed = Mathf.Max(5f, WaCfg.EbWaveSpeed.Value);
            w.range = Mathf.Max(2f, WaCfg.EbWaveRange.Value);
            w.height = Mathf.Max(0.5f, WaCfg.EbWaveHeight.Value) * s;
            // Example: base 40, gun scale 1 and a CbWave of 1.5 on a fire wave give 60.
            w.damage = Mathf.Max(0f, WaCfg.EbWaveDamage.Value) * WaNet.GunScale(owner)
                       * (fire ? Mathf.Max(0f, WaCfg.CbWave.Value) : 1f);
            w.glow = WaFx.Make("WaveGlow", WaFx.Glow, WaColors.A(fire ? WaColors.Ember : WaColors.Azure, 0.5f), 15, null);
            w.body = WaFx.Make("WaveBody", WaFx.Wave, fire ? new Color(1f, 0.7f, 0.35f, 1f) : Color.white, 16, null);
            All.Add(w);
            // Drawing once at spawn places the sprites before the first Update runs.
            w.Draw(0f);
        }

        internal static void ClearAll()
        {
            // Iterates over a copy and then clears the list, because Destroy is deferred and
            // OnDestroy has not yet removed the waves.
            foreach (var w in All.ToArray()) if (w != null) Destroy(w.gameObject);
            All.Clear();
        }

        private static readonly List<WaWave> All = new List<WaWave>();
        /// <summary>
        /// Holds the player IDs this wave has already struck, so each player is hit at most once.
        /// </summary>
        private readonly HashSet<int> hits = new HashSet<int>();
        private Player owner;
        private bool isOwner, fire;
        private Vector2 pos, dir;
        private float speed, range, travelled, height, damage;
        private float sparkTimer;
        private SpriteRenderer body, glow;

        private void Update()
        {
            float dt = Time.deltaTime;
            // The range check runs before moving, so the wave ends on the frame after it has
            // covered its range.
            if (owner == null || travelled >= range) { Destroy(gameObject); return; }
            float step = speed * dt;
            // Hits are tested over this frame's step before moving, so a fast wave cannot jump
            // past a player.
            if (isOwner) Hits(step);
            pos += dir * step;
            travelled += step;
            // The only stop besides range is leaving the map bounds by more than 6 units; there is
            // no wall test.
            if (!MapBounds.Contains(pos, 6f)) { Destroy(gameObject); return; }
            Draw(dt);
        }

        private void Hits(float step)
        {
            if (PlayerManager.instance == null) return;
            foreach (var p in PlayerManager.instance.players)
            {
                if (!WaAim.IsEnemy(owner, p) || hits.Contains(p.playerID)) continue;
                Vector2 rel = (Vector2)p.transform.position - pos;
                // along is the distance ahead of the wave along dir, and across is the sideways
                // distance, taken from the 2D cross product.
                float along = Vector2.Dot(rel, dir);
                float across = Mathf.Abs(rel.x * dir.y - rel.y * dir.x);
                float r = Players.Radius(p);
                // The hit box runs from 0.6 + r behind the wave to step + 0.6 + r ahead of it, and
                // reaches half the height + r to either side. With height 2 and radius 0.5, that
                // side limit is 1.5.
                if (along < -0.6f - r || along > step + 0.6f + r) continue;
                if (across > height * 0.5f + r) continue;
                // The player is recorded before the blocking check, so blocking still uses up this
                // wave's one hit on that player.
                hits.Add(p.playerID);
                if (WaNet.Blocking(p)) continue;
                WaNet.Damage(p, owner, dir, damage);
                WaNet.Launch(p, dir * Mathf.Max(0f, WaCfg.EbLaunch.Value) * 0.8f + Vector2.up * 3f, 0.3f);
                if (fire)
                    WaBurn.OwnerApply(p, owner, damage * Mathf.Max(0f, WaCfg.CbBurnShare.Value), WaCfg.CbBurnSeconds.Value);
                WaLog.Once("wave_hit", "Exalted Blade wave hit player " + p.playerID + " for " + damage.ToString("0") + ".");
            }
        }

        private void Draw(float dt)
        {
            // Fades over the last 30% of the range. With range 20 and 17 travelled, the fade is
            // 3/6 = 0.5.
            float fade = Mathf.Clamp01((range - travelled) / (range * 0.3f));
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            body.transform.position = new Vector3(pos.x, pos.y, 0f);
            body.transform.rotation = Quaternion.Euler(0f, 0f, angle);
            float pulse = 1f + 0.06f * Mathf.Sin(Time.time * 40f);
            // The body is 0.8 × height wide, and its height pulses by ±6%.
            body.transform.localScale = new Vector3(height * 0.8f, height * pulse, 1f);
            Color bc = body.color; bc.a = fade; body.color = bc;
            // The glow trails 0.3 units behind the body.
            glow.transform.position = body.transform.position - (Vector3)(dir * 0.3f);
            glow.transform.localScale = new Vector3(height * 1.3f, height * 1.3f, 1f);
            glow.color = WaColors.A(fire ? WaColors.Ember : WaColors.Azure, 0.45f * fade);
            sparkTimer -= dt;
            if (sparkTimer > 0f) return;
            // At most one spark is spawned every 0.02 s.
            sparkTimer = 0.02f;
            Vector2 side = new Vector2(-dir.y, dir.x) * UnityEngine.Random.Range(-0.45f, 0.45f) * height;
            // Sparks shoot backwards off the wave, like slag off a spinning blade.
            Fx.Spark(pos + side - dir * 0.2f, -dir * UnityEngine.Random.Range(4f, 10f), 0.11f,
                fire ? WaColors.Flame : WaColors.PaleGold, 0.25f);
        }

        private void OnDestroy()
        {
            All.Remove(this);
            // The sprites are not children of this object, so they have to be destroyed
            // explicitly.
            if (body != null) Destroy(body.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }
    }

    internal static class WaWeapon
    {
        /// <summary>
        /// Returns true as soon as the player holds any card from either list other than self, with
        /// matching done by card name.
        /// </summary>
        internal static bool OwnsOtherWeapon(Player p, string self)
        {
            foreach (string c in Slots.GunReplacers)
                if (c != self && CardGate.Has(p, c)) return true;
            foreach (string c in Fenvodex)
                if (c != self && CardGate.Has(p, c)) return true;
            return false;
        }
        private static readonly string[] Fenvodex = { "Mea Culpa", "Exalted Blade" };
    }
}
