/*
 * Holds the control settings and the base class for frame abilities. FrCfg binds a double-tap
 * window and a pip toggle into a config file. FrAbility subclasses register themselves in
 * FrRegistry when they awake and leave it when destroyed. TryCast lets the subclass's Cast run
 * only while the ability is ready and the owner alive, and starts a cooldown only when Cast
 * reports that something was cast.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnboundLib;
using UnityEngine;

namespace ElnoTix.Sections.Frames
{
    /// <summary>
    /// WARFRAMES: control settings for the frame abilities.
    /// </summary>
    internal static class FrCfg
    {
        internal static ConfigEntry<float> DoubleTapWindow;
        internal static ConfigEntry<bool> AbilityPips;
        private static bool bound;

        internal static void Bind(ConfigFile c)
        {
            // Later calls return early, so the entries are bound only by the first config file
            // passed in.
            if (bound) { return; }
            bound = true;
            DoubleTapWindow = c.Bind("WARFRAMES - Controls", "DoubleTapWindow", 0.30f,
                "Two block presses within this many seconds = the double-tap ability.");
            AbilityPips = c.Bind("WARFRAMES - Controls", "AbilityPips", true,
                "Small ability diamonds over your own head (lit = ready).");
        }
    }

    public abstract class FrAbility : Core.Technique
    {
        internal float readyAt;
        private float cdStart, cdLength = 1f;

        internal abstract FrSlot Slot { get; }
        protected abstract float Cooldown { get; }
        internal abstract Color PipColor { get; }

        /// <summary>Returns whether anything was cast.</summary>
        protected abstract bool Cast();

        internal bool Ready { get { return Time.time >= readyAt; } }
        internal float ReadyFrac
        {
            // While cooling down, this is elapsed time over cooldown length: a 4 s cooldown with 1
            // s gone reads 0.25. The 0.05 floor keeps the divisor above zero.
            get { return Ready ? 1f : Mathf.Clamp01((Time.time - cdStart) / Mathf.Max(0.05f, cdLength)); }
        }

        protected override void Awake()
        {
            base.Awake();
            FrDealtPatch.Live = true;
            FrRegistry<FrAbility>.All.Add(this);
        }

        protected virtual void Start() { FrCaster.Ensure(player); }

        protected virtual void OnDestroy()
        {
            FrRegistry<FrAbility>.All.Remove(this);
        }

        internal static void RearmAll()
        {
            // A readyAt of 0 lies at or before any Time.time, so every registered ability is ready
            // at once and ReadyFrac reads 1.
            FrRegistry<FrAbility>.ForEach(a => { a.readyAt = 0f; });
        }

        internal bool TryCast()
        {
            if (!Ready || !Alive) { return false; }
            // A failed Cast returns before the cooldown starts, so the ability stays ready.
            if (!Cast()) { return false; }
            StartCooldown(NextCooldown());
            return true;
        }

        protected virtual float NextCooldown() { return Cooldown; }

        internal void StartCooldown(float seconds)
        {
            // The cooldown is scaled by the owner's multiplier and floored at 0.2 s: 5 s at ×0.5
            // gives 2.5 s, and 5 s at ×0.01 gives 0.2 s.
            cdLength = Mathf.Max(0.2f, seconds * FrHooks.CooldownMult(player));
            cdStart = Time.time;
            readyAt = cdStart + cdLength;
        }

        protected Vector2 Aim { get { return AimOwner(); } }

        protected float Dmg(float baseDamage)
        {
            // Negative base damage becomes 0 before the gun's damage scale is applied.
            return Mathf.Max(0f, baseDamage) * FrNet.GunScale(player);
        }
    }
}
