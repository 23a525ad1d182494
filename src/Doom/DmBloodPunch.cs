/*
 * The local owner counts hits taken through OnHit, or gets an instant charge through Grant, until
 * the configured threshold is reached. Broadcast then runs DmBloodCharge on this client and, when
 * networked, on the others, so each client calls SetCharge and adds or removes the DmBloodGlowFx
 * component. Spend clears the charge the same way. Shockwave applies damage and launch on the
 * calling client only, then sends DmBloodShock everywhere for the visuals and sound. A static
 * per-player timestamp map throttles shockwaves, and ResetAll clears it along with every
 * registered instance's charge.
 */
namespace ElnoTix.Sections.Doom
{
    using System.Collections.Generic;
    using ElnoTix.Cards;
    using ElnoTix.Core;
    using ElnoTix.Util;
    using UnboundLib;
    using UnboundLib.Networking;
    using UnityEngine;

    // Blood Punch: taken hits charge a blood fist; once released it detonates into a shockwave
    // that damages and launches nearby enemies. A glowing fist marks the charge.
    public class DmBloodPunchEffect : Technique, IDmGauge
    {
        /// <summary>
        /// Keyed by player ID and holding the Time.time of that player's last shockwave. It is
        /// static, so entries persist across instances until ResetAll clears them.
        /// </summary>
        private static readonly Dictionary<int, float> LastShock = new Dictionary<int, float>();

        /// <summary>
        /// Counts hits taken toward the charge; while charged, SetCharge pins it to Needed.
        /// </summary>
        private int hits;
        private bool charged;

        internal bool Charged { get { return this.charged; } }
        /// <summary>
        /// The configured count is clamped to 1..6, so a value of 0 or below charges on the first
        /// hit and 10 behaves as 6.
        /// </summary>
        private int Needed { get { return Mathf.Clamp(DmCfg.BpHits.Value, 1, 6); } }

        public int GaugeOrder { get { return 60; } }
        public int GaugeCount { get { return this.Needed; } }
        /// <summary>
        /// When not charged, hits is capped at Needed, so lowering the setting mid-round cannot
        /// overfill the gauge: with 5 hits and Needed 3, 3 segments light.
        /// </summary>
        public int GaugeLit { get { return this.charged ? this.Needed : Mathf.Min(this.hits, this.Needed); } }
        public Color GaugeColor { get { return DmColors.Blood; } }

        protected override void Awake()
        {
            base.Awake();
            // Registration lets ResetAll reach this instance; OnDestroy removes it again.
            DmRegistry<DmBloodPunchEffect>.All.Add(this);
        }

        internal static void ResetAll()
        {
            DmRegistry<DmBloodPunchEffect>.ForEach(delegate(DmBloodPunchEffect b)
            {
                // Each client clears its own instances directly, with no RPC involved.
                b.SetCharge(false, 0);
            });
            LastShock.Clear();
        }

        private void Start()
        {
            DmHud.Ensure(this.player);
        }

        private void OnDestroy()
        {
            // Destroying the glow here keeps the charged-fist sprite from outliving the effect.
            DmBloodGlowFx glow = this.GetComponent<DmBloodGlowFx>();
            if (glow != null)
            {
                Destroy(glow);
            }
            DmRegistry<DmBloodPunchEffect>.All.Remove(this);
        }

        internal void OnHit()
        {
            // Only the owning client counts hits, and a charged fist ignores further hits until it
            // is spent.
            if (!this.IsLocal || this.charged)
            {
                return;
            }
            this.hits++;
            // With Needed 3, the first two hits only update this client through SetCharge; the
            // third broadcasts the charge. Partial counts are never sent, so remote copies only
            // learn charged or uncharged.
            if (this.hits >= this.Needed)
            {
                this.Broadcast(true);
            }
            else
            {
                this.SetCharge(false, this.hits);
            }
        }

        internal void Grant()
        {
            // Grant charges immediately, regardless of how many hits have been counted.
            if (this.IsLocal && !this.charged)
            {
                this.Broadcast(true);
            }
        }

        internal void Spend()
        {
            // Broadcast(false) reaches DmBloodCharge, which calls SetCharge(false, 0), so the hit
            // count restarts at zero on every client.
            if (this.IsLocal && this.charged)
            {
                this.Broadcast(false);
            }
        }

        private void Broadcast(bool on)
        {
            // The state is applied here directly because RPC_Others sends only to the other
            // clients.
            DmBloodCharge(this.player.playerID, on);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(DmBloodPunchEffect), "DmBloodCharge", this.player.playerID, on);
            }
            if (on)
            {
                DmLog.Once("bloodcharge", "Blood Punch charged.");
            }
        }

        private void SetCharge(bool on, int h)
        {
            this.charged = on;
            // When charging, hits is set to Needed so the gauge reads full; when clearing, the
            // passed count is kept.
            this.hits = on ? this.Needed : h;
            DmBloodGlowFx glow = this.GetComponent<DmBloodGlowFx>();
            // A glow is added only when none exists and removed only when one does, so at most one
            // glow sits on the player.
            if (on && glow == null)
            {
                this.gameObject.AddComponent<DmBloodGlowFx>();
            }
            if (!on && glow != null)
            {
                Destroy(glow);
            }
        }

        [UnboundRPC]
        public static void DmBloodCharge(int playerID, bool on)
        {
            // Messages for an unknown player, or for a player without this effect, are dropped.
            Player player = Util.Players.ById(playerID);
            DmBloodPunchEffect fx = player != null ? player.GetComponent<DmBloodPunchEffect>() : null;
            if (fx == null)
            {
                return;
            }
            fx.SetCharge(on, 0);
            // The flash and sound play only when charging, not when spending, and only while the
            // body is visible.
            if (on && Core.BodyVisibility.Visible(player))
            {
                Core.Fx.Flash(player.transform.position, 2.2f, DmColors.A(DmColors.Blood, 0.7f), 0.15f);
                Util.Sfx.Play("dm_armor", 0.5f, 0.7f);
            }
        }

        // The detonated fist: damages and launches every enemy within the shockwave's radius.
        internal static void Shockwave(Player shooter, Vector2 at, Vector2 vel)
        {
            if (shooter == null || PlayerManager.instance == null)
            {
                return;
            }
            float last;
            // Throttles repeat shockwaves from the same shooter: after one at t=10.0, a call at
            // 10.2 is ignored and one at 10.3 goes ahead. The timestamp is only updated when a
            // shockwave proceeds.
            if (LastShock.TryGetValue(shooter.playerID, out last) && Time.time - last < 0.25f)
            {
                return;
            }
            LastShock[shooter.playerID] = Time.time;

            // The radius never drops below 0.5, and DmBloodShock recomputes it the same way for
            // its visuals.
            float radius = Mathf.Max(0.5f, DmCfg.BpShockRadius.Value);
            // Negative configured damage becomes 0 before the shooter's damage scale is applied.
            float dmg = Mathf.Max(0f, DmCfg.BpShockDamage.Value) * DmAim.Scale(shooter);
            foreach (Player e in PlayerManager.instance.players)
            {
                if (!DmAim.IsEnemy(shooter, e))
                {
                    continue;
                }
                Vector2 tp = e.transform.position;
                float d = Vector2.Distance(tp, at);
                // The target's body radius is added, so an overlapping edge counts: with a radius
                // of 3 and a body radius of 0.5, a centre up to 3.5 away is hit.
                if (d > radius + Util.Players.Radius(e))
                {
                    continue;
                }
                // Pushes away from the blast centre. When the target is within 0.05 of it, the
                // direction comes from the shot's velocity, or straight up if that is near zero,
                // which avoids dividing by a tiny distance.
                Vector2 dir = d > 0.05f ? (tp - at) / d
                            : (vel.sqrMagnitude > 0.01f ? vel.normalized : Vector2.up);
                DmNet.Hit(e, shooter, dir, dmg);
                // The launch is skipped for a target DmNet.Blocking reports as blocking, while the
                // Hit call above is still made.
                if (!DmNet.Blocking(e))
                {
                    // Adding 0.4 upward before normalising gives the launch lift: a direction of
                    // (1,0) becomes about (0.93,0.37) before it is scaled by BpLaunch.
                    DmNet.Launch(e, (dir + Vector2.up * 0.4f).normalized * Mathf.Max(0f, DmCfg.BpLaunch.Value), 0.4f);
                }
            }

            // Only the visuals are replicated; the damage and launch above run on the calling
            // client alone.
            DmBloodShock(shooter.playerID, at.x, at.y, vel.x, vel.y);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(DmBloodPunchEffect), "DmBloodShock",
                    shooter.playerID, at.x, at.y, vel.x, vel.y);
            }
            DmLog.Once("bloodshock", $"Blood Punch shockwave ({dmg:0} damage, radius {radius:0.#}).");
        }

        [UnboundRPC]
        public static void DmBloodShock(int playerID, float x, float y, float vx, float vy)
        {
            Vector2 at = new Vector2(x, y);
            Vector2 vel = new Vector2(vx, vy);
            // The heading falls back to the right when the velocity is near zero, and it orients
            // the fist, sparks and shake.
            Vector2 heading = vel.sqrMagnitude > 0.01f ? vel.normalized : Vector2.right;
            float radius = Mathf.Max(0.5f, DmCfg.BpShockRadius.Value);
            Util.Sfx.Play("dm_bloodpunch", 1f, UnityEngine.Random.Range(0.95f, 1.05f));
            Core.Fx.Flash(at, radius * 1.8f, DmColors.A(DmColors.Blood, 0.9f), 0.2f);
            Core.Fx.Ring(at, 0.3f, radius * 2f, DmColors.Blood, 0.30f);
            Core.Fx.Ring(at, 0.2f, radius * 1.4f, DmColors.Hot, 0.22f);
            // The fist sprite sits 0.4 behind the blast point along the heading and is rotated to
            // the heading's angle.
            Core.Fx.Spawn(DmSprites.Fist, at - heading * 0.4f, Mathf.Atan2(heading.y, heading.x) * Mathf.Rad2Deg,
                1.4f, 2.6f, Color.white, 0.28f, 20);
            Core.Fx.Sparks(at, heading, 200f, 20, 7f, 18f, DmColors.Blood, 0.35f, 0.15f);
            Core.Fx.Shake(heading * 2f);
        }
    }

    // The charged-fist visual, held on the player until released.
    public class DmBloodGlowFx : MonoBehaviour
    {
        private Player player;
        private SpriteRenderer glow;

        private void Awake()
        {
            // SetCharge adds this component to the player's own GameObject, so the Player is found
            // here.
            this.player = this.GetComponent<Player>();
            // The sprite starts clear; Update sets its colour, position and scale every frame.
            this.glow = Core.Fx.MakeSprite("GV_DmBloodGlow", DmSprites.Fist, Color.clear, 22);
        }

        private void Update()
        {
            if (this.player == null || this.glow == null)
            {
                return;
            }
            // While the body is hidden, the sprite is disabled and nothing is repositioned.
            bool show = Core.BodyVisibility.Visible(this.player);
            this.glow.enabled = show;
            if (!show)
            {
                return;
            }
            // Uses the absolute x scale with a floor of 0.8, so small players still get a readable
            // fist.
            float size = Mathf.Max(0.8f, Mathf.Abs(this.player.transform.lossyScale.x));
            Vector2 aim = this.player.data != null && this.player.data.aimDirection.sqrMagnitude > 0.01f
                ? (Vector2)this.player.data.aimDirection.normalized : Vector2.right;
            // The fist sits above the head at 0.95 times the size, nudged 0.2 toward the aim
            // direction.
            Vector2 at = (Vector2)this.player.transform.position + Vector2.up * 0.95f * size + aim * 0.2f;
            this.glow.transform.position = new Vector3(at.x, at.y, 0f);
            this.glow.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg);
            // Pulses by ±12% at 12 rad/s around 0.55 times the size: with size 1, the scale swings
            // between 0.484 and 0.616.
            float s = 0.55f * size * (1f + 0.12f * Mathf.Sin(Time.time * 12f));
            this.glow.transform.localScale = new Vector3(s, s, 1f);
            this.glow.color = new Color(1f, 0.35f, 0.35f, 0.95f);
        }

        private void OnDisable()
        {
            if (this.glow != null)
            {
                this.glow.enabled = false;
            }
        }

        private void OnDestroy()
        {
            // The sprite has its own GameObject, which is destroyed explicitly so it does not
            // remain after this component goes.
            if (this.glow != null)
            {
                Destroy(this.glow.gameObject);
            }
        }
    }
}
