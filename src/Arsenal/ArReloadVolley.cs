/*
 * Fires free shots from the owner's gun each time a reload finishes, unless the player is dead or
 * silenced or the round's arming time has not been reached. The firing flag keeps one volley
 * running at a time, and OnDisable and StopAll clear it after stopping the coroutines.
 */
using System.Collections;
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Arsenal {
public class ArReloadVolley : Technique {
    private bool firing;

    internal void OnReloaded(Gun gun) {
        if (!IsLocal || !Alive || firing || gun == null || data.isSilenced) return;
        if (Time.time < ArsenalSection.ArmedAt) return;   // round starting: nothing fires
        StartCoroutine(Volley(gun, ArPower.VolleyShots(player)));
    }

    private IEnumerator Volley(Gun gun, int shots) {
        firing = true;
        float gap = Mathf.Max(0.02f, ArCfg.RvGap.Value);
        for (int i = 0; i < shots; i++) {
            if (i > 0) yield return new WaitForSeconds(gap);
            if (!Alive || gun == null || data.isSilenced) break;
            Fire(gun);
        }
        firing = false;
    }

    private void Fire(Gun gun) {
        float keep = gun.sinceAttack;
        try {
            // This is a forced attack with the Volley flag encoded in damageM, so the Harmony
            // prefix skips it and ArShots.Apply scales its damage on each peer.
            gun.Attack(0f, true, ArShots.Encode(ArShots.Volley), 1f, false);
            ArLog.First("volley", "Reload Volley fired its first free shot.");
        } catch (System.Exception e) { ArLog.Warn("Reload Volley shot", e); }
        gun.sinceAttack = Mathf.Max(gun.sinceAttack, keep);   // free shots don't restart the fire cadence
    }

    private void OnDisable() { StopAllCoroutines(); firing = false; }

    internal static void StopAll() {
        foreach (ArReloadVolley v in Object.FindObjectsOfType<ArReloadVolley>()) {
            v.StopAllCoroutines();
            v.firing = false;
        }
    }
}
}
