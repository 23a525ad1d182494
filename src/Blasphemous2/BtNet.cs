using System;
using UnboundLib;
using UnboundLib.Networking;
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous2
{
    /// <summary>
    /// Synced effects the section's cards trigger. Each is applied locally and
    /// sent to the other machines, so everyone sees it.
    ///
    /// A launch is applied only where the target is locally controlled
    /// (ElnoTix.Util.Players.IsLocal).
    /// </summary>
    public static class BtNet
    {
        /// <summary>
        /// Reads and writes a non-public field by name; if it is absent this is null and launches
        /// skip the velocity step.
        /// </summary>
        internal static readonly System.Reflection.FieldInfo VelocityField =
            HarmonyLib.AccessTools.Field(typeof(PlayerVelocity), "velocity");

        // --- Launch: the enemy takes off in a direction ---

        /// <summary>Launches a player with a velocity (local + synced).</summary>
        internal static void Launch(Player target, Vector2 v)
        {
            if (target == null)
            {
                return;
            }
            // Applied locally first, then sent only to others, so the sender never runs it twice.
            BtRpcLaunch(target.playerID, v.x, v.y);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BtNet), nameof(BtRpcLaunch), target.playerID,
                    v.x, v.y);
            }
        }

        [UnboundRPC]
        public static void BtRpcLaunch(int playerID, float vx, float vy)
        {
            Player target = Players.ById(playerID);
            // Every machine receives the RPC, but only the one controlling the target moves it, so
            // position is not set twice.
            if (target == null || target.data == null || target.data.dead ||
                !Players.IsLocal(target.data))
            {
                return;
            }
            if (BtPlayers.Blocking(target))
            {
                // A blocking target is not launched.
                return;
            }
            try
            {
                if (VelocityField != null && target.data.playerVel != null)
                {
                    Vector2 prior = (Vector2)VelocityField.GetValue(target.data.playerVel);
                    Vector2 dir = new Vector2(vx, vy);
                    // Keep what the target already had along the path, capped
                    // so several launches can't stack up.
                    float keep = Mathf.Max(0f, Vector2.Dot(prior, dir.normalized));
                    // With a launch of (16,0) and prior velocity (20,0), keep is 20 capped to 8,
                    // giving (24,0); velocity against the path adds nothing.
                    VelocityField.SetValue(target.data.playerVel,
                        dir + dir.normalized * Mathf.Min(keep, 8f));
                }
                // Mark the target as flying for at least half a second.
                if (target.data.healthHandler != null)
                {
                    // Max keeps a longer flying time already set rather than shortening it.
                    target.data.healthHandler.flyingFor =
                        Mathf.Max(target.data.healthHandler.flyingFor, 0.5f);
                }
            }
            catch (Exception e)
            {
                BtLog.WarnOnce("launch", "Launch failed: " + e.Message);
            }
        }

        // --- Burn: damage over time with the damager as owner ---

        internal static void Burn(Player target, Player dealer, float total, float seconds)
        {
            if (target == null || total <= 0f || seconds <= 0f)
            {
                return;
            }
            // -1 when there is no dealer, so the burn is sent as ownerless.
            int dealerID = dealer != null ? dealer.playerID : -1;
            // Same order as Launch: local apply, then RPC to others.
            BtRpcBurn(target.playerID, dealerID, total, seconds);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BtNet), nameof(BtRpcBurn), target.playerID,
                    dealerID, total, seconds);
            }
        }

        [UnboundRPC]
        public static void BtRpcBurn(int targetID, int dealerID, float total, float seconds)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead ||
                target.data.healthHandler == null)
            {
                return;
            }
            try
            {
                // The whole amount spread over the burn's duration.
                target.data.healthHandler.TakeDamageOverTime(Vector2.up * total,
                    target.transform.position, seconds, 0.25f, BtColors.Ember,
                    null, Players.ById(dealerID), true);
            }
            catch (Exception e)
            {
                BtLog.WarnOnce("burn", "Burn failed: " + e.Message);
            }
            // Runs even if the damage call threw, so the visual still shows on every machine.
            BtBurnFx.Show(target, seconds);
            BtLog.Once("burn", string.Format("A foe was set ablaze ({0:0} over {1:0.#}s).",
                total, seconds));
        }

        // --- Blood price: flat self-damage ---

        /// <summary>A small flat toll on the caster's own health (local + synced).</summary>
        internal static void BloodPrice(Player p, float amount)
        {
            if (p == null || amount <= 0f)
            {
                return;
            }
            BtRpcBlood(p.playerID, amount);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BtNet), nameof(BtRpcBlood), p.playerID,
                    amount);
            }
        }

        [UnboundRPC]
        public static void BtRpcBlood(int playerID, float amount)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead || p.data.healthHandler == null)
            {
                return;
            }
            try
            {
                // Applied on every machine that receives it, unlike Launch, which only the
                // controlling machine applies.
                p.data.healthHandler.TakeDamage(Vector2.down * amount, p.transform.position,
                    null, null, false, true);
            }
            catch (Exception e)
            {
                BtLog.WarnOnce("blood", "Blood price failed: " + e.Message);
            }
            // The damage above is always applied; only the visual is skipped for a hidden body.
            if (!BodyVisibility.Visible(p))
            {
                return;
            }
            Vector2 at = p.transform.position;
            Fx.Sparks(at, Vector2.up, 160f, 10, 3f, 8f, BtColors.Crimson, 0.4f, 0.14f);
            Fx.Flash(at, 2f, BtColors.A(BtColors.Blood, 0.7f), 0.15f);
        }
    }
}
