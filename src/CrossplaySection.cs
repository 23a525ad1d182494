/*
 * Registers the CROSSPLAY fusion cards. BindConfig binds CpCfg and turns each entry of
 * CpFusions.All into a CardGate rule built from its Title, Fenvodex and Partner fields. Build
 * creates fifteen card types, then applies CpPatches, installs CpPartners and ensures CpRunner, in
 * that order. OnBattleStart installs partners again before calling CpReset.All, while OnPointEnd
 * only resets. Each hook logs and swallows its own exception.
 */
using UnboundLib.Cards;

namespace ElnoTix.Sections
{
    // ============================================================================================
    // CROSSPLAY section: fusion cards
    // ============================================================================================
    internal static class CrossplaySection
    {
        internal const string Name = "CROSSPLAY";

        internal static void BindConfig(BepInEx.Configuration.ConfigFile cfg)
        {
            // Config is bound before any fusion rules are added from CpFusions.All.
            ElnoTix.Sections.Crossplay.CpCfg.Bind(cfg);

            // Each fusion needs a card from each of its two lists.
            foreach (var f in ElnoTix.Sections.Crossplay.CpFusions.All)
                ElnoTix.Core.CardGate.RequireEach(f.Title, f.Fenvodex, f.Partner);
        }

        internal static void Build()
        {
            UnboundLib.Cards.CustomCard.BuildCard<ElnoTix.Sections.Crossplay.CpShrineCard>();
            UnboundLib.Cards.CustomCard.BuildCard<ElnoTix.Sections.Crossplay.CpFlaskCard>();
            UnboundLib.Cards.CustomCard.BuildCard<ElnoTix.Sections.Crossplay.CpStormbriarCard>();
            UnboundLib.Cards.CustomCard.BuildCard<ElnoTix.Sections.Crossplay.CpDrillSlamCard>();
            UnboundLib.Cards.CustomCard.BuildCard<ElnoTix.Sections.Crossplay.CpWarheadCard>();
            UnboundLib.Cards.CustomCard.BuildCard<ElnoTix.Sections.Crossplay.CpExcaliburCard>();
            UnboundLib.Cards.CustomCard.BuildCard<ElnoTix.Sections.Crossplay.CpDogfightCard>();
            UnboundLib.Cards.CustomCard.BuildCard<ElnoTix.Sections.Crossplay.CpMoonCard>();
            UnboundLib.Cards.CustomCard.BuildCard<ElnoTix.Sections.Crossplay.CpGlintWorksCard>();
            UnboundLib.Cards.CustomCard.BuildCard<ElnoTix.Sections.Crossplay.CpRippleCard>();
            UnboundLib.Cards.CustomCard.BuildCard<ElnoTix.Sections.Crossplay.CpPaydayCard>();
            UnboundLib.Cards.CustomCard.BuildCard<ElnoTix.Sections.Crossplay.CpOrbitalRailCard>();
            UnboundLib.Cards.CustomCard.BuildCard<ElnoTix.Sections.Crossplay.CpVoidBfgCard>();
            UnboundLib.Cards.CustomCard.BuildCard<ElnoTix.Sections.Crossplay.CpVibSawCard>();
            UnboundLib.Cards.CustomCard.BuildCard<ElnoTix.Sections.Crossplay.CpSmartlinkCard>();

            // These three setup steps run only after every fusion card has been built.
            ElnoTix.Sections.Crossplay.CpPatches.Apply();
            ElnoTix.Sections.Crossplay.CpPartners.Install();
            ElnoTix.Sections.Crossplay.CpRunner.Ensure();
            // The logged count is CpFusions.All.Length, not the number of BuildCard calls above
            // (fifteen).
            Plugin.Log?.LogInfo(string.Format("[CROSSPLAY] {0} fusion cards registered.", ElnoTix.Sections.Crossplay.CpFusions.All.Length));
        }

        internal static void OnBattleStart()
        {
            try {
                // Partners are installed at every battle start as well as in Build, and always
                // before the reset.
                ElnoTix.Sections.Crossplay.CpPartners.Install();
                ElnoTix.Sections.Crossplay.CpReset.All();
            }
            catch (System.Exception e) { Plugin.Log?.LogWarning("[CROSSPLAY] battle start: " + e); }
        }
        internal static void OnPointEnd()
        {
            // Point end skips the partner install and only resets.
            try { ElnoTix.Sections.Crossplay.CpReset.All(); }
            catch (System.Exception e) { Plugin.Log?.LogWarning("[CROSSPLAY] point end: " + e); }
        }
    }
}
