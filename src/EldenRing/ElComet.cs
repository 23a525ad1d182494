/*
 * Blocking primes the comet on the owner's client, which applies the prime locally and sends it to
 * the other clients. The owner's next reported shot sends the aim and damage rate the same way, so
 * every client clears the prime, starts the cooldown and spawns an ElCometBeam along that aim. The
 * primed flag and readyAt are changed only through the two RPC handlers, and by OnOwnerShot and
 * ClearAll. Update draws a spinning, pulsing glyph above the head while primed. It creates the two
 * sprites on first need and hides them otherwise, and OnDestroy unhooks the block event and
 * destroys them.
 */
using System;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.EldenRing
{
    /// <summary>Comet Azur. Blocking primes the beam: your next gun shot also fires a long piercing beam along
    /// your aim for a configured duration that burns every enemy it touches. A glyph over your head shows the
    /// primed state.</summary>
    public class ElComet : ElShotTechnique
    {
        internal const string CardName = "Comet Azur";
        private Block block;
        /// <summary>
        /// Starting at -10 lets the first block pass the 0.1 s debounce, since Time.time minus -10
        /// is at least 10.
        /// </summary>
        private float lastBlock = -10f;
        /// <summary>
        /// Time before which a block will not prime again; set when the owner fires and again when
        /// the fire RPC is handled.
        /// </summary>
        private float readyAt;
        /// <summary>
        /// True from a prime RPC until the next fire RPC or ClearAll; gates OnOwnerShot and the
        /// glyph.
        /// </summary>
        internal bool primed;
        private SpriteRenderer glyph;
        private SpriteRenderer core;

        protected override void Start()
        {
            base.Start();
            // Cached so OnDestroy unsubscribes from the same Block it subscribed to.
            block = data != null ? data.block : null;
            if (block != null) block.BlockAction += HandleBlock;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (block != null) block.BlockAction -= HandleBlock;
            if (glyph != null) UnityEngine.Object.Destroy(glyph.gameObject);
            if (core != null) UnityEngine.Object.Destroy(core.gameObject);
        }

        /// <summary>
        /// Resets cooldown and prime on every comet in the scene; the glyph then hides on the next
        /// Update because primed is false.
        /// </summary>
        internal static void ClearAll()
        {
            foreach (ElComet c in UnityEngine.Object.FindObjectsOfType<ElComet>())
            {
                c.readyAt = 0f;
                c.primed = false;
            }
        }

        private void HandleBlock(BlockTrigger.BlockTriggerType trigger)
        {
            try
            {
                // lastBlock is updated before the other checks, so a block rejected for any reason
                // still restarts the 0.1 s window.
                if (Time.time - lastBlock < 0.1f) return;
                lastBlock = Time.time;
                if (!IsLocal || !Alive || primed || Time.time < readyAt) return;
                // The direct call primes this client and RPC_Others covers the rest, since it does
                // not send to the sender.
                ElRpcCometPrime(player.playerID, true);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(ElComet), nameof(ElRpcCometPrime),
                    new object[] { player.playerID, true });
                ElLog.First("cometprime", "Comet Azur primed for the first time (next shot fires the beam).");
            }
            catch (Exception e) { ElLog.Warn("cometblock", "Comet Azur block: " + e.Message); }
        }

        protected override void OnOwnerShot(Vector2 muzzle, Vector2 aim, float bulletDamage)
        {
            if (!primed) return;
            // Cooldown has a 0.5 s floor, e.g. a configured 0.2 gives 0.5; the direct ElRpcComet
            // call below sets the same value again.
            readyAt = Time.time + Mathf.Max(0.5f, ElConfig.CometCooldown.Value);
            // Negative config clamps to 0 before scaling, e.g. 40 with power 1.5 gives 60 dps.
            float dps = Mathf.Max(0f, ElConfig.CometDps.Value) * ElNet.Power(player);
            ElRpcComet(player.playerID, aim.x, aim.y, dps);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(ElComet), nameof(ElRpcComet),
                new object[] { player.playerID, aim.x, aim.y, dps });
            ElLog.First("comet",
                $"Comet Azur fired for the first time ({dps:0} dps for {ElConfig.CometDuration.Value:0.0}s).");
        }

        [UnboundRPC]
        public static void ElRpcCometPrime(int playerID, bool on)
        {
            Player src = Players.ById(playerID);
            ElComet c = src != null ? src.GetComponent<ElComet>() : null;
            // Unknown players or players without this component are ignored.
            if (c == null) return;
            c.primed = on;
            // Turning off only clears the flag, with no sound or effects.
            if (!on) return;
            Sfx.Play("el_comet_charge", 0.7f, 1f, 0f);
            // The charge sound plays regardless; the ring and motes only when the body is visible.
            if (Core.BodyVisibility.Visible(src))
            {
                Fx.Ring(src.transform.position, 3f, 0.6f, ElColors.A(ElColors.Glint, 0.9f), 0.35f);
                ElFx.Motes(src.transform.position, 1.6f, 10, ElColors.A(ElColors.GlintCore, 0.9f), 0.5f, -1f, 0.12f);
            }
        }

        [UnboundRPC]
        public static void ElRpcComet(int playerID, float dx, float dy, float dps)
        {
            Player src = Players.ById(playerID);
            if (src == null) return;
            ElComet c = src.GetComponent<ElComet>();
            if (c != null)
            {
                // Clearing here on every client hides the glyph everywhere once the beam fires.
                c.primed = false;
                c.readyAt = Time.time + Mathf.Max(0.5f, ElConfig.CometCooldown.Value);
            }
            Vector2 d = new Vector2(dx, dy);
            // Aim with squared length 0.0001 or less (length 0.01 or less) falls back to
            // Vector2.right, so the beam gets a unit direction.
            ElCometBeam.Spawn(src, d.sqrMagnitude > 0.0001f ? d.normalized : Vector2.right, dps);
        }

        protected override void Update()
        {
            base.Update();
            bool show = primed && Alive && Core.BodyVisibility.Visible(player);
            if (!show)
            {
                // core is created together with glyph, so it is non-null whenever glyph is.
                if (glyph != null) glyph.enabled = core.enabled = false;
                return;
            }
            if (glyph == null)
            {
                glyph = Fx.MakeSprite("GV_ElCometGlyph", ElFx.Sprite("el_glyph", Fx.RingSprite, 0.5f, 0.5f),
                    ElColors.A(ElColors.Glint, 0.85f), 16);
                core = Fx.MakeSprite("GV_ElCometCore", Visuals.GlowSprite,
                    ElColors.A(ElColors.GlintCore, 0.8f), 17);
            }
            glyph.enabled = core.enabled = true;
            float size = Players.Radius(player);
            // Placed 0.9 units above the top of the body, using the player's radius.
            Vector3 head = player.transform.position + new Vector3(0f, size + 0.9f, 0f);
            glyph.transform.position = core.transform.position = head;
            // 120 degrees per second gives one full turn every 3 seconds.
            glyph.transform.rotation = Quaternion.Euler(0f, 0f, Time.time * 120f);
            // Scale swings between 1.02 and 1.18; the core uses 0.7 of it.
            float p = 1.1f + 0.08f * Mathf.Sin(Time.time * 14f);
            glyph.transform.localScale = new Vector3(p, p, 1f);
            core.transform.localScale = new Vector3(p * 0.7f, p * 0.7f, 1f);
        }

        private void OnDisable()
        {
            // Only hides the sprites; Update enables them again once the component runs and the
            // comet is still primed.
            if (glyph != null) glyph.enabled = false;
            if (core != null) core.enabled = false;
        }
    }
}
