/*
 * Drops a jump pad under the local player on a midair jump press that did not turn into a real
 * jump, and mirrors that pad on every client. TfJumpPad listens to the player's jump action to
 * spot real jumps, and in LateUpdate checks the press, state and cooldown, then works out the
 * pad's place, life and width. It calls RPCA_TfPad itself and sends the same call to the other
 * clients, so each one spawns its own TfPad and pushes out the dropper's cooldown. Each TfPad
 * ages, launches players inside its box, redraws its sprites and destroys itself at the end of its
 * life; only the local player's velocity is changed on each client.
 */
using System;
using System.Collections.Generic;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.TheFinals
{
    // ===== cards ========================================================================

    /// <summary>Jump midair → drop a jump pad under you that launches anyone on it.
    /// Synced by RPC so every client sees the pad too.</summary>
    public class TfJumpPadCard : ComponentCard<TfJumpPad>
    {
        protected override string Art => "tf_jumppad";

        protected override string Section => "THE FINALS";

        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Common;

        protected override string GetTitle() => "Jump Pad";

        protected override string GetDescription() =>
            "Jump in mid-air: drop a jump pad that launches anyone on it.";

        protected override CardInfoStat[] GetStats() =>
            new[]
            {
                S.Good("Pad", TfText.Sec(TfConfig.JpLife.Value)),
                S.Good("Cooldown", TfText.Sec(TfConfig.JpCooldown.Value))
            };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    // ===== jump pad machinery ============================================================

    /// <summary>On a midair jump, drop a jump-pad trigger below and sync it. Every client
    /// (locally and on RPC) spawns the same pad object; the launch itself runs per player.
    /// Also holds the per-player pad cooldown.</summary>
    public class TfJumpPad : Technique
    {
        internal const string CardName = "Jump Pad";

        /// <summary>
        /// Time.time before which no pad may drop. LateUpdate sets it on the dropping client,
        /// RPCA_TfPad can raise it on every client, and zero re-arms it.
        /// </summary>
        internal float readyAt;

        protected override void Awake()
        {
            base.Awake();
            // Registering here and removing in OnDestroy lets RearmAll reach every live instance.
            TfRegistry<TfJumpPad>.All.Add(this);
        }

        private void Start()
        {
            BindJump();
        }

        private void OnDestroy()
        {
            TfRegistry<TfJumpPad>.All.Remove(this);
            // Unsubscribes so the jump component no longer calls back into a destroyed technique.
            if (boundJump != null) boundJump.JumpAction -= OnJump;
        }

        /// <summary>Re-arms every jump pad cooldown.</summary>
        internal static void RearmAll()
        {
            TfRegistry<TfJumpPad>.ForEach(j => j.readyAt = 0f);
        }

        /// <summary>
        /// Frame number of the last real jump, -1 before any; LateUpdate compares it with the
        /// current frame.
        /// </summary>
        private int lastJumpFrame = -1;
        private PlayerJump boundJump;

        /// <summary>Subscribe to the jump action so a frame with a real jump is known
        /// and drops no pad.</summary>
        private void BindJump()
        {
            PlayerJump j = data != null ? data.jump : null;
            // The same component is already bound (both null included), so returning here avoids
            // subscribing OnJump twice.
            if (j == boundJump) return;
            if (boundJump != null) boundJump.JumpAction -= OnJump;
            boundJump = j;
            if (boundJump != null) boundJump.JumpAction += OnJump;
        }

        private void OnJump() { lastJumpFrame = Time.frameCount; }

        private void Update()
        {
            // every 60 frames, in case the jump component changed since the last bind
            if (Time.frameCount % 60 == 0) BindJump();
        }

        private void LateUpdate()
        {
            if (!IsLocal || data == null || data.input == null) return;
            GeneralInput input = data.input;
            // A drop needs a jump press this frame that did not also fire the jump action this
            // frame.
            if (!input.jumpWasPressed || lastJumpFrame == Time.frameCount) return;
            if (!Alive || data.isStunned || input.stunnedInput || TfDash.IsDashing(data)) return;
            if (Time.time < readyAt) return;
            // If the player is grounded or still has jumps left, the press is treated as an
            // ordinary jump and drops nothing.
            if (data.isGrounded || data.currentJumps > 0) return;
            // midair only - exempt the wall-jump window
            if (data.sinceWallGrab <= 0.1f || data.sinceJump < 0.1f) return;

            // The pad sits 0.2 below the bottom of the player's radius, and its width scales with
            // radius relative to 0.53, never below 0.7 of the base. With JpWidth 1.5, r 0.53 gives
            // 1.5, while r 0.265 gives a ratio of 0.5, clamped to 0.7, so the width is 1.05.
            float r = Players.Radius(player);
            Vector2 at = (Vector2)transform.position + Vector2.down * (r + 0.2f);
            float life = Mathf.Max(0.5f, TfConfig.JpLife.Value);
            float width = Mathf.Max(0.8f, TfConfig.JpWidth.Value) * Mathf.Max(0.7f, r / 0.53f);

            // The cooldown has a 0.3 s floor and is set before the broadcast.
            readyAt = Time.time + Mathf.Max(0.3f, TfConfig.JpCooldown.Value);

            // local + everyone else gets the same pad.
            RPCA_TfPad(player.playerID, at.x, at.y, life, width);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(TfJumpPad), nameof(RPCA_TfPad),
                    player.playerID, at.x, at.y, life, width);
            TfLog.First("pad", "Jump Pad dropped for the first time.");
        }

        /// <summary>Spawns the pad on this client and pushes the dropper's pad cooldown
        /// out to match.</summary>
        [UnboundRPC]
        public static void RPCA_TfPad(int playerID, float x, float y, float life, float width)
        {
            // If the player lookup fails, the cooldown is skipped but the pad still spawns, since
            // Spawn does not use the owner.
            Player dropper = Players.ById(playerID);
            TfJumpPad jp = dropper != null ? dropper.GetComponent<TfJumpPad>() : null;
            // Max keeps any later readyAt. On the dropping client the value set just before is
            // kept, while other clients store a copy 0.1 s shorter: with a 2 s cooldown at time
            // 10, they get 11.9.
            if (jp != null)
                jp.readyAt = Mathf.Max(jp.readyAt,
                    Time.time + Mathf.Max(0.3f, TfConfig.JpCooldown.Value) - 0.1f);
            TfPad.Spawn(dropper, new Vector2(x, y), life, width);

            Vector2 pos = new Vector2(x, y);
            Fx.Ring(pos, 0.3f, width * 1.2f, TfColors.A(TfColors.Yellow, 0.9f), 0.25f);
            Sfx.Play("tf_pad_drop", 0.7f, 1f);
        }
    }

    /// <summary>The placed jump pad: launches anyone standing on it. Each client runs
    /// its own copy; only the local player's velocity is changed here.</summary>
    public class TfPad : MonoBehaviour
    {
        /// <summary>
        /// Every spawned pad goes here so ClearAll can reach it; OnDestroy takes it out again.
        /// </summary>
        private static readonly System.Collections.Generic.List<TfPad> Live = new System.Collections.Generic.List<TfPad>();

        /// <summary>
        /// Per playerID, the Time.time before which that player cannot be launched again; each
        /// launch spaces it 0.35 s out, so a player still inside the box is not relaunched every
        /// frame.
        /// </summary>
        private readonly Dictionary<int, float> nextBounce = new Dictionary<int, float>();

        private Vector2 pos;
        /// <summary>
        /// flash jumps to 1 on a launch and decays at 4 per second, reaching 0 in 0.25 s.
        /// </summary>
        private float life, age, width, flash;
        private SpriteRenderer body, glow, arrows;

        internal static void Spawn(Player owner, Vector2 at, float life, float width)
        {
            var go = new GameObject("GV_TfPad");
            var p = go.AddComponent<TfPad>();
            p.pos = at;
            p.life = life;
            p.width = width;
            p.glow = Fx.MakeSprite("GV_TfPadGlow", Visuals.GlowSprite, TfColors.A(TfColors.Yellow, 0.5f), 14);
            p.arrows = Fx.MakeSprite("GV_TfPadArrows", Fx.Sprite("tf_chevron")
                ?? Visuals.StarSprite, TfColors.A(TfColors.Yellow, 0.8f), 15);
            p.body = Fx.MakeSprite("GV_TfPadBody", Fx.Sprite("tf_pad")
                ?? Visuals.DotSprite, Color.white, 16);
            Live.Add(p);
            // Placing at once puts the sprites at the pad position before the first Update runs.
            p.Place();
        }

        internal static void ClearAll()
        {
            // Iterates over a copy because Unity runs OnDestroy, which removes from Live, after
            // Destroy; Clear then empties the list immediately.
            foreach (var p in Live.ToArray())
                if (p != null) Destroy(p.gameObject);
            Live.Clear();
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Returns so a pad that has expired does not launch or redraw in the same frame.
            if (age >= life) { Destroy(gameObject); return; }
            flash = Mathf.MoveTowards(flash, 0f, Time.deltaTime * 4f);
            Bounce();
            Place();
        }

        private void Bounce()
        {
            if (PlayerManager.instance == null) return;
            // The launch speed has a floor of 5.
            float force = Mathf.Max(5f, TfConfig.JpLaunch.Value);
            foreach (Player p in PlayerManager.instance.players)
            {
                if (p == null || p.data == null || p.data.dead || !p.gameObject.activeInHierarchy) continue;
                Vector2 at = (Vector2)p.transform.position;
                float r = Players.Radius(p);
                // Horizontal reach is half the width plus 40% of the player's radius: width 1.5
                // and r 0.53 give |dx| up to about 0.96.
                if (Mathf.Abs(at.x - pos.x) > width * 0.5f + r * 0.4f) continue;
                float dy = at.y - pos.y;
                // Vertical band runs from 0.2 below the pad to r + 0.8 above it.
                if (dy < -0.2f || dy > r + 0.8f) continue;
                if (nextBounce.TryGetValue(p.playerID, out float until) && Time.time < until) continue;
                // A local player already rising faster than 80% of the launch speed is skipped:
                // with a force of 20, that is y above 16.
                if (Players.IsLocal(p.data) && TfNet.Velocity(p.data).y > force * 0.8f) continue;

                nextBounce[p.playerID] = Time.time + 0.35f;
                flash = 1f;
                Fx.Ring(pos, 0.3f, width, TfColors.A(TfColors.Yellow, 0.95f), 0.22f);
                Fx.Sparks(pos, Vector2.up, 60f, 8, 6f, 14f, TfColors.Yellow, 0.3f, 0.1f);
                Sfx.Play("tf_pad", 0.8f, UnityEngine.Random.Range(0.95f, 1.08f));

                // Every client plays the effects for every launch, but each sets velocity only for
                // its own local player.
                if (Players.IsLocal(p.data))
                {
                    Vector2 v = TfNet.Velocity(p.data);
                    // Writes velocity through a reflected field: x gets a 5% boost and y is
                    // replaced by the launch speed.
                    if (TfNet.VelocityField != null && p.data.playerVel != null)
                        TfNet.VelocityField.SetValue(p.data.playerVel,
                            new Vector2(v.x * 1.05f, force));
                    p.data.sinceGrounded = 0f;
                    // Refills the jump count to at least the player's jump total.
                    p.data.currentJumps = Mathf.Max(p.data.currentJumps, p.data.jumps);
                    TfLog.First("padbounce", "Jump Pad launched a player for the first time.");
                }
            }
        }

        private void Place()
        {
            // fit ramps from 0 to 1 over the first 0.1 s and back down over the last 0.2 s. With
            // life 3, age 2.9 gives 0.5.
            float fit = Mathf.Clamp01(age / 0.1f) * Mathf.Clamp01((life - age) / 0.2f);
            Vector3 p = new Vector3(pos.x, pos.y, 0f);
            body.transform.position = p;
            // The body never shrinks below 30% of its size, and flash adds up to 15%.
            body.transform.localScale = new Vector3(width, width, 1f) * (0.3f + 0.7f * fit) * (1f + 0.15f * flash);
            glow.transform.position = p + Vector3.up * 0.3f;
            glow.transform.localScale = new Vector3(width * 1.6f, width * 0.9f, 1f) * fit;
            glow.color = TfColors.A(TfColors.Yellow, (0.35f + 0.4f * flash) * fit);
            // arrow bits float up the pad
            float rise = Mathf.Repeat(age * 2.2f, 1f);
            arrows.transform.position = p + Vector3.up * (0.35f + rise * 1.1f);
            arrows.transform.localScale = Vector3.one * 0.8f * fit;
            arrows.color = TfColors.A(TfColors.Yellow, Mathf.Sin(Mathf.PI * rise) * 0.9f * fit);
        }

        private void OnDestroy()
        {
            Live.Remove(this);
            // The sprites are made in Spawn without passing the pad's transform, so each is
            // destroyed explicitly here.
            if (body != null) Destroy(body.gameObject);
            if (glow != null) Destroy(glow.gameObject);
            if (arrows != null) Destroy(arrows.gameObject);
        }
    }
}
