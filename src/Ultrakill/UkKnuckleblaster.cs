/*
 * Turns a block into a punch. On the owning machine, if the player is alive and off cooldown, it
 * finds enemies inside a circle placed ahead along the aim, damages them and launches them. It
 * then runs UkKnuckleFx locally and on the other clients. UkKnuckleFx optionally clears enemy
 * bullets in the capsule from the owner to that circle and draws the fist, arc, blast, sparks and
 * shake. RearmAll zeroes every instance's cooldown.
 */
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.Ultrakill
{
    // Blocking throws a heavy punch ahead of you: every enemy in front takes it and is driven
    // back hard, and enemy bullets in its path can be swept aside.
    public class UkKnuckleblaster : BlockTechnique
    {
        /// <summary>
        /// Time.time before which OnBlock does nothing; 0 means ready.
        /// </summary>
        private float readyAt;

        internal static void RearmAll()
        {
            foreach (UkKnuckleblaster k in Object.FindObjectsOfType<UkKnuckleblaster>()) { k.readyAt = 0f; }
        }

        protected override void OnBlock()
        {
            if (!this.IsLocal || !this.Alive || Time.time < this.readyAt) { return; }
            // The cooldown is never shorter than 0.2 s.
            this.readyAt = Time.time + Mathf.Max(0.2f, UkCfg.KbCooldown.Value);

            Vector2 aim = this.AimOwner();
            Vector2 from = this.transform.position;
            float s = UkAim.Scale(this.player);
            // The circle's centre comes from the aim and the reach, floored at 0.3 and multiplied
            // by the player's scale; its radius below is floored at 0.5 the same way.
            Vector2 mid = Technique.Ahead(from, aim, Mathf.Max(0.3f, UkCfg.KbReach.Value) * s);
            float r = Mathf.Max(0.5f, UkCfg.KbRadius.Value) * s;
            // Base damage is scaled by the current gun through DamageScale.
            float damage = Mathf.Max(0f, UkCfg.KbDamage.Value) * Technique.DamageScale(this.Gun);

            int hit = 0;
            foreach (Player e in UkAim.Enemies(this.player))
            {
                Vector2 at = (Vector2)e.transform.position;
                // Adding the enemy's body radius lets a player whose edge touches the circle
                // count.
                if ((at - mid).magnitude > r + Players.Radius(e)) { continue; }
                // Within 1.5 units no line-of-sight check is made.
                if ((at - from).magnitude > 1.5f && !UkAim.Clear(from, at)) { continue; }   // not through a wall
                Vector2 along = at - from;
                // An enemy standing on the puncher is pushed along the aim instead.
                along = along.sqrMagnitude > 1e-4f ? along.normalized : aim;
                HitPlayer(e, along, damage, 0f, 0.25f);
                // The push is tilted upward before normalizing: along (1,0) becomes (1,0.35),
                // about (0.944,0.330), then times KbLaunch.
                UkNet.Launch(e, (along + Vector2.up * 0.35f).normalized * Mathf.Max(0f, UkCfg.KbLaunch.Value), 0.5f);
                hit++;
            }

            // The hit count only feeds the log line below.
            UkKnuckleFx(this.player.playerID, mid.x, mid.y, aim.x, aim.y, r);
            if (Players.Networked)
            {
                UnboundLib.NetworkingManager.RPC_Others(typeof(UkKnuckleblaster), nameof(UkKnuckleFx),
                    this.player.playerID, mid.x, mid.y, aim.x, aim.y, r);
            }
            UkLog.Once("knuckle", $"Knuckleblaster blast punch fired for the first time ({hit} foe(s) hit, {damage:0} damage).");
        }

        // Visual + bullet clear, mirrored on every client.
        [UnboundLib.Networking.UnboundRPC]
        public static void UkKnuckleFx(int playerID, float fx, float fy, float ax, float ay, float radius)
        {
            Player owner = Players.ById(playerID);
            if (owner == null || owner.data == null) { return; }
            // Each client uses the owner's current position, but the sent centre and radius.
            Vector2 from = owner.transform.position;
            Vector2 mid = new Vector2(fx, fy);
            Vector2 aim = new Vector2(ax, ay);

            if (UkCfg.KbClear.Value)
            {
                // Each client checks this setting itself.
                Bullets.EraseInCapsule(from, mid, radius, owner, UkColors.A(UkColors.Orange, 0.8f));
            }

            // The aim angle in degrees rotates the fist and arc sprites.
            float angle = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
            float s = UkAim.Scale(owner);
            Fx.Spawn(UkSprites.Fist, Vector2.Lerp(from, mid, 0.6f), angle, 0.9f * s, 1.5f * s, Color.white, 0.2f, 19);
            Fx.Spawn(UkSprites.Arc, mid, angle, radius * 0.8f, radius * 2.2f, UkColors.A(UkColors.Red, 0.85f), 0.26f, 18);
            UkFx.Blast(mid, radius, UkColors.Red, UkColors.Orange);
            Fx.Sparks(mid, aim, 70f, 14, 10f, 24f, UkColors.Yellow, 0.30f, 0.14f);
            Fx.Shake(aim * 1.4f);
            Sfx.Play("uk_knuckle", 0.95f, Random.Range(0.95f, 1.05f));
        }
    }
}
