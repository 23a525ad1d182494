using System.Collections.Generic;
using ElnoTix.Core;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous2
{
    /// <summary>
    /// Verdadera Destreza (block technique): bullet hits build stacks that raise the owner's damage and
    /// expire after a quiet spell; taking a hit drops stacks. Blocking fires a Sacred Lunge: a straight
    /// dash along the owner's aim for a configured distance, damaging each enemy the line crosses once.
    /// With a Silver Storm marker the stack cap rises and a finished lunge opens a Silver Storm.
    /// </summary>
    public class BtSarmiento : BlockTechnique
    {
        /// <summary>Live mid-dash owners, keyed by PlayerVelocity so the Harmony tick patch can find them without a GetComponent per FixedUpdate.</summary>
        internal static readonly Dictionary<PlayerVelocity, BtSarmiento> Dashing = new Dictionary<PlayerVelocity, BtSarmiento>();

        const float StackGap = 0.12f;

        float readyAt, lastHit;
        /// <summary>Current Destreza stacks.</summary>
        internal int Stacks { get; private set; }
        /// <summary>
        /// Starting at -10 lets the very first hit add a stack without waiting out StackGap.
        /// </summary>
        float lastStackAt = -10f;

        internal bool IsDashing => dashVel != null && dashLeft > 0f;

        // A Silver Storm marker raises the stack cap.
        internal int MaxStacks => Mathf.Clamp(BtConfig.ScMaxStacks.Value, 1, 20) +
            (GetComponent<BtSilverStormMarker>() != null ? Mathf.Max(0, BtConfig.SsExtraStacks.Value) : 0);

        /// <summary>Damage multiplier granted by the current stacks.</summary>
        internal float DamageMultiplier => 1f + Mathf.Max(0f, BtConfig.ScPerStack.Value) * Stacks;

        /// <summary>Clears the cooldown, any running storm, the dash and the stacks.</summary>
        internal void ResetForBattle()
        {
            readyAt = 0f;
            thrustsLeft = 0;
            EndDash();
            // The reset is broadcast so other clients drop their mirrored stacks too.
            SetStacks(0, broadcast: true);
        }

        internal void OnBulletHit()
        {
            if (!IsLocal)
            {
                return;
            }

            // Every hit refreshes the expiry timer, even one too soon after the last to add a
            // stack.
            lastHit = Time.time;
            if (Time.time - lastStackAt < StackGap)
            {
                // Hits closer together than StackGap add no stack.
                return;
            }

            lastStackAt = Time.time;
            if (Stacks < MaxStacks)
            {
                SetStacks(Stacks + 1, broadcast: true);
                if (Stacks == MaxStacks)
                {
                    BtLog.Once("destreza", $"Verdadera Destreza reached {Stacks} stacks.");
                }
            }
        }

        internal void OnHurt()
        {
            if (!IsLocal || Stacks <= 0)
            {
                return;
            }

            SetStacks(Mathf.Max(0, Stacks - Mathf.Max(0, BtConfig.ScLosePerHit.Value)), broadcast: true);
        }

        private void SetStacks(int n, bool broadcast)
        {
            n = Mathf.Clamp(n, 0, 30);
            // Stopping on an unchanged value means no RPC is sent when the count stays the same.
            if (n == Stacks)
            {
                return;
            }

            Stacks = n;
            // Only the local owner broadcasts. Mirrored calls pass broadcast false, so an update
            // never echoes back.
            if (broadcast && IsLocal && player != null && Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BtSarmiento), nameof(BtRpcDestreza), player.playerID, n);
            }
        }

        /// <summary>Mirrors the owner's stack count on the other clients.</summary>
        [UnboundRPC]
        public static void BtRpcDestreza(int playerID, int n)
        {
            Player player = Util.Players.ById(playerID);
            BtSarmiento sarmiento = player != null ? player.GetComponent<BtSarmiento>() : null;
            if (sarmiento != null)
            {
                sarmiento.SetStacks(n, broadcast: false);
            }
        }

        private void Update()
        {
            // Stacks expire on the owner's client only. The drop to 0 then reaches others through
            // the broadcast.
            if (IsLocal && Stacks > 0 &&
                Time.time - lastHit > Mathf.Max(0.5f, BtConfig.ScStackSeconds.Value))
            {
                SetStacks(0, broadcast: true);
            }

            // Storm thrusts resolve only on the owner's client. Other clients just play BtStormFx.
            if (IsLocal && thrustsLeft > 0 && Time.time >= nextThrust)
            {
                Thrust();
            }

            // If the dash tick patch never ran, warn once and hand the dash back to the game.
            if (dashVel != null && dashTicks == 0 && Time.time - dashStartedAt > 0.5f)
            {
                if (!dashWarned)
                {
                    dashWarned = true;
                    Plugin.Log?.LogWarning("[BLASPHEMOUS II] Sacred Lunge started but PlayerVelocity.FixedUpdate never ticked it: BtLungePatch is not running.");
                }

                EndDash();
            }

            // Stack pips orbiting the owner; per-client cosmetic.
            DrawPips();
        }

        private readonly List<SpriteRenderer> pips = new List<SpriteRenderer>();

        private void DrawPips()
        {
            bool show = Stacks > 0 && BodyVisibility.Visible(player);
            // Pips are created lazily and kept for reuse. Extra ones are disabled, not destroyed,
            // when stacks drop.
            while (pips.Count < (show ? Stacks : 0))
            {
                pips.Add(BtFx.Make("DestrezaPip",
                    Fx.Sprite("bt_pip", 0.5f, 0.5f) ?? Util.Visuals.StarSprite, BtColors.Silver, 19));
            }

            for (int i = 0; i < pips.Count; i++)
            {
                // Pips may be destroyed from under this list on scene change or owner teardown.
                if (pips[i] == null)
                {
                    continue;
                }

                bool on = show && i < Stacks;
                pips[i].enabled = on;
                if (!on)
                {
                    continue;
                }

                float bodyScale = Mathf.Max(0.8f, Mathf.Abs(transform.lossyScale.x));
                // The spread grows 26° per stack above one and tops out at 150°, centred straight
                // above the owner. Three stacks span 52°, at 64°, 90° and 116°.
                float arc = Mathf.Min(150f, 26f * (Stacks - 1));
                // A single pip avoids dividing by zero by sitting at the centre, 90°.
                float deg = (90f - arc / 2f + (Stacks > 1 ? arc * i / (Stacks - 1) : arc / 2f)) * Mathf.Deg2Rad;
                Vector2 at = (Vector2)transform.position + new Vector2(Mathf.Cos(deg), Mathf.Sin(deg)) * (1.25f * bodyScale);
                pips[i].transform.position = at;
                float fPip = 0.32f * (1f + 0.12f * Mathf.Sin(Time.time * 8f + i));
                pips[i].transform.localScale = new Vector3(fPip, fPip, 1f);
                pips[i].color = Stacks >= MaxStacks ? BtColors.Crimson : BtColors.Silver;
            }
        }

        private void ClearPips()
        {
            foreach (SpriteRenderer s in pips)
            {
                if (s != null)
                {
                    Destroy(s.gameObject);
                }
            }

            pips.Clear();
        }

        // ---- Silver Storm -----------------------------------------------------

        private int thrustsLeft;
        private float stormAt, stormEnd, nextThrust;

        /// <summary>Opens a Silver Storm: timed thrusts that hit enemies around the owner.</summary>
        private void StartStorm()
        {
            int thrusts = Mathf.Clamp(BtConfig.SsThrusts.Value, 1, 12);
            float seconds = Mathf.Max(0.05f, BtConfig.SsSeconds.Value);
            float radius = Mathf.Max(0.5f, BtConfig.SsRadius.Value);
            thrustsLeft = thrusts;
            stormAt = Time.time;
            stormEnd = Time.time + seconds;
            nextThrust = Time.time;

            Vector2 at = transform.position;
            BtRpcStorm(player.playerID, at.x, at.y, radius, seconds, thrusts);
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BtSarmiento), nameof(BtRpcStorm),
                    player.playerID, at.x, at.y, radius, seconds, thrusts);
            }

            BtLog.Once("storm", $"Silver Storm fired ({thrusts} thrusts).");
        }

        private void Thrust()
        {
            thrustsLeft--;
            float span = Mathf.Max(0.05f, stormEnd - stormAt);
            // The gap is the storm length split by the configured thrust count. Six thrusts over
            // 0.6 s land every 0.1 s, the first one at once.
            nextThrust = Time.time + span / Mathf.Max(1, BtConfig.SsThrusts.Value);
            // A dead owner cancels the remaining thrusts, but this call still counts as one.
            if (!Alive)
            {
                thrustsLeft = 0;
                return;
            }

            float radius = Mathf.Max(0.5f, BtConfig.SsRadius.Value);
            float dmg = Mathf.Max(0f, BtConfig.SsDamage.Value) * Technique.DamageScale(Gun);
            Vector2 at = transform.position;
            foreach (Player p in BtPlayers.All())
            {
                if (!BtPlayers.IsEnemy(player, p))
                {
                    continue;
                }

                Vector2 d = (Vector2)p.transform.position - at;
                // The range check is measured to the target's edge, so a larger body is caught
                // slightly further out.
                if (d.magnitude - Util.Players.Radius(p) > radius)
                {
                    continue;
                }

                if (BtPlayers.Blocking(p) || p.data.healthHandler == null)
                {
                    continue;
                }

                p.data.healthHandler.CallTakeDamage(
                    (d.sqrMagnitude > 0.01f ? d.normalized : Vector2.up) * dmg,
                    p.transform.position, null, player, true);
            }
        }

        [UnboundRPC]
        public static void BtRpcStorm(int playerID, float x, float y, float radius, float seconds, int thrusts)
        {
            Player player = Util.Players.ById(playerID);
            if (player == null)
            {
                return;
            }

            Util.Sfx.Play("bt_storm", 0.85f, Random.Range(0.97f, 1.06f));
            BtStormFx.Show(player, radius, seconds, thrusts);
        }

        // ---- Sacred Lunge (block) ---------------------------------------------

        private PlayerVelocity dashVel;
        private Vector2 dashDir;
        private float dashLeft, dashTimeLeft, dashDamage;
        private readonly HashSet<int> dashHits = new HashSet<int>();
        private float dashStartedAt;
        private int dashTicks;
        private bool dashWarned;

        protected override void OnBlock()
        {
            // Only the local owner starts a lunge, and only when alive, not already dashing and
            // off cooldown.
            if (!IsLocal || !Alive || IsDashing || Time.time < readyAt)
            {
                return;
            }

            PlayerVelocity pv = data.playerVel;
            // The dash writes velocity through reflection, so it cannot run without the field.
            if (pv == null || BtNet.VelocityField == null)
            {
                return;
            }

            readyAt = Time.time + Mathf.Max(0.5f, BtConfig.ScCooldown.Value);

            float distance = Mathf.Max(0.5f, BtConfig.ScLungeDistance.Value);
            float speed = Mathf.Max(5f, BtConfig.ScLungeSpeed.Value);
            dashDir = AimOwner();
            // The tick spends `speed` per second of the distance; the timeout is that time plus a margin.
            dashLeft = distance;
            // The timeout allows 1.6 times the ideal travel time plus 50 ms. A 4 unit lunge at
            // 20/s gets 0.37 s before it is forced to end.
            dashTimeLeft = distance / speed * 1.6f + 0.05f;
            dashVel = pv;
            dashStartedAt = Time.time;
            dashTicks = 0;
            dashHits.Clear();
            // Damage uses the stacks held at block time. Base 20 plus 5 per stack with 3 stacks
            // gives 35 before gun scaling.
            dashDamage = (Mathf.Max(0f, BtConfig.ScLungeDamage.Value) +
                          Mathf.Max(0f, BtConfig.ScLungePerStack.Value) * Stacks) * Technique.DamageScale(Gun);
            // Registering the dash here lets the FixedUpdate patch find this owner through its
            // PlayerVelocity.
            Dashing[pv] = this;
            BtNet.VelocityField.SetValue(pv, dashDir * speed);

            float seconds = distance / speed;
            // The trail RPC sends the ideal travel time, not the padded timeout.
            BtRpcLunge(player.playerID, dashDir.x, dashDir.y, seconds, Stacks);
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BtSarmiento), nameof(BtRpcLunge), player.playerID,
                    dashDir.x, dashDir.y, seconds, Stacks);
            }

            BtLog.Once("lunge", $"Sacred Lunge fired ({Stacks} Destreza stacks, damage {dashDamage:0}).");
        }

        /// <summary>Called from the PlayerVelocity.FixedUpdate prefix while a dash is active.</summary>
        internal void TickDash(PlayerVelocity pv)
        {
            if (pv == null || pv != dashVel || BtNet.VelocityField == null)
            {
                EndDash();
                return;
            }

            float speed = Mathf.Max(5f, BtConfig.ScLungeSpeed.Value);
            // Game time passed this physics step, scaled by the game's time scale, so a slowed
            // game slows the dash in step.
            float played = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
            bool alive = data != null && !data.dead && data.isPlaying && !data.isStunned;

            if (dashLeft <= 0.001f || dashTimeLeft <= 0f || !alive)
            {
                // Trim only the speed along the dash that exceeds a quarter of the lunge speed,
                // keeping any other movement the player carries.
                Vector2 vel = (Vector2)BtNet.VelocityField.GetValue(pv);
                float along = Vector2.Dot(vel, dashDir);
                // A lunge at 20/s keeps at most 5/s along its direction when it ends. Sideways and
                // opposing speed stay untouched.
                float maxSpeed = speed * 0.25f;
                if (along > maxSpeed)
                {
                    BtNet.VelocityField.SetValue(pv, vel - dashDir * (along - maxSpeed));
                }

                EndDash();

                // A lunge that ends with its owner still standing opens a Silver Storm for marked owners.
                if (alive && GetComponent<BtSilverStormMarker>() != null)
                {
                    StartStorm();
                }
                return;
            }

            if (played <= 0f)
            {
                // No game time passed this step, so the dash does not travel.
                return;
            }

            // The last step is slowed so the dash ends at exactly its distance.
            float set = speed * played > dashLeft ? dashLeft / played : speed;
            BtNet.VelocityField.SetValue(pv, dashDir * set);

            // Contact uses the planned segment for this step, computed before the physics move
            // applies.
            Vector2 from = transform.position;
            Vector2 to = from + dashDir * set * played;
            Contact(from, to);
            dashLeft -= set * played;
            dashTimeLeft -= played;
            dashTicks++;
        }

        private void Contact(Vector2 a, Vector2 b)
        {
            if (dashDamage <= 0f)
            {
                return;
            }

            float radius = Util.Players.Radius(player);
            foreach (Player p in BtPlayers.All())
            {
                if (!BtPlayers.IsEnemy(player, p) || dashHits.Contains(p.playerID))
                {
                    continue;
                }

                Vector2 at = p.transform.position;
                // The lunge reach adds a 0.25 margin on top of both body radii.
                if (Bullets.DistanceToSegment(at, a, b) > radius + Util.Players.Radius(p) + 0.25f)
                {
                    continue;
                }

                // A victim is recorded before the block check, so blocking uses up that victim's
                // hit for this lunge.
                dashHits.Add(p.playerID);
                if (BtPlayers.Blocking(p) || p.data.healthHandler == null)
                {
                    continue;
                }

                p.data.healthHandler.CallTakeDamage(dashDir * dashDamage, at, null, player, true);
                float knock = Mathf.Max(0f, BtConfig.ScLungeKnockback.Value);
                if (knock > 0f)
                {
                    BtNet.Launch(p, (dashDir + Vector2.up * 0.25f).normalized * knock);
                }

                BtLog.Once("lungehit", $"Sacred Lunge pierced player {p.playerID} for {dashDamage:0}.");
            }
        }

        /// <summary>
        /// Ends the dash and releases this owner's entry in Dashing.
        /// </summary>
        private void EndDash()
        {
            // The entry is removed only if it still points to this owner, so a newer registration
            // on the same velocity stays in place.
            if (dashVel != null && Dashing.TryGetValue(dashVel, out BtSarmiento owner) && owner == this)
            {
                Dashing.Remove(dashVel);
            }

            dashVel = null;
            dashLeft = 0f;
            dashTimeLeft = 0f;
        }

        /// <summary>
        /// Shows the lunge trail and sound on each client and starts the cooldown there too.
        /// </summary>
        [UnboundRPC]
        public static void BtRpcLunge(int playerID, float dx, float dy, float seconds, int stacks)
        {
            Player player = Util.Players.ById(playerID);
            // Dead players are skipped, so their clients show no trail and start no cooldown.
            if (player == null || player.data == null || player.data.dead)
            {
                return;
            }

            var sarmiento = player.GetComponent<BtSarmiento>();
            if (sarmiento != null)
            {
                // Mirroring the cooldown keeps readyAt the same on every client, not just the
                // owner's.
                sarmiento.readyAt = Time.time + Mathf.Max(0.5f, BtConfig.ScCooldown.Value);
            }

            BtLungeTrail.Show(player, new Vector2(dx, dy), seconds + 0.06f, stacks);
            Util.Sfx.Play("bt_lunge", 0.85f, Random.Range(0.96f, 1.08f));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            EndDash();
            ClearPips();
        }

        private void OnDisable()
        {
            EndDash();
            // Disabling cancels any storm still running, along with the dash and the pips.
            thrustsLeft = 0;
            ClearPips();
        }
    }
}
