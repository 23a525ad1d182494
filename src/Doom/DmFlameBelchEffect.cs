/*
 * OnHit makes two independent checks per hit. First, if the target is already burning and the
 * shooter's single armour cooldown has elapsed, it heals the shooter and sends a shard effect to
 * every client. Then, unless that target's own ignite cooldown is still running, it ignites the
 * target. Because the heal check runs before ignition, the hit that first sets a target burning
 * does not heal. ClearAll resets only the per-target ignite timers.
 */
namespace ElnoTix.Sections.Doom
{
    using System.Collections.Generic;
    using ElnoTix.Cards;
    using ElnoTix.Core;
    using UnboundLib;
    using UnboundLib.Networking;
    using UnityEngine;

    // Flame Belch: hits set the opponent burning (once per ignite cooldown per target), and once per
    // cooldown a hit on an opponent that is already burning heals the shooter.
    public class DmFlameBelchEffect : MonoBehaviour
    {
        /// <summary>
        /// Holds the Time.time of the next allowed ignite for each target's player ID.
        /// </summary>
        private readonly Dictionary<int, float> nextIgnite = new Dictionary<int, float>();
        /// <summary>
        /// A single armour cooldown shared across all targets.
        /// </summary>
        private float nextArmor;
        private Player player;

        private void Awake()
        {
            this.player = this.GetComponent<Player>();
        }

        internal void OnHit(Player target)
        {
            if (this.player == null || this.player.data == null || this.player.data.dead || target == null)
            {
                return;
            }

            if (DmState.Burning(target) && Time.time >= this.nextArmor)
            {
                // The cooldown is at least 0.05 s, even when configured lower.
                this.nextArmor = Time.time + Mathf.Max(0.05f, DmCfg.FbArmorCooldown.Value);
                // The heal runs on this client; only the shard visual is replicated.
                DmNet.Heal(this.player, Mathf.Max(0f, DmCfg.FbArmorHeal.Value));
                DmArmorFx(this.player.playerID, target.playerID);
                if (Util.Players.Networked)
                {
                    NetworkingManager.RPC_Others(typeof(DmFlameBelchEffect), "DmArmorFx",
                        this.player.playerID, target.playerID);
                }
                DmLog.Once("armor", "Flame Belch: a burning enemy dropped armour.");
            }

            float nextAt;
            if (this.nextIgnite.TryGetValue(target.playerID, out nextAt) && Time.time < nextAt)
            {
                return;
            }
            // The ignite cooldown is at least 0.1 s. With a cooldown of 1, a hit at t=5 ignites,
            // one at 5.5 does not, and one at 6 does.
            this.nextIgnite[target.playerID] = Time.time + Mathf.Max(0.1f, DmCfg.FbIgniteCooldown.Value);
            DmFlame.Ignite(this.player, target, DmFlame.BurnTotal(this.player));
        }

        internal static void ClearAll()
        {
            foreach (DmFlameBelchEffect fb in Object.FindObjectsOfType<DmFlameBelchEffect>())
            {
                // Only ignite timers are cleared; the armour cooldown is left as it is.
                fb.nextIgnite.Clear();
            }
        }

        [UnboundRPC]
        public static void DmArmorFx(int playerID, int targetID)
        {
            Player player = Util.Players.ById(playerID);
            Player target = Util.Players.ById(targetID);
            if (player == null || target == null)
            {
                return;
            }
            // Bursts three green shards from the burning target's position.
            DmShardFx.Burst(target.transform.position, player, 3, new Color(0.55f, 1f, 0.4f, 1f));
        }
    }
}
