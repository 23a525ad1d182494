/*
 * Gives a player dash charges and turns a double tap of the stick into a dash. Update refills one
 * charge per interval on every copy, but only the local copy reads input. Two presses to the same
 * side within the tap window call TryDash, which hands a DmDasher.Spec to DmDasher.Begin, spends a
 * charge and runs DmSlayerDashFx here and on other clients. Remote copies follow the charge count
 * through Mirror, driven by that handler and by DmRamFx. With a DmShieldRushEffect on the same
 * object, Ram runs on each dash step and hits each enemy once per dash, and DmDashTrail draws the
 * afterimage.
 */
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnityEngine;

namespace ElnoTix.Sections.Doom
{
    // Double-tap dash. Tap the movement stick left or right twice in quick succession and the body
    // dashes that way for a fixed distance. Several charges, recharging one at a time.
    // With Shield Rush on the same player the dash goes further and rams: each enemy hit takes damage,
    // is launched away and pays a charge back.
    public class DmSlayerDashEffect : Technique, IDmGauge
    {
        private const string DashTag = "slayerdash"; // visual + evade exposure
        /// <summary>
        /// Emptied at the start of each dash in TryDash.
        /// </summary>
        private readonly HashSet<int> rammed = new HashSet<int>(); // Shield Rush hits landed this dash

        /// <summary>
        /// lastSign is the stick side on the previous frame; tapSign and tapTime hold a first tap
        /// waiting for its second.
        /// </summary>
        private int charges, lastSign, tapSign;
        /// <summary>
        /// nextCharge is the time at which the next missing charge is added.
        /// </summary>
        private float nextCharge, tapTime;

        /// <summary>
        /// Clamped to 1..4, so the HUD shows 1 to 4 cells.
        /// </summary>
        private int MaxCharges => Mathf.Clamp(DmCfg.SdCharges.Value, 1, 4);

        // The HUD row: one cell per charge, lit by charges on hand.
        public int GaugeOrder => 80;
        public int GaugeCount => MaxCharges;
        public int GaugeLit => charges;
        public Color GaugeColor => DmColors.Argent;

        internal bool ShieldRush => GetComponent<DmShieldRushEffect>() != null;

        protected override void Awake()
        {
            base.Awake();
            DmRegistry<DmSlayerDashEffect>.All.Add(this);
        }

        // Refills the charges of every instance.
        internal static void RearmAll()
        {
            // Sets every instance to full without touching nextCharge.
            DmRegistry<DmSlayerDashEffect>.ForEach(s => s.charges = s.MaxCharges);
        }

        private void Start()
        {
            DmHud.Ensure(player);
            charges = MaxCharges;
        }

        private void OnDisable()
        {
            DmDasher.Stop(player, DashTag);
            if (player != null) DmState.SetEvade(player.playerID, 0f);
        }

        private void OnDestroy()
        {
            OnDisable();
            DmRegistry<DmSlayerDashEffect>.All.Remove(this);
        }

        private void Update()
        {
            // The refill runs on every copy. Example with a 2 s recharge and three charges: dashes
            // at 0 s and 0.5 s leave one charge with the clock started at 0 s, so charges reach 2
            // at 2 s and 3 at 4 s.
            if (charges < MaxCharges && Time.time >= nextCharge)
            {
                charges++;
                // The interval is floored at 0.5 s.
                nextCharge = Time.time + Mathf.Max(0.5f, DmCfg.SdRecharge.Value);
            }

            if (!IsLocal || data == null || data.input == null) return;

            float mx = data.input.direction.x;
            // Stick x beyond ±0.5 counts as a side; anything between is neutral.
            int sign = mx > 0.5f ? 1 : mx < -0.5f ? -1 : 0;
            // Only a change onto a side counts as a tap, so holding the stick is one tap. Right,
            // neutral, right within the window dashes right; right, left, right re-arms on left,
            // so the last right tap only arms again.
            if (sign != 0 && sign != lastSign)
            {
                // The tap window has a floor of 0.05 s.
                if (sign == tapSign && Time.time - tapTime <= Mathf.Max(0.05f, DmCfg.SdTapWindow.Value))
                {
                    tapSign = 0; // consumed: holding the stick must not chain into a third dash
                    TryDash(sign);
                }
                else
                {
                    tapSign = sign;
                    tapTime = Time.time;
                }
            }
            lastSign = sign;
        }

        private void TryDash(int sign)
        {
            // A dash is refused while dead, out of charges, stunned or already dashing, and the
            // tap has already been used up by then.
            if (!Alive || charges <= 0 || data.isStunned || data.input.stunnedInput || DmDasher.IsDashing(player)) return;

            // Horizontal dash; vertical stick input only tilts it a little.
            float vy = Mathf.Clamp(data.input.direction.y, -0.6f, 0.6f);
            var dir = new Vector2(sign, vy).normalized;

            bool ram = ShieldRush;
            // Distance is floored at 1 unit. Shield Rush multiplies it by its own factor, also
            // floored at 1, so ramming never shortens the dash.
            float distance = Mathf.Max(1f, DmCfg.SdDistance.Value) * (ram ? Mathf.Max(1f, DmCfg.ScDistanceMult.Value) : 1f);
            float speed = Mathf.Max(10f, DmCfg.SdSpeed.Value);
            rammed.Clear();

            var spec = new DmDasher.Spec
            {
                Dir = dir, Speed = speed, Distance = distance,
                MaxTime = distance / speed * 1.5f + 0.05f, Keep = 0.3f,
                Owner = DashTag
            };
            if (ram) spec.OnStep = (a, b) => Ram(a, b, dir);

            // If DmDasher.Begin refuses, no charge is spent and nothing is shown or sent.
            if (!DmDasher.Begin(player, spec)) return;

            // The recharge clock starts only when spending from a full set; below full it keeps
            // its running time.
            if (charges == MaxCharges) nextCharge = Time.time + Mathf.Max(0.5f, DmCfg.SdRecharge.Value);
            charges--;

            float seconds = distance / speed;
            // Runs here and on the other clients by RPC, so every client applies the evade window
            // and the trail; remote copies of this component also take the charge off there.
            DmSlayerDashFx(player.playerID, dir.x, dir.y, seconds, ram);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DmSlayerDashEffect), nameof(DmSlayerDashFx),
                    player.playerID, dir.x, dir.y, seconds, ram);
            DmLog.Once(DashTag, $"Slayer Dash ({(ram ? "Shield Rush" : "plain")}, {charges} charge left).");
        }

        // ----------------------------------------------------------------- remote mirror

        internal void Mirror(int delta)
        {
            // Remote copies follow the owner's charges by delta, starting the clock by the same
            // rule as TryDash, and the result is clamped to 0..MaxCharges.
            if (delta < 0 && charges == MaxCharges) nextCharge = Time.time + Mathf.Max(0.5f, DmCfg.SdRecharge.Value);
            charges = Mathf.Clamp(charges + delta, 0, MaxCharges);
        }

        // ---------------------------------------------------------------- ramming

        private void Ram(Vector2 a, Vector2 b, Vector2 dir)
        {
            if (PlayerManager.instance == null) return;
            float reach = player.Radius();
            foreach (var p in PlayerManager.instance.players)
            {
                if (!DmAim.IsEnemy(player, p)) continue;
                if (rammed.Contains(p.playerID)) continue; // one ram per body per dash
                // A hit needs the enemy's centre within both radii plus 0.3 units of this step's
                // segment.
                if (Bullets.DistanceToSegment((Vector2)p.transform.position, a, b) > reach + p.Radius() + 0.3f) continue;

                rammed.Add(p.playerID);
                // The launch goes along the dash tilted up by 0.4, and is skipped when
                // DmNet.Blocking reports the target.
                DmNet.Hit(p, player, dir, Mathf.Max(0f, DmCfg.ScRamDamage.Value) * DmAim.Scale(player));
                if (!DmNet.Blocking(p))
                    DmNet.Launch(p, (dir + Vector2.up * 0.4f).normalized * Mathf.Max(0f, DmCfg.ScLaunch.Value), 0.45f);

                // Each ram pays a charge back.
                charges = Mathf.Min(MaxCharges, charges + 1);

                // The refund above is capped at MaxCharges, and remote copies make the same refund
                // in DmRamFx through Mirror(1).
                var hit = (Vector2)p.transform.position;
                DmRamFx(player.playerID, hit.x, hit.y, dir.x, dir.y);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(DmSlayerDashEffect), nameof(DmRamFx),
                        player.playerID, hit.x, hit.y, dir.x, dir.y);
                DmLog.Once("ram", $"Shield Rush rammed player {p.playerID}.");
            }
        }

        // ----------------------------------------------------------------------- FX

        [UnboundLib.Networking.UnboundRPC]
        public static void DmSlayerDashFx(int playerID, float dx, float dy, float seconds, bool ram)
        {
            var p = Players.ById(playerID);
            // A dead or unknown player gets no evade, no mirrored charge and no trail.
            if (p == null || p.data == null || p.data.dead) return;

            // Evade window for the length of the dash plus a short grace.
            DmState.SetEvade(playerID, seconds + Mathf.Max(0f, DmCfg.SdEvadeGrace.Value));

            var s = p.GetComponent<DmSlayerDashEffect>();
            // The local copy already spent its charge in TryDash, so only remote copies mirror it.
            if (s != null && !p.data.IsLocal()) s.Mirror(-1);

            // The trail outlives the nominal dash by 0.06 s.
            DmDashTrail.Show(p, new Vector2(dx, dy), seconds + 0.06f, ram);
            Sfx.Play("dm_dash", 0.85f, ram ? 0.85f : Random.Range(1f, 1.1f));
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void DmRamFx(int playerID, float x, float y, float dx, float dy)
        {
            var at = new Vector2(x, y);
            var dir = new Vector2(dx, dy);
            var p = Players.ById(playerID);
            var s = p != null ? p.GetComponent<DmSlayerDashEffect>() : null;
            // Mirrors the refund from Ram, on remote copies only.
            if (s != null && !p.data.IsLocal()) s.Mirror(1);

            Sfx.Play("dm_saw_hit", 0.9f, 0.8f);
            Fx.Flash(at, 3f, DmColors.A(DmColors.Hot, 0.9f), 0.16f);
            Fx.Ring(at, 0.3f, 3f, DmColors.Steel, 0.25f);
            Fx.Sparks(at, dir, 100f, 16, 8f, 18f, DmColors.Ember, 0.3f, 0.13f);
            Fx.Shake(dir * 2f);
        }
    }

    // Marker component: its presence turns the dash into Shield Rush.
    public class DmShieldRushEffect : MonoBehaviour
    {
    }

    // WORLD object, afterimage of a dash: a glow and spark trail behind the dasher, ember-coloured and
    // with a spinning shield ahead of the body for Shield Rush.
    public class DmDashTrail : MonoBehaviour
    {
        private Player player;
        private Vector2 dir;
        private float life, age, timer;
        private bool ram;
        private SpriteRenderer shield;

        internal static void Show(Player p, Vector2 dir, float seconds, bool ram)
        {
            var t = new GameObject("GV_DmDashTrail").AddComponent<DmDashTrail>();
            t.player = p;
            // A zero direction falls back to right, so the shield and sparks still have a heading.
            t.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right;
            t.life = seconds;
            t.ram = ram;

            // Shield Rush shows a spinning shield ahead of the body.
            if (ram) t.shield = Fx.MakeSprite("GV_DmChargeShield", DmSprites.Disc, Color.white, 21);

            var at = (Vector2)p.transform.position;
            // Hidden bodies get no opening flash or sparks.
            if (!BodyVisibility.Visible(p)) return;
            Fx.Flash(at, 2.6f, DmColors.A(DmColors.ArgentPale, 0.7f), 0.15f);
            Fx.Sparks(at, -t.dir, 60f, 10, 6f, 15f, DmColors.ArgentPale, 0.25f, 0.11f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (player == null || age >= life || !player.gameObject.activeInHierarchy)
            {
                Destroy(gameObject);
                return;
            }

            bool vis = BodyVisibility.Visible(player);
            // Sizes follow the body's x scale, floored at 0.8.
            float r = Mathf.Max(0.8f, Mathf.Abs(player.transform.lossyScale.x));
            var bodyPos = (Vector2)player.transform.position;

            if (shield != null)
            {
                shield.enabled = vis;
                // The shield sits 0.75 r ahead of the body and turns 900 degrees per second.
                var p = bodyPos + dir * 0.75f * r;
                shield.transform.position = new Vector3(p.x, p.y, 0f);
                shield.transform.rotation = Quaternion.Euler(0f, 0f, -age * 900f);
                shield.transform.localScale = new Vector3(1.2f * r, 1.2f * r, 1f);
            }

            // While the body is hidden, the shield keeps following in its disabled state, but no
            // puffs or sparks are spawned.
            if (!vis) return;

            timer -= Time.deltaTime;
            if (timer > 0f) return;
            // At most one puff every 0.016 s, and never more than one per frame.
            timer = 0.016f;

            var c = ram ? DmColors.A(DmColors.Ember, 0.45f) : DmColors.A(DmColors.Argent, 0.42f);
            Fx.Spawn(Visuals.GlowSprite, bodyPos, 0f, 1.5f * r, 1f * r, c, 0.2f, 12);

            // side is perpendicular to dir and spreads each spark's start up to 0.4 r to either
            // side.
            Vector2 side = new Vector2(-dir.y, dir.x);
            Fx.Spark(bodyPos - dir * 0.5f * r + side * Random.Range(-0.4f, 0.4f) * r,
                -dir * Random.Range(8f, 16f), 0.12f, DmColors.ArgentPale, 0.22f, 13);
        }

        private void OnDestroy()
        {
            // The shield is its own object, so it is destroyed along with the trail.
            if (shield != null) Destroy(shield.gameObject);
        }
    }
}
