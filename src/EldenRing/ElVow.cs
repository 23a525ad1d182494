/*
 * Grants a temporary buff on being hurt, limited by a cooldown. A Harmony patch on
 * HealthHandler.DoDamage scales incoming damage by the current taken multiplier in its prefix and
 * calls OnHurt in its postfix. OnHurt computes both multipliers on the owning client and
 * broadcasts ElRpcVow, which stores them in ElBuffs under the "vow" key and plays the effects on
 * every client.
 */
using ElnoTix.Core;
using ElnoTix.Util;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.EldenRing
{
    /// Golden Vow: taking damage sounds the vow and answers, for a while.
    public class ElVow : Technique
    {
        internal const string CardName = "Golden Vow";

        private float readyAt;

        internal static void ClearAll()
        {
            foreach (ElVow v in FindObjectsOfType<ElVow>())
            {
                v.readyAt = 0f;
            }
        }

        internal static float DamageMult(Player p)
        {
            int n = Cards.Copies.Capped<ElVow>(p, ElConfig.VowMaxCopies.Value);
            // Example: VowDamage 1.3 with 0.1 per copy and three capped copies gives 1.3 + 0.2 =
            // 1.5; the result never drops below 1.
            return Mathf.Max(1f, ElConfig.VowDamage.Value + Mathf.Max(0f, ElConfig.VowDamagePerCopy.Value) * (n - 1));
        }

        internal static float TakenMult(Player p)
        {
            int n = Cards.Copies.Capped<ElVow>(p, ElConfig.VowMaxCopies.Value);
            // Each extra copy lowers the multiplier: base 0.8, 0.1 per copy and three copies give
            // 0.6, then clamped between the floor and 1 so the vow never raises damage taken.
            return Mathf.Clamp(ElConfig.VowTaken.Value - Mathf.Max(0f, ElConfig.VowTakenPerCopy.Value) * (n - 1),
                Mathf.Clamp01(ElConfig.VowTakenFloor.Value), 1f);
        }

        internal void OnHurt()
        {
            if (!IsLocal || !Alive || Time.time < readyAt)
            {
                return;
            }
            // Multipliers are computed once here and sent as values, so every client applies the
            // same numbers.
            readyAt = Time.time + Mathf.Max(0.5f, ElConfig.VowCooldown.Value);
            float s = Mathf.Max(0.2f, ElConfig.VowSeconds.Value);
            float dmg = DamageMult(player);
            float taken = TakenMult(player);
            ElRpcVow(player.playerID, s, dmg, taken);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(ElVow), nameof(ElRpcVow),
                    new object[] { player.playerID, s, dmg, taken });
            }
            ElLog.First("vow", $"Golden Vow sworn for the first time (damage x{dmg:0.00}, taken x{taken:0.00}, {s:0.0}s).");
        }

        [UnboundRPC]
        public static void ElRpcVow(int playerID, float seconds, float damage, float taken)
        {
            Player p = Players.ById(playerID);
            if (p == null)
            {
                return;
            }
            ElBuffs.Set(playerID, "vow", seconds, damage, taken);
            ElVow v = p.GetComponent<ElVow>();
            if (v != null)
            {
                // Remote copies get the same cooldown, keeping their state in step with the owner.
                v.readyAt = Time.time + Mathf.Max(0.5f, ElConfig.VowCooldown.Value);
            }
            ElAura.Show(p, "vow", ElColors.Gold, seconds, 2.8f);
            Sfx.Play("el_vow", 0.8f);
            if (!BodyVisibility.Visible(p))
            {
                return;
            }
            Vector2 c = p.transform.position;
            Fx.Flash(c, 3.4f, ElColors.A(ElColors.Grace, 0.9f));
            Fx.Ring(c, 4f, 1f, ElColors.A(ElColors.Gold, 0.9f));
            for (int k = 0; k < 8; k++)
            {
                // Eight beams spaced 45 degrees apart form a star around the player.
                float a = k * 45f * Mathf.Deg2Rad;
                Vector2 dir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                Fx.Beam(c + dir * 0.6f, c + dir * 2.6f, 0.14f, ElColors.A(ElColors.Grace, 0.8f));
            }
            ElFx.Motes(c, 1.4f, 14, ElColors.A(ElColors.Grace, 0.95f), 0.8f);
        }
    }

    /// Golden Vow damage hooks: scales damage taken while the vow holds, and sounds the vow when hurt.
    [HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    internal static class ElVowDamagePatch
    {
        [HarmonyPriority(Priority.Normal)]
        private static void Prefix(CharacterData ___data, ref Vector2 damage, bool __runOriginal)
        {
            if (!__runOriginal || ___data == null || damage == Vector2.zero)
            {
                return;
            }
            try
            {
                // Reduces the hit before DoDamage applies it; an exception leaves the damage
                // unscaled.
                float m = ElBuffs.TakenMult(___data.player);
                if (m != 1f)
                {
                    damage = damage * m;
                }
            }
            catch (System.Exception ex)
            {
                ElLog.Warn("vowscale", "Golden Vow damage scaling: " + ex.Message);
            }
        }

        private static void Postfix(CharacterData ___data, Vector2 damage)
        {
            // Hits under 0.5 in magnitude do not sound the vow.
            if (___data == null || damage.sqrMagnitude < 0.25f)
            {
                return;
            }
            try
            {
                ElVow v = ___data.GetComponent<ElVow>();
                if (v != null)
                {
                    // Has effect only on the owning client, since OnHurt returns early elsewhere.
                    v.OnHurt();
                }
            }
            catch (System.Exception ex)
            {
                ElLog.Warn("vowhurt", "Golden Vow trigger: " + ex.Message);
            }
        }
    }
}
