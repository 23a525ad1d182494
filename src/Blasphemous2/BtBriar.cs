/*
 * Turns a local bullet hit into a sky lightning bolt on the struck foe, limited either by its own
 * cooldown or, when Forge and Thunder is active, by the forge's charge and bolt gap. CallBolt
 * plays the bolt visual locally and sends it to the other clients through BtRpcBolt. It then
 * applies damage from the calling client, unless the foe is blocking. Update draws an orbiting
 * ready sigil for the first copy only.
 */
using System;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous2
{
    /// <summary>Living Briar: a bullet hit calls lightning from the sky onto the foe, on a cooldown.</summary>
    public class BtBriar : Technique
    {
        /// <summary>
        /// Time.time when the next non-forge bolt may fire; ResetForBattle sets it to 0 so the
        /// first hit of a battle can fire at once.
        /// </summary>
        private float readyAt;
        private SpriteRenderer readyMark;
        internal void ResetForBattle() { readyAt = 0f; }

        internal static float Cooldown(Player p)
        {
            int n = Copies.Capped<BtBriar>(p, BtConfig.BrMaxCopies.Value);
            // Each extra copy cuts the base cooldown, with floors at BrCooldownMin and at 0.3 s.
            // Example: base 4, 0.5 per copy, 3 copies gives 4 − 1 = 3 s, as long as the minimum is
            // below that.
            return Mathf.Max(0.3f, Mathf.Max(BtConfig.BrCooldownMin.Value, BtConfig.BrCooldown.Value - Mathf.Max(0f, BtConfig.BrCooldownPerCopy.Value) * (n - 1)));
        }

        internal void OnBulletHit(Player target)
        {
            // Only the client where this player is local decides on bolts, so a hit is never
            // handled twice.
            if (!IsLocal || target == null) return;
            var forger = GetComponent<BtForgeMarker>();
            if (forger != null && BtForgeMarker.Active(player))
            {
                // Forge and Thunder: a charged bullet's hit is a bolt; the forge's own bolt gap gates it, not the briar's cooldown.
                if (!forger.Charged || Time.time < forger.nextBolt) return;
                // The forge's bolt gap is at least 0.05 s and is written into the marker's shared
                // state, so the forge path throttles itself.
                forger.nextBolt = Time.time + Mathf.Max(0.05f, BtConfig.FtBoltGap.Value);
                CallBolt(player, target);
                BtLog.Once("forgebolt", "Forge and Thunder: a charged bullet hit called a bolt.");
                return;
            }
            if (Time.time < readyAt) return;
            // The cooldown starts when the bolt is called, not when it lands.
            readyAt = Time.time + Cooldown(player);
            CallBolt(player, target);
            BtLog.Once("briar", "Living Briar called its first bolt (cooldown " + Cooldown(player).ToString("0.0") + "s).");
        }

        internal static void CallBolt(Player owner, Player target)
        {
            if (owner == null || target == null || target.data == null || target.data.dead) return;
            Vector2 pos = target.transform.position;
            // The visual plays before the blocking check, so a blocked foe still sees the strike
            // but takes no damage.
            BtRpcBolt(target.playerID, pos.x, pos.y);             // local
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(BtBriar), nameof(BtRpcBolt), target.playerID, pos.x, pos.y);
            if (BtPlayers.Blocking(target) || target.data.healthHandler == null) return; // tell, not punishment
            float amount = Mathf.Max(0f, BtConfig.BrDamage.Value) * DamageScale(BtPlayers.GunOf(owner));
            // Damage pushes straight down, scaled by the owner's gun.
            target.data.healthHandler.CallTakeDamage(Vector2.down * amount, pos, null, owner, true);
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void BtRpcBolt(int targetID, float x, float y)
        {
            Player t = Players.ById(targetID);
            // Uses the target's current position when it is present and active, and otherwise the
            // position sent with the call.
            Vector2 pos = t != null && t.gameObject.activeInHierarchy ? (Vector2)t.transform.position : new Vector2(x, y);
            try
            {
                Sfx.Play("bt_thunder", 0.8f, UnityEngine.Random.Range(0.92f, 1.08f));
                BtFx.SkyBolt(pos, BtColors.Thunder, new Color(0.5f, 0.7f, 1f, 1f), thorns: true);
                Fx.Shake(Vector2.down * 0.7f);
            }
            catch (Exception e) { BtLog.WarnOnce("boltfx", "Bolt visual: " + e.Message); }
        }

        private void Update()
        {
            // The first copy's ready sigil orbits the body, and stays down while Forge and Thunder is active
            // so it can never read as the forge's own readiness tell.
            bool showReady = IsLocal && Alive && GetComponent<BtBriar>() == this && Time.time >= readyAt && !BtForgeMarker.Active(player) && BodyVisibility.Visible(player);
            if (!showReady)
            {
                if (readyMark != null) readyMark.enabled = false;
                return;
            }
            // Created on first need and again after OnDisable destroyed it.
            if (readyMark == null) readyMark = BtFx.Make("BriarReady", Visuals.StarSprite, BtColors.Thunder, 19);
            readyMark.enabled = true;
            float t = Time.time * 4f;
            float r = Players.Radius(player) * 1.5f;
            // Circles at 4 radians per second, at 1.5 body radii from the centre.
            readyMark.transform.position = (Vector2)transform.position + new Vector2(Mathf.Cos(t), Mathf.Sin(t)) * r;
            float pulse = 0.35f + 0.08f * Mathf.Sin(Time.time * 20f);
            readyMark.transform.localScale = new Vector3(pulse, pulse, 1f);
        }

        private void OnDisable()
        {
            if (readyMark != null) UnityEngine.Object.Destroy(readyMark.gameObject);
            readyMark = null;
        }

        private void OnDestroy() { OnDisable(); }
    }
}
