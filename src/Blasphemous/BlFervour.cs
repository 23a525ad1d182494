/*
 * Stores a Fervour value for each player in static dictionaries keyed by playerID, and connects it
 * to damage, to network updates and to a drawn bar. Two Harmony postfixes on HealthHandler turn
 * damage dealt and damage taken into Add calls on the owner's machine. Add and TrySpend both go
 * through Set, which clamps the value and marks the id dirty. FlushAll sends dirty values to other
 * clients through BlRpcFervour once the throttle allows, while a spend is sent at once.
 * BlFervourBar reads Get every frame.
 */
using System.Collections.Generic;
using ElnoTix.Util;
using UnboundLib;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous
{
    // The card's energy: a 0..Max pool every player whose deck has a Fervour card holds. Dealing
    // and taking damage fill it; the cards spend it. Each player's value is changed on its own
    // machine and sent to the others in small throttled updates. The value drops back to the
    // starting amount when a new point starts.
    public static class BlFervour
    {
        /// <summary>
        /// A missing id reads as 0 through Get. For remote players, only BlRpcFervour and ResetFor
        /// write here.
        /// </summary>
        static readonly Dictionary<int, float> Values = new Dictionary<int, float>();
        /// <summary>
        /// The baseline for the SendStep test; a missing id reads 0.
        /// </summary>
        static readonly Dictionary<int, float> LastSent = new Dictionary<int, float>();
        /// <summary>
        /// The earliest Time.time for a non-forced send; a missing id reads 0, so the first send is
        /// not held back.
        /// </summary>
        static readonly Dictionary<int, float> NextSend = new Dictionary<int, float>();
        static readonly HashSet<int> Dirty = new HashSet<int>();
        /// <summary>
        /// A throttled send needs 0.12 s since the last send and a change of at least 3, unless the
        /// value is at 0 or Max. For example, going from 40 to 42.5 stays queued, while reaching 43
        /// goes out once the gap has passed.
        /// </summary>
        const float SendGap = 0.12f, SendStep = 3f;
        /// <summary>
        /// While true, BlFervourDealtPatch credits nothing.
        /// </summary>
        internal static bool SuppressGain;

        /// <summary>
        /// Flooring at 1 keeps the bar's division and the 0..Max clamps away from zero or an
        /// inverted range.
        /// </summary>
        internal static float Max => Mathf.Max(1f, BlConfig.FervourMax.Value);

        /// <summary>
        /// A player counts as a user if it has any of these five components; gains, the start value
        /// and the bar depend on this test.
        /// </summary>
        internal static bool Uses(Player p) => p != null &&
            (p.GetComponent<BlTaranto>() != null || p.GetComponent<BlAubade>() != null || p.GetComponent<BlDebla>() != null
                || p.GetComponent<BlCante>() != null || p.GetComponent<BlApodictic>() != null);

        internal static float Get(Player p) => p != null && Values.TryGetValue(p.playerID, out float v) ? v : 0f;

        internal static void Add(Player p, float amount)
        {
            // Only the owner's machine changes its own value, and zero or negative amounts are
            // ignored.
            if (p == null || amount <= 0f || !Players.IsLocal(p.data)) return;
            float before = Get(p);
            Set(p, Mathf.Min(Max, before + amount));
            if (before < Max && Get(p) >= Max) BlLog.Once("fervourfull", "Fervour filled to max for the first time.");
        }

        internal static bool TrySpend(Player p, float cost)
        {
            if (p == null || !Players.IsLocal(p.data)) return false;
            cost = Mathf.Max(0f, cost);
            // The 0.001 slack lets 11.9995 pay a cost of 12; a negative cost counts as 0, and a
            // failed spend changes nothing.
            if (Get(p) + 0.001f < cost) return false;
            Set(p, Get(p) - cost);
            // Sent at once, skipping the throttle, so other clients see the spend right away.
            Flush(p, force: true);
            return true;
        }

        /// <summary>
        /// Makes the same test as TrySpend without spending anything; on a remote player it reads
        /// the last received value.
        /// </summary>
        internal static bool Has(Player p, float cost) => Get(p) + 0.001f >= Mathf.Max(0f, cost);

        /// <summary>
        /// Every local change passes through here, so stored values stay within 0..Max and the id
        /// is queued for FlushAll.
        /// </summary>
        static void Set(Player p, float v) { Values[p.playerID] = Mathf.Clamp(v, 0f, Max); Dirty.Add(p.playerID); }

        internal static void ResetFor(Player p, bool newPoint)   // newPoint = a new point/round is starting
        {
            if (p == null) return;
            if (!newPoint) return;   // another card refreshing the card pool mid-point must not wipe the starting Fervour
            // The start value is written without marking the id dirty, so this write by itself
            // sends nothing.
            Values[p.playerID] = Uses(p) ? Mathf.Clamp(BlConfig.FervourStart.Value, 0f, Max) : 0f;
            // With the baseline removed, the next change is compared against 0.
            LastSent.Remove(p.playerID);
            Dirty.Remove(p.playerID);
            if (Uses(p)) EnsureBar(p);
        }

        internal static void FlushAll()
        {
            if (Dirty.Count == 0) return;
            // The set is copied because Flush removes ids from it during the loop.
            foreach (int id in new List<int>(Dirty))
            {
                Player p = Players.ById(id);
                if (p == null) { Dirty.Remove(id); continue; }
                Flush(p, force: false);
            }
        }

        static void Flush(Player p, bool force)
        {
            int id = p.playerID;
            if (!Players.IsLocal(p.data)) { Dirty.Remove(id); return; }
            float v = Get(p);
            LastSent.TryGetValue(id, out float prev);
            NextSend.TryGetValue(id, out float next);
            // Hitting 0 or Max always counts as big enough, so empty and full states are never
            // held back by SendStep.
            bool bigEnoughChange = Mathf.Abs(v - prev) >= SendStep || v <= 0f || v >= Max;
            if (!force && (Time.time < next || !bigEnoughChange)) return;
            Dirty.Remove(id);
            LastSent[id] = v;
            NextSend[id] = Time.time + SendGap;
            // Offline, the bookkeeping still runs but no RPC is sent.
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(BlFervour), nameof(BlRpcFervour), id, v);
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void BlRpcFervour(int playerID, float value)
        {
            Player p = Players.ById(playerID);
            // A message about the local player is ignored, so the owner's own value is never
            // overwritten.
            if (p == null || Players.IsLocal(p.data)) return;
            Values[playerID] = Mathf.Clamp(value, 0f, Max);
            BlLog.Once("fervourrpc", "Received a Fervour update from another client.");
        }

        internal static void EnsureBar(Player p)
        {
            if (p == null || !BlConfig.FervourBar.Value) return;
            if (p.GetComponent<BlFervourBar>() == null) p.gameObject.AddComponent<BlFervourBar>();
        }
    }

    // A small gold bar under a Fervour-user's body. It turns towards a holy glow and pulses once
    // the bar is full.
    public class BlFervourBar : MonoBehaviour
    {
        const float Width = 1.6f, Height = 0.12f;
        /// <summary>
        /// shown is the displayed fill fraction, eased toward the real one; nextCheck limits the
        /// user test to twice a second.
        /// </summary>
        Player player; SpriteRenderer back, fill; float shown, nextCheck;

        void Awake()
        {
            player = GetComponent<Player>();
            // Sorting orders 30 and 31 keep the fill drawn above its backing.
            back = BlFx.Make("FervourBack", Core.Fx.BeamSprite, BlColors.A(BlColors.Ink, 0.75f), 30);
            fill = BlFx.Make("FervourFill", Core.Fx.BeamSprite, BlColors.Gold, 31);
        }

        void LateUpdate()
        {
            if (player == null || back == null || fill == null) return;
            if (Time.time >= nextCheck)   // a card that got dropped (revive, reroll) must drop the bar too
            {
                nextCheck = Time.time + 0.5f;
                if (!BlFervour.Uses(player)) { Destroy(this); return; }
            }
            // Hidden while the body is hidden or while the player has a BlMeaCulpa component.
            bool visible = Core.BodyVisibility.Visible(player) && GetComponent<BlMeaCulpa>() == null;
            back.enabled = fill.enabled = visible;
            if (!visible) return;
            float target = BlFervour.Get(player) / BlFervour.Max;
            // Moves 2.5 bar-widths per second, so an empty-to-full jump takes 0.4 s.
            shown = Mathf.MoveTowards(shown, target, Time.deltaTime * 2.5f);
            float r = Players.Radius(player);
            // The left end, centred under the body and 0.35 below its radius.
            Vector2 a = (Vector2)player.transform.position + Vector2.down * (r + 0.35f) + Vector2.left * Width * 0.5f;
            Core.Fx.Stretch(back, a, a + Vector2.right * Width, Height + 0.06f);
            // A 0.02 minimum keeps a sliver showing when the pool is empty.
            float w = Mathf.Max(0.02f, Width * shown);
            Core.Fx.Stretch(fill, a, a + Vector2.right * w, Height);
            // Judged on the real value, so the pulse can start before the eased fill has caught
            // up.
            bool full = target >= 0.999f;
            float pulse = full ? 0.75f + 0.25f * Mathf.Sin(Time.time * 10f) : 1f;   // a full bar throbs
            // When full, alpha swings between 0.5 and 1.0 and the colour sits halfway from gold to
            // holy.
            fill.color = BlColors.A(Color.Lerp(BlColors.Gold, BlColors.Holy, full ? 0.5f : 0f), pulse);
        }

        /// <summary>
        /// LateUpdate stops while the component is disabled, so the sprites are hidden here.
        /// </summary>
        void OnDisable() { if (back != null) back.enabled = false; if (fill != null) fill.enabled = false; }
        /// <summary>
        /// The sprites are separate objects, so they are destroyed together with the component.
        /// </summary>
        void OnDestroy() { if (back != null) Destroy(back.gameObject); if (fill != null) Destroy(fill.gameObject); }
    }

    // Fervour earned by dealing damage to an enemy; the dealer's own machine adds it.
    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.CallTakeDamage))]
    static class BlFervourDealtPatch
    {
        /// <summary>
        /// Harmony passes the private data field in as ___data; the length of the damage vector is
        /// the amount credited.
        /// </summary>
        static void Postfix(Vector2 damage, Player damagingPlayer, CharacterData ___data)
        {
            if (BlFervour.SuppressGain || damagingPlayer == null || ___data == null) return;
            try
            {
                Player victim = ___data.player;
                // Hitting yourself or a teammate earns nothing.
                if (victim == null || victim == damagingPlayer || victim.teamID == damagingPlayer.teamID) return;
                if (___data.dead) return;                     // blood spent on a body isn't fire
                if (!Players.IsLocal(damagingPlayer.data) || BlNet.Blocking(victim)) return;
                if (!BlFervour.Uses(damagingPlayer)) return;
                BlFervour.Add(damagingPlayer, damage.magnitude * Mathf.Max(0f, BlConfig.FervourPerDamage.Value));
                BlLog.Once("fervourgain", "Fervour earned from damage dealt for the first time.");
            }
            catch (System.Exception e) { BlLog.Warn("fervourdealt", "Fervour (dealt): " + e.Message); }
        }
    }

    // Fervour also builds from taking damage (penance); an enemy's hit also wakes the Aubade card.
    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.DoDamage))]
    static class BlFervourTakenPatch
    {
        /// <summary>
        /// Captures health before DoDamage, so the postfix measures what was actually lost.
        /// </summary>
        static void Prefix(CharacterData ___data, out float __state) => __state = ___data != null ? ___data.health : 0f;

        static void Postfix(Player damagingPlayer, CharacterData ___data, float __state)
        {
            if (___data == null) return;
            try
            {
                // For example, going from 100 to 72 is 28 taken, which gives 4.2 Fervour at 0.15.
                float taken = __state - ___data.health;
                if (taken <= 0.01f || !Players.IsLocal(___data)) return;
                Player p = ___data.player;
                if (p == null || !BlFervour.Uses(p)) return;
                BlFervour.Add(p, taken * Mathf.Max(0f, BlConfig.FervourPerDamageTaken.Value));
                BlAubade aubade = p.GetComponent<BlAubade>();
                // Fervour is credited even with no damagingPlayer, but only a player from another
                // team wakes the Aubade.
                if (aubade != null && damagingPlayer != null && damagingPlayer != p && damagingPlayer.teamID != p.teamID)
                    aubade.OnHurt(damagingPlayer);
            }
            catch (System.Exception e) { BlLog.Warn("fervourtaken", "Fervour (taken): " + e.Message); }
        }
    }
}
