/*
 * Shows a pulsing glow at a player's hand for a set time, and hooks three game methods through
 * Harmony to drive special shots. BlPrimedGlow keeps an end time: Show resets it and creates the
 * sprite once, LateUpdate shows and places it while time remains and the body is visible, and Hide
 * or timeout turns it off. On the local shooter's plain attack, the Attack prefix asks BlShots for
 * a shot kind and writes its marker into damageM. The postfix consumes that kind only if Attack
 * returned true. The other two patches pass every bullet's setup and hit to BlShots.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous
{
    // Timed glow on a player's hand while a primed shot is ready.
    public class BlPrimedGlow : MonoBehaviour
    {
        private Player player;
        private SpriteRenderer sr;
        private float until;

        internal void Show(float seconds)
        {
            player = GetComponent<Player>();
            // Repeated calls reset the end time to now plus seconds rather than adding to it, and
            // reuse the existing sprite.
            until = UnityEngine.Time.time + seconds;
            if (this.sr == null) this.sr = BlFx.Make("PrimedGlow", ElnoTix.Util.Visuals.GlowSprite,
                BlColors.A(BlColors.Crimson, 0.8f), 18, null);
        }

        // Ends the glow at once.
        internal void Hide()
        {
            until = 0f;
        }

        // Seconds of glow left on a player, for labels. Zero if none.
        internal static float LeftOn(Player p)
        {
            BlPrimedGlow g = p != null ? p.GetComponent<BlPrimedGlow>() : null;
            return g != null ? Mathf.Max(0f, g.until - UnityEngine.Time.time) : 0f;
        }

        void LateUpdate()
        {
            if (this.sr == null) return;
            // The sprite is hidden whenever time is up, the player is missing, or the body is not
            // visible.
            bool on = UnityEngine.Time.time < until && player != null && ElnoTix.Core.BodyVisibility.Visible(player);
            this.sr.enabled = on;
            if (!on) return;
            // Uses the hand position when hand data exists, otherwise the player's own position.
            Vector2 pos = player.data != null && player.data.hand != null ? (Vector2)player.data.hand.position : (Vector2)player.transform.position;
            this.sr.transform.position = pos;
            // Scale pulses between 0.85 and 1.35 at 14 radians per second.
            float p = 1.1f + 0.25f * Mathf.Sin(UnityEngine.Time.time * 14f);
            this.sr.transform.localScale = new Vector3(p, p, 1f);
        }

        void OnDisable()
        {
            if (this.sr != null) this.sr.enabled = false;
        }

        void OnDestroy()
        {
            // Destroys the sprite's GameObject along with this component.
            if (this.sr != null) UnityEngine.Object.Destroy(this.sr.gameObject);
        }
    }

    // Shooter side. Local guns only.
    [HarmonyPatch(typeof(Gun), "Attack")]
    internal static class BlAttackPatch
    {
        // Main attack only.
        [HarmonyPriority(Priority.Last)]
        private static void Prefix(Gun __instance, bool forceAttack, ref float damageM, out int __state)
        {
            // __state carries the chosen shot kind to Postfix; 0 means nothing was marked.
            __state = 0;
            // Forced attacks, and attacks whose multiplier is already something other than 1, are
            // left alone.
            if (forceAttack || damageM != 1f || __instance == null) return;
            // Errors are logged instead of being thrown out of Gun.Attack.
            try
            {
                Player p = __instance.player;
                if (p == null || p.data == null || !ElnoTix.Util.Players.IsLocal(p.data)) return;
                // No shot kind is chosen while reloading or before IsReady(0) passes.
                if (__instance.isReloading || !__instance.IsReady(0f)) return;
                int kind = BlShots.Decide(p);
                if (kind == 0) return;
                damageM = BlShots.MarkerFor(kind);
                __state = kind;
            }
            catch (Exception e)
            {
                BlLog.Warn("attack", "Shot mark: " + e.Message);
            }
        }

        private static void Postfix(Gun __instance, bool __result, int __state)
        {
            // The shot is consumed only when Attack returned true, so an attack that did not go
            // through keeps it.
            if (__state == 0 || !__result || __instance == null) return;
            try { BlShots.Consume(__instance.player, __state); }
            catch (Exception e) { BlLog.Warn("attackpost", "Shot pay: " + e.Message); }
        }
    }

    // Bullet setup.
    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class BlBulletSetupPatch
    {
        private static void Postfix(Gun __instance, GameObject obj, float damageM)
        {
            if (__instance == null || obj == null) return;
            try { BlShots.Setup(__instance, obj, damageM); }
            catch (Exception e) { BlLog.Warn("bulletsetup", "Bullet setup: " + e.Message); }
        }
    }

    // Bullet hit.
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class BlBulletHitPatch
    {
        private static void Postfix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint,
            Vector2 vel, int viewID, bool wasBlocked)
        {
            // Hits from bullets with no ownPlayer are ignored.
            if (__instance == null || __instance.ownPlayer == null) return;
            try { BlShots.OnHit(__instance, ___hasControl, hitPoint, vel, viewID, wasBlocked); }
            catch (Exception e) { BlLog.Warn("bullethit", "Bullet hit: " + e.Message); }
        }
    }
}
