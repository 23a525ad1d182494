/*
 * Handles parries. Each block stamps the player's time in a shared dictionary, so Parrying can
 * tell whether that player is still inside the parry window, and draws a blue ring and flash.
 * Block surfaces pass each caught bullet to OnParry, and a shared set of instance ids lets a given
 * bullet through only once on each machine. The deciding machine works out the damage and the
 * shooter, runs UkParried itself and sends it to the other clients. UkParried spawns a bolt back
 * at the shooter, heals the parrier and plays the effects. ClearAll empties both shared
 * collections.
 */
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Ultrakill
{
    // Parrying a bullet sends a bolt back toward its shooter and heals the parrier.
    public class UkFeedbacker : BlockTechnique
    {
        /// <summary>
        /// The config value is clamped to 0.05–1.5 seconds, so a setting of 3 acts as 1.5.
        /// </summary>
        internal static float Window => Mathf.Clamp(UkCfg.FbWindow.Value, 0.05f, 1.5f);

        /// <summary>
        /// Keyed by playerID, holding the Time.time of that player's last block; only OnBlock
        /// writes it.
        /// </summary>
        internal static readonly Dictionary<int, float> LastBlock = new Dictionary<int, float>();

        // Bullet ids already parried. Several blocking surfaces can see the same hit at once.
        private static readonly HashSet<int> Parried = new HashSet<int>();

        internal static bool Parrying(Player p)
        {
            // With a 0.3 s window, a block at time 10.0 counts until 10.3. The player must also
            // still carry UkFeedbacker, so an entry left after the component is gone does not
            // count.
            return p != null && LastBlock.Count > 0 && LastBlock.TryGetValue(p.playerID, out float t)
                   && Time.time - t <= Window && p.GetComponent<UkFeedbacker>() != null;
        }

        internal static void ClearAll() { LastBlock.Clear(); Parried.Clear(); }

        protected override void OnBlock()
        {
            LastBlock[this.player.playerID] = Time.time;
            // The punch runs only on the owning machine, while alive, and only when the player
            // also has UkFistful.
            if (this.IsLocal && this.Alive && this.player.GetComponent<UkFistful>() != null) { UkCoins.Punch(this.player, this.AimOwner()); }
            // The timestamp above is recorded even when these effects are skipped.
            if (this.player.GetComponent<UkKnuckleblaster>() != null || !BodyVisibility.Visible(this.player)) { return; }
            Vector2 at = this.transform.position;
            float s = UkAim.Scale(this.player);
            Fx.Ring(at, 0.5f * s, 2.6f * s, UkColors.A(UkColors.Blue, 0.75f), 0.22f);
            Fx.Flash(at, 1.6f * s, UkColors.A(UkColors.Blue, 0.35f), 0.15f);
        }

        // Called by the block surfaces. Only the machine that decides works out the return shot,
        // and it tells everyone else. The parried bullet is destroyed here.
        internal static void OnParry(Player parrier, ProjectileHit bullet, bool decides)
        {
            int id = bullet.GetInstanceID();
            // HashSet.Add returns false for an id already seen, so a second surface reporting the
            // same bullet leaves before any effect or Destroy.
            if (!Parried.Add(id)) { return; }
            // The set is emptied as a whole once it passes 256 ids, which keeps it bounded.
            if (Parried.Count > 256) { Parried.Clear(); }

            Vector2 at = bullet.transform.position;
            if (decides)
            {
                Player owner = bullet.ownPlayer;
                // Bullet damage times FbMult (a negative value counts as 0), raised to at least
                // FbMin. For example, 40 × 1.5 gives 60, while 10 × 1.5 gives 15, which FbMin 25
                // raises to 25.
                float damage = Mathf.Max(Mathf.Max(0f, UkCfg.FbMin.Value),
                    UkAim.BulletDamage(bullet) * Mathf.Max(0f, UkCfg.FbMult.Value));
                // -1 marks a bullet with no owner; UkParried then aims the bolt away from the
                // parrier.
                int shooter = owner != null ? owner.playerID : -1;
                UkParried(parrier.playerID, shooter, at.x, at.y, damage);
                if (Players.Networked)
                {
                    // Together with the local call above, every client runs UkParried once.
                    NetworkingManager.RPC_Others(typeof(UkFeedbacker), nameof(UkParried), parrier.playerID, shooter, at.x, at.y, damage);
                }
            }
            Fx.Flash(at, 1.2f, UkColors.A(UkColors.Blue, 0.8f), 0.1f);
            // Each machine that reaches this line destroys its bullet, whether or not it decides.
            UnityEngine.Object.Destroy(bullet.gameObject);
        }

        [UnboundRPC]
        public static void UkParried(int parrierId, int shooterId, float x, float y, float damage)
        {
            Player parrier = Players.ById(parrierId);
            // A missing or dead parrier gets no bolt, heal or effects.
            if (parrier == null || parrier.data == null || parrier.data.dead) { return; }
            Player shooter = Players.ById(shooterId);

            Vector2 at = new Vector2(x, y);
            UkAim.EraseRemoteCopy(at, 2.5f, e => Bullets.IsEnemyOf(e, parrier), UkColors.A(UkColors.Blue, 0.8f));

            Vector2 backDir = shooter != null ? (Vector2)shooter.transform.position - at
                                              : at - (Vector2)parrier.transform.position;
            // If the shooter stands on the parry point, the direction is near zero, so straight up
            // is used instead.
            if (backDir.sqrMagnitude < 0.0001f) { backDir = Vector2.up; }
            UkBolt.Spawn(parrier, at, backDir, UkCfg.FbSpeed.Value, damage, UkColors.Blue, 0.24f, shooter, UkCfg.FbTurn.Value);

            float heal = Mathf.Max(0f, UkCfg.FbHeal.Value);
            // A failing heal is logged rather than thrown, so the effects below still play.
            try { if (heal > 0f && parrier.data.healthHandler != null) { parrier.data.healthHandler.Heal(heal); } }
            catch (System.Exception e) { UkLog.Warn("Parry heal", e); }

            Fx.Flash(at, 3f, UkColors.A(Color.white, 0.95f), 0.12f);
            Fx.Ring(at, 0.4f, 3.6f, UkColors.A(UkColors.Blue, 0.9f), 0.30f);
            Fx.Star(at, 2.4f, UkColors.Hot, 0.25f);
            Fx.Sparks(at, backDir, 90f, 12, 8f, 20f, UkColors.Blue, 0.30f, 0.12f);
            Fx.Shake(backDir.normalized * 0.8f);
            Sfx.Play("uk_parry", 0.9f, Random.Range(0.97f, 1.05f));
            UkLog.Once("parry", $"Feedbacker parried a bullet for the first time ({damage:0} back, +{heal:0} health).");
        }
    }
}
