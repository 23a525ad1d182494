using System;
using System.Reflection;
using UnityEngine;
using HarmonyLib;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;

namespace ElnoTix.Sections.DarkSouls
{
    // The launch, heal and stun the cards cause, carried to every peer. A launch is applied only by
    // the client that owns the body.
    public static class DkNet
    {
        internal static void Launch(Player target, Vector2 v)
        {
            if (target == null) return;
            RPCA_DkLaunch(target.playerID, v.x, v.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(DkNet), nameof(RPCA_DkLaunch), target.playerID, v.x, v.y);
        }

        internal static readonly FieldInfo VelocityField =
            AccessTools.Field(typeof(PlayerVelocity), "velocity");

        [UnboundRPC]
        public static void RPCA_DkLaunch(int playerID, float vx, float vy)
        {
            var target = Players.ById(playerID);
            // Each peer gets the RPC, but only the owner's machine moves the body; a blocking
            // target ignores the launch.
            if (!DkUtil.Alive(target) || !Players.IsLocal(target.data) || DkUtil.Blocking(target)) return;
            try
            {
                // The launch replaces the body's velocity, keeping up to 8 of its own speed along the
                // launch direction. The flying time keeps the body airborne.
                if (VelocityField != null && target.data.playerVel != null)
                {
                    var vel = (Vector2)VelocityField.GetValue(target.data.playerVel);
                    // Havel knockback reduction is applied on the receiving side, so the sender
                    // always sends the full launch.
                    var launch = new Vector2(vx, vy) * DkHavel.KnockbackFactor(target);
                    if (launch.sqrMagnitude < 0.01f) return;
                    // Only the body's speed along the launch counts, capped at 8: a body already
                    // moving 20 that way with a launch of 20 comes out at 28. Speed against the
                    // launch is dropped.
                    var along = Mathf.Max(0f, Vector2.Dot(vel, launch.normalized));
                    VelocityField.SetValue(target.data.playerVel, launch + launch.normalized * Mathf.Min(along, 8f));
                }
                if (target.data.healthHandler != null)
                    target.data.healthHandler.flyingFor = Mathf.Max(target.data.healthHandler.flyingFor, 0.5f);
            }
            catch (Exception e) { DkLog.Warn("launch", "Launch failed: " + e.Message); }
        }

        // The healing half of the Estus Flask, applied on every peer. The vanilla Heal restores the
        // health and brings every health bar along.
        internal static void Heal(Player target, float amount)
        {
            if (target == null || amount <= 0f) return;
            RPCA_DkHeal(target.playerID, amount);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(DkNet), nameof(RPCA_DkHeal), target.playerID, amount);
        }

        [UnboundRPC]
        public static void RPCA_DkHeal(int playerID, float amount)
        {
            var target = Players.ById(playerID);
            if (!DkUtil.Alive(target) || target.data.healthHandler == null) return;
            // Every peer runs the heal itself, since the heal is not sent through the networked
            // health path.
            try { target.data.healthHandler.Heal(amount); }
            catch (Exception e) { DkLog.Warn("heal", "Heal failed: " + e.Message); }
        }

        // Riposte: stun the shooter for a moment, on everyone's machine.
        internal static void Stun(Player target, float seconds)
        {
            if (target == null || seconds <= 0f) return;
            RPCA_DkStun(target.playerID, seconds);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(DkNet), nameof(RPCA_DkStun), target.playerID, seconds);
        }

        [UnboundRPC]
        public static void RPCA_DkStun(int playerID, float seconds)
        {
            var target = Players.ById(playerID);
            if (!DkUtil.Alive(target) || target.data.stunHandler == null) return;
            try { target.data.stunHandler.AddStun(seconds); }
            catch (Exception e) { DkLog.Warn("stun", "Stun failed: " + e.Message); }
        }
    }
}
