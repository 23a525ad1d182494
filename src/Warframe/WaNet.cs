/*
 * Cross-client knockback and damage helpers for the warframe effects. Launch runs WaLaunch locally
 * and on the other clients, and only the client that controls the target changes its velocity.
 * That velocity is read and written by reflection on the private velocity field of PlayerVelocity.
 * Damage, Blocking and GunScale are local helpers used by the fireball blast.
 */
using System.Reflection;
using ElnoTix.Core;
using ElnoTix.Util;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Warframe
{
    public static class WaNet
    {
        internal static readonly FieldInfo VelocityField =
            AccessTools.Field(typeof(PlayerVelocity), "velocity");

        // =========================================================================
        //  KNOCKBACK
        // =========================================================================

        internal static void Launch(Player target, Vector2 velocity, float flying)
        {
            if (target == null || velocity.sqrMagnitude < 0.01f)
            {
                return;
            }

            WaLaunch(target.playerID, velocity.x, velocity.y, flying);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(WaNet), nameof(WaLaunch), target.playerID,
                    velocity.x, velocity.y, flying);
            }
        }

        [UnboundRPC]
        public static void WaLaunch(int playerID, float vx, float vy, float flying)
        {
            Player target = Players.ById(playerID);
            // Every client receives the call, but only the target's own client acts on it. A
            // blocking target is not moved.
            if (target == null || target.data == null || target.data.dead || !Players.IsLocal(target.data))
            {
                return;
            }

            if (target.data.block != null && target.data.block.IsBlocking())
            {
                return;
            }

            try
            {
                if (VelocityField != null && target.data.playerVel != null)
                {
                    Vector2 current = (Vector2)VelocityField.GetValue(target.data.playerVel);
                    Vector2 dir = new Vector2(vx, vy);
                    // Keeps at most 6 units of the target's current speed along the push and
                    // discards the rest. Pushing (10,0) on a player moving at (4,3) gives (14,0),
                    // while a player moving at (-5,0) ends at (10,0).
                    float inward = Mathf.Max(0f, Vector2.Dot(current, dir.normalized));
                    VelocityField.SetValue(target.data.playerVel, dir + dir.normalized * Mathf.Min(inward, 6f));
                }

                if (flying > 0f && target.data.healthHandler != null)
                {
                    // flyingFor is only ever extended, never shortened.
                    target.data.healthHandler.flyingFor = Mathf.Max(target.data.healthHandler.flyingFor, flying);
                }
            }
            catch (System.Exception e)
            {
                WaLog.Warn("Launch", e);
            }
        }

        // =========================================================================
        //  DAMAGE
        // =========================================================================

        internal static void Damage(Player target, Player dealer, Vector2 dir, float damage)
        {
            if (target == null || target.data == null || target.data.dead || damage <= 0f)
            {
                return;
            }

            HealthHandler health = target.data.healthHandler;
            if (health == null)
            {
                return;
            }

            // A near-zero direction becomes straight up. The damage is sent as a vector along that
            // direction whose length is the damage amount.
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            health.CallTakeDamage(d * damage, target.transform.position, null, dealer, true);
        }

        internal static bool Blocking(Player p)
        {
            return p != null && p.data != null && p.data.block != null && p.data.block.IsBlocking();
        }

        internal static float GunScale(Player p)
        {
            // Passes the gun, or null when the player has no weapon handler, to
            // Technique.DamageScale.
            return Technique.DamageScale(p != null && p.data != null && p.data.weaponHandler != null
                ? p.data.weaponHandler.gun : null);
        }
    }
}
