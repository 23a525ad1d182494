/*
 * Fires a fan of rocks when a player reloads, on a cooldown. A Harmony postfix on
 * GunAmmo.ReloadAmmo calls OnReload on the player's first ElRockSling, and only when playSound is
 * true. On the owner's client, OnReload checks the cooldown, works out count and damage, and runs
 * ElRpcRockSling locally and by RPC on the others. Each client then spawns the same rocks from the
 * shared origin, aim and id base.
 */
namespace ElnoTix.Sections.EldenRing
{
    using System;
    using ElnoTix.Cards;
    using ElnoTix.Core;
    using ElnoTix.Util;
    using HarmonyLib;
    using UnboundLib;
    using UnboundLib.Networking;
    using UnityEngine;

    // Rock Sling: reloading the gun hurls a fan of rocks ahead, on a cooldown.
    public class ElRockSling : Technique
    {
        internal const string CardName = "Rock Sling";

        internal static int Count(Player p)
        {
            int copies = Copies.Of<ElRockSling>(p);
            // Example: RockCount 3 and RockPerCopy 2 with 2 copies gives 5, then clamped to the
            // range 1 to RockCap.
            return Mathf.Clamp(ElConfig.RockCount.Value + Mathf.Max(0, ElConfig.RockPerCopy.Value) * Mathf.Max(0, copies - 1), 1, Mathf.Max(1, ElConfig.RockCap.Value));
        }

        internal static void ClearAll()
        {
            foreach (ElRockSling r in FindObjectsOfType<ElRockSling>())
            {
                // Sets a half-second cooldown on every instance instead of rearming it.
                r.readyAt = Time.time + 0.5f;
            }
        }

        private float readyAt;

        internal void OnReload()
        {
            if (!this.IsLocal || !this.Alive || Time.time < this.readyAt)
            {
                return;
            }
            // The cooldown is held at 0.3s or more.
            this.readyAt = Time.time + Mathf.Max(0.3f, ElConfig.RockCooldown.Value);
            Vector2 aim = this.AimOwner();
            // Rocks start 0.5 beyond the player's radius along the aim.
            Vector2 origin = Technique.Ahead(this.transform.position, aim, Players.Radius(this.player) + 0.5f);
            int n = ElRockSling.Count(this.player);
            float dmg = Mathf.Max(0f, ElConfig.RockDamage.Value) * ElNet.Power(this.player);
            int baseId = ElNet.NextId(this.player, n);
            ElRockSling.ElRpcRockSling(this.player.playerID, baseId, n, origin.x, origin.y, aim.x, aim.y, dmg);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(ElRockSling), nameof(ElRockSling.ElRpcRockSling), this.player.playerID, baseId, n, origin.x, origin.y, aim.x, aim.y, dmg);
            }
            ElLog.First("rock", $"Rock Sling fired for the first time ({n} rocks, {dmg:0} each).");
        }

        [UnboundRPC]
        public static void ElRpcRockSling(int playerID, int baseId, int n, float ox, float oy, float ax, float ay, float dmg)
        {
            Player p = Players.ById(playerID);
            if (p == null)
            {
                return;
            }
            Vector2 aim = new Vector2(ax, ay);
            if (aim.sqrMagnitude < 0.0001f)
            {
                aim = Vector2.right;
            }
            aim.Normalize();
            // The receiver clamps the count to the cap.
            n = Mathf.Clamp(n, 0, Mathf.Max(1, ElConfig.RockCap.Value));
            Vector2 origin = new Vector2(ox, oy);
            float speed = Mathf.Max(5f, ElConfig.RockSpeed.Value);
            float fan = ElConfig.RockFan.Value;
            for (int i = 0; i < n; i++)
            {
                // Fan centred on the aim, then turned a further 6° counterclockwise. Example: n=3
                // with RockFan 10 gives -4°, 6° and 16°.
                float offsetDeg = ((i - (n - 1) * 0.5f) * fan) + 6f;
                float r = offsetDeg * Mathf.Deg2Rad;
                Vector2 dir = new Vector2(aim.x * Mathf.Cos(r) - aim.y * Mathf.Sin(r), aim.x * Mathf.Sin(r) + aim.y * Mathf.Cos(r));
                // i*7%3 cycles 0, 1, 2, so scales run 0.8, 1.05, 1.3 and repeat. Speeds cycle the
                // same way: 0.92, 0.97 and 1.02 times the base.
                float rockScale = 0.8f + (0.25f * (i * 7 % 3));
                ElBolt.SpawnLocal(p, baseId + i, ElBolt.Rock, origin, dir * speed * (0.92f + 0.05f * (i % 3)), dmg, rockScale, 0f, 0.03f * i);
            }
            Sfx.Play("el_rock", 0.85f);
            Fx.Ring(origin, 0.3f, 2.2f, ElColors.A(ElColors.Gravity, 0.85f), 0.3f);
            Fx.Sparks(origin, aim, 70f, 10, 4f, 12f, ElColors.Gravity, 0.3f, 0.14f);
        }
    }

    [HarmonyPatch(typeof(GunAmmo), "ReloadAmmo")]
    internal static class ElReloadPatch
    {
        /// <summary>
        /// Harmony fills ___gun from GunAmmo's gun field; playSound is ReloadAmmo's own argument.
        /// </summary>
        private static void Postfix(Gun ___gun, bool playSound)
        {
            if (!playSound || ___gun == null || ___gun.player == null) return;
            try
            {
                // GetComponent returns only the first copy, so a reload fires one volley; the
                // extra copies only raise Count.
                ElRockSling rock = ___gun.player.GetComponent<ElRockSling>();
                if (rock != null)
                {
                    rock.OnReload();
                }
            }
            catch (Exception e)
            {
                // The exception is caught and logged so it does not escape the ReloadAmmo postfix.
                ElLog.Warn("reload", $"Rock Sling reload hook: {e.Message}");
            }
        }
    }
}
