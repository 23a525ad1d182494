/*
 * Sets foes on fire and tracks their burn damage over time. TfPyro.TickFor turns the number of
 * Pyro copies a dealer holds into damage per tick. TfBurns keeps one burn per target playerID.
 * Ignite starts or refreshes a burn, hooks Step into TfRunner.Tick the first time it runs, and
 * sends the fire effect to every client through TfBurnNet. Step deals a tick when each burn's
 * interval comes due and drops burns that have ended. TfPyroBullet only draws the glow and ember
 * trail on a bullet.
 */
using System;
using System.Collections.Generic;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnityEngine;

namespace ElnoTix.Sections.TheFinals
{
    // ===== pyro =========================================================================

    /// <summary>Your hits set foes on fire. Stackable: each extra Pyro copy adds
    /// PyPerCopy to the burn damage, up to PyMaxCopies copies of scaling.</summary>
    public class TfPyroCard : ComponentCard<TfPyro>
    {
        protected override string Art => "tf_pyro";

        protected override string Section => "THE FINALS";

        protected override bool AllowMultiple => true;

        protected override string GetTitle() => "Pyro Grenade";

        protected override string GetDescription() =>
            "Your hits set foes on fire. RPG-7 blasts ignite them too.";

        protected override CardInfoStat[] GetStats() =>
            new[]
            {
                S.Good("Burn", TfText.PerSec(TfConfig.PyTick.Value
                    / Mathf.Max(0.05f, TfConfig.PyInterval.Value))),
                S.Good("Duration", TfText.Sec(TfConfig.PyBurn.Value)),
                S.Good("Per copy", "+" + TfText.Pct01(Mathf.Max(0f, TfConfig.PyPerCopy.Value)))
            };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    public class TfPyro : MonoBehaviour
    {
        internal const string CardName = "Pyro Grenade";

        /// <summary>DoT damage per tick for this player's loadout, capped stacking.</summary>
        internal static float TickFor(Player p)
        {
            // Copies are clamped between 1 and PyMaxCopies, so a count of 0 still scales as one
            // copy. With PyTick 4, PyPerCopy 0.25 and 3 copies, the result is 4 × 1.5 = 6.
            int copies = Mathf.Clamp(Cards.Copies.Of<TfPyro>(p), 1,
                Mathf.Max(1, TfConfig.PyMaxCopies.Value));
            return Mathf.Max(0f, TfConfig.PyTick.Value)
                * (1f + Mathf.Max(0f, TfConfig.PyPerCopy.Value) * (copies - 1));
        }
    }

    /// <summary>A pyro bullet: throbbing orange glow with ember motes drifting up behind it.</summary>
    public class TfPyroBullet : MonoBehaviour
    {
        private SpriteRenderer ember;
        private float trail;

        internal void Init()
        {
            ember = Fx.MakeSprite("GV_TfPyroEmber", Visuals.GlowSprite,
                TfColors.A(TfColors.Orange, 0.75f), 15, transform);
            ember.transform.localPosition = Vector3.zero;
        }

        private void Update()
        {
            if (ember == null) return;
            Vector3 ls = transform.lossyScale;
            // Divides out the parent's x scale so the ember keeps its world size.
            float fix = Mathf.Abs(ls.x) > 0.001f ? 1f / Mathf.Abs(ls.x) : 1f;
            float throb = (0.8f + 0.2f * Mathf.Sin(Time.time * 45f)) * fix;
            ember.transform.localScale = new Vector3(throb, throb, 1f);

            // Leaves a rising ember mote every 0.04 s.
            trail -= Time.deltaTime;
            if (trail <= .0f)
            {
                trail = 0.04f;
                Fx.Drift(Visuals.GlowSprite, transform.position,
                    Vector2.up * 1.2f, 0.28f,
                    TfColors.A(TfColors.Orange, 0.6f), 0.3f, 0f);
            }
        }
    }

    // ===== burns ==========================================================================

    /// <summary>Burn ledger: tracks burning players and deals their damage ticks.</summary>
    internal static class TfBurns
    {
        private sealed class Burn
        {
            public Player Dealer;
            public float Until, Next, Tick;
        }

        /// <summary>
        /// Keyed by target playerID, so a target carries one burn; a later ignite replaces its
        /// dealer and tick.
        /// </summary>
        private static readonly Dictionary<int, Burn> Live = new Dictionary<int, Burn>();
        private static bool hooked;

        /// <summary>Starts or refreshes a burn on the target and shows the fire on every client.</summary>
        internal static void Ignite(Player dealer, Player target)
        {
            if (dealer == null || target == null || target.data == null || target.data.dead) return;
            // Hooks Step lazily, and only once, on the first ignite.
            if (!hooked)
            {
                hooked = true;
                TfRunner.Ensure();
                TfRunner.Tick += Step;
            }

            float seconds = Mathf.Max(0.2f, TfConfig.PyBurn.Value);
            // An existing burn keeps its Next, so refreshing it does not delay the next tick; a
            // new burn first ticks one interval after ignition.
            if (!Live.TryGetValue(target.playerID, out var b))
            {
                b = new Burn { Next = Time.time + Mathf.Max(0.05f, TfConfig.PyInterval.Value) };
                Live[target.playerID] = b;
            }
            b.Dealer = dealer;
            b.Until = Time.time + seconds;
            // Tick damage comes from the dealer's copies at the moment of ignition.
            b.Tick = TfPyro.TickFor(dealer);

            // Runs the effect locally, then sends it to the other clients only.
            TfBurnNet.RPCA_TfBurnFx(target.playerID, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(TfBurnNet), nameof(TfBurnNet.RPCA_TfBurnFx),
                    target.playerID, seconds);
            TfLog.First("ignite", "Pyro Grenade ignited an enemy for the first time.");
        }

        private static void Step()
        {
            if (Live.Count == 0) return;
            // Ended burns are collected and removed after the loop, since the dictionary cannot
            // change while it is being enumerated.
            List<int> dead = null;
            float interval = Mathf.Max(0.05f, TfConfig.PyInterval.Value);
            foreach (var kv in Live)
            {
                Player p = Players.ById(kv.Key);
                Burn b = kv.Value;
                // A missing, dead or inactive target, or an expired burn, is dropped without a
                // final tick.
                if (p == null || p.data == null || p.data.dead
                    || !p.gameObject.activeInHierarchy || Time.time >= b.Until)
                {
                    (dead ?? (dead = new List<int>())).Add(kv.Key);
                    continue;
                }
                if (Time.time < b.Next) continue;
                b.Next = Time.time + interval;
                HealthHandler h = p.data.healthHandler;
                if (h != null && b.Tick > 0f)
                    h.CallTakeDamage(Vector2.up * b.Tick, p.transform.position,
                        null, b.Dealer, true);
            }
            if (dead != null)
                foreach (int id in dead) Live.Remove(id);
        }

        /// <summary>Forgets every burn and removes every fire visual.</summary>
        internal static void ClearAll()
        {
            Live.Clear();
            foreach (var f in UnityEngine.Object.FindObjectsOfType<TfBurning>())
                UnityEngine.Object.Destroy(f);
        }
    }

    /// <summary>Shows the burning visual on a player; sent to every client.</summary>
    public static class TfBurnNet
    {
        [UnboundLib.Networking.UnboundRPC]
        public static void RPCA_TfBurnFx(int targetID, float seconds)
        {
            Player p = Players.ById(targetID);
            if (p == null || p.data == null || p.data.dead) return;
            // Reuses the fire component if present, so a repeat ignite only refreshes its time.
            var f = p.GetComponent<TfBurning>() ?? p.gameObject.AddComponent<TfBurning>();
            f.Refresh(seconds);
        }
    }
}
