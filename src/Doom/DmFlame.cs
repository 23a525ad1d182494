/*
 * Ignite clamps the burn length and runs DmIgnite on this client and, when networked, on the
 * others. DmIgnite marks the target as burning in DmState, applies damage over time through the
 * target's health handler, and starts or extends the DmBurnFx component. DmBurnFx keeps one
 * component per player that extends its end time on re-ignition and emits flame particles until it
 * expires.
 */
namespace ElnoTix.Sections.Doom
{
    using System;
    using ElnoTix.Core;
    using UnboundLib;
    using UnboundLib.Networking;
    using UnityEngine;

    public static class DmFlame
    {
        // The flame's sustained burn, scaled by belch copies and by the owner's damage scale.
        internal static float BurnTotal(Player owner)
        {
            // Copies are floored at 1 so a single card adds no bonus. With FbBurn 20,
            // FbBurnPerCopy 0.5 and 3 copies, the total is 20 × (1 + 0.5 × 2) = 40 before the
            // damage scale.
            int copies = Mathf.Max(1, Cards.Copies.Capped<DmFlameBelchEffect>(owner, DmCfg.FbMaxCopies.Value));
            return Mathf.Max(0f, DmCfg.FbBurn.Value)
                 * (1f + Mathf.Max(0f, DmCfg.FbBurnPerCopy.Value) * (copies - 1))
                 * DmAim.Scale(owner);
        }

        internal static void Ignite(Player owner, Player target, float total)
        {
            if (owner == null || target == null || total <= 0f)
            {
                return;
            }
            // The burn always lasts between 0.5 and 6 seconds, whatever the setting.
            float seconds = Mathf.Clamp(DmCfg.FbBurnSeconds.Value, 0.5f, 6f);
            DmIgnite(owner.playerID, target.playerID, total, seconds);
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(DmFlame), "DmIgnite",
                    owner.playerID, target.playerID, total, seconds);
            }
        }

        [UnboundRPC]
        public static void DmIgnite(int ownerID, int targetID, float total, float seconds)
        {
            Player target = Util.Players.ById(targetID);
            // A dead or incomplete target gets no burning state, damage or effects.
            if (target == null || target.data == null || target.data.dead || target.data.healthHandler == null)
            {
                return;
            }

            // The burning state is set before the damage call, and a failure there is only logged,
            // so the flag and visuals still apply.
            DmState.SetBurning(targetID, seconds);
            try
            {
                // The damage vector's magnitude carries the total, spread over the given number of
                // seconds.
                target.data.healthHandler.TakeDamageOverTime(Vector2.up * total,
                    target.transform.position, seconds, 0.5f, DmColors.Hell,
                    null, Util.Players.ById(ownerID), true);
            }
            catch (Exception e)
            {
                DmLog.Warn("Ignite", e);
            }
            DmBurnFx.Show(target, seconds);
            Util.Sfx.Play("dm_ignite", 0.6f, UnityEngine.Random.Range(0.95f, 1.1f));
            DmLog.Once("ignite", $"Flame Belch ignited player {targetID} ({total:0} over {seconds:0.#}s).");
        }
    }

    // Burning flames licking the player.
    public class DmBurnFx : MonoBehaviour
    {
        private Player player;
        private float until;
        private float next;

        internal static void Show(Player p, float seconds)
        {
            // Reuses an existing component; taking the later end time means a shorter re-ignition
            // never cuts a longer burn short.
            DmBurnFx fx = p.GetComponent<DmBurnFx>() ?? p.gameObject.AddComponent<DmBurnFx>();
            fx.player = p;
            fx.until = Mathf.Max(fx.until, Time.time + seconds);
            if (Core.BodyVisibility.Visible(p))
            {
                Core.Fx.Flash(p.transform.position, 2.4f, DmColors.A(DmColors.Hell, 0.8f), 0.16f);
            }
        }

        private void Update()
        {
            if (player == null || Time.time > until)
            {
                // The component removes itself once the burn ends or its player is gone.
                Destroy(this);
                return;
            }
            // New flames spawn at most every 0.07 s, about 14 per second, and only while the body
            // is visible.
            if (Time.time < next || !Core.BodyVisibility.Visible(player))
            {
                return;
            }
            next = Time.time + 0.07f;
            float r = Util.Players.Radius(player);
            // The x offset spans ±r and the y offset spans -r to 0.3r, so flames rise mostly from
            // the lower body.
            Vector2 at = (Vector2)player.transform.position
                       + new Vector2(UnityEngine.Random.Range(-r, r), UnityEngine.Random.Range(-r, r * 0.3f));
            Core.Fx.Drift(DmSprites.Flame, at, Vector2.up * UnityEngine.Random.Range(2.5f, 4.5f),
                UnityEngine.Random.Range(0.45f, 0.7f), DmColors.A(Color.white, 0.9f), 0.35f,
                UnityEngine.Random.Range(-40f, 40f), 18);
        }
    }
}
