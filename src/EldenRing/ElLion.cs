/*
 * A jump press in mid-air that does not itself spend a jump starts an angled downward dive on the
 * local player's client, subject to cooldown, stun and dash checks. ElDash.Begin receives two
 * callbacks: one passes pairs of points to DiveHit, which damages each enemy at most once through
 * a set shared by that dive's callbacks. The other runs at the end and calls Slam if the player
 * landed. Slam damages and launches nearby enemies that are not blocking, then sends ElRpcLionSlam
 * so every client plays the sound and effects. ElRpcLionFlip sets the window and spin direction
 * for the gold arc that Update draws.
 */
using System;
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.EldenRing
{
    /// <summary>Lion's Claw. A jump press in mid-air with no jumps left dives you down at an angle toward your
    /// stick or facing, with a spinning gold arc. Enemies the dive passes through take damage, each at most once.
    /// If you land at the dive's end, a radial blast around you damages and launches enemies in the area.</summary>
    public class ElLion : Technique
    {
        internal const string CardName = "Lion's Claw";
        private float readyAt;
        /// <summary>
        /// -1 matches no frame before the first real jump.
        /// </summary>
        private int lastJumpFrame = -1;
        private PlayerJump boundJump;
        /// <summary>
        /// The arc is drawn while Time.time is below this.
        /// </summary>
        private float flipUntil;
        private float flipDir;
        private SpriteRenderer arc;

        internal static void ClearAll()
        {
            foreach (ElLion l in UnityEngine.Object.FindObjectsOfType<ElLion>())
            {
                l.readyAt = 0f;
                l.flipUntil = 0f;
            }
        }

        /// <summary>
        /// Update binds again later, in case data.jump changes.
        /// </summary>
        private void Start() { BindJump(); }

        /// <summary>Hook the player's jump action to record the frame of a real jump, so a press that already
        /// spent a jump that frame does not also start a dive.</summary>
        private void BindJump()
        {
            PlayerJump jump = data != null ? data.jump : null;
            // Returning when unchanged keeps repeated calls from subscribing twice.
            if (jump == boundJump) return;
            if (boundJump != null) boundJump.JumpAction -= OnJump;
            boundJump = jump;
            if (boundJump != null) boundJump.JumpAction += OnJump;
        }

        private void OnJump()
        {
            lastJumpFrame = Time.frameCount;
        }
        private void Update()
        {
            // Every 60 frames, checks whether data.jump now refers to a different object.
            if (Time.frameCount % 60 == 0) BindJump();
            DrawFlip();
        }

        private void LateUpdate()
        {
            if (!IsLocal || data == null || data.input == null) return;
            GeneralInput input = data.input;
            // A press that fired a real jump this same frame is left to that jump.
            if (!input.jumpWasPressed || lastJumpFrame == Time.frameCount) return;
            if (!Alive || data.isStunned || input.stunnedInput || ElDash.IsDashing(data) || Time.time < readyAt) return;
            // Only mid-air with no jumps left to spend, not right after a wall grab and not right after a jump.
            if (data.isGrounded || data.currentJumps > 0 || data.sinceWallGrab <= 0.1f || data.sinceJump < 0.1f) return;
            Dive();
        }

        private void Dive()
        {
            // Cooldown starts at the dive, with a 0.3 s floor.
            readyAt = Time.time + Mathf.Max(0.3f, ElConfig.LionCooldown.Value);
            float stickX = data.input.direction.x;
            // Stick input below 0.2 is treated as none, and the aim's x is used instead.
            if (Mathf.Abs(stickX) < 0.2f) stickX = AimOwner().x;     // no stick: forward by facing
            // side is -1, 0 or 1; below 0.05 the dive goes straight down.
            float side = Mathf.Abs(stickX) < 0.05f ? 0f : Mathf.Sign(stickX);
            // side 1 gives (0.42, -1) normalized, about (0.387, -0.922), roughly 23 degrees off
            // vertical.
            Vector2 dir = new Vector2(side * 0.42f, -1f).normalized;
            ElRpcLionFlip(player.playerID, side);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(ElLion), nameof(ElRpcLionFlip),
                new object[] { player.playerID, side });
            // A new set for each dive, captured by the hit callback, so an enemy takes dive damage
            // at most once per dive.
            HashSet<int> hit = new HashSet<int>();
            // Damage is fixed when the dive starts.
            float diveDmg = Mathf.Max(0f, ElConfig.LionDiveDamage.Value) * ElNet.Power(player);
            // Landing at the end of the dive triggers the slam.
            ElDash.Begin(player, dir, Mathf.Max(1f, ElConfig.LionDiveMax.Value),
                Mathf.Max(5f, ElConfig.LionDiveSpeed.Value), 0f, CardName,
                (a, b) => DiveHit(a, b, hit, diveDmg), landed => { if (landed) Slam(side); }, true);
            // ElDash.Begin gets a max distance of at least 1 and a speed of at least 5.
            ElLog.First("lion", "Lion's Claw dive started for the first time.");
        }

        private void DiveHit(Vector2 a, Vector2 b, HashSet<int> hit, float dmg)
        {
            // An enemy is hit when the segment passes within this radius plus the enemy's radius
            // of its centre.
            float r = Players.Radius(player) + 0.3f;
            foreach (Player p in ElNet.Enemies(player))
            {
                if (hit.Contains(p.playerID)) continue;
                if (Bullets.DistanceToSegment(p.transform.position, a, b) > r + Players.Radius(p)) continue;
                hit.Add(p.playerID);
                // Dive damage is applied with a downward direction.
                if (dmg > 0f && p.data.healthHandler != null)
                    p.data.healthHandler.CallTakeDamage(Vector2.down * dmg, p.transform.position, null,
                        player, true);
            }
        }

        /// <summary>The impact: a radial blast that damages and launches unblocking enemies, then the shared effects.</summary>
        private void Slam(float side)
        {
            // A player who died during the dive gets no slam and no broadcast.
            if (!Alive) return;
            // Centred on where the player is when the dive ends.
            Vector2 c = transform.position;
            float radius = Mathf.Max(0.5f, ElConfig.LionRadius.Value);
            float dmg = Mathf.Max(0f, ElConfig.LionDamage.Value) * ElNet.Power(player);
            float launch = Mathf.Max(0f, ElConfig.LionLaunch.Value);
            int chopped = 0;
            foreach (Player p in ElNet.Enemies(player))
            {
                Vector2 off = (Vector2)p.transform.position - c;
                // Anyone whose edge is within the radius, measured centre to centre.
                if (off.magnitude > radius + Players.Radius(p)) continue;
                // Blocking enemies take neither damage nor launch and are not counted.
                if (ElNet.Blocking(p)) continue;
                chopped++;
                if (dmg > 0f && p.data.healthHandler != null)
                    p.data.healthHandler.CallTakeDamage(off.normalized * dmg, p.transform.position, null,
                        player, true);
                // Launch side follows the enemy's horizontal offset beyond 0.2, else the dive
                // side, else right.
                float k = Mathf.Abs(off.x) > 0.2f ? Mathf.Sign(off.x) : (side != 0f ? side : 1f);
                // k = 1 gives direction (0.55, 1) normalized, about (0.482, 0.876), times the
                // launch strength.
                if (launch > 0f) ElNet.Knock(p, new Vector2(k * 0.55f, 1f).normalized * launch, 0.5f);
            }
            // The direct call runs the effects here; RPC_Others runs them on the other clients.
            ElRpcLionSlam(player.playerID, c.x, c.y, radius);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(ElLion), nameof(ElRpcLionSlam),
                new object[] { player.playerID, c.x, c.y, radius });
            ElLog.First("lionslam", $"Lion's Claw slammed for the first time ({chopped} enemies in the shockwave).");
        }

        [UnboundRPC]
        public static void ElRpcLionFlip(int playerID, float side)
        {
            Player src = Players.ById(playerID);
            ElLion l = src != null ? src.GetComponent<ElLion>() : null;
            if (l == null) return;
            // The arc shows for 0.4 s unless the slam RPC ends it sooner.
            l.flipUntil = Time.time + 0.4f;
            // A straight-down dive spins as if it went right.
            l.flipDir = side == 0f ? 1f : side;
            Sfx.Play("el_lion", 0.8f, 1f, 0f);
        }

        [UnboundRPC]
        public static void ElRpcLionSlam(int playerID, float x, float y, float radius)
        {
            Player src = Players.ById(playerID);
            ElLion l = src != null ? src.GetComponent<ElLion>() : null;
            // The slam ends the arc on every client.
            if (l != null) l.flipUntil = 0f;
            Vector2 c = new Vector2(x, y);
            Sfx.Play("el_slam", 1f, 1f, 0f);
            // Boxes are pushed over 1.4 times the blast radius.
            ElNet.PushBoxes(c, radius * 1.4f, 30f);
            Fx.Shake(Vector2.down * 2.2f);
            Fx.Flash(c, radius * 1.4f, ElColors.A(ElColors.Gold, 0.9f), 0.22f);
            Fx.Ring(c, 0.5f, radius * 2f, ElColors.A(ElColors.Grace, 0.9f), 0.35f);
            Fx.Ring(c, 0.3f, radius * 1.4f, ElColors.A(ElColors.Amber, 0.7f), 0.45f);
            // Three slashes at x offsets -0.9, 0 and 0.9, each arc turned by 12 degrees per step.
            for (int i = -1; i <= 1; i++)
                ElFx.ArcSlash(c + new Vector2(i * 0.9f, -0.6f), radius * 0.75f,
                    40f + i * 12f, 140f + i * 12f, ElColors.A(ElColors.Gold, 0.95f), 0.35f, 0.3f, 8);
            Fx.Sparks(c, Vector2.up, 160f, 22, 6f, 16f, ElColors.Gold, 0.45f, 0.15f);
            Fx.Sparks(c, Vector2.up, 200f, 12, 3f, 8f, new Color(0.7f, 0.62f, 0.5f, 1f), 0.5f, 0.2f);
        }

        private void DrawFlip()
        {
            bool show = Time.time < flipUntil && Alive && Core.BodyVisibility.Visible(player);
            if (!show)
            {
                if (arc != null) arc.enabled = false;
                return;
            }
            if (arc == null)
                arc = Fx.MakeSprite("GV_ElLionArc", ElFx.Sprite("el_clawarc", Fx.RingSprite, 0.5f, 0.5f),
                    ElColors.A(ElColors.Gold, 0.9f), 16);
            arc.enabled = true;
            arc.transform.position = transform.position;
            // 1100 degrees per second; a negative angle for side 1 spins the arc clockwise.
            arc.transform.rotation = Quaternion.Euler(0f, 0f, -flipDir * Time.time * 1100f);
            // The arc is 4.2 times the player's radius.
            float size = Players.Radius(player) * 4.2f;
            arc.transform.localScale = new Vector3(size, size, 1f);
            // A gold ghost is left on about half the frames while the arc shows.
            if (UnityEngine.Random.value < 0.5f) ElFx.Ghost(player, ElColors.Gold, 0.2f, 0.3f);
        }

        private void OnDisable()
        {
            if (arc != null) arc.enabled = false;
            // Disabling stops any ElDash dash for this player, which ends a dive in progress.
            ElDash.Stop(player);
        }

        private void OnDestroy()
        {
            // Unsubscribes from whichever PlayerJump was bound last.
            if (boundJump != null) boundJump.JumpAction -= OnJump;
            if (arc != null) UnityEngine.Object.Destroy(arc.gameObject);
        }
    }
}
