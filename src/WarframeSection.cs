/*
 * Binds WARFRAME settings, registers seventeen cards and their gate rules, and resets the
 * section's state each round. Build first adds CardGate rules, including a predicate that blocks
 * Exalted Blade for players owning another Warframe weapon, then builds the cards. Both round
 * hooks call Clear, which wipes transient state and destroys per-player visual components. A
 * battle start also resets energy and rearms the remaining abilities. Each Clear step runs through
 * Try, so a failure is logged with WaLog and the steps after it still run.
 */
using System;
using UnityEngine;
using BepInEx.Configuration;
using UnboundLib.Cards;
using ElnoTix.Core;
using ElnoTix.Sections.Warframe;

namespace ElnoTix.Sections
{
    /// <summary>
    /// WARFRAME: Exalted Blade, Iron Skin, Snow Globe, and Prime weapons; Bladestorm, Switch Teleport,
    /// Peacemaker, World on Fire, and Electric Shield abilities; Seeking Shuriken, Antimatter Drop,
    /// Fireball Frenzy, Iron Shrapnel, and Chilling Globe; Fatal Teleport, Chromatic Blade, and Riot Shield.
    /// Exalted Blade is only offered to players who own no other Warframe weapon.
    /// </summary>
    internal static class WarframeSection
    {
        internal const string Name = "WARFRAME";

        internal static void BindConfig(ConfigFile cfg)
        {
            WaCfg.Bind(cfg);
        }

        internal static void Build()
        {
            CardGate.RequireAny("Seeking Shuriken", "Bladestorm");
            CardGate.RequireAny("Antimatter Drop", "Molecular Prime");
            CardGate.RequireAny("Fireball Frenzy", "World on Fire");
            CardGate.RequireAny("Iron Shrapnel", "Iron Skin");
            CardGate.RequireAny("Chilling Globe", "Snow Globe");
            CardGate.RequireEach("Fatal Teleport", new[] { "Bladestorm" }, new[] { "Switch Teleport" });
            CardGate.RequireEach("Chromatic Blade", new[] { "Exalted Blade" }, new[] { "World on Fire" });
            CardGate.RequireEach("Riot Shield", new[] { "Peacemaker" }, new[] { "Electric Shield" });
            // The predicate receives the player being offered cards and passes the card's own
            // name, so owning Exalted Blade itself does not count as owning another weapon.
            CardGate.RequireRule("Exalted Blade", p => !WaWeapon.OwnsOtherWeapon(p, "Exalted Blade"));
            CustomCard.BuildCard<WaExaltedBladeCard>();
            CustomCard.BuildCard<WaIronSkinCard>();
            CustomCard.BuildCard<WaSnowGlobeCard>();
            CustomCard.BuildCard<WaPrimeCard>();
            CustomCard.BuildCard<WaBladestormCard>();
            CustomCard.BuildCard<WaSwitchCard>();
            CustomCard.BuildCard<WaPeacemakerCard>();
            CustomCard.BuildCard<WaWorldOnFireCard>();
            CustomCard.BuildCard<WaElectricShieldCard>();
            CustomCard.BuildCard<WaShurikenCard>();
            CustomCard.BuildCard<WaAntimatterCard>();
            CustomCard.BuildCard<WaFrenzyCard>();
            CustomCard.BuildCard<WaShrapnelCard>();
            CustomCard.BuildCard<WaChillingCard>();
            CustomCard.BuildCard<WaFatalTeleportCard>();
            CustomCard.BuildCard<WaChromaticBladeCard>();
            CustomCard.BuildCard<WaRiotShieldCard>();
            Plugin.Log?.LogInfo("[WARFRAME] Section built: 17 cards.");
        }

        internal static void OnBattleStart()
        {
            // Clear already guards every step with Try; this outer catch covers only what happens
            // outside those calls.
            try { Clear(battleStart: true); }
            catch (Exception e) { Plugin.Log?.LogWarning("[WARFRAME] battle start: " + e); }
        }

        internal static void OnPointEnd()
        {
            // A point end runs only the shared part of Clear, so energy and most abilities carry
            // over between points.
            try { Clear(battleStart: false); }
            catch (Exception e) { Plugin.Log?.LogWarning("[WARFRAME] point end: " + e); }
        }

        // Wipe transient state and player visuals; a battle start also resets energy and rearms the abilities.
        private static void Clear(bool battleStart)
        {
            // Input locks are released before anything else, so no player stays locked when the
            // state that set the lock is wiped.
            Try(WaInputLock.ReleaseAll);
            Try(WaWave.ClearAll);
            Try(WaGlobe.ClearAll);
            Try(WaShieldWall.ClearAll);
            Try(WaShurikenProj.ClearAll);
            Try(WaFireballFall.ClearAll);
            Try(WaIronSkinState.ClearAll);
            Try(WaPrimeState.ClearAll);
            // Mark records are dropped here, and DestroyPlayerVisuals below also removes their
            // sigil components right away instead of waiting a frame for WaMarkFx to notice.
            Try(WaMarks.ClearAll);
            Try(WaEmpower.ClearAll);
            Try(WaPeacemakerEffect.ResetAll);
            Try(WaPrimeEffect.ResetAll);
            Try(WaIronSkinEffect.RearmAll);
            Try(WaBladestormEffect.RearmAll);
            Try(DestroyPlayerVisuals);
            // Everything below is only for a battle start.
            if (!battleStart)
                return;
            Try(WaEnergy.ResetAll);
            Try(WaExaltedBladeEffect.RearmAll);
            Try(WaSnowGlobeEffect.RearmAll);
            Try(WaSwitchEffect.RearmAll);
            Try(WaWorldOnFireEffect.RearmAll);
            Try(WaElectricShieldEffect.RearmAll);
            Try(WaAntimatterEffect.RearmAll);
        }

        /// <summary>
        /// Unity's FindObjectsOfType returns only active objects, so components on inactive objects
        /// survive this sweep. Auras lose their whole GameObject, while the other effects lose only
        /// the component.
        /// </summary>
        private static void DestroyPlayerVisuals()
        {
            foreach (WaIronPlates i in UnityEngine.Object.FindObjectsOfType<WaIronPlates>())
                UnityEngine.Object.Destroy(i);
            foreach (WaPrimeFx p in UnityEngine.Object.FindObjectsOfType<WaPrimeFx>())
                UnityEngine.Object.Destroy(p);
            foreach (WaMarkFx m in UnityEngine.Object.FindObjectsOfType<WaMarkFx>())
                UnityEngine.Object.Destroy(m);
            foreach (WaBurnFx b in UnityEngine.Object.FindObjectsOfType<WaBurnFx>())
                UnityEngine.Object.Destroy(b);
            foreach (WaAura a in UnityEngine.Object.FindObjectsOfType<WaAura>())
                UnityEngine.Object.Destroy(a.gameObject);
        }

        /// <summary>
        /// Logs through WaLog.Warn and swallows the exception, so one broken reset step does not
        /// stop the rest of Clear.
        /// </summary>
        private static void Try(Action a)
        {
            try { a(); }
            catch (Exception e) { WaLog.Warn("Round reset", e); }
        }
    }
}
