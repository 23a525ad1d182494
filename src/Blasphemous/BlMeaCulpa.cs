/*
 * Runs a melee sword for one player. Block swings a wide arc, or first dashes into a lunge when a
 * BlLunge component is present. Holding the trigger repeats a three-step combo slash, and a swing
 * that spends fervour with BlApodictic schedules a larger delayed cleave. Damage, cooldowns and
 * combo state are handled behind local-owner checks; each action then calls its static UnboundRPC
 * method directly and sends it to other clients, which play the effects. BlSwingFx animates the
 * arc, blade and glow of one cut, BlLungeTrail smears the dash path, and BlWeapon reports whether
 * a player also holds another gun-replacing weapon.
 */
using System;
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using ElnoTix.Weapons;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Math = System.Math;
using Random = UnityEngine.Random;

namespace ElnoTix.Sections.Blasphemous
{
    /// <summary>
    /// The Mea Culpa — a melee sword replacing the Gun. Trigger runs the three-step combo
    /// slash; Block swings the full arc (or lunges first when Lunge is held).
    /// </summary>
    public class BlMeaCulpa : BlockTechnique
    {
        /// <summary>
        /// Key for claiming and releasing the HUD slot; the same text appears in BlWeapon's name
        /// list.
        /// </summary>
        internal const string Weapon = "Mea Culpa";
        /// <summary>
        /// Base world size of the held sword before the body-scale clamp in LateUpdate.
        /// </summary>
        const float HeldLength = 2.1f;
        const float HeldTilt = 25f;
        /// <summary>
        /// Seconds the held sword is hidden after a swing or slash, so only the swing effect's own
        /// blade shows during the cut.
        /// </summary>
        const float CutShow = 0.24f;
        /// <summary>
        /// readyAt gates Block; cleaveAt is when a pending cleave fires, with 0 meaning none is
        /// pending.
        /// </summary>
        float readyAt, cleaveAt;
        /// <summary>
        /// Player IDs already struck during the current lunge, so each enemy is tested at most once
        /// per lunge; cleared in StartLunge.
        /// </summary>
        readonly HashSet<int> lungeHits = new HashSet<int>();
        /// <summary>
        /// Toggled on every swing and slash, so consecutive arcs sweep in opposite directions.
        /// </summary>
        bool flip;
        Vector2 lungeDir, cleaveAim;
        /// <summary>
        /// Set far in the past so the first slash is compared against an old time and normally
        /// starts the combo at step 0.
        /// </summary>
        float lastSlash = -10f;
        /// <summary>
        /// -1 before any slash; afterwards cycles 0, 1, 2, where 2 is the finisher.
        /// </summary>
        int comboStep = -1;
        WeaponHud hud;
        SpriteRenderer held;
        /// <summary>
        /// nextSort throttles re-sorting the held sprite against the body to once every two
        /// seconds.
        /// </summary>
        float slashReadyAt, heldHiddenUntil, nextSort;

        /// <summary>
        /// Raised once per enemy damaged by a combo slash, with attacker, victim and hit direction;
        /// listener exceptions are caught and logged in DealArc.
        /// </summary>
        internal static event Action<Player, Player, Vector2> SlashHit;

        /// <summary>
        /// Clears cooldowns, any pending cleave and the combo so the next point starts ready; flip
        /// and lunge hits are left as they are.
        /// </summary>
        internal void ResetForPoint()
        {
            readyAt = 0f;
            cleaveAt = 0f;
            slashReadyAt = 0f;
            comboStep = -1;
        }

        protected override void Started()
        {
            // The HUD fill later shows the fervour fraction and its ring shows remaining primed
            // time; see TickWeapon.
            hud = WeaponKit.Claim(player, Weapon, 2, BlColors.Gold, 0, 0, this, true, true, 0);
            hud.Lift(0.2f);
            Sprite heldSprite = Fx.Sprite("bl_sword", 0.08f, 0.5f);
            // Falls back to a beam sprite tinted bone when the sword sprite is missing; stays
            // disabled until LateUpdate decides to show it.
            held = BlFx.Make("HeldSword", heldSprite ?? Fx.BeamSprite, heldSprite ? Color.white : BlColors.Bone, 17);
            held.enabled = false;
        }

        protected override void OnBlock()
        {
            // Only the living local owner acts, and only once the cooldown has passed.
            if (!IsLocal || !Alive || Time.time < readyAt) return;
            // The cooldown is floored at 0.2 s, so a config value of 0 still gives 0.2 s.
            readyAt = Time.time + Mathf.Max(0.2f, BlConfig.MeaCooldown.Value);
            Vector2 aim = AimOwner();
            var lunge = GetComponent<BlLunge>();
            // A lunge takes priority; if it cannot start, a plain swing happens now instead. A
            // started lunge swings later, from the dash's end callback.
            if (lunge != null && StartLunge(aim)) return;
            Swing(aim);
        }

        bool StartLunge(Vector2 aim)
        {
            Vector2 dir = aim;
            // On the ground, downward aim is flattened. For example, aim (0.2, -0.9) becomes (0.2,
            // 0), whose squared length 0.04 is under 0.09, so no lunge starts and a plain swing
            // follows.
            if (data.isGrounded && dir.y < 0f) dir.y = 0f;
            // 0.09 is a minimum aim length of 0.3.
            if (dir.sqrMagnitude < 0.09f) return false;
            lungeDir = dir.normalized;
            lungeHits.Clear();
            // Distance is floored at 0.5 and speed at 5. LungeStep receives each swept segment,
            // and the end callback rechecks ownership and life because the owner may die mid-dash.
            if (!BlDash.Begin(player, lungeDir,
                    Mathf.Max(0.5f, BlConfig.LungeDistance.Value),
                    Mathf.Max(5f, BlConfig.LungeSpeed.Value),
                    LungeStep,
                    () => { if (IsLocal && Alive) Swing(lungeDir); })) return false;
            // Run locally as well as sent to others, so every client plays the sound and trail.
            BlRpcLunge(player.playerID, lungeDir.x, lungeDir.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(BlMeaCulpa), nameof(BlRpcLunge), player.playerID, lungeDir.x, lungeDir.y);
            BlLog.Once("lunge", "Mea Culpa Lunge fired for the first time.");
            return true;
        }

        /// <summary>
        /// Damages enemies whose centre lies within the two body radii plus the lunge reach of the
        /// segment the dasher crossed this step.
        /// </summary>
        void LungeStep(Vector2 a, Vector2 b)
        {
            float pad = Players.Radius(player), reach = Mathf.Max(0f, BlConfig.LungeReach.Value);
            float dmg = Mathf.Max(0f, BlConfig.LungeDamage.Value) * Technique.DamageScale(Gun);
            foreach (Player enemy in BlNet.Enemies(player))
            {
                if (lungeHits.Contains(enemy.playerID)) continue;
                Vector2 epos = enemy.transform.position;
                if (Bullets.DistanceToSegment(epos, a, b) > pad + Players.Radius(enemy) + reach) continue;
                // Marked before Deal, so an enemy that Deal refuses is not retried later in the
                // same lunge.
                lungeHits.Add(enemy.playerID);
                // Fixed knockback of 10; the hit spark is sent only when Deal reports the hit
                // landed.
                if (BlNet.Deal(player, enemy, lungeDir, dmg, 10f, false))
                {
                    BlRpcHitSpark(epos.x, epos.y, lungeDir.x, lungeDir.y);
                    if (Players.Networked) NetworkingManager.RPC_Others(typeof(BlMeaCulpa), nameof(BlRpcHitSpark), epos.x, epos.y, lungeDir.x, lungeDir.y);
                }
            }
        }

        void Swing(Vector2 aim)
        {
            Vector2 p0 = transform.position;
            float reach = Mathf.Max(0.5f, BlConfig.MeaReach.Value);
            // Half-angle of the arc in degrees, kept between 5 and 170.
            float half = Mathf.Clamp(BlConfig.MeaArc.Value, 5f, 170f);
            flip = !flip;
            // Because of the short-circuit, fervour is spent only when BlApodictic is present; apo
            // then decides the choir sound and the delayed cleave.
            bool apo = GetComponent<BlApodictic>() != null && BlFervour.TrySpend(player, BlConfig.ApoCost.Value);
            float dmg = Mathf.Max(0f, BlConfig.MeaDamage.Value) * Technique.DamageScale(Gun);
            int hits = DealArc(p0, aim, reach, half, dmg, Mathf.Max(0f, BlConfig.MeaKnockback.Value), false, false);
            // Any hit primes; with BlThrow present, even a miss primes.
            bool primes = hits > 0 || GetComponent<BlThrow>() != null;
            if (primes) BlShots.Prime(player, BlConfig.MeaPrimeSeconds.Value);
            // primes is sent so remote clients can show the primed glow.
            BlRpcSwing(player.playerID, p0.x, p0.y, aim.x, aim.y, reach, half, flip, apo, primes);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(BlMeaCulpa), nameof(BlRpcSwing), player.playerID, p0.x, p0.y, aim.x, aim.y, reach, half, flip, apo, primes);
            // Stores the aim for TickCleave; with ApoDelay 0 the cleave fires on the next Update.
            if (apo) { cleaveAt = Time.time + Mathf.Max(0f, BlConfig.ApoDelay.Value); cleaveAim = aim; }
            BlLog.Once("swing", $"Mea Culpa swing fired (reach {reach:0.0}, arc {half:0} deg, hits {hits}).");
        }

        void Slash(Vector2 aim)
        {
            float asFactor = Technique.AttackSpeedFactor(Gun);
            float window = Mathf.Max(0.1f, BlConfig.ComboWindow.Value) * asFactor;
            // With window 0.5, slashes at t=1.0, 1.3 and 1.6 give steps 0, 1 and 2; another at 1.9
            // wraps to (2+1)%3=0, and any gap longer than the window resets to 0.
            comboStep = (Time.time - lastSlash <= window) ? (comboStep + 1) % 3 : 0;
            lastSlash = Time.time;
            bool finisher = comboStep == 2;
            // The finisher waits ComboRecovery instead of ComboInterval; both are floored at 0.06
            // and scaled by attack speed.
            slashReadyAt = Time.time + Mathf.Max(0.06f, finisher ? BlConfig.ComboRecovery.Value : BlConfig.ComboInterval.Value) * asFactor;
            bool primed = BlShots.IsPrimed(player);
            // When primed with BlThrow, a throw replaces the slash, though the combo step and
            // delay have already advanced. ThrowSword returns false when there is no Gun, and a
            // primed slash follows instead.
            if (primed && GetComponent<BlThrow>() != null && ThrowSword()) return;
            Vector2 p0 = transform.position;
            // The finisher gets 1.15 times the reach and 20 more degrees of arc; for example,
            // reach 2 and arc 60 become 2.3 and 80.
            float reach = Mathf.Max(0.5f, BlConfig.ComboReach.Value) * (finisher ? 1.15f : 1f);
            float half = Mathf.Clamp(BlConfig.ComboArc.Value + (finisher ? 20f : 0f), 5f, 170f);
            // The finisher and primed multipliers are floored at 1, so config cannot make them
            // lower damage.
            float dmg = Mathf.Max(0f, BlConfig.ComboDamage.Value) * Technique.DamageScale(Gun)
                      * (finisher ? Mathf.Max(1f, BlConfig.ComboFinisher.Value) : 1f)
                      * (primed ? Mathf.Max(1f, BlConfig.MeaBloodShot.Value) : 1f);
            // Only the finisher knocks back.
            float knock = finisher ? Mathf.Max(0f, BlConfig.ComboKnockback.Value) : 0f;
            flip = !flip;
            // slash=true makes DealArc raise SlashHit.
            int hits = DealArc(p0, aim, reach, half, dmg, knock, false, true);
            if (primed)
            {
                // Priming is used up even when the slash hits nobody.
                BlShots.Unprime(player);
                BlLog.Once("bloodslash", $"Mea Culpa: a primed (blood-forged) slash for the first time (hits {hits}).");
            }
            BlRpcSlash(player.playerID, p0.x, p0.y, aim.x, aim.y, reach, half, flip, primed, finisher);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(BlMeaCulpa), nameof(BlRpcSlash), player.playerID, p0.x, p0.y, aim.x, aim.y, reach, half, flip, primed, finisher);
            BlLog.Once("slash", $"Mea Culpa combo slash fired (reach {reach:0.0}, arc {half:0} deg, hits {hits}).");
        }

        /// <summary>
        /// Fires the Gun once through Attack and consumes one primed shot; returns false when there
        /// is no Gun.
        /// </summary>
        bool ThrowSword()
        {
            Gun gun = Gun;
            if (gun == null) return false;
            gun.Attack(0f, true, 1.5004883f, 1f, false);
            BlShots.Consume(player, 1);
            BlRpcThrow(player.playerID);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(BlMeaCulpa), nameof(BlRpcThrow), player.playerID);
            BlLog.Once("throwsword", "Mea Culpa Throw: the primed sword was thrown for the first time.");
            return true;
        }

        void Update()
        {
            TickCleave();
            TickWeapon();
        }

        void TickCleave()
        {
            // cleaveAt is cleared before the ownership check, so a remote or dead owner drops the
            // pending cleave instead of firing it later.
            if (cleaveAt <= 0f || Time.time < cleaveAt) return;
            cleaveAt = 0f;
            if (!IsLocal || !Alive) return;
            Vector2 p0 = transform.position;
            // Reach is the swing reach times ApoReach, floored at 0.2, and the arc is 15 degrees
            // wider than a swing.
            float reach = Mathf.Max(0.5f, BlConfig.MeaReach.Value) * Mathf.Max(0.2f, BlConfig.ApoReach.Value);
            float half = Mathf.Clamp(BlConfig.MeaArc.Value + 15f, 5f, 170f);
            // Here the visuals are sent before damage, unlike Swing.
            BlRpcCleave(player.playerID, p0.x, p0.y, cleaveAim.x, cleaveAim.y, reach, half);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(BlMeaCulpa), nameof(BlRpcCleave), player.playerID, p0.x, p0.y, cleaveAim.x, cleaveAim.y, reach, half);
            float dmg = Mathf.Max(0f, BlConfig.ApoDamage.Value) * Technique.DamageScale(Gun);
            int hits = DealArc(p0, cleaveAim, reach, half, dmg, Mathf.Max(0f, BlConfig.ApoKnockback.Value), true, false);
            BlLog.Once("apodictic", $"Apodictic Heart: the guardian cleaved after a swing for the first time (hits {hits}).");
        }

        /// <summary>
        /// The HUD updates on every client; trigger input is read only for the local owner.
        /// </summary>
        void TickWeapon()
        {
            if (data == null) return;
            bool mine = IsLocal;
            // The local owner reads primed time from BlShots; other clients read it from the glow
            // that the swing RPC started.
            float left = mine ? BlShots.PrimedLeft(player) : BlPrimedGlow.LeftOn(player);
            if (hud != null)
            {
                float full = Mathf.Max(0.2f, BlConfig.MeaPrimeSeconds.Value);
                // Fervour fraction, or 0 for players who do not use fervour.
                float fill = BlFervour.Uses(player) ? BlFervour.Get(player) / BlFervour.Max : 0f;
                // The ring shows remaining primed time. For example, full 3 and left 1.5 give 0.5.
                // While primed it pulses and turns crimson.
                hud.Show(!data.dead && BodyVisibility.Visible(player))
                    .Fill(fill)
                    .Ring(left > 0f ? Mathf.Clamp01(left / full) : 0f)
                    .Pulse(left > 0f)
                    .Tint(left > 0f ? BlColors.Crimson : BlColors.Gold);
            }
            // Holding the trigger repeats slashes at the pace set by slashReadyAt.
            if (!mine || !Alive || data.input == null || !data.input.shootIsPressed) return;
            // No slash while WeaponKit reports the trigger busy or while dashing.
            if (Time.time < slashReadyAt || !WeaponKit.TriggerFree(player) || BlDash.IsDashing(data)) return;
            Slash(AimOwner());
        }

        /// <summary>
        /// Runs after animation, so the sword follows the hand's final pose for this frame.
        /// </summary>
        void LateUpdate()
        {
            if (held == null) return;
            bool want = data != null && !data.dead && data.hand != null
                        && Time.time >= heldHiddenUntil && BodyVisibility.Visible(player);
            // enabled is written only when it changes.
            if (held.enabled != want) held.enabled = want;
            if (!want) return;
            if (Time.time >= nextSort) { nextSort = Time.time + 2f; BodyVisibility.SortWithBody(player, held); }
            Vector2 shoulder = transform.position, hand = data.hand.position;
            Vector2 dir = hand - shoulder;
            // If the hand sits on the shoulder, the sword points right.
            if (dir.sqrMagnitude < 0.0001f) dir = Vector2.right;
            bool left = dir.x < 0f;
            // The tilt is mirrored: subtracted when the arm points left, added otherwise.
            float deg = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + (left ? -HeldTilt : HeldTilt);
            // Body scale is clamped to 0.6–2; at scale 1.5 the sword is 3.15.
            float len = HeldLength * Mathf.Clamp(transform.localScale.x, 0.6f, 2f);
            held.flipY = left;
            // Placed 0.2 back from the hand along the arm, toward the shoulder.
            held.transform.position = hand - dir.normalized * 0.2f;
            held.transform.rotation = Quaternion.Euler(0f, 0f, deg);
            held.transform.localScale = new Vector3(len, len, 1f);
        }

        /// <summary>
        /// Counts enemies damaged inside a sector: reach is measured to the enemy's edge, the angle
        /// test allows for body size, and enemies behind a wall are skipped.
        /// </summary>
        int DealArc(Vector2 origin, Vector2 aim, float reach, float half, float dmg, float knock, bool prayer, bool slash)
        {
            int hits = 0;
            foreach (Player enemy in BlNet.Enemies(player))
            {
                Vector2 d = (Vector2)enemy.transform.position - origin;
                float dist = d.magnitude;
                float pad = Players.Radius(enemy);
                if (dist - pad > reach) continue;
                // Enemies within radius plus 0.4 skip the angle test and are hit whatever the aim.
                if (dist > pad + 0.4f)
                {
                    // Angular size of the body. With pad 0.5 and dist 2 it is about 14°, so a
                    // half-arc of 60 accepts up to about 74°.
                    float angToTarget = Mathf.Atan2(pad, dist) * Mathf.Rad2Deg;
                    if (Vector2.Angle(aim, d) > half + angToTarget) continue;
                }
                if (BlNet.Wall(origin, enemy.transform.position)) continue;
                // Uses the aim when the enemy sits on the origin, avoiding a division by zero.
                Vector2 dir = dist > 0.01f ? d / dist : aim;
                if (BlNet.Deal(player, enemy, dir, dmg, knock, prayer))
                {
                    hits++;
                    if (slash && SlashHit != null)
                    {
                        try { SlashHit(player, enemy, dir); }
                        catch (Exception ex) { BlLog.Warn("slashhit", "Slash hit listener: " + ex.Message); }
                    }
                }
            }
            return hits;
        }

        /// <summary>
        /// Drops a pending cleave and any dash, and hides the held sword.
        /// </summary>
        void OnDisable()
        {
            cleaveAt = 0f;
            if (held != null) held.enabled = false;
            BlDash.Cancel(player);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            BlDash.Cancel(player);
            WeaponKit.Release(player, Weapon);
            if (held != null) Destroy(held.gameObject);
        }

        /// <summary>
        /// Players without this component are ignored.
        /// </summary>
        static void HideHeld(Player p, float seconds)
        {
            var sword = p ? p.GetComponent<BlMeaCulpa>() : null;
            if (sword != null) sword.heldHiddenUntil = Time.time + seconds;
        }

        /// <summary>
        /// Runs on every client, including the sender through its direct call; the glow, hidden
        /// sword, arc, sounds and shake are visual only.
        /// </summary>
        [UnboundRPC]
        public static void BlRpcSwing(int playerID, float ox, float oy, float ax, float ay, float reach, float half, bool flip, bool apo, bool primed)
        {
            Player p = Players.ById(playerID);
            if (p == null) return;
            if (!Players.IsLocal(p.data)) BlLog.Once("swingrpc", "Received a Mea Culpa swing from another client.");
            // Adds the glow component on first use.
            if (primed)
                (p.GetComponent<BlPrimedGlow>() ?? p.gameObject.AddComponent<BlPrimedGlow>()).Show(Mathf.Max(0.2f, BlConfig.MeaPrimeSeconds.Value));
            HideHeld(p, CutShow);
            try
            {
                Vector2 aim = new Vector2(ax, ay);
                // A zero aim falls back to right, so normalizing cannot give a zero vector.
                if (aim.sqrMagnitude < 0.0001f) aim = Vector2.right;
                BlSwingFx.Spawn(p, new Vector2(ox, oy), aim.normalized, reach, half, flip, false);
                Sfx.Play("bl_swing", 0.9f, UnityEngine.Random.Range(0.92f, 1.05f));
                if (apo) Sfx.Play("bl_choir", 0.6f, 1.15f);
                Fx.Shake(aim.normalized * 0.6f);
            }
            catch (Exception ex) { BlLog.Warn("swingfx", "Swing visual: " + ex.Message); }
        }

        [UnboundRPC]
        public static void BlRpcSlash(int playerID, float ox, float oy, float ax, float ay, float reach, float half, bool flip, bool blood, bool finisher)
        {
            Player p = Players.ById(playerID);
            if (p == null) return;
            // A blood slash used up the priming, so the glow is hidden.
            if (blood) { var glow = p.GetComponent<BlPrimedGlow>(); if (glow != null) glow.Hide(); }
            HideHeld(p, CutShow);
            try
            {
                Vector2 aim = new Vector2(ax, ay);
                if (aim.sqrMagnitude < 0.0001f) aim = Vector2.right;
                aim.Normalize();
                // Effect strength: 1 for a blood slash, 0.8 for a finisher, 0.6 otherwise.
                BlSwingFx.Spawn(p, new Vector2(ox, oy), aim, reach, half, flip, false, blood ? 1f : finisher ? 0.8f : 0.6f);
                Sfx.Play("bl_swing", finisher ? 0.75f : 0.55f, finisher ? UnityEngine.Random.Range(0.95f, 1.02f) : UnityEngine.Random.Range(1.15f, 1.28f));
                if (blood)
                {
                    Fx.Flash(new Vector2(ox, oy) + aim * reach * 0.6f, reach * 0.9f, BlColors.A(BlColors.Crimson, 0.7f), 0.16f);
                    Sfx.Play("bl_heavy", 0.5f, 1.25f);
                }
                if (finisher) Fx.Shake(aim * 0.35f);
            }
            catch (Exception ex) { BlLog.Warn("slashfx", "Slash visual: " + ex.Message); }
        }

        [UnboundRPC]
        public static void BlRpcThrow(int playerID)
        {
            Player p = Players.ById(playerID);
            if (p == null) return;
            // Hidden longer than after a cut.
            HideHeld(p, 0.45f);
            Sfx.Play("bl_lunge", 0.7f, UnityEngine.Random.Range(1.2f, 1.3f));
        }

        [UnboundRPC]
        public static void BlRpcCleave(int playerID, float ox, float oy, float ax, float ay, float reach, float half)
        {
            Player p = Players.ById(playerID);
            if (p == null) return;
            try
            {
                Vector2 aim = new Vector2(ax, ay);
                if (aim.sqrMagnitude < 0.0001f) aim = Vector2.right;
                BlSwingFx.Spawn(p, new Vector2(ox, oy), aim.normalized, reach, half, true, true);
                Sfx.Play("bl_heavy", 1f, 0.85f);
                Fx.Shake(aim.normalized * 1.3f);
            }
            catch (Exception ex) { BlLog.Warn("cleavefx", "Cleave visual: " + ex.Message); }
        }

        [UnboundRPC]
        public static void BlRpcLunge(int playerID, float dx, float dy)
        {
            Player p = Players.ById(playerID);
            if (p == null) return;
            Sfx.Play("bl_lunge", 0.85f, UnityEngine.Random.Range(0.95f, 1.05f));
            // The trail removes itself after its Life or when its owner goes away.
            new GameObject("GV_BlLungeTrail").AddComponent<BlLungeTrail>().Init(p);
        }

        /// <summary>
        /// Carries no player, only a position and direction for the spark.
        /// </summary>
        [UnboundRPC]
        public static void BlRpcHitSpark(float x, float y, float dx, float dy)
        {
            Vector2 p = new Vector2(x, y), d = new Vector2(dx, dy);
            Fx.Flash(p, 1.8f, BlColors.A(BlColors.Crimson, 0.9f), 0.14f);
            Fx.Sparks(p, d, 80f, 10, 6f, 14f, BlColors.Crimson, 0.28f, 0.13f);
            Sfx.Play("bl_heavy", 0.6f, 1.2f);
        }
    }

    /// <summary>The swing: a crimson arc (giant gold for the cleave), the sword's own blade
    /// drawn in its cut pose the whole time, a molten glow behind it, and sparks.</summary>
    public class BlSwingFx : MonoBehaviour
    {
        /// <summary>
        /// The blade sweeps for SweepTime, then everything fades over FadeTime; the object lives
        /// 0.33 s.
        /// </summary>
        const float SweepTime = 0.11f, FadeTime = 0.22f;
        float strength = 1f;
        SpriteRenderer blade, crescent, glow;
        float age, reach, half, baseDeg, dir;
        bool giant;
        Vector2 origin;
        Player owner;

        /// <summary>
        /// Creates a self-destroying effect object; strength is clamped to 0–1 and scales the arc
        /// and glow alpha.
        /// </summary>
        internal static void Spawn(Player owner, Vector2 origin, Vector2 aim, float reach, float half, bool flip, bool giant, float strength = 1f)
        {
            var fx = new GameObject("GV_BlSwing").AddComponent<BlSwingFx>();
            fx.strength = Mathf.Clamp01(strength);
            fx.owner = owner;
            fx.origin = origin;
            fx.reach = reach;
            fx.half = half;
            fx.giant = giant;
            fx.baseDeg = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
            // With dir = 1 the blade turns from baseDeg+half down to baseDeg-half; with -1 it
            // turns the other way.
            fx.dir = flip ? 1f : -1f;
            fx.Build();
        }

        void Build()
        {
            Color accent = giant ? BlColors.PaleGold : BlColors.Crimson;
            Sprite arc = Fx.Sprite("bl_slash", 0.5f, 0.5f);
            Sprite bladeSprite = Fx.Sprite("bl_sword", 0.08f, 0.5f);
            glow = BlFx.Make("SwingGlow", Visuals.GlowSprite, BlColors.A(accent, 0.5f), 14);
            // The glow sits at 55% of reach along the aim and is scaled to 1.5 times reach.
            glow.transform.position = origin + new Vector2(Mathf.Cos(baseDeg * Mathf.Deg2Rad), Mathf.Sin(baseDeg * Mathf.Deg2Rad)) * reach * 0.55f;
            glow.transform.localScale = Vector3.one * reach * 1.5f;
            crescent = BlFx.Make("SwingArc", arc ?? Fx.RingSprite,
                arc ? (giant ? BlColors.A(BlColors.PaleGold, 1f) : Color.white) : accent, 15);
            crescent.transform.position = origin;
            // Width grows with reach; height also scales by half/75 clamped to 0.5–1.2, so half 60
            // gives 0.8.
            float s = reach / 0.46f;
            crescent.transform.localScale = new Vector3(s, s * Mathf.Clamp(half / 75f, 0.5f, 1.2f), 1f);
            crescent.transform.rotation = Quaternion.Euler(0f, 0f, baseDeg);
            // Mirrored to match the reversed sweep.
            if (dir < 0f) crescent.flipY = true;
            blade = BlFx.Make("SwingBlade", bladeSprite ?? Fx.BeamSprite,
                bladeSprite ? (giant ? BlColors.A(BlColors.PaleGold, 0.85f) : Color.white) : BlColors.Bone, 16);
            blade.transform.position = origin;
            float len = reach * 1.02f;
            // The fallback beam is stretched to length but kept 0.22 thick.
            blade.transform.localScale = bladeSprite ? new Vector3(len, len, 1f) : new Vector3(len, 0.22f, 1f);
            if (dir < 0f) blade.flipY = true;
            Pose(0f);
            // Sparks go 70–100% of reach out at random angles inside the arc; there are 18 for a
            // cleave and 9 otherwise, and every third one is gold.
            int n = giant ? 18 : 9;
            for (int i = 0; i < n; i++)
            {
                float a = (baseDeg + UnityEngine.Random.Range(-half, half)) * Mathf.Deg2Rad;
                Vector2 d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                Fx.Spark(origin + d * reach * UnityEngine.Random.Range(0.7f, 1f), d * UnityEngine.Random.Range(4f, 9f),
                    UnityEngine.Random.Range(0.08f, 0.16f), i % 3 == 0 ? BlColors.Gold : accent, 0.28f, 17);
            }
        }

        /// <summary>
        /// Ease-out progress p=1-(1-p)²; at t=0.055, linear 0.5 becomes 0.75. A normal swing's
        /// blade follows the owner's live position, while a cleave stays at its origin.
        /// </summary>
        void Pose(float t)
        {
            float p = Mathf.Clamp01(t / SweepTime);
            p = 1f - (1f - p) * (1f - p);
            float deg = baseDeg + dir * Mathf.Lerp(half, -half, p);
            if (blade == null) return;
            Vector2 shoulder = origin;
            if (!giant && owner != null && owner.gameObject.activeInHierarchy) shoulder = owner.transform.position;
            blade.transform.position = shoulder;
            blade.transform.rotation = Quaternion.Euler(0f, 0f, deg);
        }

        void Update()
        {
            age += Time.deltaTime;
            Pose(age);
            // k stays 1 during the sweep, then falls linearly to 0 over FadeTime.
            float k = 1f - Mathf.Clamp01((age - SweepTime) / FadeTime);
            if (crescent != null)
            {
                Color c = crescent.color;
                // Arc alpha ramps in and reaches full at about 71% of the sweep (1/1.4), then
                // fades with k and strength.
                c.a = Mathf.Min(Mathf.Clamp01(age / SweepTime) * 1.4f, 1f) * k * strength;
                crescent.color = c;
            }
            if (blade != null)
            {
                Color c = blade.color;
                // The blade fades over 0.132 s after the sweep, before the arc finishes, and is
                // capped at 0.85 for a cleave.
                c.a = Mathf.Clamp01(1f - (age - SweepTime) / 0.132f) * (giant ? 0.85f : 1f);
                blade.color = c;
            }
            if (glow != null) glow.color = BlColors.A(giant ? BlColors.PaleGold : BlColors.Crimson, 0.45f * k * strength);
            if (age >= SweepTime + FadeTime) Destroy(gameObject);
        }

        /// <summary>
        /// The renderers live on their own objects, so they are destroyed here as well.
        /// </summary>
        void OnDestroy()
        {
            foreach (var r in new[] { blade, crescent, glow })
                if (r != null) Destroy(r.gameObject);
        }
    }

    /// <summary>A thin crimson smear along the dasher's path for a short moment.</summary>
    public class BlLungeTrail : MonoBehaviour
    {
        const float Life = 0.3f;
        Player owner;
        float age, next;
        Vector2 last;

        internal void Init(Player p)
        {
            owner = p;
            last = p.transform.position;
        }

        void Update()
        {
            age += Time.deltaTime;
            // Ends when the owner is gone or inactive, or after Life.
            if (owner == null || age >= Life || !owner.gameObject.activeInHierarchy) { Destroy(gameObject); return; }
            // Samples every 0.025 s, and only while the body is visible.
            if (!BodyVisibility.Visible(owner) || Time.time < next) return;
            next = Time.time + 0.025f;
            Vector2 p = owner.transform.position;
            // Draws a beam only after moving more than about 0.14 (squared 0.02); the flash is
            // drawn every sample.
            if ((p - last).sqrMagnitude > 0.02f) Fx.Beam(last, p, 0.5f, BlColors.A(BlColors.Crimson, 0.75f), 0.22f);
            Fx.Flash(p, Players.Radius(owner) * 2.2f, BlColors.A(BlColors.Blood, 0.45f), 0.2f);
            last = p;
        }
    }

    /// <summary>Shared weapon rules: our guns stand alone.</summary>
    internal static class BlWeapon
    {
        /// <summary>
        /// Named weapons besides the gun replacers that count as conflicting.
        /// </summary>
        static readonly string[] Fenvodex = { "Mea Culpa", "Exalted Blade" };

        /// <summary>
        /// True when the player holds any gun replacer or listed weapon whose name differs from
        /// self.
        /// </summary>
        internal static bool OwnsOtherWeapon(Player p, string self)
        {
            foreach (string g in Slots.GunReplacers)
                if (g != self && CardGate.Has(p, g)) return true;
            foreach (string w in Fenvodex)
                if (w != self && CardGate.Has(p, w)) return true;
            return false;
        }
    }
}
