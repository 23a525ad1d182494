/*
 * Shared game-state helpers for TENNO abilities: reflective access to PlayerVelocity's private
 * velocity and simulated fields, enemy and blocking checks, knockback and silence that run locally
 * before going to other clients only when networked, and a per-player, per-key fire-rate boost
 * applied by a postfix on Gun.Update. The boost table is the only mutable shared state; its
 * entries expire by time and are pruned when Mult reads them.
 */
using System;
using System.Reflection;
using ElnoTix.Core;
using ElnoTix.Util;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Tenno
{
    // Shared helpers. A knock or silence is applied here, then sent by RPC to
    // the other clients.
    public static class TnNet
    {
        /// <summary>
        /// Looked up once by name; either can be null if the field is absent, and both users check
        /// for that before reading.
        /// </summary>
        internal static readonly FieldInfo VelocityField =
            HarmonyLib.AccessTools.Field(typeof(PlayerVelocity), "velocity");
        internal static readonly FieldInfo SimulatedField =
            HarmonyLib.AccessTools.Field(typeof(PlayerVelocity), "simulated");

        internal static bool Blocking(Player p)
        {
            return p != null && p.data != null && p.data.block != null && p.data.block.IsBlocking();
        }

        // Only real opponents count as enemies for forms and abilities.
        internal static bool Hittable(Player me, Player other)
        {
            return me != null && other != null && other != me && other.data != null
                && !other.data.dead && other.teamID != me.teamID && other.gameObject.activeInHierarchy;
        }

        internal static bool Simulated(CharacterData d)
        {
            if (d == null || d.playerVel == null) return false;
            // Without the field, every body with a playerVel counts as simulated.
            return SimulatedField == null || (bool)SimulatedField.GetValue(d.playerVel);
        }

        internal static float HealthFraction(Player p)
        {
            // Missing data or a zero max health reads as full health; otherwise, e.g., 30 of 120
            // gives 0.25, and overheal clamps to 1.
            if (p == null || p.data == null || p.data.maxHealth <= 0f) return 1f;
            return Mathf.Clamp01(p.data.health / p.data.maxHealth);
        }

        internal static void Knock(Player target, Vector2 velocity, float flying)
        {
            if (target == null) return;
            TnKnockRpc(target.playerID, velocity.x, velocity.y, flying);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(TnNet), nameof(TnKnockRpc), target.playerID, velocity.x, velocity.y, flying);
        }

        [UnboundRPC]
        public static void TnKnockRpc(int playerID, float vx, float vy, float flying)
        {
            Player target = Players.ById(playerID);
            // Every client runs this RPC, but only the one where the target is local changes its
            // velocity.
            if (target == null || target.data == null || target.data.dead || !Players.IsLocal(target.data)) return;
            if (Blocking(target)) return;   // a block still holds the body down
            try
            {
                Vector2 add = new Vector2(vx, vy);
                if (VelocityField != null && target.data.playerVel != null && add.sqrMagnitude > 0.0001f)
                {
                    Vector2 cur = (Vector2)VelocityField.GetValue(target.data.playerVel);
                    float along = Mathf.Max(0f, Vector2.Dot(cur, add.normalized));
                    // The result is the push plus at most 8 units of the target's current speed
                    // along the push; sideways or opposing motion is dropped, e.g. push (20,0) on
                    // (5,3) gives (25,0) and on (12,0) gives (28,0).
                    VelocityField.SetValue(target.data.playerVel, add + add.normalized * Mathf.Min(along, 8f));
                }
                // flyingFor only grows, so a short knock never cuts off a longer flight already
                // running.
                if (target.data.healthHandler != null)
                    target.data.healthHandler.flyingFor = Mathf.Max(target.data.healthHandler.flyingFor, flying);
            }
            catch (Exception e) { TnLog.Warn("knock", "Knockback failed: " + e.Message); }
        }

        internal static void Silence(Player target, float seconds)
        {
            if (target == null || seconds <= 0f) return;
            TnSilenceRpc(target.playerID, seconds);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(TnNet), nameof(TnSilenceRpc), target.playerID, seconds);
        }

        // The game's own silence handler keeps card abilities shut and guns from
        // firing, and clears itself after the time.
        [UnboundRPC]
        public static void TnSilenceRpc(int playerID, float seconds)
        {
            Player target = Players.ById(playerID);
            if (target == null || target.data == null || target.data.dead || target.data.silenceHandler == null) return;
            // Unlike knockback there is no local-player check, so each client applies the silence
            // to its own copy of the target.
            try { target.data.silenceHandler.RPCA_AddSilence(seconds); }
            catch (Exception e) { TnLog.Warn("silence", "Silence failed: " + e.Message); }
        }

        internal static Bullets.Entry FindBullet(int viewID)
        {
            // Linear scan over all live bullets; returns the first whose view ID matches, or null.
            foreach (Bullets.Entry e in Bullets.AllNoCopy())
                if (e.Hit != null && e.Hit.view != null && e.Hit.view.ViewID == viewID) return e;
            return null;
        }
    }

    internal static class TnFireRate
    {
        private sealed class Src { public float Mult; public float Until; }
        private static readonly System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<string, Src>> ByPlayer =
            new System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<string, Src>>();

        /// <summary>
        /// Lets the Gun.Update postfix return at once when no player has a boost.
        /// </summary>
        internal static bool Any { get { return ByPlayer.Count > 0; } }

        internal static void Set(Player p, string key, float mult, float seconds)
        {
            if (p == null) return;
            System.Collections.Generic.Dictionary<string, Src> d;
            if (!ByPlayer.TryGetValue(p.playerID, out d)) ByPlayer[p.playerID] = d = new System.Collections.Generic.Dictionary<string, Src>();
            Src s;
            if (!d.TryGetValue(key, out s)) d[key] = s = new Src();
            s.Mult = Mathf.Clamp(mult, 1f, 5f);
            // Reusing a key replaces its multiplier, clamped to 1..5, but only ever extends its
            // end: Set 1.35 for 3 s then 1.5 for 1 s leaves 1.5 running to the 3 s end.
            s.Until = Mathf.Max(s.Until, Time.time + Mathf.Max(0f, seconds));
        }

        internal static float Mult(Player p)
        {
            System.Collections.Generic.Dictionary<string, Src> d;
            if (p == null || !ByPlayer.TryGetValue(p.playerID, out d)) return 1f;
            float m = 1f; System.Collections.Generic.List<string> dead = null;
            foreach (System.Collections.Generic.KeyValuePair<string, Src> kv in d)
            {
                // Boosts from different keys multiply, e.g. two live 1.35 keys give about 1.82;
                // expired keys are collected and removed after the loop, since removing during the
                // foreach would throw.
                if (Time.time >= kv.Value.Until) { (dead ?? (dead = new System.Collections.Generic.List<string>())).Add(kv.Key); continue; }
                m *= kv.Value.Mult;
            }
            if (dead != null) { foreach (string k in dead) d.Remove(k); if (d.Count == 0) ByPlayer.Remove(p.playerID); }
            return m;
        }

        internal static void Clear(Player p) { if (p != null) ByPlayer.Remove(p.playerID); }
        internal static void ClearAll() { ByPlayer.Clear(); }
    }

    // Adds the extra attack time each frame so the gun fires faster while a boost is active.
    [HarmonyPatch(typeof(Gun), "Update")]
    internal static class TnFireRatePatch
    {
        private static void Postfix(Gun __instance)
        {
            if (!TnFireRate.Any || __instance == null || __instance.player == null) return;
            try
            {
                float mult = TnFireRate.Mult(__instance.player);
                // Adds (mult − 1) extra frames of scaled attack time, so mult 1.5 advances
                // sinceAttack by half a frame more each update.
                if (mult > 1.001f)
                    __instance.sinceAttack += TimeHandler.deltaTime * __instance.attackSpeedMultiplier * (mult - 1f);
            }
            catch (Exception e) { TnLog.Warn("firerate", "Fire rate boost failed: " + e.Message); }
        }
    }
}
