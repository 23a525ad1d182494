/*
 * Dashes the owner along the aim on a ready local block, damaging foes and erasing bullets on the
 * way. OnBlock stands aside when the owner holds Void Sling or Archwing Launcher. It drops the
 * cooldown when TnRound.Epoch has moved on, then calls TnDash.Begin with a callback that runs
 * SliceAlong and Bullets.EraseInCapsule over each segment a..b it is given. Only if Begin accepts
 * does the cooldown start and Broadcast run TnDashRpc here and on the other clients, drawing the
 * wake, sound and ghost. RearmAll makes every found instance ready at once.
 */
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Tenno
{
    // Void Dash: a ready block dashes along the aim, cutting the foes it passes and erasing
    // their bullets. The combo cards (Void Sling, Archwing Launcher) take the block over.
    public class TnVoidDash : BlockTechnique
    {
        /// <summary>
        /// Time.time from which the next dash may fire; 0 means ready.
        /// </summary>
        private float readyAt;
        /// <summary>
        /// Battle this cooldown belongs to; -1 differs from the 0 the static epoch starts at, so
        /// the first block takes the reset branch.
        /// </summary>
        private int epoch = -1;

        internal static void RearmAll()
        {
            // FindObjectsOfType returns only active instances, so an inactive one keeps its
            // cooldown.
            foreach (TnVoidDash d in FindObjectsOfType<TnVoidDash>()) d.readyAt = 0f;
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive) return;
            // The combo cards own the block then, so this returns before any cooldown is spent.
            if (CardGate.Has(player, "Void Sling") || CardGate.Has(player, "Archwing Launcher")) return;
            // A new battle: whatever cooldown was left from the last one is dropped.
            if (epoch != TnRound.Epoch) { epoch = TnRound.Epoch; readyAt = 0f; }
            if (Time.time < readyAt) return;
            Vector2 aim = AimOwner();
            // The floors keep the dash time dist / spd positive: a DashSpeed of 0 becomes 5 and a
            // DashDistance of 0 becomes 1.
            float dist = Mathf.Max(1f, TnConfig.DashDistance.Value), spd = Mathf.Max(5f, TnConfig.DashSpeed.Value);
            float dmg = Mathf.Max(0f, TnConfig.DashDamage.Value), kb = Mathf.Max(0f, TnConfig.DashKnockback.Value);
            float rad = Mathf.Max(0f, TnConfig.DashHitRadius.Value), wake = Mathf.Max(0f, TnConfig.DashWakeRadius.Value);
            // One set for the whole dash, shared by every segment the callback gets, so a foe
            // crossed by several segments is hit only once.
            var hit = new HashSet<int>();
            // Read before Begin moves the body, so the wake starts where the dash did.
            Vector2 from = transform.position;
            // When Begin refuses, nothing below runs: no cooldown and no broadcast.
            if (!TnDash.Begin(player, aim, dist, spd, 0.25f, "Void Dash", (a, b) =>
            {
                SliceAlong(player, a, b, aim, hit, dmg, kb, rad);
                Bullets.EraseInCapsule(a, b, wake, player, TnColors.A(TnColors.Void, 0.8f));
            })) return;
            // The cooldown is never below 0.2 seconds, even if configured lower.
            readyAt = Time.time + Mathf.Max(0.2f, TnConfig.DashCooldown.Value);
            Broadcast(player, from, aim, dist, spd, TnWake.Style.Dash);
            TnLog.First("voiddash", $"Void Dash fired for the first time ({dist:0.#} units).");
        }

        // Shows the dash on every client: the wake follows the body for the dash's time.
        internal static void Broadcast(Player p, Vector2 from, Vector2 dir, float dist, float speed, TnWake.Style style)
        {
            if (p == null) return;
            // Runs locally first, then on the others when networked; the duration sent is dist /
            // speed, so 12 units at speed 40 gives 0.3 seconds.
            TnDashRpc(p.playerID, from.x, from.y, dist / speed, (int)style);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(TnVoidDash), nameof(TnDashRpc), p.playerID, from.x, from.y, dist / speed, (int)style);
        }

        [UnboundRPC]
        public static void TnDashRpc(int playerID, float x, float y, float seconds, int style)
        {
            Player p = Players.ById(playerID);
            if (p == null) return;
            Vector2 at = new Vector2(x, y);
            // The wake outlasts the dash: 0.3 seconds of dash gives 0.3 * 1.6 + 0.1 = 0.58
            // seconds.
            TnWake.Follow(p, at, seconds * 1.6f + 0.1f, (TnWake.Style)style);
            Sfx.Play("tn_dash", 0.8f, Random.Range(0.95f, 1.05f));
            TnFx.Ghost(p, TnColors.Void, 0.35f);
            // Only the pop is gated on a visible body here; the sound, wake and ghost are started
            // regardless.
            if (BodyVisibility.Visible(p)) TnFx.VoidPop(at, 1f);
        }

        // Damages and throws each foe within reach of the segment a..b, once per set.
        internal static void SliceAlong(Player p, Vector2 a, Vector2 b, Vector2 dir, HashSet<int> hit, float dmg, float knock, float radius)
        {
            if (p == null || PlayerManager.instance == null) return;
            // A foe counts when its edge is within the owner's radius plus the hit radius of the
            // segment: owner radius 1, rad 2 and foe radius 1 give a hit when the foe's centre is
            // within 4 of the segment.
            float reach = Players.Radius(p) + radius;
            foreach (Player o in PlayerManager.instance.players)
            {
                // Skips players TnNet.Hittable rejects and those this dash already hit.
                if (!TnNet.Hittable(p, o) || hit.Contains(o.playerID)) continue;
                if (Bullets.DistanceToSegment(o.transform.position, a, b) - Players.Radius(o) > reach) continue;
                // Marked before the damage so later segments of the same dash skip this foe.
                hit.Add(o.playerID);
                Technique.HitAnyone(o, p, dir, dmg, 0f, 0f);
                // The throw adds a fixed 4 upward to dir * knock, so even a flat dash lifts the
                // foe; with knock 0 no throw is sent.
                if (knock > 0f) TnNet.Knock(o, dir * knock + Vector2.up * 4f, 0.3f);
                if (BodyVisibility.Visible(o)) Fx.Sparks(o.transform.position, dir, 50f, 8, 6f, 14f, TnColors.Void, 0.3f);
            }
        }
    }
}
