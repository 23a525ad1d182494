/*
 * Gives its player an instant reload after the empowered last bullet of a magazine, at most once
 * per cooldown. On the owner's client, OnLastBullet schedules Swap, which finishes the reload,
 * runs the RPC handler locally and sends it to the other clients. Each remote peer then finishes
 * the same reload on its copy of the gun, and every peer where the player is visible plays the
 * ring, spark and sound burst. RearmAll clears all cooldowns.
 */
using System.Collections;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Arsenal {
public class ArHotSwap : Technique {
    private float readyAt;

    internal void OnLastBullet(Gun gun) {
        if (!IsLocal || !Alive || gun == null || Time.time < readyAt) return;
        readyAt = Time.time + Mathf.Max(0.5f, ArCfg.HsCooldown.Value);
        // Fires right after this shot's last burst round, when reload is legal again.
        float wait = Mathf.Max(0, gun.bursts - 1) * Mathf.Max(0f, gun.timeBetweenBullets) + 0.05f;
        // With bursts = 3 and timeBetweenBullets = 0.1, this waits 2 × 0.1 + 0.05 = 0.25 s. A
        // single-shot gun waits 0.05 s.
        StartCoroutine(Swap(gun, wait));
    }

    private IEnumerator Swap(Gun gun, float wait) {
        yield return new WaitForSeconds(wait);
        if (!Alive || gun == null) yield break;
        GunAmmo ga = ArAmmo.Of(gun);
        if (ga == null || !gun.isReloading) yield break;   // reloaded already some other way
        try {
            ga.ReloadAmmo(true);
            RPCA_ArHotSwap(player.playerID);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(ArHotSwap), nameof(RPCA_ArHotSwap), player.playerID);
            ArLog.First("hotswap", "Hot Swap reloaded instantly for the first time.");
        } catch (System.Exception e) { ArLog.Warn("Hot Swap", e); }
    }

    [UnboundRPC]
    public static void RPCA_ArHotSwap(int playerID) {
        Player p = Players.ById(playerID);
        if (p == null || p.data == null || p.data.dead) return;
        try {   // FIRST, independent of the flare's visibility
            if (!Players.IsLocal(p.data)) {
                Gun g = p.data.weaponHandler != null ? p.data.weaponHandler.gun : null;
                GunAmmo ga = ArAmmo.Of(g);
                // The owner already reloaded in Swap, so only remote copies reload here, and only
                // if that copy is still mid-reload.
                if (ga != null && g.isReloading) ga.ReloadAmmo(false);
            }
        } catch (System.Exception e) { ArLog.Warn("Hot Swap sync", e); }
        if (!BodyVisibility.Visible(p)) return;
        Vector2 pos = p.transform.position;
        float r = Players.Radius(p);
        Fx.Ring(pos, r, r * 4f, ArColors.A(ArColors.Ember, 0.9f), 0.25f);
        Fx.Ring(pos, r * 0.5f, r * 2.6f, ArColors.A(ArColors.Hot, 0.9f), 0.18f);
        Fx.Sparks(pos, Vector2.up, 360f, 14, 5f, 12f, ArColors.Brass, 0.3f, 0.11f);
        Sfx.Play("ar_hotswap", 0.75f, Random.Range(0.97f, 1.05f));
    }

    private void OnDisable() { StopAllCoroutines(); }

    internal static void RearmAll() {
        foreach (ArHotSwap h in Object.FindObjectsOfType<ArHotSwap>()) h.readyAt = 0f;
    }
}
}
