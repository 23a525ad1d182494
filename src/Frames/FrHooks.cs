/*
 * Reshapes combat through Harmony patches on the game's health, movement and weapon handlers.
 * Components on a player opt in by implementing the Fr interfaces. When the local machine deals
 * damage to an enemy, the CallTakeDamage prefix runs Shape, which stacks status multipliers with
 * every dealer IFrDealing and victim IFrTaking and may cancel the hit; the postfix then reports
 * the landed hit through Dealt. FrDealtPatch.Live gates damage shaping, Dealt and force scaling.
 * Shield pools drain in the DoDamage prefix, Slow scales movement input and Jam blocks attacks.
 * Component lookups share one static buffer, so callers that run component code copy it first.
 */
using System;
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Sections.Frames
{
    internal static class FrHooks
    {
        /// <summary>
        /// Scratch list reused by every Of call; its contents last only until the next call, so
        /// anything that runs component callbacks copies it first, since a callback could call Of
        /// again and clear it mid-loop.
        /// </summary>
        private static readonly List<Component> Buffer = new List<Component>();

        private static List<Component> Of(Player p)
        {
            Buffer.Clear();
            // A null player yields the cleared, empty buffer, so the loops below simply do
            // nothing.
            if (p != null) p.GetComponents<Component>(Buffer);
            return Buffer;
        }

        /// <summary>
        /// Product of every IFrForce multiplier, each floored at zero so none can flip the force;
        /// for example 0.5 and 0.8 give 0.4. No components gives 1.
        /// </summary>
        internal static float ForceMult(Player p)
        {
            if (p == null) return 1f;
            float mult = 1f;
            var all = Of(p);
            for (int i = 0; i < all.Count; i++)
            {
                IFrForce f = all[i] as IFrForce;
                if (f != null) mult *= Mathf.Max(0f, f.ForceMult);
            }
            return mult;
        }

        /// <summary>
        /// Each modifier is clamped to 0.2..2 but the product is not: two modifiers of 0.2 give
        /// 0.04.
        /// </summary>
        internal static float CooldownMult(Player p)
        {
            if (p == null) return 1f;
            float mult = 1f;
            var all = Of(p);
            for (int i = 0; i < all.Count; i++)
            {
                IFrCooldownMod m = all[i] as IFrCooldownMod;
                if (m != null) mult *= Mathf.Clamp(m.CooldownMult, 0.2f, 2f);
            }
            return mult;
        }

        /// <summary>
        /// One failing handler is logged and ends the loop, so later handlers miss that hit, but
        /// the exception never reaches the caller; victim is passed through even when null.
        /// </summary>
        internal static void AbilityHit(Player dealer, Player victim, float damage)
        {
            if (dealer == null) return;
            try
            {
                var all = new List<Component>(Of(dealer));
                for (int i = 0; i < all.Count; i++)
                {
                    IFrAbilityHit h = all[i] as IFrAbilityHit;
                    if (h != null) h.AbilityHit(victim, damage);
                }
            }
            catch (Exception e) { FrLog.Warn("Ability hit hook", e); }
        }

        // Shapes damage on the attacker's machine; returns false to cancel the hit.
        internal static bool Shape(Player dealer, Player victim, bool gun, ref Vector2 damage)
        {
            // The unshaped magnitude, which is also what IFrTaking handlers receive.
            float amount = damage.magnitude;
            // Status layer, for example Buff 0.25, Vuln 0.2, Reduce 0.5 gives 1.25 × 1.2 × 0.5 =
            // 0.75; Reduce is clamped to 0..1 so it can shrink damage to zero but never invert it.
            float mult = 1f + FrStatus.Value(dealer, FrStatus.Buff);
            mult *= 1f + FrStatus.Value(victim, FrStatus.Vuln);
            mult *= 1f - Mathf.Clamp01(FrStatus.Value(victim, FrStatus.Reduce));

            float flat = 0f;
            var mine = new List<Component>(Of(dealer));
            for (int i = 0; i < mine.Count; i++)
            {
                IFrDealing d = mine[i] as IFrDealing;
                if (d != null) d.Dealing(victim, gun, ref mult, ref flat);
            }

            // Checked after the dealing handlers, so those still run on a hit that Intangible then
            // cancels.
            if (FrStatus.Has(victim, FrStatus.Intangible)) return false;

            var theirs = new List<Component>(Of(victim));
            for (int i = 0; i < theirs.Count; i++)
            {
                IFrTaking t = theirs[i] as IFrTaking;
                // The first handler that returns true cancels the hit and the rest are not asked.
                if (t != null && t.Taking(dealer, gun, amount, ref mult)) return false;
            }

            // Example: amount 10, mult 0.75, flat 2 gives 9.5; any negative result is floored at
            // 0, which turns the vector to zero.
            float shaped = Mathf.Max(0f, amount * mult + flat);
            // Only a real change rewrites the vector, and its direction is kept.
            if (Mathf.Abs(shaped - amount) > 0.001f)
                damage = damage.normalized * shaped;
            return true;
        }

        internal static void Dealt(Player dealer, Player victim, bool gun, float damage)
        {
            var list = new List<Component>(Of(dealer));
            for (int i = 0; i < list.Count; i++)
            {
                IFrDealt d = list[i] as IFrDealt;
                if (d != null) d.Dealt(victim, gun, damage);
            }
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "CallTakeDamage")]
    internal static class FrDealtPatch
    {
        /// <summary>
        /// Master switch: while false, Relevant rejects every hit and FrForcePatch does nothing.
        /// </summary>
        internal static bool Live;

        private static bool Relevant(Player dealer, CharacterData data, out Player victim)
        {
            victim = data != null ? data.player : null;
            // Self hits, same-team hits and hits with an unknown dealer or victim are left alone.
            if (!Live || dealer == null || victim == null || victim == dealer || victim.teamID == dealer.teamID)
                return false;
            // Shaping runs only on the dealer's own machine, so each hit is shaped once, and not
            // while FrNet.Blocking reports the victim.
            return dealer.data != null && Players.IsLocal(dealer.data) && !FrNet.Blocking(victim);
        }

        private static bool IsGun(GameObject weapon)
        {
            return weapon != null && weapon.GetComponent<Gun>() != null;
        }

        // Shapes before the original runs; a false return cancels the hit.
        private static bool Prefix(ref Vector2 damage, GameObject damagingWeapon, Player damagingPlayer,
            CharacterData ___data, bool __runOriginal)
        {
            // Another prefix has already skipped the original, so this one stays out of the way.
            if (!__runOriginal || damage == Vector2.zero) return true;
            try
            {
                Player victim;
                if (!Relevant(damagingPlayer, ___data, out victim)) return true;
                if (Unstoppable.Damaging) return true;
                // A false return from a Harmony prefix skips CallTakeDamage, which is how Shape
                // cancels a hit.
                return FrHooks.Shape(damagingPlayer, victim, IsGun(damagingWeapon), ref damage);
            }
            catch (Exception e) { FrLog.Warn("Damage dealt", e); return true; }
        }

        // Runs after the original, once the hit has landed.
        private static void Postfix(Vector2 damage, GameObject damagingWeapon, Player damagingPlayer,
            CharacterData ___data, bool __runOriginal)
        {
            // A cancelled hit arrives here with __runOriginal false, so Dealt is never called for
            // it.
            if (!__runOriginal || damage == Vector2.zero) return;
            try
            {
                Player victim;
                if (!Relevant(damagingPlayer, ___data, out victim)) return;
                FrHooks.Dealt(damagingPlayer, victim, IsGun(damagingWeapon), damage.magnitude);
            }
            catch (Exception e) { FrLog.Warn("Damage dealt (after)", e); }
        }
    }

    // Shield pools soak incoming damage before DoDamage applies it.
    [HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    internal static class FrShieldPatch
    {
        private static void Prefix(ref Vector2 damage, CharacterData ___data, bool ignoreBlock,
            bool __runOriginal)
        {
            // While Unstoppable.Damaging is set, the damage passes through every shield pool
            // untouched.
            if (Unstoppable.Damaging) return;
            if (!__runOriginal || ___data == null || damage == Vector2.zero || ___data.dead) return;
            // A blocked hit leaves the shields untouched.
            if (!ignoreBlock && ___data.block != null && ___data.block.IsBlocking()) return;
            // Drain shrinks the damage vector in place before DoDamage applies it.
            try { FrShields.Drain(___data.player, ref damage); }
            catch (Exception e) { FrLog.Warn("Shield absorb", e); }
        }
    }

    [HarmonyPatch(typeof(PlayerMovement), "Move")]
    internal static class FrMovePatch
    {
        // Nothing to do until some status has been applied.
        private static void Prefix(ref Vector2 direction, CharacterData ___data)
        {
            if (FrStatus.ActiveCount == 0 || ___data == null || direction == Vector2.zero) return;
            try
            {
                float slow = FrStatus.Value(___data.player, FrStatus.Slow);
                // Example: Slow 0.3 scales input by 0.7; a Slow of 1 or more stops movement
                // entirely rather than reversing it.
                if (slow > 0f) direction = direction * Mathf.Clamp01(1f - slow);
            }
            catch { }
        }
    }

    [HarmonyPatch(typeof(WeaponHandler), "Attack")]
    internal static class FrJamPatch
    {
        private static bool Prefix(WeaponHandler __instance)
        {
            if (FrStatus.ActiveCount == 0 || __instance == null) return true;
            try
            {
                // The Player is looked for on the handler's own object first, then on its parents.
                Player p = __instance.GetComponent<Player>() ?? __instance.GetComponentInParent<Player>();
                // Returning false skips Attack for as long as Jam is active on that player.
                return !FrStatus.Has(p, FrStatus.Jam);
            }
            catch { }
            return true;
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "TakeForce")]
    internal static class FrForcePatch
    {
        private static void Prefix(ref Vector2 force, CharacterData ___data)
        {
            // Shares the damage patch's Live switch.
            if (!FrDealtPatch.Live || ___data == null || force == Vector2.zero) return;
            try
            {
                float mult = FrHooks.ForceMult(___data.player);
                // Only reductions are applied; a product of 0.999 or more, including boosts above
                // 1, leaves the force unchanged.
                if (mult < 0.999f) force = force * mult;
            }
            catch { }
        }
    }
}
