using System;
using System.Collections.Generic;
using System.Reflection;
using ElnoTix.Core;
using ElnoTix.Util;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.TheFinals
{
    // Throwing other players: the knock is sent to every peer, and only the machine that owns the victim
    // applies it.
    public static class TfNet
    {
        /// <summary>
        /// Private fields read by reflection; they are null if the field is not found, and every
        /// user checks for that.
        /// </summary>
        internal static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");
        internal static readonly FieldInfo SimulatedField = AccessTools.Field(typeof(PlayerVelocity), "simulated");

        // Local first, then to everyone else.
        internal static void Knock(Player target, Vector2 velocity, float flying)
        {
            if (target == null) return;
            // Runs locally too, so a single-player game or the victim's own machine applies it
            // without a round trip.
            RPCA_TfKnock(target.playerID, velocity.x, velocity.y, flying);
            if (ElnoTix.Util.Players.Networked)
                NetworkingManager.RPC_Others(typeof(TfNet), nameof(RPCA_TfKnock), target.playerID, velocity.x, velocity.y, flying);
        }

        /// <summary>
        /// Runs on every peer; only the machine that owns the victim changes its velocity, so the
        /// knock is applied once.
        /// </summary>
        [UnboundRPC]
        public static void RPCA_TfKnock(int playerID, float vx, float vy, float flying)
        {
            Player target = ElnoTix.Util.Players.ById(playerID);
            if (target == null || target.data == null || target.data.dead) return;
            if (!ElnoTix.Util.Players.IsLocal(target.data)) return;    // the victim's own machine decides
            // A blocking player ignores the knock entirely.
            if (Blocking(target)) return;
            // Keeps up to 8 units per second of the victim's existing speed along the kick.
            SetVelocity(target, new Vector2(vx, vy), flying, 8f);
        }

        // Sets the velocity to the kick, keeping at most keepAlong of the speed the player already had along
        // the kick; what points against it is lost. flying extends the player's flyingFor window.
        internal static void SetVelocity(Player p, Vector2 kick, float flying, float keepAlong)
        {
            // Reflection can throw at run time; failures are logged once instead of breaking the
            // caller.
            try
            {
                PlayerVelocity pv = p.data.playerVel;
                // A near-zero kick has no usable direction, so velocity is left as it is; flying
                // time is still applied.
                if (VelocityField != null && pv != null && kick.sqrMagnitude > 0.0001f)
                {
                    Vector2 current = (Vector2)VelocityField.GetValue(pv);
                    // Only the forward part of the old velocity counts. Kick (10,0), old velocity
                    // (5,3), keepAlong 8: along = 5, result (15,0).
                    float along = Mathf.Max(0f, Vector2.Dot(current, kick.normalized));
                    VelocityField.SetValue(pv, kick + kick.normalized * Mathf.Min(along, keepAlong));
                }
                // Takes the larger value, so a short knock never cuts a longer flying window.
                if (flying > 0f && p.data.healthHandler != null)
                    p.data.healthHandler.flyingFor = Mathf.Max(p.data.healthHandler.flyingFor, flying);
            }
            catch (Exception e) { TfLog.Warn("knock", "Knockback failed: " + e.Message); }
        }

        // The current velocity of a player.
        internal static Vector2 Velocity(CharacterData d)
        {
            if (d == null || d.playerVel == null || VelocityField == null) return Vector2.zero;
            return (Vector2)VelocityField.GetValue(d.playerVel);
        }

        /// <summary>
        /// True when the field can't be found, so callers assume simulation; false with no player
        /// velocity.
        /// </summary>
        internal static bool Simulated(CharacterData d)
        {
            if (d == null || d.playerVel == null) return false;
            return SimulatedField == null || (bool)SimulatedField.GetValue(d.playerVel);
        }

        internal static bool Blocking(Player p)
        {
            return p != null && p.data != null && p.data.block != null && p.data.block.IsBlocking();
        }

        // A living, active player of another team than the owner.
        internal static bool IsEnemy(Player owner, Player p)
        {
            // Teammates, the owner, the dead and inactive objects are never enemies.
            return p != null && owner != null && p != owner && p.data != null && !p.data.dead
                && p.gameObject.activeInHierarchy && p.teamID != owner.teamID;
        }

        /// <summary>
        /// A new list on each call; empty when there is no player manager.
        /// </summary>
        internal static List<Player> Enemies(Player owner)
        {
            List<Player> list = new List<Player>();
            if (PlayerManager.instance == null) return list;
            foreach (Player p in PlayerManager.instance.players)
                if (IsEnemy(owner, p)) list.Add(p);
            return list;
        }

        // Shockwave around a point: damage that falls off with the distance plus a launch up and out.
        internal static void Shockwave(Player owner, Vector2 at, float radius, float damage, float launch)
        {
            foreach (Player e in Enemies(owner))
            {
                Vector2 off = (Vector2)e.transform.position - at;
                float d = off.magnitude;
                // The victim's radius widens the reach so a player whose edge touches the wave is
                // hit.
                if (d > radius + Players.Radius(e)) continue;
                // Falls from full effect at the centre to 60% at the radius. At d = 1.8, radius
                // 3.6: 0.8. The floor of 0.1 avoids dividing by zero.
                float falloff = Mathf.Lerp(1f, 0.6f, Mathf.Clamp01(d / Mathf.Max(0.1f, radius)));
                // Someone standing on the point gets thrown straight up instead of along a zero
                // vector.
                Vector2 fromHere = d > 0.05f ? off / d : Vector2.up;
                // Adds an upward bias: a victim directly to the right is thrown at about 39
                // degrees up.
                Vector2 dir = (fromHere + Vector2.up * 0.8f).normalized;
                if (damage > 0f) Technique.HitAnyone(e, owner, dir, damage * falloff, 0f, 0.3f);
                if (launch > 0f) Knock(e, dir * launch * falloff, 0.6f);
            }
        }
    }
}
