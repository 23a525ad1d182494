/*
 * Grants a timed window of critical damage after the owner takes a hit. Only the owner's machine
 * handles the damage event, rolls the odds, and then applies the grant locally and sends it to the
 * other clients by RPC. Every client stores the window in a shared static map from player ID to
 * end time, which other code can query through Active. Update draws a pulsing aura while the
 * owner's window is open, and OnDestroy unhooks the damage event and removes the aura.
 */
using System.Collections.Generic;
using UnboundLib.Networking;
using UnityEngine;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Tenno
{
    // Arcane Avenger: taking a hit can, with some odds, grant a window of critical damage. The roll
    // happens on the victim's own machine from its stats hook, and one RPC shares the grant with
    // everyone. Crit state is a global timed map keyed by player ID.
    public class TnAvenger : Technique
    {
        /// <summary>
        /// Maps player ID to the Time.time at which that player's crit window ends. Expired entries
        /// stay in the map and simply compare as inactive, and only ClearAll empties it.
        /// </summary>
        internal static readonly Dictionary<int, float> Until = new Dictionary<int, float>();

        private CharacterStatModifiers stats;
        private float nextRoll;
        private SpriteRenderer aura;

        /// <summary>
        /// The Count check skips the lookup when no window was ever granted. An entry whose end
        /// time has passed counts as inactive.
        /// </summary>
        internal static bool Active(Player p) => p != null && Until.Count > 0
            && Until.TryGetValue(p.playerID, out var until) && Time.time < until;

        /// <summary>
        /// Adds the per-copy bonus once for each copy beyond the first, ignores a negative bonus,
        /// and caps the total at 0.9. For example, base 0.2, bonus 0.1 and 3 copies gives 0.2 + 0.1
        /// × 2 = 0.4.
        /// </summary>
        internal static float Chance(Player p) => Mathf.Clamp(TnConfig.AvChance.Value
            + Mathf.Max(0f, TnConfig.AvChancePerCopy.Value) * (Copies.Of<TnAvenger>(p) - 1), 0f, 0.9f);

        private void Start()
        {
            stats = data != null ? data.stats : null;
            // The handler is removed again in OnDestroy, so the stats object never keeps calling a
            // destroyed component.
            if (stats != null) stats.WasDealtDamageAction += OnHurt;
        }

        private void OnHurt(Vector2 damage, bool selfDamage)
        {
            try
            {
                // The roll happens only on the owner's machine while alive. Self-damage, hits with
                // a damage vector shorter than 1 and hits during the internal cooldown are
                // ignored.
                if (!IsLocal || !Alive || selfDamage || damage.sqrMagnitude < 1f || Time.time < nextRoll) return;
                // The cooldown is set before the chance roll, so a failed roll also uses it up.
                // The cooldown is never shorter than 0.1 s.
                nextRoll = Time.time + Mathf.Max(0.1f, TnConfig.AvInternalCooldown.Value);
                // Random.value lies between 0 and 1, so with a chance of 0.4 the grant happens
                // only when the roll is below 0.4.
                if (Random.value >= Chance(player)) return;
                var seconds = Mathf.Max(0.2f, TnConfig.AvDuration.Value);
                TnAvengerRpc(player.playerID, seconds);
                // The grant is applied locally first and then sent only to the other clients, so
                // each machine runs the RPC body exactly once.
                if (Players.Networked) UnboundLib.NetworkingManager.RPC_Others(typeof(TnAvenger), nameof(TnAvengerRpc), player.playerID, seconds);
                TnLog.First("avenger", $"Arcane Avenger proc'd for the first time ({seconds:0.#}s of crits).");
            }
            catch (System.Exception ex) { TnLog.Warn("avenger", $"Arcane Avenger failed: {ex.Message}"); }
        }

        // Everyone.
        [UnboundLib.Networking.UnboundRPC]
        public static void TnAvengerRpc(int playerID, float seconds)
        {
            var p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead) return;
            // The end time is overwritten rather than extended, so a new grant restarts the window
            // at now plus seconds.
            Until[playerID] = Time.time + seconds;
            Sfx.Play("tn_avenger", 0.8f);
            // No burst at a hidden body.
            if (!BodyVisibility.Visible(p)) return;
            var at = (Vector2)p.transform.position;
            Fx.Flash(at, 3f, TnColors.A(TnColors.Crit, 0.9f), 0.2f);
            Fx.Ring(at, 0.3f, 4f, TnColors.A(TnColors.CritRed, 0.85f), 0.35f);
            Fx.Sparks(at, Vector2.up, 360f, 14, 5f, 11f, TnColors.Gold, 0.4f, 0.12f);
        }

        // Forgets every crit window.
        internal static void ClearAll() => Until.Clear();

        private void Update()
        {
            // The aura is hidden, not destroyed, whenever the window is closed, the owner is dead
            // or the body is hidden, so it can be reused later.
            if (!Active(player) || !Alive || !BodyVisibility.Visible(player))
            {
                if (aura != null) aura.enabled = false;
                return;
            }
            if (aura == null) aura = Fx.MakeSprite("GV_TnAvengerAura", Visuals.GlowSprite, Color.clear, 11);
            aura.enabled = true;
            BodyVisibility.SortWithBody(player, aura, true);
            var r = Players.Radius(player);
            // The pulse swings between 0.6 and 1.0, so the aura scale ranges from 2.64 to 4.4
            // times the player radius.
            var pulse = 0.8f + 0.2f * Mathf.Sin(Time.time * 26f);
            aura.transform.position = transform.position;
            aura.transform.localScale = new Vector3(r * 4.4f * pulse, r * 4.4f * pulse, 1f);
            aura.color = TnColors.A(TnColors.Crit, 0.45f * pulse);
            if (Random.value < 0.4f) Fx.Spark((Vector2)transform.position + Random.insideUnitCircle * r,
                Vector2.up * Random.Range(3f, 6f), 0.1f, TnColors.Gold, 0.3f, 13);
        }

        private void OnDisable() { if (aura != null) aura.enabled = false; }

        private void OnDestroy()
        {
            if (stats != null) stats.WasDealtDamageAction -= OnHurt;
            if (aura != null) Destroy(aura.gameObject);
        }
    }
}
