/*
 * Runs a melee weapon that stands in for the gun. On the local player, holding fire while the
 * trigger is free and no dash is running calls Punch once per interval. Punch advances a
 * three-step combo, broadcasts the swing, and either dashes toward the nearest foe in the aim
 * cone, leaving the pending fields for Update to land on its next pass, or lands at once. Land
 * damages and launches every enemy near the strike point, then broadcasts the impact. The static
 * RPCs play sound and effects on every client, and LateUpdate sets the fist sprites on the hand
 * each frame.
 */
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using ElnoTix.Weapons;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Frames.Atlas
{
    /// <summary>
    /// Atlas: a three-stage stone punch combo that replaces the gun. LANDSLIDE: each
    /// punch lunges at the nearest foe in the aim cone, then lands. The finisher
    /// launches harder, and punching a petrified foe deals bonus damage and heals Atlas.
    /// </summary>
    public class AtAtlas : Technique, IFrForce
    {
        /// <summary>
        /// Card name passed to WeaponKit when claiming and releasing the HUD, and skipped by
        /// OwnsOtherWeapon when it scans the gun-replacing cards.
        /// </summary>
        internal const string Weapon = "Atlas";

        private WeaponHud hud;
        private SpriteRenderer fist;
        private SpriteRenderer fistGlow;
        /// <summary>
        /// Combo step: 0 means no combo, then 1, 2 or 3. It is set by Punch on the owner and by
        /// AtSwing on every client, so LateUpdate and the HUD read the same value.
        /// </summary>
        internal int stage;
        /// <summary>
        /// Starts ten seconds in the past so the first punch is never treated as part of a combo.
        /// </summary>
        private float lastPunch = -10f;
        private float nextPunch;
        private float punchAnim;
        /// <summary>
        /// Set from the dash callback and consumed by Update, which lands the punch one frame later
        /// with pendingTarget and pendingDir.
        /// </summary>
        private bool pending;
        private Player pendingTarget;
        private Vector2 pendingDir;

        /// <summary>
        /// Knockback multiplier read through IFrForce, using the ground setting when grounded and
        /// the air setting otherwise; both are clamped to the range 0 to 1.
        /// </summary>
        public float ForceMult
        {
            get
            {
                if (data != null && data.isGrounded)
                {
                    return Mathf.Clamp01(AtCfg.KbGround.Value);
                }
                return Mathf.Clamp(AtCfg.KbAir.Value, 0f, 1f);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Turns on the shared damage patch flag and registers this instance so ResetAll can
            // reach it.
            FrDealtPatch.Live = true;
            FrRegistry<AtAtlas>.All.Add(this);
        }

        private void Start()
        {
            FrCaster.Ensure(player);
            // Claims the weapon HUD under this card's name; OnDestroy releases it under the same
            // name.
            hud = WeaponKit.Claim(player, Weapon, 1, AtColors.Sand, 1, 0, this, true, true);
            hud.Lift(0.25f);
            fistGlow = FrFx.Make("AtFistGlow", Visuals.GlowSprite, FrColors.A(AtColors.Amber, 0.35f), 16);
            fist = FrFx.Make("AtFist", FrFx.Get("at_fist", Visuals.DotSprite), Color.white, 17);
            // Both sprites start hidden; LateUpdate turns them on once the body and hand are
            // visible.
            fist.enabled = fistGlow.enabled = false;
        }

        private void OnDestroy()
        {
            FrRegistry<AtAtlas>.All.Remove(this);
            WeaponKit.Release(player, Weapon);
            if (fist != null)
            {
                Destroy(fist.gameObject);
            }
            if (fistGlow != null)
            {
                Destroy(fistGlow.gameObject);
            }
        }

        /// <summary>
        /// Clears the combo, the punch cooldown and any deferred landing on every registered Atlas.
        /// </summary>
        internal static void ResetAll()
        {
            FrRegistry<AtAtlas>.ForEach(a =>
            {
                a.stage = 0;
                a.nextPunch = 0f;
                a.pending = false;
            });
        }

        // True when the player holds another card that replaces the gun.
        internal static bool OwnsOtherWeapon(Player p)
        {
            // Any other gun-replacing card counts, and so do the two named cards checked after the
            // loop.
            foreach (string c in Slots.GunReplacers)
            {
                if (c != Weapon && CardGate.Has(p, c))
                {
                    return true;
                }
            }
            return CardGate.Has(p, "Mea Culpa") || CardGate.Has(p, "Exalted Blade");
        }

        private float Interval
        {
            // Seconds between punches, with a floor of 0.15 before attack speed scales it; a
            // configured 0.1 becomes 0.15 times the attack speed factor.
            get { return Mathf.Max(0.15f, AtCfg.PunchInterval.Value) * AttackSpeedFactor(Gun); }
        }

        private void Update()
        {
            if (data == null)
            {
                return;
            }
            // The combo lasts while the last punch is within ComboWindow seconds, with a floor of
            // 0.3. Only the owner drops the stage to 0 here, because remote copies take their
            // stage from AtSwing.
            bool inCombo = Time.time - lastPunch <= Mathf.Max(0.3f, AtCfg.ComboWindow.Value);
            if (!inCombo && IsLocal)
            {
                stage = 0;
            }
            if (hud != null)
            {
                // The ring fills as the cooldown runs out: with Interval 0.5 and 0.1 seconds left
                // it shows 1 - 0.2 = 0.8. Pips show the combo step out of three, and the HUD
                // pulses on step 2, when the next punch is the finisher.
                hud.Show(!data.dead && BodyVisibility.Visible(player))
                    .Pips(inCombo ? stage : 0, 3)
                    .Pulse(inCombo && stage == 2)
                    .Ring(Time.time < nextPunch ? 1f - Mathf.Clamp01((nextPunch - Time.time) / Mathf.Max(0.05f, Interval)) : 0f);
            }
            // Runs on every pass, before the input checks, so a deferred punch lands even if fire
            // was released during the lunge.
            if (pending) // the punch deferred until the lunge ends
            {
                pending = false;
                Land(pendingTarget, pendingDir);
                pendingTarget = null;
            }
            // Only the owning client reads input and starts punches; other clients only see the
            // RPC effects.
            if (!IsLocal || !Alive || data.input == null || !data.input.shootIsPressed)
            {
                return;
            }
            // Waits for the interval, a free trigger and the end of any dash, so a punch cannot
            // start in the middle of a lunge.
            if (Time.time < nextPunch || !WeaponKit.TriggerFree(player) || FrMove.Dashing(player))
            {
                return;
            }
            Punch();
        }

        // Start the punch: advance the combo, play the swing, then lunge or land at once.
        private void Punch()
        {
            // The cooldown is set before anything else, so a punch that lands at once still waits
            // a full interval.
            nextPunch = Time.time + Interval;
            bool inCombo = Time.time - lastPunch <= Mathf.Max(0.3f, AtCfg.ComboWindow.Value);
            // Within the combo window the stage cycles 1, 2, 3, 1, because 3 % 3 + 1 = 1. Outside
            // the window it restarts at 1.
            stage = inCombo ? stage % 3 + 1 : 1;
            lastPunch = Time.time;

            // Landslide: lunge at the nearest foe in the aim cone, then land the punch.
            Vector2 aim = AimOwner();
            Vector2 origin = transform.position;
            // Range has a floor of 1 unit and the cone is clamped to 5–90 degrees.
            Player target = FrAim.NearestInCone(player, origin, aim, Mathf.Max(1f, AtCfg.RushRange.Value),
                Mathf.Clamp(AtCfg.RushCone.Value, 5f, 90f), true);
            // With no target the punch goes along the aim and the lunge covers a default gap of
            // 1.6 units.
            Vector2 dir = aim;
            float gap = 1.6f;
            Transform sticky = null;
            if (target != null)
            {
                Vector2 d = (Vector2)target.transform.position - origin;
                dir = d.normalized;
                // The dash stops 1.15 units short of the foe's center: a foe 3 units away gives a
                // gap of 1.85, and one within 1.15 gives 0.
                gap = Mathf.Max(0f, d.magnitude - 1.15f);
                sticky = target.transform;
            }

            // Plays the swing locally first, then sends it to the other clients with the same
            // arguments.
            AtSwing(player.playerID, dir.x, dir.y, stage);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(AtAtlas), "AtSwing", new object[] { player.playerID, dir.x, dir.y, stage });
            }

            // A separate local holds the target for the dash callback, which sets the pending
            // fields when the dash invokes it.
            Player rushTarget = target;
            // A gap under 0.2, or a dash that FrMove.Dash refuses, skips the lunge, and the punch
            // lands in this same call.
            if (gap < 0.2f || !FrMove.Dash(player, dir, gap, Mathf.Max(5f, AtCfg.RushSpeed.Value), 0.2f, "Landslide",
                null, () =>
                {
                    pending = true;
                    pendingTarget = rushTarget;
                    pendingDir = dir;
                }, sticky, 1.15f))
            {
                Land(target, dir);
            }
            FrLog.Once("ATLAS", "landslide", target != null ? "Landslide: rushed a foe and punched." : "Landslide: punched (no foe in rush range).");
        }

        // Resolve the punch: every foe within reach of the strike point is hit. The
        // combo stage scales the damage, and the finisher launches.
        private void Land(Player rushTarget, Vector2 dir)
        {
            if (!Alive)
            {
                return;
            }
            Vector2 origin = transform.position;
            // Re-aims at a rushed foe from the position after the lunge, but only if that player
            // is still an enemy.
            if (rushTarget != null && FrAim.IsEnemy(player, rushTarget))
            {
                dir = ((Vector2)rushTarget.transform.position - origin).normalized; // aim at the rushed foe
            }
            // Falls back to the current aim when the direction is close to zero, for example when
            // the foe sits on the player's center.
            if (dir.sqrMagnitude < 0.01f)
            {
                dir = AimOwner();
            }

            // Reach has a floor of 0.5 and grows with the player's scale.
            float reach = Mathf.Max(0.5f, AtCfg.PunchReach.Value) * FrAim.Scale(player);
            // With reach 2, the strike point is 1.2 units ahead, and a foe counts as hit if its
            // center is within 2 plus its radius of that point.
            Vector2 impact = origin + dir * reach * 0.6f; // the fist's strike point
            // Step 3 uses Combo3, step 2 uses Combo2, and step 1 deals plain damage.
            float mult = stage == 3 ? Mathf.Max(0f, AtCfg.Combo3.Value)
                : (stage == 2 ? Mathf.Max(0f, AtCfg.Combo2.Value) : 1f);
            bool punched = false;
            foreach (Player foe in FrAim.Enemies(player))
            {
                if ((((Vector2)foe.transform.position - impact).magnitude) > reach + Players.Radius(foe))
                {
                    continue;
                }
                // Hold is the status Petrify applies; the foe also needs a visible stone skin to
                // count as petrified.
                bool stone = FrStatus.Has(foe, FrStatus.Hold) && foe.GetComponent<AtStoneSkin>() != null;
                // With PunchDamage 10, Combo3 2 and StoneBonus 0.5, a finisher on a petrified foe
                // deals 10 × 2 × 1.5 = 30 times the gun scale.
                float dmg = Mathf.Max(0f, AtCfg.PunchDamage.Value) * FrNet.GunScale(player) * mult
                            * (stone ? 1f + Mathf.Max(0f, AtCfg.StoneBonus.Value) : 1f);
                if (FrNet.Damage(foe, player, dir, dmg))
                {
                    punched = true;
                    // Knockback and healing apply only when FrNet.Damage reports that the hit went
                    // through. The finisher lifts more, adding 0.5 up instead of 0.2, and passes
                    // 0.5 instead of 0.15 to Launch.
                    float kb = stage == 3 ? AtCfg.FinisherKnock.Value : AtCfg.PunchKnock.Value;
                    FrNet.Launch(foe, (dir + Vector2.up * (stage == 3 ? 0.5f : 0.2f)).normalized * Mathf.Max(0f, kb),
                        stage == 3 ? 0.5f : 0.15f);
                    if (stone)
                    {
                        // The heal happens once for each petrified foe hit by this punch.
                        FrNet.Heal(player, Mathf.Max(0f, AtCfg.RubbleHeal.Value));
                        FrLog.Once("ATLAS", "rubble", "Landslide shattered a petrified foe: rubble heals Atlas.");
                    }
                }
            }
            // The impact effect plays even when nothing was hit; punched only changes the flash,
            // sparks and sound.
            AtImpact(player.playerID, impact.x, impact.y, dir.x, dir.y, stage, punched);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(AtAtlas), "AtImpact",
                    new object[] { player.playerID, impact.x, impact.y, dir.x, dir.y, stage, punched });
            }
        }

        [UnboundRPC]
        public static void AtSwing(int playerID, float dx, float dy, int stage)
        {
            // Runs on every client, so it looks up the player's Atlas and does nothing if that
            // player has none.
            Player owner = Players.ById(playerID);
            AtAtlas atlas = owner != null ? owner.GetComponent<AtAtlas>() : null;
            if (atlas == null)
            {
                return;
            }
            // Restarts the fist lunge curve in LateUpdate.
            atlas.punchAnim = Time.time;
            // Copies the owner's combo step to this client, which sizes the fist and effects.
            atlas.stage = stage;
            // The finisher uses a fixed lower pitch, while other steps get a random pitch from 1
            // to 1.15.
            Sfx.Play("fr_at_whoosh", 0.45f, stage == 3 ? 0.8f : UnityEngine.Random.Range(1f, 1.15f), 0f);
            if (stage == 3 && BodyVisibility.Visible(owner))
            {
                Fx.Sparks(owner.transform.position, new Vector2(dx, dy), 50f, 8, 6f, 12f, AtColors.Amber, 0.25f, 0.12f);
            }
        }

        [UnboundRPC]
        public static void AtImpact(int playerID, float x, float y, float dx, float dy, int stage, bool hit)
        {
            Vector2 at = new Vector2(x, y);
            Vector2 dir = new Vector2(dx, dy);
            // The finisher scales the ring, the flash and the spark speed by 1.6.
            float big = stage == 3 ? 1.6f : 1f;
            Fx.Ring(at, 0.3f, 2.2f * big, FrColors.A(AtColors.Amber, 0.85f), 0.22f);
            Fx.Flash(at, 1.6f * big, FrColors.A(AtColors.Sand, hit ? 0.7f : 0.4f), 0.12f);
            Fx.Sparks(at, dir, 80f, hit ? 12 : 6, 5f, 13f * big, AtColors.Stone, 0.35f, 0.15f);
            // flying pebbles
            for (int i = 0; i < (stage == 3 ? 5 : 2); i++)
            {
                Fx.Drift(FrFx.Get("at_rock", Visuals.DotSprite), at, dir * 6f + UnityEngine.Random.insideUnitCircle * 5f,
                    UnityEngine.Random.Range(0.25f, 0.45f), Color.white, 0.5f, UnityEngine.Random.Range(-400f, 400f), 18);
            }
            if (stage == 3)
            {
                Fx.Shake(dir * 0.5f);
            }
            Sfx.Play(hit ? "fr_at_punch" : "fr_at_whoosh", hit ? 0.85f : 0.4f,
                stage == 3 ? 0.8f : UnityEngine.Random.Range(0.95f, 1.1f));
        }

        private void LateUpdate()
        {
            if (fist == null)
            {
                return;
            }
            // The fist is shown only for a living, visible player with a hand transform, and the
            // renderers are toggled only when that changes.
            bool show = data != null && !data.dead && data.hand != null && BodyVisibility.Visible(player);
            if (fist.enabled != show)
            {
                fist.enabled = fistGlow.enabled = show;
            }
            if (!show)
            {
                return;
            }
            // sort the fist with the body, the glow just beneath it
            BodyVisibility.SortWithBody(player, fist, false);
            fistGlow.sortingLayerID = fist.sortingLayerID;
            fistGlow.sortingOrder = fist.sortingOrder - 1;
            Vector2 body = transform.position;
            Vector2 hand = data.hand.position;
            Vector2 dir = hand - body;
            // Falls back to pointing right when the hand sits on the body, so Normalize never gets
            // a zero vector.
            if (dir.sqrMagnitude < 0.0001f)
            {
                dir = Vector2.right;
            }
            dir.Normalize();
            float scale = FrAim.Scale(player); // the fist grows with the player
            float t = Time.time - punchAnim;
            // The lunge rises from 0 to 1 over 0.08 seconds after a swing, falls back over the
            // next 0.17, and is 0 from 0.25 on. For example, at t = 0.04 it is 0.5, and at t =
            // 0.165 it is 1 - 0.085 / 0.17 = 0.5.
            float lunge = t < 0.08f ? t / 0.08f : (t < 0.25f ? 1f - (t - 0.08f) / 0.17f : 0f);
            // The fist rests 0.15 past the hand and reaches 0.85 at the peak of the lunge, times
            // the player's scale.
            Vector2 fistPos = hand + dir * (0.15f + 0.7f * lunge) * scale;
            fist.transform.position = fistPos;
            fist.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
            // Flipped when pointing left so the sprite is not upside down after the rotation.
            fist.flipY = dir.x < 0f;
            // The finisher adds another 0.25 to the size only while its lunge is running.
            float size = (1.2f + 0.25f * lunge + (stage == 3 && lunge > 0f ? 0.25f : 0f)) * scale;
            fist.transform.localScale = new Vector3(size, size, 1f);
            fistGlow.transform.position = fistPos;
            float glow = (0.8f + 0.6f * lunge) * scale;
            fistGlow.transform.localScale = new Vector3(glow * 1.4f, glow * 1.4f, 1f);
            fistGlow.color = FrColors.A(AtColors.Amber, 0.25f + 0.35f * lunge);
        }

        private void OnDisable()
        {
            if (fist != null)
            {
                fist.enabled = false;
            }
            if (fistGlow != null)
            {
                fistGlow.enabled = false;
            }
            // Drops any deferred punch, so a disabled Atlas does not land it when it is enabled
            // again.
            pending = false;
        }
    }
}
