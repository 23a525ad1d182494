using System;
using HarmonyLib;
using UnityEngine;
using Photon.Pun;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.DarkSouls
{
    // Ring of Havel — a player marker; its holder shrugs off part of the knockback
    // (the poise patch below).
    public class DkHavel : MonoBehaviour
    {
        // The knockback multiplier Havel grants — 1 without the ring, lower as you stack it.
        internal static float KnockbackFactor(Player p)
        {
            int copies = Cards.Copies.Of<DkHavel>(p);
            if (copies <= 0) return 1f;
            // Each copy removes HavelKnockback of the force, capped by HavelKnockbackMax clamped
            // to 0–1. E.g. 0.25 per copy, max 0.6: three copies give r = 0.6, factor 0.4.
            float r = Mathf.Min(Mathf.Max(0f, DkConfig.HavelKnockback.Value) * copies, Mathf.Clamp01(DkConfig.HavelKnockbackMax.Value));
            return 1f - r;
        }
    }

    // Poise — one prefix on HealthHandler.TakeForce, so every knockback a Havel holder
    // takes is scaled down.
    [HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.TakeForce))]
    internal static class DkPoisePatch
    {
        /// <summary>
        /// Shared by every player, so at most one poise flash or sound plays per 0.25 s in the
        /// whole game.
        /// </summary>
        private static float lastFlash;
        /// <summary>
        /// ___data is Harmony's injection of the HealthHandler's private data field; changing force
        /// through the ref changes what TakeForce applies.
        /// </summary>
        private static void Prefix(ref Vector2 force, CharacterData ___data)
        {
            if (___data == null || ___data.player == null || force == Vector2.zero) return;
            try
            {
                if (___data.player.GetComponent<DkHavel>() == null) return;
                float mul = DkHavel.KnockbackFactor(___data.player);
                // A factor of about 1 leaves force untouched and shows no effect.
                if (mul >= 0.999f) return;
                force *= mul;
                if (Time.time - lastFlash < 0.25f || !BodyVisibility.Visible(___data.player)) return;
                lastFlash = Time.time;
                Vector2 at = ___data.player.transform.position;
                float r = Players.Radius(___data.player);
                Fx.Ring(at, r, r * 3f, DkColors.A(DkColors.Stone, 0.7f), 0.25f);
                Sfx.Play("dk_poise", 0.5f, UnityEngine.Random.Range(0.9f, 1.1f));
                DkLog.Once("poise", $"Havel's Ring shrugged off knockback for the first time.");
            }
            catch (Exception e) { DkLog.Warn("poise", "Poise patch: " + e.Message); }
        }
    }
}
