/*
 * Slings the owner along the aim on a ready local block and ends in a burst around the landing
 * point. On a new TnRound.Epoch, OnBlock clears the cooldown and refills charges from
 * TnTransference.ChargesFor. It then calls TnDash.Begin with no segment callback and with Land as
 * a second callback. If Begin accepts and health is under the clamped threshold with a charge
 * left, a charge is spent, the cooldown is skipped and a heal rides along. Spirit sends TnSlingRpc
 * here and to the other clients, setting TnSpirit and applying the heal; Land damages, throws and
 * silences foes and sends TnVoidBlast's burst RPC.
 */
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Tenno
{
    // Void Sling: a ready block slings the body along the aim as an untargetable spirit and lands
    // in a void burst. It takes Transference's place: below its threshold, while Transference
    // charges last this point, the sling recharges at once and heals.
    public class TnVoidSling : BlockTechnique
    {
        private float readyAt;
        /// <summary>
        /// charges: free recharges left this battle, set on each new epoch and spent one per
        /// low-health sling.
        /// </summary>
        private int epoch = -1, charges;

        internal static void RearmAll()
        {
            foreach (TnVoidSling s in FindObjectsOfType<TnVoidSling>()) s.readyAt = 0f;
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive) return;
            // Per-battle reset: the cooldown is cleared and charges refilled, so charges spent
            // last battle return.
            if (epoch != TnRound.Epoch) { epoch = TnRound.Epoch; readyAt = 0f; charges = TnTransference.ChargesFor(player); }
            if (Time.time < readyAt) return;
            Vector2 aim = AimOwner();
            float dist = Mathf.Max(1f, TnConfig.SlDistance.Value), spd = Mathf.Max(5f, TnConfig.SlSpeed.Value);
            float grace = Mathf.Max(0f, TnConfig.SlGrace.Value);
            Vector2 from = transform.position;
            if (!TnDash.Begin(player, aim, dist, spd, 0.2f, "Void Sling", null, () => Land(aim, grace))) return;
            // The threshold is clamped to 0.05..0.95: TrThreshold 0.3, health at 20% and one
            // charge give low; with 0 charges it is never low.
            bool low = TnNet.HealthFraction(player) < Mathf.Clamp(TnConfig.TrThreshold.Value, 0.05f, 0.95f) && charges > 0;
            if (low) charges--;
            // A low sling is ready again on the next block; otherwise the cooldown is at least 0.2
            // seconds.
            readyAt = low ? Time.time : Time.time + Mathf.Max(0.2f, TnConfig.SlCooldown.Value);
            // The heal is clamped to 0..1 and given only on a low sling.
            float heal = low ? Mathf.Clamp01(TnConfig.SlHeal.Value) : 0f;
            TnVoidDash.Broadcast(player, from, aim, dist, spd, TnWake.Style.Sling);
            // Spirit covers the wake time plus grace: 12 units at speed 40 gives 0.3 * 1.6 + 0.05
            // = 0.53, and grace 0.5 makes it 1.03 seconds.
            Spirit(player, dist / spd * 1.6f + 0.05f + grace, heal);
            TnLog.First("voidsling", $"Void Sling fired for the first time ({dist:0.#} units{(low ? ", low-health heal" : "")}).");
        }

        private void Land(Vector2 dir, float grace)
        {
            // Land can run after the owner died; then there is no burst and no extra grace.
            if (!Alive) return;
            // Grants grace again from the landing, with no heal.
            Spirit(player, grace, 0f);
            Vector2 at = transform.position;
            float r = Mathf.Max(0f, TnConfig.SlRadius.Value), dmg = Mathf.Max(0f, TnConfig.SlDamage.Value);
            float kb = Mathf.Max(0f, TnConfig.SlKnockback.Value), sil = Mathf.Max(0f, TnConfig.SlSilence.Value);
            foreach (Player o in PlayerManager.instance.players)
            {
                if (!TnNet.Hittable(player, o)) continue;
                Vector2 d = (Vector2)o.transform.position - at;
                // Same edge test as the dash: a foe is hit when its centre is within r plus its
                // own radius.
                if (d.magnitude - Players.Radius(o) > r) continue;
                // A foe right on the landing point has no direction from it, so it is pushed along
                // the dash instead of by a zero vector.
                Vector2 outward = d.sqrMagnitude > 0.0001f ? d.normalized : dir;
                HitPlayer(o, outward, dmg, 0f, 0f);
                if (kb > 0f) TnNet.Knock(o, outward * kb + Vector2.up * 5f, 0.35f);
                TnNet.Silence(o, sil);
            }
            // The burst plays locally, then on the other clients when networked.
            TnVoidBlast.TnVoidBurstRpc(at.x, at.y, dir.x, dir.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(TnVoidBlast), nameof(TnVoidBlast.TnVoidBurstRpc), at.x, at.y, dir.x, dir.y);
        }

        private static void Spirit(Player p, float seconds, float heal)
        {
            TnSlingRpc(p.playerID, seconds, heal);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(TnVoidSling), nameof(TnSlingRpc), p.playerID, seconds, heal);
        }

        [UnboundRPC]
        public static void TnSlingRpc(int playerID, float seconds, float heal)
        {
            Player p = Players.ById(playerID);
            // Dead or missing players get neither spirit nor heal.
            if (p == null || p.data == null || p.data.dead) return;
            // Zero seconds leaves TnSpirit untouched, so a call can carry just the heal.
            if (seconds > 0f) TnSpirit.Set(p, seconds);
            TnTransference.Heal(p, heal);
        }
    }
}
