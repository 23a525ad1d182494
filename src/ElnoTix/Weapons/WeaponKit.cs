using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ElnoTix.Weapons
{
    // Gun replacers: while a weapon holds its claim on a player, the gun's own trigger stays quiet
    // (and the gun hidden, if asked), and the weapon shows its HUD over the player.
    internal static class WeaponKit
    {
        private sealed class Hold
        {
            internal Player Player;
            internal string Weapon;
            internal MonoBehaviour Owner;
            internal bool HideGun, TakeTrigger;
            internal WeaponHud Hud;
        }

        private static readonly List<Hold> Holds = new List<Hold>();
        private static readonly Dictionary<Player, int> Pulled = new Dictionary<Player, int>();

        // style 1 draws pips, 2 a gauge; row stacks the HUD above others; order and sortingLayer
        // place its sprites.
        internal static WeaponHud Claim(Player p, string weapon, int style, Color tint, int row, int order,
            MonoBehaviour owner, bool hideGun, bool takeTrigger, int sortingLayer = 0)
        {
            Release(p, weapon);
            WeaponHud hud = new GameObject("GV_WeaponHud_" + weapon).AddComponent<WeaponHud>();
            hud.Init(p, style, tint, row, order, sortingLayer);
            Holds.Add(new Hold { Player = p, Weapon = weapon, Owner = owner, HideGun = hideGun, TakeTrigger = takeTrigger, Hud = hud });
            ShowGun(p);
            return hud;
        }

        internal static void Release(Player p, string weapon)
        {
            Holds.RemoveAll(h =>
            {
                if (h.Player != p || h.Weapon != weapon) return false;
                if (h.Hud != null) Object.Destroy(h.Hud.gameObject);
                return true;
            });
            ShowGun(p);
        }

        // The claimed trigger is the player's to pull this frame: not stunned, and not already
        // pulled this frame by another weapon.
        internal static bool TriggerFree(Player p)
        {
            if (p == null || p.data == null || p.data.isStunned || (p.data.input != null && p.data.input.stunnedInput)) return false;
            if (Pulled.TryGetValue(p, out int frame) && frame == Time.frameCount) return false;
            Pulled[p] = Time.frameCount;
            return true;
        }

        internal static bool TakesTrigger(Player p) { return Live(p).Exists(h => h.TakeTrigger); }

        private static List<Hold> Live(Player p)
        {
            Holds.RemoveAll(h => h.Player == null || h.Owner == null);
            return Holds.FindAll(h => h.Player == p);
        }

        private static void ShowGun(Player p)
        {
            Gun gun = p != null && p.data != null && p.data.weaponHandler != null ? p.data.weaponHandler.gun : null;
            if (gun == null) return;
            bool hide = Live(p).Exists(h => h.HideGun);
            foreach (Renderer r in gun.GetComponentsInChildren<Renderer>(true)) r.enabled = !hide;
        }
    }

    // The gun does not fire on the trigger while a weapon holds it; forced shots still go.
    [HarmonyPatch(typeof(WeaponHandler), "Attack")]
    internal static class WeaponKitTriggerPatch
    {
        private static bool Prefix(WeaponHandler __instance)
        {
            return !WeaponKit.TakesTrigger(__instance.GetComponent<Player>());
        }
    }
}
