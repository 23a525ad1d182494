/*
 * Fires a bursting orb from a player's gun on a shared cooldown, then applies the burst's damage
 * and knockback. Bind hooks OnShoot to whatever gun the player holds and rechecks it every 30
 * frames. On the owning client, OnShoot sets the cooldown, picks a launch point ahead of the aim,
 * and runs DmBfgFire both locally and by RPC on the other clients, so each one spawns the orb
 * through DmBfgOrb. DmBfgBurst plays the same effects everywhere, but only the owner's client
 * applies hits and launches. Each component keeps its own readyAt, but DmBfgFire writes the same
 * value to every copy, and the gauge lights once that time has passed.
 */
namespace ElnoTix.Sections.Doom
{
    using System;
    using ElnoTix.Cards;
    using ElnoTix.Core;
    using ElnoTix.Util;
    using UnboundLib;
    using UnboundLib.Networking;
    using UnityEngine;

    // BFG 9000. A shot fired off cooldown (shared across copies) also launches an orb ahead of
    // the barrel; when it bursts it blasts every enemy in its radius and tosses them
    // up-and-back. Networked through RPCs.
    public class DmBfgEffect : Technique, IDmGauge
    {
        /// <summary>
        /// Static counter shared by every instance; OnShoot combines it with the player ID to build
        /// orb ids.
        /// </summary>
        private static int nextId = 1;
        /// <summary>
        /// Time.time at which the next orb may fire; 0 means ready now, which is what RearmAll
        /// writes.
        /// </summary>
        internal float readyAt;
        private Gun boundGun;

        public int GaugeOrder { get { return 10; } }
        public int GaugeCount { get { return 1; } }
        /// <summary>
        /// A single gauge light, lit only once the cooldown has passed.
        /// </summary>
        public int GaugeLit { get { return Time.time >= this.readyAt ? 1 : 0; } }
        public Color GaugeColor { get { return DmColors.Argent; } }

        internal static int CopyCount(Player p) { return Copies.Capped<DmBfgEffect>(p, DmCfg.BfgMaxCopies.Value); }

        internal static float Cooldown(Player p)
        {
            // Each copy after the first takes BfgCooldownPerCopy off the base, with a negative
            // step treated as 0 and a floor of 2.5s. Example: base 8, step 1.5, 3 copies gives 8 -
            // 3 = 5s; 6 copies would give 0.5, so it is held at 2.5.
            return Mathf.Max(2.5f, DmCfg.BfgCooldown.Value - Mathf.Max(0f, DmCfg.BfgCooldownPerCopy.Value) * (CopyCount(p) - 1));
        }

        internal static float Power(Player p)
        {
            // Damage multiplier used by DmBfgBurst. Example: step 0.25 with 3 copies gives 1 +
            // 0.25 * 2 = 1.5.
            return 1f + Mathf.Max(0f, DmCfg.BfgDamagePerCopy.Value) * (CopyCount(p) - 1);
        }

        protected override void Awake()
        {
            base.Awake();
            // The registry lets RearmAll reach every live instance; OnDestroy removes the entry
            // again.
            DmRegistry<DmBfgEffect>.All.Add(this);
        }

        internal static void RearmAll()
        {
            DmRegistry<DmBfgEffect>.ForEach(b => { b.readyAt = 0f; });
        }

        private void Start() { DmHud.Ensure(this.player); this.Bind(); }
        /// <summary>
        /// Polling every 30 frames picks up a gun swap; Bind returns at once when the gun is
        /// unchanged.
        /// </summary>
        private void Update() { if (Time.frameCount % 30 == 0) { this.Bind(); } }

        private void Bind()
        {
            Gun g = this.Gun;
            if (g == this.boundGun)
            {
                return;
            }
            // Detach from the previous gun first, so OnShoot never stays subscribed to a gun the
            // player no longer holds.
            this.Unbind();
            this.boundGun = g;
            if (this.boundGun != null)
            {
                this.boundGun.ShootPojectileAction += this.OnShoot;
            }
        }

        private void Unbind()
        {
            if (this.boundGun != null)
            {
                this.boundGun.ShootPojectileAction -= this.OnShoot;
            }
            this.boundGun = null;
        }

        private void OnDestroy()
        {
            this.Unbind();
            DmRegistry<DmBfgEffect>.All.Remove(this);
        }

        private void OnShoot(GameObject bullet)
        {
            try
            {
                // Only the owner's client launches. The other clients get the orb through the RPC
                // below.
                if (!this.IsLocal || !this.Alive || Time.time < this.readyAt)
                {
                    return;
                }
                // Set at once so further shots inside the cooldown window return early.
                this.readyAt = Time.time + Cooldown(this.player);
                Vector2 aim = this.AimOwner();
                Vector2 origin = Technique.Ahead(this.transform.position, aim, Players.Radius(this.player) + 0.7f);
                // Example: player 2 with counter 7 gives id 200007. The modulo keeps the counter
                // part below 100000, so ids from different players stay in separate ranges, and
                // the counter wraps after 100000 launches.
                int id = this.player.playerID * 100000 + (nextId++ % 100000);
                // Called directly here and sent to the others with RPC_Others, so every client,
                // the shooter included, runs the same spawn code once.
                DmBfgEffect.DmBfgFire(this.player.playerID, id, origin.x, origin.y, aim.x, aim.y);
                if (Players.Networked)
                {
                    UnboundLib.NetworkingManager.RPC_Others(typeof(DmBfgEffect), nameof(DmBfgEffect.DmBfgFire), this.player.playerID, id, origin.x, origin.y, aim.x, aim.y);
                }
                DmLog.Once("bfg", $"BFG 9000 orb launched (cooldown {Cooldown(this.player):0.#}s, power x{Power(this.player):0.##}).");
            }
            catch (Exception ex) { DmLog.Warn("BFG 9000", ex); }
        }

        [UnboundRPC]
        public static void DmBfgFire(int playerID, int id, float ox, float oy, float dx, float dy)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null)
            {
                return;
            }
            // Every client sets the cooldown of every copy, so the gauge matches on all screens
            // and the copies share it. On the shooter this repeats the value already set.
            foreach (DmBfgEffect b in p.GetComponents<DmBfgEffect>())
            {
                b.readyAt = Time.time + Cooldown(p);
            }
            Vector2 aim = new Vector2(dx, dy);
            // A near-zero aim cannot be normalized, so it falls back to firing right.
            if (aim.sqrMagnitude < 0.0001f)
            {
                aim = Vector2.right;
            }
            DmBfgOrb.Spawn(p, id, new Vector2(ox, oy), aim.normalized);
        }

        [UnboundRPC]
        public static void DmBfgBurst(int playerID, int id, float x, float y)
        {
            // kill this client's orb for this player/id (visual or physics), wherever it is.
            DmBfgOrb.Remove(playerID, id);
            Player owner = Players.ById(playerID);
            Vector2 at = new Vector2(x, y);
            // The radius is held at 1 or more.
            float radius = Mathf.Max(1f, DmCfg.BfgBurstRadius.Value);

            Sfx.Play("dm_bfg_burst", 1f, UnityEngine.Random.Range(0.95f, 1.05f));
            // big argent detonation, expanding wave rings, a starburst bloom, debris spray.
            Fx.Flash(at, radius * 2.4f, DmColors.A(DmColors.ArgentPale, 0.95f), 0.3f);
            Fx.Ring(at, 0.4f, radius * 2f, DmColors.Argent, 0.4f);
            Fx.Ring(at, 0.2f, radius * 1.3f, DmColors.ArgentPale, 0.28f);
            Fx.Spinner(DmSprites.Orb, at, radius * 1.1f, DmColors.A(Color.white, 0.8f), 0.35f, 260f, 16);
            Fx.Sparks(at, Vector2.up, 360f, 26, 8f, 22f, DmColors.Argent, 0.45f, 0.16f);
            // Nine bolts, 40° apart, cover the full circle. Each is jittered by up to ±0.2 rad and
            // reaches 0.7 to 1.05 of the radius.
            for (int i = 0; i < 9; i++)
            {
                float a = (i * 40f) * Mathf.Deg2Rad + UnityEngine.Random.Range(-0.2f, 0.2f);
                Vector2 to = at + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * radius * UnityEngine.Random.Range(0.7f, 1.05f);
                DmBolt.Draw(at, to, DmColors.Argent, 0.16f, 0.25f, 5, 0.6f);
            }
            Fx.Shake(Vector2.up * 2.2f);

            // The visuals above run on every client; damage and knockback run only on the owner's
            // client, so they happen once.
            if (owner == null || owner.data == null || !Players.IsLocal(owner.data) || PlayerManager.instance == null)
            {
                return;
            }
            // Example: base 50, scale 1, power 1.5 gives 75 per enemy hit.
            float dmg = Mathf.Max(0f, DmCfg.BfgBurstDamage.Value) * DmAim.Scale(owner) * DmBfgEffect.Power(owner);
            int hit = 0;
            foreach (Player q in PlayerManager.instance.players)
            {
                if (!DmAim.IsEnemy(owner, q))
                {
                    continue;
                }
                Vector2 to = q.transform.position;
                float d = Vector2.Distance(to, at);
                // The target's own radius is added. Example: burst radius 4 and player radius 0.5
                // still hit at distance 4.3.
                if (d > radius + Players.Radius(q)) { continue; }
                // Direction away from the burst centre; a target almost on the centre is pushed
                // straight up.
                Vector2 dir = d > 0.05f ? (to - at) / d : Vector2.up;
                DmNet.Hit(q, owner, dir, dmg);
                // The push is tilted upward before it is normalized. Example: dir (1,0) becomes
                // (1,0.35), which is about (0.94,0.33) after normalizing, then scaled by
                // BfgBurstLaunch.
                DmNet.Launch(q, (dir + Vector2.up * 0.35f).normalized * Mathf.Max(0f, DmCfg.BfgBurstLaunch.Value), 0.35f);
                hit++;
            }
            DmLog.Once("bfgburst", $"BFG 9000 burst: {dmg:0} damage, {hit} enemy hit.");
        }
    }
}
