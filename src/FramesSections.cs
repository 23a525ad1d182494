/*
 * Defines seven frame sections that share one shape. BindConfig binds the shared frame config and
 * then the frame's own config. Build installs the one-frame-per-player gate, ties two ability
 * cards to the frame card by name and registers the three card classes. Clear runs the shared
 * frame reset first and then the frame's own teardown; OnBattleStart passes true and OnPointEnd
 * passes false, FrReset.Run receives that flag, and Revenant also uses it to limit part of its
 * reset. Shared calls such as FrCfg.Bind and FrGate.OneFramePerPlayer are made once by every
 * section that is bound or built.
 */
using BepInEx.Configuration;
using UnboundLib.Cards;
using ElnoTix.Sections.Frames;
using ElnoTix.Sections.Frames.Ash;
using ElnoTix.Sections.Frames.Atlas;
using ElnoTix.Sections.Frames.Grendel;
using ElnoTix.Sections.Frames.Mesa;
using ElnoTix.Sections.Frames.Revenant;
using ElnoTix.Sections.Frames.Rhino;
using ElnoTix.Sections.Frames.Styanax;
using ElnoTix.Core;

// Warframes: Ash, Atlas, Grendel, Mesa, Revenant, Rhino, Styanax. Each section:
// the frame card plus two ability cards that unlock on that frame. One frame per player.

namespace ElnoTix.Sections
{
    internal static class AshSection
    {
        internal const string Name = "ASH";
        /// <summary>
        /// FrCfg.Bind runs before the Ash-specific binding here, in the same order that every frame
        /// section uses.
        /// </summary>
        internal static void BindConfig(ConfigFile cfg) { FrCfg.Bind(cfg); AhCfg.Bind(cfg); }
        internal static void Build()
        {
            FrGate.OneFramePerPlayer();
            // Each gate lists the ability card first and the frame card second, so both strings
            // must match the names these cards register.
            CardGate.RequireAny("Smoke & Teleport", "Ash");      // unique unlocks on the frame
            CardGate.RequireAny("Shadow Blade Storm", "Ash");
            CustomCard.BuildCard<AhAshCard>();
            CustomCard.BuildCard<AhSmokeTeleportCard>();
            CustomCard.BuildCard<AhBladeStormCard>();
            // The count in these log messages is fixed text, three for each frame section,
            // matching the three BuildCard calls before it.
            Plugin.Log?.LogInfo("[ASH] Section built: 3 cards.");
        }
        internal static void OnBattleStart() => Clear(true);
        internal static void OnPointEnd() => Clear(false);
        private static void Clear(bool battleStart)
        {
            // FrReset.Run goes first, and because all three calls share one try, an exception
            // there also skips AhSmoke.EndAll and AhBladeStorm.StopAll.
            try { FrReset.Run(battleStart); AhSmoke.EndAll(); AhBladeStorm.StopAll(); }
            catch (System.Exception e) { Plugin.Log?.LogWarning("[ASH] reset: " + e); }
        }
    }

    internal static class AtlasSection
    {
        internal const string Name = "ATLAS";
        internal static void BindConfig(ConfigFile cfg) { FrCfg.Bind(cfg); AtCfg.Bind(cfg); }
        internal static void Build()
        {
            FrGate.OneFramePerPlayer();
            CardGate.RequireAny("Petrify & Tectonics", "Atlas");
            CardGate.RequireAny("Rumblers", "Atlas");
            // Atlas is only offered to players who own no other weapon.
            CardGate.RequireRule("Atlas", p => !AtAtlas.OwnsOtherWeapon(p));
            CustomCard.BuildCard<AtAtlasCard>();
            CustomCard.BuildCard<AtPetrifyTectonicsCard>();
            CustomCard.BuildCard<AtRumblersCard>();
            Plugin.Log?.LogInfo("[ATLAS] Section built: 3 cards.");
        }
        internal static void OnBattleStart() => Clear(true);
        internal static void OnPointEnd() => Clear(false);
        private static void Clear(bool battleStart)
        {
            // Both hooks clear the same Atlas state here; battleStart reaches only FrReset.Run.
            try { FrReset.Run(battleStart); AtAtlas.ResetAll(); AtWall.ClearAll(); AtGolem.ClearAll(); }
            catch (System.Exception e) { Plugin.Log?.LogWarning("[ATLAS] reset: " + e); }
        }
    }

    internal static class GrendelSection
    {
        internal const string Name = "GRENDEL";
        internal static void BindConfig(ConfigFile cfg) { FrCfg.Bind(cfg); GdCfg.Bind(cfg); }
        internal static void Build()
        {
            FrGate.OneFramePerPlayer();
            CardGate.RequireAny("Regurgitate", "Grendel");
            CardGate.RequireAny("Pulverize", "Grendel");
            CustomCard.BuildCard<GdGrendelCard>();
            CustomCard.BuildCard<GdRegurgitateCard>();
            CustomCard.BuildCard<GdPulverizeCard>();
            Plugin.Log?.LogInfo("[GRENDEL] Section built: 3 cards.");
        }
        internal static void OnBattleStart() => Clear(true);
        internal static void OnPointEnd() => Clear(false);
        private static void Clear(bool battleStart)
        {
            // As with Atlas, battleStart affects only FrReset.Run. The belly release, the Grendel
            // reset and the Pulverize stop also run at every point end.
            try { FrReset.Run(battleStart); GdBelly.ReleaseAll(); GdGrendel.ResetAll(); GdPulverize.StopAll(); }
            catch (System.Exception e) { Plugin.Log?.LogWarning("[GRENDEL] reset: " + e); }
        }
    }

    internal static class MesaSection
    {
        internal const string Name = "MESA";
        internal static void BindConfig(ConfigFile cfg) { FrCfg.Bind(cfg); MsCfg.Bind(cfg); }
        internal static void Build()
        {
            FrGate.OneFramePerPlayer();
            CardGate.RequireAny("Gallery & Shatter", "Mesa");
            CardGate.RequireAny("Mesa's Peacemaker", "Mesa");
            CustomCard.BuildCard<MsMesaCard>();
            CustomCard.BuildCard<MsGalleryShatterCard>();
            CustomCard.BuildCard<MsPeacemakerCard>();
            Plugin.Log?.LogInfo("[MESA] Section built: 3 cards.");
        }
        internal static void OnBattleStart() => Clear(true);
        internal static void OnPointEnd() => Clear(false);
        private static void Clear(bool battleStart)
        {
            // Mesa state and Peacemaker are cleared at every point end as well as at a battle
            // start.
            try { FrReset.Run(battleStart); MsMesa.ResetAll(); MsPeacemaker.StopAll(); }
            catch (System.Exception e) { Plugin.Log?.LogWarning("[MESA] reset: " + e); }
        }
    }

    internal static class RevenantSection
    {
        internal const string Name = "REVENANT";
        internal static void BindConfig(ConfigFile cfg) { FrCfg.Bind(cfg); RvCfg.Bind(cfg); }
        internal static void Build()
        {
            FrGate.OneFramePerPlayer();
            CardGate.RequireAny("Mesmer Skin & Reave", "Revenant");
            CardGate.RequireAny("Danse Macabre", "Revenant");
            CustomCard.BuildCard<RvRevenantCard>();
            CustomCard.BuildCard<RvMesmerReaveCard>();
            CustomCard.BuildCard<RvDanseCard>();
            Plugin.Log?.LogInfo("[REVENANT] Section built: 3 cards.");
        }
        internal static void OnBattleStart() => Clear(true);
        internal static void OnPointEnd() => Clear(false);
        private static void Clear(bool battleStart)
        {
            try
            {
                FrReset.Run(battleStart);
                // Danse Macabre is stopped on both hooks, before the resets below that run only at
                // a battle start.
                RvDanse.StopAll();
                // Mesmer Reave / Revenant state is reset on battle start only.
                if (battleStart) { RvMesmerReave.ResetAll(); RvRevenant.ResetAll(); }
            }
            catch (System.Exception e) { Plugin.Log?.LogWarning("[REVENANT] reset: " + e); }
        }
    }

    internal static class RhinoSection
    {
        internal const string Name = "RHINO";
        internal static void BindConfig(ConfigFile cfg) { FrCfg.Bind(cfg); RhCfg.Bind(cfg); }
        internal static void Build()
        {
            FrGate.OneFramePerPlayer();
            CardGate.RequireAny("Iron Skin & Roar", "Rhino");
            CardGate.RequireAny("Rhino Stomp", "Rhino");
            CustomCard.BuildCard<RhRhinoCard>();
            CustomCard.BuildCard<RhIronRoarCard>();
            CustomCard.BuildCard<RhStompCard>();
            Plugin.Log?.LogInfo("[RHINO] Section built: 3 cards.");
        }
        internal static void OnBattleStart() => Clear(true);
        internal static void OnPointEnd() => Clear(false);
        private static void Clear(bool battleStart)
        {
            // Rhino's own resets, the frame state and Iron Skin & Roar, run on both hooks.
            try { FrReset.Run(battleStart); RhRhino.ResetAll(); RhIronRoar.ResetAll(); }
            catch (System.Exception e) { Plugin.Log?.LogWarning("[RHINO] reset: " + e); }
        }
    }

    internal static class StyanaxSection
    {
        internal const string Name = "STYANAX";
        internal static void BindConfig(ConfigFile cfg) { FrCfg.Bind(cfg); SxCfg.Bind(cfg); }
        internal static void Build()
        {
            FrGate.OneFramePerPlayer();
            CardGate.RequireAny("Tharros & Rally", "Styanax");
            CardGate.RequireAny("Final Stand", "Styanax");
            CustomCard.BuildCard<SxStyanaxCard>();
            CustomCard.BuildCard<SxTharrosRallyCard>();
            CustomCard.BuildCard<SxFinalStandCard>();
            Plugin.Log?.LogInfo("[STYANAX] Section built: 3 cards.");
        }
        internal static void OnBattleStart() => Clear(true);
        internal static void OnPointEnd() => Clear(false);
        private static void Clear(bool battleStart)
        {
            // Shield walls and Final Stand are torn down at every point end as well as at a battle
            // start, after the shared frame reset.
            try { FrReset.Run(battleStart); SxShieldWall.ClearAll(); SxFinalStand.StopAll(); }
            catch (System.Exception e) { Plugin.Log?.LogWarning("[STYANAX] reset: " + e); }
        }
    }
}
