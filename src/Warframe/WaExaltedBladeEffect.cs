/*
 * Implements a block-triggered blade with two attacks. In both, damage is resolved only by the
 * owning client in OwnerSlash, while RPCs replay visuals and sound on the others. OnBlock spends
 * EbCost energy behind the readyAt cooldown, runs WaExaltedSwing locally and on remote clients,
 * then damages and launches enemies in a 150-degree arc. Update repeats FireSlash while shoot is
 * held; each cut may spend energy on a forced gun shot tagged with a wave multiplier. A
 * WaChromaticBladeEffect on the same object switches both attacks to fire, adding scaled damage,
 * burns and a fireball volley.
 */
using System;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using ElnoTix.Core;
using ElnoTix.Util;
using ElnoTix.Weapons;

namespace ElnoTix.Sections.Warframe
{
    /// <summary>
    /// The Exalted blade: blocking spends energy on a half-moon slash along the aim that hurls
    /// enemies and sends out a crescent energy wave. Holding fire swings a narrower slash that
    /// fires a wave bullet through walls while energy allows. With the Chromatic blade the
    /// slashes burn and the block swing hurls fireballs.
    /// </summary>
    public class WaExaltedBladeEffect : BlockTechnique, IWaUser
    {
        /// <summary>
        /// Key under which the HUD slot is claimed in Started and released in OnDestroy.
        /// </summary>
        internal const string Weapon = "Exalted Blade";
        private const float SlashArc = 150f;   // the half-moon slash's arc
        private const float FireArc = 120f;    // the fire slash sweeps narrower
        private const float HeldLength = 1.9f; // the held blade's base length
        private const float HeldTilt = 20f;    // the blade's tilt over the arm (degrees)

        /// <summary>
        /// Earliest Time.time for the next block swing. It is set both by OnBlock and by the swing
        /// RPC on every client, and RearmAll clears it.
        /// </summary>
        internal float readyAt;
        private float fireReadyAt;
        private float heldHiddenUntil;     // swung: the held blade is hidden meanwhile
        /// <summary>
        /// The held sprites are re-sorted against the body every two seconds rather than every
        /// frame.
        /// </summary>
        private float nextSort;
        private WeaponHud hud;
        private SpriteRenderer held;       // the blade in the hand, always
        private SpriteRenderer heldGlow;

        protected override void Awake()
        {
            base.Awake();
            // Registration here, paired with removal in OnDestroy, keeps the registry limited to
            // live blades for RearmAll.
            WaRegistry<WaExaltedBladeEffect>.All.Add(this);
        }

        protected override void Started()
        {
            // Ensures WaEnergy exists before the HUD reads it. The held sprites start disabled
            // until LateUpdate decides to show them.
            WaEnergy.Ensure(player);
            hud = WeaponKit.Claim(player, Weapon, 2, WaColors.Gold, 0, 0, this, true, true, 0);
            hud.Lift(0.2f);
            heldGlow = WaFx.Make("HeldBladeGlow", WaFx.Glow, WaColors.A(WaColors.Azure, 0.3f), 16,
                null);
            Sprite blade = Fx.Sprite("wa_fx_blade", 0.1f, 0.5f);
            // When Fx.Sprite returns null, the beam sprite is used and tinted pale gold; the
            // loaded blade sprite is drawn untinted.
            held = WaFx.Make("HeldBlade", blade ?? Fx.BeamSprite, blade != null ? Color.white : WaColors.PaleGold, 17,
                null);
            held.enabled = heldGlow.enabled = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            WaRegistry<WaExaltedBladeEffect>.All.Remove(this);
            WeaponKit.Release(player, Weapon);
            if (held != null) Destroy(held.gameObject);
            if (heldGlow != null) Destroy(heldGlow.gameObject);
        }

        /// <summary>
        /// Zeroes both cooldowns on every registered blade, so the next swing and cut are available
        /// at once.
        /// </summary>
        internal static void RearmAll()
        {
            WaRegistry<WaExaltedBladeEffect>.ForEach(delegate (WaExaltedBladeEffect e)
            {
                e.readyAt = 0f;
                e.fireReadyAt = 0f;
            });
        }

        protected override void OnBlock()
        {
            // Only the owning, living client acts, and only after the cooldown; other clients
            // learn of the swing through WaExaltedSwing.
            if (!IsLocal || !Alive || Time.time < readyAt)
            {
                return;
            }
            WaEnergy e = WaEnergy.Of(player);
            // When energy is short, nothing happens and the cooldown is not started, so the player
            // can retry immediately.
            if (e == null || !e.TrySpend(WaCfg.EbCost.Value))
            {
                return;
            }
            // The 0.2 s floor holds even if EbCooldown is set to zero or below.
            readyAt = Time.time + Mathf.Max(0.2f, WaCfg.EbCooldown.Value);
            bool fire = GetComponent<WaChromaticBladeEffect>() != null;
            Vector2 aim = AimOwner();
            Vector2 origin = Technique.Ahead(transform.position, aim, 0.5f);
            // Called directly for this client and sent by RPC only when networked, so every client
            // plays the slash and spawns the wave. Damage, however, stays in OwnerSlash on this
            // client.
            WaExaltedSwing(player.playerID, origin.x, origin.y, aim.x, aim.y, fire);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(WaExaltedBladeEffect), nameof(WaExaltedSwing),
                    player.playerID, origin.x, origin.y, aim.x, aim.y, fire);
            }
            // The block slash uses the full arc with launch. Radius has a 0.5 floor, and damage
            // and launch cannot go negative.
            OwnerSlash(aim, fire, Mathf.Max(0.5f, WaCfg.EbSlashRadius.Value), SlashArc,
                Mathf.Max(0f, WaCfg.EbSlashDamage.Value), Mathf.Max(0f, WaCfg.EbLaunch.Value));
            if (fire)
            {
                // The chromatic blade's swing also hurls a volley of fireballs.
                WaWorldOnFireEffect.OwnerHurlVolley(player, Mathf.Clamp(WaCfg.CbFireballs.Value, 0, 6));
            }
            WaLog.Once(fire ? "chromatic" : "exalted", fire
                ? "Chromatic Blade: fire swing (wave + fireballs)."
                : "Exalted Blade: swing and energy wave.");
        }

        private void FireSlash(Vector2 aim)
        {
            // The 0.08 floor applies before the attack-speed factor. Example: an interval of 0.25
            // with a factor of 0.5 allows a cut every 0.125 s.
            fireReadyAt = Time.time
                + Mathf.Max(0.08f, WaCfg.EbFireInterval.Value) * Technique.AttackSpeedFactor(Gun);
            bool fire = GetComponent<WaChromaticBladeEffect>() != null;
            WaEnergy e = WaEnergy.Of(player);
            Gun weapon = Gun;
            // Because of the && order, energy is spent only when a gun and a WaEnergy exist. A
            // failed spend leaves the cut without a wave.
            bool wave = weapon != null && e != null && e.TrySpend(Mathf.Max(0f, WaCfg.EbWaveEnergy.Value));
            if (wave)
            {
                // Forces a shot whose damage multiplier is the WaWaveShot marker. The
                // ApplyProjectileStats postfix detects that marker and rebuilds the bullet as the
                // wave, restoring its damage.
                weapon.Attack(0f, true, fire ? WaWaveShot.FireM : WaWaveShot.WaveM, 1f, false);
            }
            // The cut is shown whether or not a wave fired; the wave flag only makes the sound
            // louder.
            WaExaltedCut(player.playerID, aim.x, aim.y, fire, wave);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(WaExaltedBladeEffect), nameof(WaExaltedCut),
                    player.playerID, aim.x, aim.y, fire, wave);
            }
            // The cut sweeps the narrower 120-degree arc and never launches.
            OwnerSlash(aim, fire, Mathf.Max(0.5f, WaCfg.EbFireSlashRadius.Value), FireArc,
                Mathf.Max(0f, WaCfg.EbFireSlashDamage.Value), 0f);
            WaLog.Once(wave ? "exalted_wave" : "exalted_cut", wave
                ? "Exalted Blade: a fire slash launched its wave (forced shot) for the first time."
                : "Exalted Blade: a fire slash without energy for a wave for the first time.");
        }

        /// <summary>The owner's local slash damage to enemies inside the arc, with an optional
        /// launch and, for the chromatic blade, a burn.</summary>
        private void OwnerSlash(Vector2 aim, bool fire, float radiusBase, float arc, float damageBase,
            float launch)
        {
            if (PlayerManager.instance == null)
            {
                return;
            }
            // Radius scales with player size. Damage scales with the gun and, for the chromatic
            // blade, with CbWave. Example: base 20 with gun scale 1.5 and CbWave 1.2 deals 36.
            float radius = radiusBase * WaAim.Scale(player);
            float damage = damageBase * WaNet.GunScale(player) * (fire ? Mathf.Max(0f, WaCfg.CbWave.Value) : 1f);
            Vector2 origin = transform.position;
            foreach (Player p in PlayerManager.instance.players)
            {
                if (!WaAim.IsEnemy(player, p))
                {
                    continue;
                }
                Vector2 delta = (Vector2)p.transform.position - origin;
                // A target counts when its distance is within the radius plus its own
                // Players.Radius, and its direction lies within half the arc of the aim. For the
                // block slash, that is up to 75 degrees either side. Targets that WaNet.Blocking
                // reports are skipped.
                if (delta.magnitude > radius + Players.Radius(p)
                    || Vector2.Angle(aim, delta) > arc * 0.5f || WaNet.Blocking(p))
                {
                    continue;
                }
                WaNet.Damage(p, player, aim, damage);
                if (launch > 0f)
                {
                    // The fixed upward 4 lifts enemies even on a level or downward aim.
                    WaNet.Launch(p, aim * launch + Vector2.up * 4f, 0.3f);
                }
                if (fire)
                {
                    // The burn's amount is CbBurnShare times this slash's damage.
                    WaBurn.OwnerApply(p, player, damage * Mathf.Max(0f, WaCfg.CbBurnShare.Value),
                        WaCfg.CbBurnSeconds.Value);
                }
            }
        }

        private void Update()
        {
            if (data == null)
            {
                return;
            }
            WaEnergy energy = WaEnergy.Of(player);
            // The HUD refreshes on every client before the local-input gate, so remote gauges also
            // fill, pulse at full and turn flame-coloured with the chromatic blade.
            if (hud != null)
            {
                float fraction = energy != null ? energy.Fill : 0f;
                hud.Show(!data.dead && BodyVisibility.Visible(player)).Fill(fraction)
                    .Pulse(fraction >= 0.999f).Tint(GetComponent<WaChromaticBladeEffect>() != null
                        ? WaColors.Flame
                        : WaColors.Gold);
            }
            // Holding shoot keeps cutting at the fireReadyAt pace; remote, dead or inputless
            // players never cut here.
            if (!IsLocal || !Alive || data.input == null || !data.input.shootIsPressed)
            {
                return;
            }
            // The cut also waits while WeaponKit.TriggerFree returns false for this player.
            if (Time.time < fireReadyAt || !WeaponKit.TriggerFree(player))
            {
                return;
            }
            FireSlash(AimOwner());
        }

        /// <summary>The blade in the hand, turned along the arm with a tilt, flipped when the
        /// hand points left.</summary>
        private void LateUpdate()
        {
            if (held == null)
            {
                return;
            }
            // The blade is hidden while dead, while the hand is missing, while a swing has it
            // stepped aside, or while the body is not visible.
            bool show = data != null && !data.dead && data.hand != null
                        && Time.time >= heldHiddenUntil && BodyVisibility.Visible(player);
            // The enabled flags are written only when visibility changes.
            if (held.enabled != show)
            {
                held.enabled = heldGlow.enabled = show;
            }
            if (!show)
            {
                return;
            }
            if (Time.time >= nextSort)
            {
                nextSort = Time.time + 2f;
                BodyVisibility.SortWithBody(player, held);
                BodyVisibility.SortWithBody(player, heldGlow);
                // Keeps the glow drawn directly beneath the blade after both are sorted with the
                // body.
                heldGlow.sortingOrder = held.sortingOrder - 1;
            }
            Vector2 grip = transform.position;
            Vector2 hand = (Vector2)data.hand.position;
            Vector2 dir = hand - grip;
            // When the hand sits on the grip, the direction falls back to right so the angle and
            // normal stay defined.
            if (dir.sqrMagnitude < 0.0001f)
            {
                dir = Vector2.right;
            }
            bool left = dir.x < 0f;
            // The tilt is mirrored for left-facing arms. Example: an arm at 135 degrees points
            // left, so the angle becomes 115; flipY below keeps the sprite upright.
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + (left ? -HeldTilt : HeldTilt);
            float length = HeldLength * WaAim.Scale(player);
            Quaternion rot = Quaternion.Euler(0f, 0f, angle);
            held.flipY = left;
            held.transform.position = hand - dir.normalized * 0.15f; // the grip sits a little behind the hand
            held.transform.rotation = rot;
            held.transform.localScale = new Vector3(length, length, 1f);
            bool chromatic = GetComponent<WaChromaticBladeEffect>() != null;
            float pulse = 0.85f + 0.15f * Mathf.Sin(Time.time * 6f);
            held.color = chromatic ? new Color(1f, 0.78f, 0.55f, 1f) : Color.white;
            // The glow is centred halfway along the blade's length from its grip.
            heldGlow.transform.position =
                (Vector2)held.transform.position + (Vector2)(rot * Vector3.right) * length * 0.5f;
            heldGlow.transform.rotation = rot;
            heldGlow.transform.localScale = new Vector3(length * 1.1f, 0.7f, 1f);
            heldGlow.color = WaColors.A(chromatic ? WaColors.Ember : WaColors.Azure,
                0.28f * pulse);
        }

        private void OnDisable()
        {
            if (held != null)
            {
                held.enabled = false;
            }
            if (heldGlow != null)
            {
                heldGlow.enabled = false;
            }
        }

        /// <summary>Whether the player carries an Exalted blade, whose HUD shows the energy
        /// gauge instead of the bar.</summary>
        internal static bool ShowsGauge(Player p)
            => p != null && p.GetComponent<WaExaltedBladeEffect>() != null;

        /// <summary>The held blade steps aside while its swing flies.</summary>
        private static void HideHeld(Player p, float seconds)
        {
            // Called from both RPCs on every client, so the blade steps aside everywhere the slash
            // is drawn.
            WaExaltedBladeEffect self = p != null ? p.GetComponent<WaExaltedBladeEffect>() : null;
            if (self != null)
            {
                self.heldHiddenUntil = Time.time + seconds;
            }
        }

        // ---------------------------------------------------------------- RPC: visuals + sound

        [UnboundRPC]
        public static void WaExaltedSwing(int playerID, float ox, float oy, float dx, float dy, bool fire)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead)
            {
                return;
            }
            WaExaltedBladeEffect self = p.GetComponent<WaExaltedBladeEffect>();
            if (self != null)
            {
                // The cooldown is started on every client, so readyAt agrees with the owner even
                // where OnBlock did not run.
                self.readyAt = Time.time + Mathf.Max(0.2f, WaCfg.EbCooldown.Value);
            }
            Vector2 aim = new Vector2(dx, dy);
            // A zero aim falls back to right before normalising.
            if (aim.sqrMagnitude < 0.0001f)
            {
                aim = Vector2.right;
            }
            aim.Normalize();
            Vector2 origin = new Vector2(ox, oy);
            Color hot = fire ? WaColors.Flame : WaColors.White;
            Color edge = fire ? WaColors.Ember : WaColors.Azure;
            float mag = WaAim.Scale(p);
            // The held blade hides for 0.2 s while the slash is shown.
            HideHeld(p, 0.2f);
            if (BodyVisibility.Visible(p))
            {
                WaFx.Slash(p.transform.position, aim, Mathf.Max(0.5f, WaCfg.EbSlashRadius.Value) * mag, SlashArc, hot, edge, 0.18f);
                Fx.Flash(origin, 2.2f * mag, WaColors.A(edge, 0.8f), 0.15f);
            }
            Sfx.Play("wa_exalted", 0.85f, UnityEngine.Random.Range(0.95f, 1.06f));
            // The wave is spawned on every client regardless of body visibility.
            WaWave.Spawn(p, origin, aim, fire);
        }

        [UnboundRPC]
        public static void WaExaltedCut(int playerID, float dx, float dy, bool fire, bool wave)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead)
            {
                return;
            }
            Vector2 aim = new Vector2(dx, dy);
            if (aim.sqrMagnitude < 0.0001f)
            {
                aim = Vector2.right;
            }
            aim.Normalize();
            // A cut hides the held blade slightly shorter, for 0.16 s.
            HideHeld(p, 0.16f);
            if (BodyVisibility.Visible(p))
            {
                WaFx.Slash(p.transform.position, aim, Mathf.Max(0.5f, WaCfg.EbFireSlashRadius.Value) * WaAim.Scale(p),
                    FireArc, WaColors.A(fire ? WaColors.Flame : WaColors.PaleGold, 0.7f),
                    WaColors.A(fire ? WaColors.Ember : WaColors.Azure, 0.8f), 0.14f);
            }
            // A cut that fired a wave plays at 0.5 volume; one without a wave plays at 0.35. Both
            // are pitched higher than the swing.
            Sfx.Play("wa_exalted", wave ? 0.5f : 0.35f, UnityEngine.Random.Range(1.2f, 1.35f));
        }
    }
}
