/*
 * Starts the BepInEx plug-in and drives a fixed table of sections, each a name plus four actions,
 * always in table order. Awake stores the logger, binds each section's config and then applies
 * every Harmony patch in the assembly; Start builds each section's cards and registers two
 * game-mode hooks; those hooks run each section's battle-start or point-end action in turn. Log
 * stays null until Awake runs, so code that may run earlier has to check it, as FrLog does with
 * Log?.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnboundLib.GameModes;

namespace ElnoTix
{
    // The start: binds every section's config, applies the patches, builds the cards and joins
    // the sections to the game's battle-start and point-end hooks.
    [BepInPlugin(Id, "ElnoTix", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Used both as the BepInEx plug-in id and as the Harmony instance id the patches are
        /// applied under.
        /// </summary>
        internal const string Id = "com.elnotix.cards";

        /// <summary>
        /// Static so any class can log through Plugin.Log once Awake has set it.
        /// </summary>
        internal static ManualLogSource Log;

        /// <summary>
        /// One entry per section; the delegates point at that section's static members.
        /// </summary>
        private sealed class Section
        {
            internal string Name;
            internal Action<BepInEx.Configuration.ConfigFile> BindConfig;
            internal Action Build, OnBattleStart, OnPointEnd;
        }

        /// <summary>
        /// List order is the order of config binding, building and hook calls. Each delegate is
        /// called without a null check, so every entry needs all four set; a null one would throw
        /// and stop the sections after it.
        /// </summary>
        private static readonly List<Section> SectionList = new List<Section>
        {
            new Section { Name = Sections.ArsenalSection.Name, BindConfig = Sections.ArsenalSection.BindConfig, Build = Sections.ArsenalSection.Build, OnBattleStart = Sections.ArsenalSection.OnBattleStart, OnPointEnd = Sections.ArsenalSection.OnPointEnd },
            new Section { Name = Sections.DoomSection.Name, BindConfig = Sections.DoomSection.BindConfig, Build = Sections.DoomSection.Build, OnBattleStart = Sections.DoomSection.OnBattleStart, OnPointEnd = Sections.DoomSection.OnPointEnd },
            new Section { Name = Sections.DarkSoulsSection.Name, BindConfig = Sections.DarkSoulsSection.BindConfig, Build = Sections.DarkSoulsSection.Build, OnBattleStart = Sections.DarkSoulsSection.OnBattleStart, OnPointEnd = Sections.DarkSoulsSection.OnPointEnd },
            new Section { Name = Sections.EldenRingSection.Name, BindConfig = Sections.EldenRingSection.BindConfig, Build = Sections.EldenRingSection.Build, OnBattleStart = Sections.EldenRingSection.OnBattleStart, OnPointEnd = Sections.EldenRingSection.OnPointEnd },
            new Section { Name = Sections.TennoSection.Name, BindConfig = Sections.TennoSection.BindConfig, Build = Sections.TennoSection.Build, OnBattleStart = Sections.TennoSection.OnBattleStart, OnPointEnd = Sections.TennoSection.OnPointEnd },
            new Section { Name = Sections.TheFinalsSection.Name, BindConfig = Sections.TheFinalsSection.BindConfig, Build = Sections.TheFinalsSection.Build, OnBattleStart = Sections.TheFinalsSection.OnBattleStart, OnPointEnd = Sections.TheFinalsSection.OnPointEnd },
            new Section { Name = Sections.WarframeSection.Name, BindConfig = Sections.WarframeSection.BindConfig, Build = Sections.WarframeSection.Build, OnBattleStart = Sections.WarframeSection.OnBattleStart, OnPointEnd = Sections.WarframeSection.OnPointEnd },
            new Section { Name = Sections.BlasphemousSection.Name, BindConfig = Sections.BlasphemousSection.BindConfig, Build = Sections.BlasphemousSection.Build, OnBattleStart = Sections.BlasphemousSection.OnBattleStart, OnPointEnd = Sections.BlasphemousSection.OnPointEnd },
            new Section { Name = Sections.Blasphemous2Section.Name, BindConfig = Sections.Blasphemous2Section.BindConfig, Build = Sections.Blasphemous2Section.Build, OnBattleStart = Sections.Blasphemous2Section.OnBattleStart, OnPointEnd = Sections.Blasphemous2Section.OnPointEnd },
            new Section { Name = Sections.UltrakillSection.Name, BindConfig = Sections.UltrakillSection.BindConfig, Build = Sections.UltrakillSection.Build, OnBattleStart = Sections.UltrakillSection.OnBattleStart, OnPointEnd = Sections.UltrakillSection.OnPointEnd },
            new Section { Name = Sections.AshSection.Name, BindConfig = Sections.AshSection.BindConfig, Build = Sections.AshSection.Build, OnBattleStart = Sections.AshSection.OnBattleStart, OnPointEnd = Sections.AshSection.OnPointEnd },
            new Section { Name = Sections.AtlasSection.Name, BindConfig = Sections.AtlasSection.BindConfig, Build = Sections.AtlasSection.Build, OnBattleStart = Sections.AtlasSection.OnBattleStart, OnPointEnd = Sections.AtlasSection.OnPointEnd },
            new Section { Name = Sections.GrendelSection.Name, BindConfig = Sections.GrendelSection.BindConfig, Build = Sections.GrendelSection.Build, OnBattleStart = Sections.GrendelSection.OnBattleStart, OnPointEnd = Sections.GrendelSection.OnPointEnd },
            new Section { Name = Sections.MesaSection.Name, BindConfig = Sections.MesaSection.BindConfig, Build = Sections.MesaSection.Build, OnBattleStart = Sections.MesaSection.OnBattleStart, OnPointEnd = Sections.MesaSection.OnPointEnd },
            new Section { Name = Sections.RevenantSection.Name, BindConfig = Sections.RevenantSection.BindConfig, Build = Sections.RevenantSection.Build, OnBattleStart = Sections.RevenantSection.OnBattleStart, OnPointEnd = Sections.RevenantSection.OnPointEnd },
            new Section { Name = Sections.RhinoSection.Name, BindConfig = Sections.RhinoSection.BindConfig, Build = Sections.RhinoSection.Build, OnBattleStart = Sections.RhinoSection.OnBattleStart, OnPointEnd = Sections.RhinoSection.OnPointEnd },
            new Section { Name = Sections.StyanaxSection.Name, BindConfig = Sections.StyanaxSection.BindConfig, Build = Sections.StyanaxSection.Build, OnBattleStart = Sections.StyanaxSection.OnBattleStart, OnPointEnd = Sections.StyanaxSection.OnPointEnd },
            new Section { Name = Sections.CrossplaySection.Name, BindConfig = Sections.CrossplaySection.BindConfig, Build = Sections.CrossplaySection.Build, OnBattleStart = Sections.CrossplaySection.OnBattleStart, OnPointEnd = Sections.CrossplaySection.OnPointEnd },
        };

        private void Awake()
        {
            Log = Logger;
            // Binding in Awake means every config entry exists before Start runs Build.
            foreach (Section s in SectionList) s.BindConfig(Config);
            // PatchAll scans this assembly for [HarmonyPatch] classes such as
            // WeaponKitTriggerPatch.
            new Harmony(Id).PatchAll();
        }

        private void Start()
        {
            // Build runs in Start, after this plug-in's Awake, so each section's config is already
            // bound.
            foreach (Section s in SectionList) s.Build();
            // Both hooks are coroutines that the game-mode manager runs when a battle starts and
            // when a point ends.
            GameModeManager.AddHook(GameModeHooks.HookBattleStart, BattleStart);
            GameModeManager.AddHook(GameModeHooks.HookPointEnd, PointEnd);
        }

        private static IEnumerator BattleStart(IGameModeHandler gm)
        {
            // This body is an iterator, so none of it runs until the manager first advances it;
            // all the work then happens in that one step.
            Log.LogInfo("Battle start: " + SectionList.Count + " sections armed.");
            // An exception here stops the remaining sections' battle-start actions for this
            // battle.
            foreach (Section s in SectionList) s.OnBattleStart();
            yield break;
        }

        private static IEnumerator PointEnd(IGameModeHandler gm)
        {
            Log.LogInfo("Point end: " + SectionList.Count + " sections reset.");
            // As at battle start, every section resets in list order, and one that throws stops
            // the rest.
            foreach (Section s in SectionList) s.OnPointEnd();
            yield break;
        }
    }
}
