/*
 * Start subscribes OnBlockedProjectile to the player's block event, and OnDestroy unsubscribes
 * from the same stored block. On the owner, a blocked projectile fired by an enemy while off
 * cooldown starts the cooldown. It then aims at the shooter, picks a launch point just outside the
 * body and builds a saw id. DmSawThrow then runs locally and by RPC, setting the cooldown on each
 * client's copy and spawning the saw. DmSawHit is an RPC that returns that saw by id and plays the
 * impact effects.
 */
using System;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Doom
{
    /// <summary>
    /// Shield Saw. Blocking an enemy shot throws a saw toward the shooter, then waits out a cooldown.
    /// </summary>
    public class DmShieldSawEffect : Technique, IDmGauge
    {
        /// <summary>
        /// Static, so all instances on this client share one counter for saw ids.
        /// </summary>
        static int nextId = 1;

        internal float readyAt;
        /// <summary>
        /// Kept so OnDestroy unsubscribes from the block it subscribed to.
        /// </summary>
        Block boundBlock;

        public int GaugeOrder => 70;
        public int GaugeCount => 1;
        public int GaugeLit => Time.time >= readyAt ? 1 : 0;
        public Color GaugeColor => DmColors.Steel;

        protected override void Awake()
        {
            base.Awake();
            DmRegistry<DmShieldSawEffect>.All.Add(this);
        }

        internal static void RearmAll()
        {
            DmRegistry<DmShieldSawEffect>.ForEach(s => s.readyAt = 0f);
        }

        void Start()
        {
            DmHud.Ensure(player);
            boundBlock = data != null ? data.block : null;
            if (boundBlock != null) boundBlock.BlockProjectileAction += OnBlockedProjectile;
        }

        void OnDestroy()
        {
            if (boundBlock != null) boundBlock.BlockProjectileAction -= OnBlockedProjectile;
            DmRegistry<DmShieldSawEffect>.All.Remove(this);
        }

        void OnBlockedProjectile(GameObject projectile, Vector3 forward, Vector3 hitPos)
        {
            try
            {
                if (!IsLocal || !Alive || Time.time < readyAt || projectile == null) return;

                ProjectileHit ph = projectile.GetComponent<ProjectileHit>();
                Player shooter = ph != null ? ph.ownPlayer : null;
                if (!DmAim.IsEnemy(player, shooter)) return;

                readyAt = Time.time + Mathf.Max(0.3f, DmCfg.SsCooldown.Value);

                Vector2 from = transform.position;
                Vector2 d = ((Vector2)shooter.transform.position - from).normalized;
                // If the shooter sits on the owner, the direction falls back to the owner's aim.
                if (d.sqrMagnitude < 0.01f) d = AimOwner();
                Vector2 front = Ahead(from, d, Players.Radius(player) + 0.5f);

                // Example: player 3 with counter 42 gives 300042. The counter wraps every 100000,
                // so player 3 at 100042 reuses 300042.
                int id = player.playerID * 100000 + (nextId++ % 100000);
                DmSawThrow(player.playerID, id, shooter.playerID, front.x, front.y, d.x, d.y);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(DmShieldSawEffect), nameof(DmSawThrow),
                        player.playerID, id, shooter.playerID, front.x, front.y, d.x, d.y);

                DmLog.Once("shieldsaw", $"Shield Saw thrown at player {shooter.playerID} after a block.");
            }
            catch (Exception ex) { DmLog.Warn("Shield Saw", ex); }
        }

        [UnboundRPC]
        public static void DmSawThrow(int playerID, int id, int targetID, float ox, float oy, float dx, float dy)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null) return;

            var fx = p.GetComponent<DmShieldSawEffect>();
            // On other clients this keeps the gauge matching the owner's cooldown.
            if (fx != null) fx.readyAt = Time.time + Mathf.Max(0.3f, DmCfg.SsCooldown.Value);

            Vector2 d = new Vector2(dx, dy);
            // A near-zero direction falls back to right.
            if (d.sqrMagnitude < 0.0001f) d = Vector2.right;
            DmSaw.Spawn(p, id, Players.ById(targetID), new Vector2(ox, oy), d.normalized);
        }

        [UnboundRPC]
        public static void DmSawHit(int playerID, int id, int targetID, float x, float y)
        {
            // The saw is returned by the same id made in OnBlockedProjectile before the hit
            // effects play.
            DmSaw.Return(playerID, id, new Vector2(x, y));

            Vector2 at = new Vector2(x, y);
            Player t = Players.ById(targetID);
            Sfx.Play("dm_saw_hit", 0.95f, UnityEngine.Random.Range(0.95f, 1.08f));
            Fx.Flash(at, 2.6f, DmColors.A(DmColors.Hot, 0.9f), 0.15f);
            Fx.Sparks(at, Vector2.up, 360f, 18, 8f, 18f, DmColors.Ember, 0.3f, 0.12f);
            // The ring around the target is drawn only if the target is found.
            if (t != null) Fx.Ring(t.transform.position, 0.3f, 2.6f, DmColors.Steel, 0.22f);
        }
    }
}
