using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;
using Networking = UnboundLib.Networking;

namespace ElnoTix.Sections.Blasphemous
{
    /// Bile Flask / Empty Bile Vessel passive: a drink that heals a fraction
    /// of MAX health and, with the Vessel, grants a frenzy (faster fire) and
    /// a reload. Charges are refilled each point. Everything visual rides
    /// BlFlaskFx, a transient effect the flask spawns for itself.
    public class BlFlask : Technique
    {
        // Latest frenzy end over all holders: while no frenzy runs, the
        // Gun.usedCooldown postfix returns after a single comparison.
        internal static float AnyFrenzyUntil;

        int charges;
        float readyAt;
        float frenzyUntil;

        internal bool Frenzy { get => Time.time < frenzyUntil; }

        /// The player's charge count, recomputed from copies live - the
        /// refill and the start share it, so neither drifts.
        internal int MaxCharges()
        {
            // Copies are capped before multiplying, and a negative per-copy setting counts as
            // zero. With 2 flask copies at 2 each plus 1 vessel copy at 1, the count is 5; any
            // total is held to 0..12.
            int c = ElnoTix.Cards.Copies.Capped<BlFlask>(player, BlConfig.FlaskMaxCopies.Value) * Mathf.Max(0, BlConfig.FlaskPerCopy.Value);
            if (GetComponent<BlVessel>() != null) c += ElnoTix.Cards.Copies.Capped<BlVessel>(player, BlConfig.VesselMaxCopies.Value) * Mathf.Max(0, BlConfig.VesselPerCopy.Value);
            // The cap keeps a large copy count or config value from giving an unbounded flask.
            return Mathf.Clamp(c, 0, 12);
        }

        void Start()
        {
            charges = MaxCharges();
        }

        /// A full flask for the next point, with cooldown and frenzy cleared.
        internal void ResetForPoint()
        {
            charges = MaxCharges();
            readyAt = 0f;
            frenzyUntil = 0f;
        }

        /// A disabled flask ends its frenzy.
        void OnDisable()
        {
            frenzyUntil = 0f;
        }

        /// The local holder drinks automatically once health falls below the
        /// threshold. Charges only move here; the heal and the effects ride
        /// the broadcast.
        void Update()
        {
            // Only the owning peer's first copy decides to drink, so charges and cooldown are
            // counted once and never double-spent across peers or copies.
            if (!IsLocal || !Alive || GetComponent<BlFlask>() != this || charges <= 0 || Time.time < readyAt) return;
            // A max of at least 1 keeps the threshold and heal above zero even when max health
            // reads zero.
            float max = Mathf.Max(1f, data.maxHealth);
            // Dead bodies never drink. With max 100 and FlaskBelow 0.3, the drink fires only below
            // 30 health; a value of 0 or less never fires and 1 or more fires below full health.
            if (data.health <= 0f || data.health >= max * Mathf.Clamp01(BlConfig.FlaskBelow.Value)) return;
            Drink(max);
        }

        void Drink(float max)
        {
            charges--;
            // The cooldown floor of 0.2 seconds stops one low-health dip from draining every
            // charge on consecutive frames.
            readyAt = Time.time + Mathf.Max(0.2f, BlConfig.FlaskCooldown.Value);
            // The heal is a fraction of max, not of missing health: max 100 with FlaskHeal 0.25
            // heals 25 whatever the current health.
            float heal = max * Mathf.Clamp01(BlConfig.FlaskHeal.Value);
            bool vessel = GetComponent<BlVessel>() != null;
            float fr = vessel ? Mathf.Max(0f, BlConfig.VesselFrenzySeconds.Value) : 0f;
            // The local call comes first because RPC_Others never reaches the sender; offline it
            // is the only call.
            BlRpcFlask(player.playerID, heal, fr, charges);
            if (Players.Networked) UnboundLib.NetworkingManager.RPC_Others(typeof(BlFlask), nameof(BlRpcFlask), player.playerID, heal, fr, charges);
            // The reload runs only on the drinking peer, since it acts on the holder's own gun.
            if (vessel) Reload();
            BlLog.Once("flask", $"Bile Flask drunk for the first time (healed {heal:0}, {charges} left this point).");
        }

        /// Empty Bile Vessel: every drink also reloads the holder's own gun.
        void Reload()
        {
            try
            {
                var gun = Gun;
                // The private gunAmmo field is read first; a child lookup is the fallback when the
                // field is missing or empty.
                var ga = gun != null && GunAmmoField != null ? GunAmmoField.GetValue(gun) as GunAmmo : null;
                if (ga == null && gun != null) ga = gun.GetComponentInChildren<GunAmmo>();
                if (ga != null)
                {
                    ga.ReloadAmmo(true);
                    BlLog.Once("vesselreload", "Empty Bile Vessel reloaded the gun on a drink for the first time.");
                }
            }
            catch (Exception e) { BlLog.Warn("reload", "Vessel reload: " + e.Message); }
        }

        /// Runs on every peer: heals the drinker, starts the frenzy and plays
        /// the effects. The visual is skipped for invisible bodies.
        [Networking.UnboundRPC]
        public static void BlRpcFlask(int playerID, float heal, float frenzy, int left)
        {
            var target = Players.ById(playerID);
            // A drink that arrives after death is dropped, so no peer heals a corpse.
            if (target == null || target.data == null || target.data.dead) return;
            try { if (heal > 0f && target.data.healthHandler != null) target.data.healthHandler.Heal(heal); }
            catch (Exception e) { BlLog.Warn("heal", "Flask heal: " + e.Message); }
            var me = target.GetComponent<BlFlask>();
            if (me != null && frenzy > 0f)
            {
                me.frenzyUntil = Time.time + frenzy;
                // The shared end only grows, so a short frenzy never cuts off a longer one held by
                // another player.
                AnyFrenzyUntil = Mathf.Max(AnyFrenzyUntil, me.frenzyUntil);
            }
            // The sound still plays for an invisible body; only the visual is skipped.
            Sfx.Play("bl_flask", 0.85f, 1f, 0f);
            if (!BodyVisibility.Visible(target)) return;
            new GameObject("GV_BlFlaskFx").AddComponent<BlFlaskFx>().Init(target, frenzy);
        }

        static readonly FieldInfo GunAmmoField = AccessTools.Field(typeof(Gun), "gunAmmo");
    }

    /// The visual half of a drink: the flask above the body, raised, tilted,
    /// dripping, faded out; a flash, a ring and rising drops at the body,
    /// and circling motes for the length of the frenzy. Transient - each
    /// peer runs its own.
    public class BlFlaskFx : MonoBehaviour
    {
        const float DrinkTime = 0.6f;
        Player owner;
        SpriteRenderer flask; // the held flask (its own sprite)
        float age, frenzy, nextMote;

        internal void Init(Player p, float frenzySeconds)
        {
            owner = p;
            frenzy = frenzySeconds;
            var flaskSprite = Fx.Sprite("bl_flask", 0.5f, 0.3f) ?? Visuals.GlowSprite;
            flask = BlFx.Make("Flask", flaskSprite, Color.white, 20);
            Vector2 o = p.transform.position;
            float r = Players.Radius(p);
            Fx.Flash(o, r * 3.4f, BlColors.A(BlColors.Bile, 0.7f), 0.25f);
            Fx.Ring(o, r, r * 4f, BlColors.A(BlColors.Gold, 0.85f), 0.4f);
            for (int i = 0; i < 10; i++)
                Fx.Drift(Visuals.GlowSprite, o + UnityEngine.Random.insideUnitCircle * r, new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(1.5f, 3.5f)), r * 0.4f, i % 2 == 0 ? BlColors.Bile : BlColors.PaleGold, DrinkTime, 0f, 18);
        }

        void Update()
        {
            age += Time.deltaTime;
            // The effect lives for the longer of the drink and the frenzy, and ends early if its
            // owner goes away or is deactivated.
            if (owner == null || !owner.gameObject.activeInHierarchy || age >= Mathf.Max(DrinkTime, frenzy)) { Destroy(gameObject); return; }
            bool vis = BodyVisibility.Visible(owner);
            Vector2 o = owner.transform.position;
            float r = Players.Radius(owner);

            if (flask != null)
            {
                flask.enabled = vis && age < DrinkTime;
                if (flask.enabled)
                {
                    // Over t in 0..1 the flask rises during the first third, tilts to 140 degrees
                    // between 0.3 and 0.8, and fades out over the last fifth.
                    float t = age / DrinkTime;
                    flask.transform.position = o + Vector2.up * (r + 0.6f + 0.4f * Mathf.Min(1f, t * 3f));
                    flask.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(0f, 140f, Mathf.Clamp01((t - 0.3f) / 0.5f)));
                    flask.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
                    flask.color = new Color(1f, 1f, 1f, 1f - Mathf.Clamp01((t - 0.8f) / 0.2f));
                    if (t > 0.5f && UnityEngine.Random.value < 0.5f)
                        Fx.Spark(flask.transform.position, new Vector2(UnityEngine.Random.Range(-1f, 1f), -3f), 0.13f, BlColors.Bile, 0.3f, 17);
                }
            }

            if (frenzy <= 0f || !vis || Time.time < nextMote) return;
            // One mote every 0.05 seconds, about 20 per second, whatever the frame rate.
            nextMote = Time.time + 0.05f;
            float a = Time.time * 9f + UnityEngine.Random.Range(0f, 6.28f);
            // The velocity is tangent to the circle, so each mote moves around the body rather
            // than away from it.
            Fx.Drift(Visuals.GlowSprite, o + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r * 1.4f, new Vector2(-Mathf.Sin(a), Mathf.Cos(a)) * 3f, r * 0.3f, UnityEngine.Random.value < 0.5f ? BlColors.Bile : BlColors.Gold, 0.35f, 0f, 17);
        }

        void OnDestroy()
        {
            // The flask sprite is a separate object, so it has to be destroyed alongside this
            // effect.
            if (flask != null) Destroy(flask.gameObject);
        }
    }

    /// Bile frenzy: while the holder's frenzy runs, the gun re-arms faster.
    /// The postfix is a cheap gate on the shared frenzy end, then a
    /// GetComponent on the gun's player.
    [HarmonyPatch(typeof(Gun), nameof(Gun.usedCooldown), MethodType.Getter)]
    internal static class BlFrenzyCooldownPatch
    {
        static void Postfix(Gun __instance, ref float __result)
        {
            // The shared end is tested first so the GetComponent only runs while some frenzy is
            // active.
            if (Time.time >= BlFlask.AnyFrenzyUntil || __instance == null || __instance.player == null) return;
            try
            {
                var f = __instance.player.GetComponent<BlFlask>();
                if (f == null || !f.Frenzy) return;
                // FireRate 0.5 divides the cooldown by 1.5, so 0.3 seconds becomes 0.2; a negative
                // value counts as zero and never lengthens it.
                __result /= 1f + Mathf.Max(0f, BlConfig.VesselFireRate.Value);
                BlLog.Once("frenzy", "Bile frenzy shortened the gun cooldown for the first time.");
            }
            catch (Exception e) { BlLog.Warn("frenzy", "Frenzy cooldown: " + e.Message); }
        }
    }
}
