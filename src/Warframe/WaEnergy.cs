/*
 * Per-player energy pool, attached on demand by the effects that draw on it. It regenerates while
 * its player is alive and playing, is spent through TrySpend, and removes itself once no IWaUser
 * component remains on the player. The owning client pushes its value to the others by RPC when it
 * has changed by at least 3 and 0.25 s have passed, or at once on a spend. Receivers overwrite
 * their copy and keep regenerating until the next update.
 */
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Warframe
{
    // The shared warframe energy pool. It regenerates on its own everywhere; the owning machine spends it
    // and sends the value on to the other clients.
    public class WaEnergy : MonoBehaviour
    {
        internal float Value;

        private const float SyncGap = 0.25f;
        private const float SyncDelta = 3f;
        /// <summary>
        /// Starts far below any real value, so the first eligible update always syncs.
        /// </summary>
        private float sent = -100f;
        private Player player;
        private CharacterData data;
        private float nextSync;
        private float nextUserCheck;
        private WaEnergyBar bar;

        internal static float Max => Mathf.Max(10f, WaCfg.EnMax.Value);

        internal static WaEnergy Ensure(Player p)
        {
            return p == null ? null : p.GetComponent<WaEnergy>() ?? p.gameObject.AddComponent<WaEnergy>();
        }

        internal static WaEnergy Of(Player p)
        {
            return p != null ? p.GetComponent<WaEnergy>() : null;
        }

        private void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            Value = Mathf.Clamp(WaCfg.EnStart.Value, 0f, Max);
            WaRegistry<WaEnergy>.All.Add(this);
            bar = gameObject.AddComponent<WaEnergyBar>();
        }

        private void OnDestroy()
        {
            WaRegistry<WaEnergy>.All.Remove(this);
            if (bar != null)
            {
                Destroy(bar);
            }
        }

        private bool IsOwner => Players.IsLocal(data);

        internal float Fill => Mathf.Clamp01(Value / Max);

        internal static void ResetAll()
        {
            WaRegistry<WaEnergy>.ForEach(e =>
            {
                e.Value = Mathf.Clamp(WaCfg.EnStart.Value, 0f, Max);
                // Marking the reset value as already sent keeps it from triggering a sync.
                e.sent = e.Value;
            });
        }

        private void Update()
        {
            if (Time.time >= nextUserCheck)
            {
                nextUserCheck = Time.time + 0.5f;
                // Checked twice a second; the pool lives only while some component on the player
                // implements IWaUser.
                if (!HasUser())
                {
                    Destroy(this);
                    return;
                }
            }

            if (data == null || data.dead || !data.isPlaying)
            {
                return;
            }

            // Uses the game's scaled delta time. Regeneration runs on every client, not only the
            // owner's.
            Value = Mathf.Min(Max, Value + Mathf.Max(0f, WaCfg.EnRegen.Value) * TimeHandler.deltaTime);

            if (IsOwner && Players.Networked && Time.time >= nextSync && Mathf.Abs(Value - sent) >= SyncDelta)
            {
                Sync();
            }
        }

        private bool HasUser()
        {
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
            {
                if (mb is IWaUser && mb != null)
                {
                    return true;
                }
            }

            return false;
        }

        internal bool TrySpend(float cost)
        {
            cost = Mathf.Max(0f, cost);
            // Allows a shortfall of 0.001: with 24.9995 energy, a cost of 25 still succeeds and
            // leaves 0.
            if (Value + 0.001f < cost)
            {
                return false;
            }

            Value = Mathf.Max(0f, Value - cost);
            if (bar != null)
            {
                bar.Flash();
            }

            if (Players.Networked)
            {
                // Spends skip the gap and change checks so others see the drop right away. Gain
                // does not sync on its own.
                Sync();
            }

            return true;
        }

        internal void Gain(float amount)
        {
            if (amount <= 0f)
            {
                return;
            }

            Value = Mathf.Min(Max, Value + amount);
        }

        private void Sync()
        {
            sent = Value;
            nextSync = Time.time + SyncGap;
            NetworkingManager.RPC_Others(typeof(WaEnergy), nameof(WaEnergySync), player.playerID, Value);
        }

        [UnboundRPC]
        public static void WaEnergySync(int playerID, float value)
        {
            Player target = Players.ById(playerID);
            // The owner's own value is never overwritten from the network.
            if (target == null || Players.IsLocal(target.data))
            {
                return;
            }

            WaEnergy energy = Ensure(target);
            if (energy != null)
            {
                energy.Value = Mathf.Clamp(value, 0f, Max);
            }
        }
    }

    // Marks the effects that draw on the energy pool.
    public interface IWaUser { }
}
