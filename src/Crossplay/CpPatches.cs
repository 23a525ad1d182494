/*
 * Wires the crossplay fusions into item classes from other sections by attaching Harmony hooks to
 * their methods. Apply runs only once and sends every target through Patch, which looks up the
 * original method and the named prefix and postfix handlers of this class by string, then counts
 * the outcome for the closing summary log. Most hooks first check whether the patched object also
 * carries a fusion component. If it does, a prefix runs the fusion handler and returns false, so
 * the original body is skipped, or a postfix adjusts the result. Fusion calls are wrapped in
 * try/catch, so a failing handler is logged and does not break the game method. The TfRpg and
 * WaExaltedBladeEffect hooks pass readyAt from their prefix to their postfix through __state.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using ElnoTix.Sections.Arsenal;
using ElnoTix.Sections.Blasphemous;
using ElnoTix.Sections.Blasphemous2;
using ElnoTix.Sections.DarkSouls;
using ElnoTix.Sections.Doom;
using ElnoTix.Sections.EldenRing;
using ElnoTix.Sections.TheFinals;
using ElnoTix.Sections.Ultrakill;
using ElnoTix.Sections.Warframe;

namespace ElnoTix.Sections.Crossplay
{
    // Manual hooks for the fusions, applied once.
    // A missing target is reported, never thrown: the fusion part of the bundle just stays off.
    internal static class CpPatches
    {
        /// <summary>
        /// The applied flag makes repeated calls to Apply do nothing; ok and failed add up over all
        /// Patch calls and are read only by the summary log.
        /// </summary>
        private static bool applied;
        private static int ok, failed;

        internal static void Apply()
        {
            if (applied) return;
            // The flag is set before any patching, so a second call returns at once and never
            // stacks a second copy of the hooks.
            applied = true;
            var h = new Harmony("com.dalvovik.rounds.elnotix.crossplay");
            // ---- templars ----
            Patch(h, typeof(BlMeaCulpa), "Swing", postfix: "MeaSwingPost");
            // Unsubscribing before subscribing leaves exactly one ShrineSlashHit on the static
            // SlashHit event, so one slash cannot run the shrine handler twice.
            BlMeaCulpa.SlashHit -= ShrineSlashHit;
            BlMeaCulpa.SlashHit += ShrineSlashHit;
            // ---- flasks ----
            Patch(h, typeof(BlFlask), "Update", prefix: "BileUpdatePre");
            Patch(h, typeof(DkEstus), "Update", prefix: "EstusUpdatePre");
            // ---- shrines: touch-it-with-your-gun ----
            Patch(h, typeof(BtBriar), "OnBulletHit", prefix: "BriarHitPre");
            Patch(h, typeof(BtBriar), "Update", prefix: "BriarUpdatePre");
            Patch(h, typeof(TfChargeSlam), "OnBlock", prefix: "ChargeBlockPre");
            // Both hooks go on one target in a single Patch call: the prefix reads readyAt before
            // the shot and the postfix receives it after.
            Patch(h, typeof(TfRpg), "OnOwnShot", prefix: "RpgShotPre", postfix: "RpgShotPost");
            Patch(h, typeof(TfRpg), "RPCA_TfRpgBoom", postfix: "RpgBoomPost");
            Patch(h, typeof(WaExaltedBladeEffect), "OnBlock", prefix: "ExaltedPre", postfix: "ExaltedPost");
            // ---- shrines: wand pulses and free mercs ----
            Patch(h, typeof(ElMoonveil), "OnOwnerShot", prefix: "MoonveilShotPre");
            Patch(h, typeof(ElGlintPhalanx), "Max", postfix: "GlintMaxPost");
            Patch(h, typeof(ElGlintPhalanx), "Update", postfix: "GlintUpdatePost");
            Patch(h, typeof(ElGlintPhalanx), "ElRpcGlintLaunch", postfix: "GlintLaunchPost");
            // ---- shrines: smite ----
            Patch(h, typeof(DkShots), "TrySmite", prefix: "SmitePre");
            // ---- guns ----
            Patch(h, typeof(UkMarksman), "CoinsPerToss", postfix: "CoinsPost");
            Patch(h, typeof(UkCoins), "Ricochet", postfix: "RicochetPost");
            Patch(h, typeof(UkRailcannon), "Cooldown", postfix: "RailCooldownPost");
            Patch(h, typeof(UkRailcannon), "UkRailFx", postfix: "RailFxPost");
            Patch(h, typeof(DmBfgEffect), "Cooldown", postfix: "BfgCooldownPost");
            Patch(h, typeof(DmBfgEffect), "DmBfgBurst", postfix: "BfgBurstPost");
            Patch(h, typeof(DmShieldSawEffect), "OnBlockedProjectile", prefix: "ShieldSawPre");
            Patch(h, typeof(ArSeekerBullet), "Init", prefix: "SeekerInitPre");
            // The counts are per target method, not per handler, so a target that gets both a
            // prefix and a postfix counts once.
            Plugin.Log?.LogInfo($"[CROSSPLAY] fusion hooks: {ok} patched, {failed} missing.");
        }

        private static void Patch(Harmony h, Type type, string method,
            string prefix = null, string postfix = null)
        {
            try
            {
                // The lookup goes by name alone, and any exception from it or from the patch lands
                // in the catch below.
                MethodInfo orig = AccessTools.Method(type, method);
                if (orig == null)
                {
                    failed++;
                    CpLog.Warn("patch:" + type.Name + "." + method,
                        "Hook target " + type.Name + "." + method + " not found: that fusion part is off.");
                    return;
                }
                // Handler names are resolved only against CpPatches, and a null name means that
                // side gets no hook.
                HarmonyMethod pre = prefix != null ? new HarmonyMethod(AccessTools.Method(typeof(CpPatches), prefix)) : null;
                HarmonyMethod post = postfix != null ? new HarmonyMethod(AccessTools.Method(typeof(CpPatches), postfix)) : null;
                h.Patch(orig, prefix: pre, postfix: post);
                // ok is incremented only after h.Patch has returned without an exception.
                ok++;
            }
            catch (Exception e)
            {
                failed++;
                CpLog.Warn("patch:" + type.Name + "." + method,
                    "Hook " + type.Name + "." + method + " failed: " + e.Message);
            }
        }

        /// <summary>
        /// Returns false when c is null; otherwise it checks only the component's own GameObject
        /// for T.
        /// </summary>
        private static bool Owns<T>(Component c) where T : Component =>
            c != null && c.GetComponent<T>() != null;

        // ---------- templars ----------

        private static void MeaSwingPost(BlMeaCulpa __instance, Vector2 aim)
        {
            // Only a Mea Culpa whose GameObject also has CpShrineEffect forwards the swing
            // direction to the shrine.
            try { if (Owns<CpShrineEffect>(__instance))
                CpShrineEffect.OnSwing(__instance.Owner, aim); }
            catch (Exception e) { CpLog.Warn("hook:shrine", "Shrine hook: " + e.Message); }
        }

        private static void ShrineSlashHit(Player owner, Player target, Vector2 dir)
        {
            try
            {
                if (owner == null || target == null) return;
                if (owner.GetComponent<CpShrineEffect>() == null) return;
                // A slash counts only while the owner's Shrine window in CpShots is open, so a
                // fusion owner outside that window gets plain slashes.
                if (!CpShots.Active(owner, CpShots.Shrine)) return;
                CpShrineEffect.OnShotHit(owner, target, target.transform.position, dir);
            }
            catch (Exception e) { CpLog.Warn("hook:shrineslash", "Shrine slash hook: " + e.Message); }
        }

        // ---------- flasks ----------

        private static bool BileUpdatePre(BlFlask __instance) => !Owns<CpFlaskEffect>(__instance);

        // The flask bottle is hidden for a fusion estus and the source's Update is skipped.
        private static bool EstusUpdatePre(DkEstus __instance, SpriteRenderer ___flask, SpriteRenderer ___fill)
        {
            // Returning true lets the original Update run unchanged for an estus that has no
            // fusion.
            if (!Owns<CpFlaskEffect>(__instance)) return true;
            if (___flask != null) ___flask.enabled = false;
            if (___fill != null) ___fill.enabled = false;
            // Both renderers are hidden first, and then false skips the original Update.
            return false;
        }

        // ---------- shrines: touch-it-with-your-gun ----------

        private static bool BriarHitPre(BtBriar __instance, Player target)
        {
            // The stormbriar handler runs on every hit of a fusion briar, whether or not the
            // original hit runs afterward.
            if (!Owns<CpStormbriarEffect>(__instance)) return true;
            try { CpStormbriarEffect.OnHit(__instance.Owner, target); }
            catch (Exception e) { CpLog.Warn("hook:briar", "Stormbriar hook: " + e.Message); }
            // A prefix's bool decides whether the original runs, so this returns false while the
            // marker is inactive.
            return BtForgeMarker.Active(__instance.Owner);   // the source hit runs only while the forge marker is active
        }

        private static bool BriarUpdatePre(BtBriar __instance, SpriteRenderer ___readyMark)
        {
            if (!Owns<CpStormbriarEffect>(__instance)) return true;
            if (___readyMark != null) ___readyMark.enabled = false;
            return false;
        }

        /// <summary>
        /// The original OnBlock is skipped only when the charge slam's object carries
        /// CpDrillSlamEffect.
        /// </summary>
        private static bool ChargeBlockPre(TfChargeSlam __instance) => !Owns<CpDrillSlamEffect>(__instance);

        /// <summary>
        /// If the instance is null, __state is 0.
        /// </summary>
        private static void RpgShotPre(TfRpg __instance, out float __state) =>
            __state = __instance != null ? __instance.readyAt : 0f;

        private static void RpgShotPost(TfRpg __instance, float __state)
        {
            // OnRocket receives readyAt as it was before OnOwnShot ran, while __instance already
            // holds the value after it.
            try { CpWarheadEffect.OnRocket(__instance, __state); }
            catch (Exception e) { CpLog.Warn("hook:rpg", "Warhead reload hook: " + e.Message); }
        }

        /// <summary>
        /// The postfix takes the RPC's own arguments by name, so it runs on every client where
        /// RPCA_TfRpgBoom runs.
        /// </summary>
        private static void RpgBoomPost(int playerID, float x, float y)
        {
            try { CpWarheadEffect.OnBoom(playerID, new Vector2(x, y)); }
            catch (Exception e) { CpLog.Warn("hook:rpgboom", "Warhead hook: " + e.Message); }
        }

        private static void ExaltedPre(WaExaltedBladeEffect __instance, out float __state) =>
            __state = __instance != null ? __instance.readyAt : 0f;

        private static void ExaltedPost(WaExaltedBladeEffect __instance, float __state)
        {
            try
            {
                // The handler fires only if OnBlock raised readyAt, for example from 3.0 before to
                // 5.5 after; a block that leaves readyAt at 3.0 returns here.
                if (__instance == null || __instance.readyAt <= __state) return;
                if (!Owns<CpExcaliburEffect>(__instance)) return;
                CpExcaliburEffect.OnSwing(__instance.Owner);
            }
            catch (Exception e) { CpLog.Warn("hook:exalted", "Excalibur hook: " + e.Message); }
        }

        // ---------- shrines: wand pulses and free mercs ----------

        // A fusion owner's shots skip the moonveil's own shot handling.
        private static bool MoonveilShotPre(ElMoonveil __instance) => !Owns<CpMoonEffect>(__instance);

        private static void GlintMaxPost(Player p, ref int __result)
        {
            // The configured extra is clamped to between 0 and 6: a value of 9 adds 6 blades, and
            // -2 adds none.
            if (p != null && p.GetComponent<CpGlintWorksEffect>() != null)
                __result += Mathf.Clamp(CpCfg.GwExtraBlades.Value, 0, 6);
        }

        private static void GlintUpdatePost(ElGlintPhalanx __instance)
        {
            try { CpGlintWorksEffect.ExtraTrace(__instance); }
            catch (Exception e) { CpLog.Warn("hook:glint", "Glintblade hook: " + e.Message); }
        }

        private static void GlintLaunchPost(int playerID, int n, float dmg)
        {
            try { CpGlintWorksEffect.OnLaunch(playerID, n, dmg); }
            catch (Exception e) { CpLog.Warn("hook:glintlaunch", "Glintblade launch hook: " + e.Message); }
        }

        private static bool SmitePre(Player shooter, Player target)
        {
            // Players without CpRippleEffect keep the original TrySmite.
            if (shooter == null || shooter.GetComponent<CpRippleEffect>() == null) return true;
            try { CpRippleEffect.Smite(shooter, target); }
            catch (Exception e) { CpLog.Warn("hook:smite", "Sunlight Ripple hook: " + e.Message); }
            // Returns false even when Smite threw, so the original smite never runs for a ripple
            // owner.
            return false;
        }

        // ---------- guns ----------

        private static void CoinsPost(Player p, ref int __result)
        {
            // Examples: 2 coins plus 3 extra gives 5, plus 10 extra caps at 6, and a negative
            // extra counts as 0. The floor of 1 also lifts a base of 0.
            if (p != null && p.GetComponent<CpPaydayEffect>() != null)
                __result = Mathf.Clamp(__result + Mathf.Max(0, CpCfg.PpExtraCoins.Value), 1, 6);
        }

        private static void RicochetPost(Player owner, UkCoin coin, float damage)
        {
            // A null coin has no position to pass on, so the ricochet is skipped.
            try { if (coin != null) CpPaydayEffect.OnRicochet(owner, coin.Pos, damage); }
            catch (Exception e) { CpLog.Warn("hook:ricochet", "Payday hook: " + e.Message); }
        }

        private static void RailCooldownPost(Player p, ref float __result)
        {
            // The multiplier is clamped to between 0.3 and 1, so it can only shorten the cooldown.
            // For example, 4 s × 0.5 gives 2 s, while 1 s × 0.3 gives 0.3 s and is raised to the
            // 0.8 s floor.
            if (p != null && p.GetComponent<CpOrbitalRailEffect>() != null)
                __result = Mathf.Max(0.8f, __result * Mathf.Clamp(CpCfg.OrRailCooldown.Value, 0.3f, 1f));
        }

        private static void RailFxPost(int playerID)
        {
            try { CpOrbitalRailEffect.OnRail(playerID); }
            catch (Exception e) { CpLog.Warn("hook:rail", "Orbital Railcannon hook: " + e.Message); }
        }

        private static void BfgCooldownPost(Player p, ref float __result)
        {
            // For example, 10 s minus a cut of 3 gives 7 s, while 4 s minus 3 gives 1 s and is
            // raised to the 2.5 s floor; a negative cut counts as 0.
            if (p != null && p.GetComponent<CpVoidBfgEffect>() != null)
                __result = Mathf.Max(2.5f, __result - Mathf.Max(0f, CpCfg.UbCooldownCut.Value));
        }

        private static void BfgBurstPost(int playerID, float x, float y)
        {
            try { CpVoidBfgEffect.OnBurst(playerID, new Vector2(x, y)); }
            catch (Exception e) { CpLog.Warn("hook:bfg", "Unlimited BFG hook: " + e.Message); }
        }

        // With the fusion on the shield, the fusion handles the blocked projectile and the source handling is skipped.
        private static bool ShieldSawPre(DmShieldSawEffect __instance, GameObject projectile)
        {
            // The fusion component is looked up on the shield saw's own GameObject, and a null
            // instance means no fusion.
            var v = __instance != null ? __instance.GetComponent<CpVibSawEffect>() : null;
            if (v == null) return true;
            try { v.OnBlocked(__instance, projectile); }
            catch (Exception e) { CpLog.Warn("hook:saw", "Vibranium Saw hook: " + e.Message); }
            // Returns false even if OnBlocked threw, so the source handling stays skipped.
            return false;
        }

        // Zero delay AND a turn-rate multiplier from this single Init hook.
        private static void SeekerInitPre(Player shooter, ref float delaySeconds, ref float turnRate)
        {
            // Because the parameters are passed by ref, the prefix rewrites Init's arguments
            // before the original body reads them.
            if (shooter == null || shooter.GetComponent<CpSmartlinkEffect>() == null) return;
            delaySeconds = 0f;
            // The multiplier is clamped to between 1 and 6; for example, a turn rate of 2 with a
            // setting of 3 becomes 6.
            turnRate = turnRate * Mathf.Clamp(CpCfg.SlTurnMult.Value, 1f, 6f);
            CpLog.First("smartlock", "Smartlink Seekers: a seeker locked on with no delay for the first time.");
        }
    }
}
