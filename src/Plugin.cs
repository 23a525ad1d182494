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
        internal const string Id = "com.elnotix.cards";

        internal static ManualLogSource Log;

        private sealed class Section
        {
            internal string Name;
            internal Action<BepInEx.Configuration.ConfigFile> BindConfig;
            internal Action Build, OnBattleStart, OnPointEnd;
        }

        private static readonly List<Section> SectionList = new List<Section>
        {
            new Section { Name = Sections.ArsenalSection.Name, BindConfig = Sections.ArsenalSection.BindConfig, Build = Sections.ArsenalSection.Build, OnBattleStart = Sections.ArsenalSection.OnBattleStart, OnPointEnd = Sections.ArsenalSection.OnPointEnd },
            new Section { Name = Sections.DoomSection.Name, BindConfig = Sections.DoomSection.BindConfig, Build = Sections.DoomSection.Build, OnBattleStart = Sections.DoomSection.OnBattleStart, OnPointEnd = Sections.DoomSection.OnPointEnd },
            new Section { Name = Sections.WarframeSection.Name, BindConfig = Sections.WarframeSection.BindConfig, Build = Sections.WarframeSection.Build, OnBattleStart = Sections.WarframeSection.OnBattleStart, OnPointEnd = Sections.WarframeSection.OnPointEnd },
            new Section { Name = Sections.BlasphemousSection.Name, BindConfig = Sections.BlasphemousSection.BindConfig, Build = Sections.BlasphemousSection.Build, OnBattleStart = Sections.BlasphemousSection.OnBattleStart, OnPointEnd = Sections.BlasphemousSection.OnPointEnd },
            new Section { Name = Sections.Blasphemous2Section.Name, BindConfig = Sections.Blasphemous2Section.BindConfig, Build = Sections.Blasphemous2Section.Build, OnBattleStart = Sections.Blasphemous2Section.OnBattleStart, OnPointEnd = Sections.Blasphemous2Section.OnPointEnd },
        };

        private void Awake()
        {
            Log = Logger;
            foreach (Section s in SectionList) s.BindConfig(Config);
            new Harmony(Id).PatchAll();
        }

        private void Start()
        {
            foreach (Section s in SectionList) s.Build();
            GameModeManager.AddHook(GameModeHooks.HookBattleStart, BattleStart);
            GameModeManager.AddHook(GameModeHooks.HookPointEnd, PointEnd);
        }

        private static IEnumerator BattleStart(IGameModeHandler gm)
        {
            Log.LogInfo("Battle start: " + SectionList.Count + " sections armed.");
            foreach (Section s in SectionList) s.OnBattleStart();
            yield break;
        }

        private static IEnumerator PointEnd(IGameModeHandler gm)
        {
            Log.LogInfo("Point end: " + SectionList.Count + " sections reset.");
            foreach (Section s in SectionList) s.OnPointEnd();
            yield break;
        }
    }
}
