/*
 * Defines the set of fusion recipes and a round-boundary reset for the crossplay effects. Each
 * CpFusion pairs a result name with two arrays of card names, and All collects every recipe for
 * code that walks them as a list. CpReset.All clears static state held by each effect class and
 * destroys leftover rail-lock and void-sphere objects in the scene, so nothing from one round
 * carries into the next.
 */
using System;
using ElnoTix.Cards;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace ElnoTix.Sections.Crossplay
{
    internal static class CpFusions
    {
        /// <summary>
        /// Each recipe takes a result name followed by two name arrays, matched by card title
        /// string, so renaming a card breaks its recipe.
        /// </summary>
        internal static readonly CpFusion Shrine = new CpFusion(
            "Shrine of Penitence", new[] { "Mea Culpa" }, new[] { "Malevolent Shrine" });
        internal static readonly CpFusion Flask = new CpFusion(
            "Ashen Bile Flask", new[] { "Bile Flask" }, new[] { "Estus Flask" });
        internal static readonly CpFusion Stormbriar = new CpFusion(
            "Stormbriar Galera", new[] { "Living Briar" }, new[] { "Storm Knight" });
        internal static readonly CpFusion DrillSlam = new CpFusion(
            "Drill N Slam", new[] { "Charge N Slam" }, new[] { "Helldiver" });
        internal static readonly CpFusion Warhead = new CpFusion(
            "Devil Warhead", new[] { "RPG-7" }, new[] { "Bomb Devil" });
        internal static readonly CpFusion Excalibur = new CpFusion(
            "Exalted Excalibur", new[] { "Exalted Blade" }, new[] { "Excalibur" });
        internal static readonly CpFusion Dogfight = new CpFusion(
            "Archwing Dogfight", new[] { "Archwing" }, new[] { "Aerosmith" });
        internal static readonly CpFusion Moon = new CpFusion(
            "Crescent Moonveil", new[] { "Moonveil" }, new[] { "Moon Breathing" });
        internal static readonly CpFusion GlintWorks = new CpFusion(
            "Glintblade Works", new[] { "Glintblade Phalanx" }, new[] { "Trace On" });
        internal static readonly CpFusion Ripple = new CpFusion(
            "Sunlight Ripple", new[] { "Sunlight Spear" }, new[] { "Hamon Breathing" });
        internal static readonly CpFusion Payday = new CpFusion(
            "Pistols Payday", new[] { "Marksman Coin" }, new[] { "Sex Pistols" });
        /// <summary>
        /// This is the only recipe whose second array holds two names.
        /// </summary>
        internal static readonly CpFusion OrbitalRail = new CpFusion(
            "Orbital Railcannon", new[] { "Electric Railcannon" }, new[] { "Railcannon Strike", "Orbital Strike" });
        internal static readonly CpFusion VoidBfg = new CpFusion(
            "Unlimited BFG", new[] { "BFG 9000" }, new[] { "Unlimited Void" });
        internal static readonly CpFusion VibSaw = new CpFusion(
            "Vibranium Saw", new[] { "Shield Saw" }, new[] { "Vibranium Shield" });
        internal static readonly CpFusion Smartlink = new CpFusion(
            "Smartlink Seekers", new[] { "Seeker Rounds" }, new[] { "Smart Gun Link" });

        /// <summary>
        /// Static readonly fields initialize in textual order, so All must stay below the recipes;
        /// moved above them, it would fill with nulls. It lists all fifteen recipes, and a new
        /// recipe must also be added here to be included.
        /// </summary>
        internal static readonly CpFusion[] All =
        {
            Shrine, Flask, Stormbriar, DrillSlam, Warhead, Excalibur, Dogfight, Moon, GlintWorks, Ripple,
            Payday, OrbitalRail, VoidBfg, VibSaw, Smartlink
        };
    }

    internal static class CpReset
    {
        // Round boundary: clears every scripted effect's state and destroys leftover rail locks and
        // void spheres.
        internal static void All()
        {
            // Static per-effect state is cleared before the scene objects are destroyed.
            CpLater.ClearAll();
            CpShots.ClearAll();
            CpBolt.ClearAll();
            CpInputLock.ReleaseAll();
            CpShrineEffect.ClearAll();
            CpFlaskEffect.ResetAll();
            CpStormbriarEffect.ClearAll();
            CpDrillSlamEffect.RearmAll();
            CpDogfightEffect.ResetAll();
            CpMoonEffect.ResetAll();
            CpRippleEffect.ClearAll();
            CpOrbitalRailEffect.ResetAll();
            CpVibSawEffect.ResetAll();
            // FindObjectsOfType returns only active objects, and Destroy takes effect at the end
            // of the frame, so the objects disappear just after this call returns.
            foreach (var lk in UnityEngine.Object.FindObjectsOfType<CpRailLock>())
                if (lk != null) UnityEngine.Object.Destroy(lk.gameObject);
            // Spheres are handled the same way as rail locks; the null check skips entries Unity
            // reports as already destroyed.
            foreach (var sphere in UnityEngine.Object.FindObjectsOfType<CpVoidSphere>())
                if (sphere != null) UnityEngine.Object.Destroy(sphere.gameObject);
        }
    }
}
