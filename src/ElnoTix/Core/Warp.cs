/*
 * Moves a player by setting its transform position, and scales its current velocity by writing the
 * PlayerVelocity "velocity" field through reflection; both do nothing when a needed part is null.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Core
{
    // Moves players directly, outside their own movement.
    internal static class Warp
    {
        private static readonly FieldInfo Velocity = AccessTools.Field(typeof(PlayerVelocity), "velocity");

        internal static void MoveTo(Player p, Vector2 to)
        {
            if (p != null) p.transform.position = to;
        }

        internal static void ScaleVelocity(Player p, float k)
        {
            if (p == null || p.data == null || p.data.playerVel == null) return;
            // The value is read as a boxed Vector2 and written back scaled, so k = 0.5 halves the
            // speed and k = 0 stops the player.
            Velocity.SetValue(p.data.playerVel, (Vector2)Velocity.GetValue(p.data.playerVel) * k);
        }
    }
}
