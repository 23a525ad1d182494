/*
 * Runs Rhino's ultimate. The cast plays a stomp effect on all clients, then damages every enemy
 * whose body is within the radius. Each foe the damage call succeeds on is launched up, given
 * Float and Slow for the same clamped duration, and shown an aura and clock through an RPC.
 * RhClock is a per-player component that follows its player, spins, fades out over its last 0.3 s
 * and then destroys itself along with its sprite.
 */
using BepInEx.Configuration;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace ElnoTix.Sections.Frames.Rhino
{
    // ------------------------------------------------------------------
    // Stomp (ultimate): every foe in the radius is hit, lifted and caught in slowed time.
    public class RhStomp : FrAbility
    {
        internal override FrSlot Slot { get { return FrSlot.Ult; } }
        protected override float Cooldown { get { return RhCfg.StCooldown.Value; } }
        internal override Color PipColor { get { return RhColors.Time; } }

        protected override bool Cast()
        {
            Vector2 c = transform.position;
            // Radius is floored at 1, and the effect time is kept within 0.3–5 s.
            float r = Mathf.Max(1f, RhCfg.StRadius.Value);
            float t = Mathf.Clamp(RhCfg.StSeconds.Value, 0.3f, 5f);
            RhStompFx(player.playerID, r); if (Util.Players.Networked) NetworkingManager.RPC_Others(typeof(RhStomp), "RhStompFx", new object[] { player.playerID, r });
            int hits = 0;
            foreach (Player f in FrAim.Enemies(player))
            {
                // The foe's radius is added to the distance check, so a body that only touches the
                // edge is still hit.
                if ((((Vector2)f.transform.position) - c).magnitude > r + Util.Players.Radius(f)) continue;
                // Foes for whom the damage call fails get no lift, status or clock, and are left
                // out of the logged count.
                if (!FrNet.Damage(f, player, Vector2.up, Dmg(RhCfg.StDamage.Value))) continue;
                hits++;
                FrNet.Launch(f, Vector2.up * Mathf.Max(0f, RhCfg.StLift.Value), 0.5f);
                // Float strength is floored at 0.05 and Slow is clamped to 0–1, both lasting t
                // seconds.
                FrStatus.Apply(f, FrStatus.Float, Mathf.Max(0.05f, RhCfg.StDrift.Value), t);
                FrStatus.Apply(f, FrStatus.Slow, Mathf.Clamp01(RhCfg.StSlow.Value), t);
                RhTimeFx(f.playerID, t); if (Util.Players.Networked) NetworkingManager.RPC_Others(typeof(RhStomp), "RhTimeFx", new object[] { f.playerID, t });
            }
            FrLog.Once("RHINO", "stomp", "Rhino Stomp: " + hits + " foe(s) lifted into slowed time.");
            return true;
        }

        [UnboundRPC]
        public static void RhStompFx(int playerID, float r)
        {
            Player p = Util.Players.ById(playerID);
            if (p == null) return;
            // Effects are centred half a unit below the player.
            Vector2 c = (Vector2)p.transform.position + Vector2.down * 0.5f;
            FrFx.Quake(c, r * 0.5f, RhColors.Bronze, RhColors.Iron);
            Core.Fx.Ring(c, 0.5f, r * 2f, FrColors.A(RhColors.Time, 0.85f), 0.5f);
            Core.Fx.Ring(c, 0.3f, r * 1.4f, FrColors.A(RhColors.Iron, 0.85f), 0.35f);
            FrFx.Rays(c, 16, 0.8f, r * 0.9f, FrColors.A(RhColors.Time, 0.7f), 0.15f, 0.3f);
            Core.Fx.Shake(Vector2.down * 1.2f);
            Util.Sfx.Play("fr_rh_stomp");
        }

        [UnboundRPC]
        public static void RhTimeFx(int targetID, float seconds)
        {
            Player p = Util.Players.ById(targetID);
            if (p == null) return;
            FrAura.Show(p, "stomp", FrColors.A(RhColors.Time, 0.9f), seconds, 2.6f);
            RhClock.Show(p, seconds);
        }
    }

    // A clock face over a player caught in the Stomp.
    public class RhClock : MonoBehaviour
    {
        private Player player;
        private SpriteRenderer face;
        private float until;

        internal static void Show(Player p, float seconds)
        {
            // Reusing an existing clock means a second Stomp resets its end time instead of adding
            // another face.
            RhClock c = p.GetComponent<RhClock>() ?? p.gameObject.AddComponent<RhClock>();
            c.player = p;
            c.until = Time.time + seconds;
        }

        private void Update()
        {
            // Ends itself on timeout, or when the player is missing or dead, and OnDestroy then
            // removes the face sprite.
            if (player == null || Time.time >= until || player.data == null || player.data.dead) { Destroy(this); return; }
            if (face == null) face = FrFx.Make("RhClock", FrFx.Get("rh_clock", Core.Fx.RingSprite), Color.white, 11, null);
            face.enabled = Core.BodyVisibility.Visible(player);
            face.transform.position = player.transform.position;
            // Turns clockwise at 25 degrees per second, driven by game time.
            face.transform.rotation = Quaternion.Euler(0f, 0f, -Time.time * 25f);
            // The face is sized at 4.2 × the player's radius, so it matches each body.
            float s = Util.Players.Radius(player) * 4.2f;
            face.transform.localScale = new Vector3(s, s, 1f);
            // Alpha holds at 0.75 until the last 0.3 s, then falls linearly. With 0.15 s left it
            // is 0.75 × 0.5 = 0.375.
            face.color = FrColors.A(Color.white, 0.75f * Mathf.Clamp01((until - Time.time) / 0.3f));
        }

        private void OnDestroy()
        {
            if (face != null) Destroy(face.gameObject);
        }
    }
}
