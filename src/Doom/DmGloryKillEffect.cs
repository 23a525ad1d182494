/*
 * Every instance scans the players each 0.1s, on every client, because the scan itself is not
 * limited to the owner. Each staggered enemy is marked with the halo, and the nearest one in range
 * with a clear line is chosen. Only the owner, alive, not stunned and off cooldown, executes that
 * target. It computes a stop point in front of the target and runs DmGloryKill locally and by RPC,
 * which warps the owner there and plays the effects. It then deals unblockable damage above the
 * target's health, heals the owner and grants Blood Punch if present. The gauge members report
 * readiness as one lit or unlit pip.
 */
using System;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Doom
{
    /// <summary>
    /// Glory Kill. An enemy whose health is at or below the threshold is staggered. Extra copies raise
    /// the threshold. The nearest staggered enemy in range is executed, which heals the owner and
    /// grants Blood Punch.
    /// </summary>
    public class DmGloryKillEffect : Technique, IDmGauge
    {
        internal float readyAt;
        float nextScan;

        public int GaugeOrder => 30;
        public int GaugeCount => 1;
        public int GaugeLit => Time.time >= readyAt ? 1 : 0;
        public Color GaugeColor => DmColors.Stagger;

        internal static float Threshold(Player p)
        {
            int c = Copies.Capped<DmGloryKillEffect>(p, DmCfg.GkMaxCopies.Value);
            // Example: threshold 0.2, 0.05 per copy and 3 copies gives 0.2 + 0.05 × 2 = 0.3,
            // clamped to 0..1.
            return Mathf.Clamp01(DmCfg.GkThreshold.Value + Mathf.Max(0f, DmCfg.GkThresholdPerCopy.Value) * (c - 1));
        }

        internal static bool Staggered(Player owner, Player e)
        {
            // At a 0.3 threshold and 100 max health, an enemy at 30 HP or less is staggered. Zero
            // health never counts.
            return DmAim.IsEnemy(owner, e)
                && e.data.health > 0f
                && e.data.health <= Threshold(owner) * Mathf.Max(1f, e.data.maxHealth);
        }

        protected override void Awake()
        {
            base.Awake();
            DmRegistry<DmGloryKillEffect>.All.Add(this);
        }

        internal static void RearmAll()
        {
            // Clears only the cooldown; nothing else is reset.
            DmRegistry<DmGloryKillEffect>.ForEach(g => g.readyAt = 0f);
        }

        void Start() { DmHud.Ensure(player); }

        void OnDestroy() { DmRegistry<DmGloryKillEffect>.All.Remove(this); }

        void Update()
        {
            if (player == null || PlayerManager.instance == null || Time.time < nextScan) return;
            // The scan runs at most every 0.1s, which also paces the stagger halo refresh.
            nextScan = Time.time + 0.1f;
            try
            {
                Player target = null;
                float best = Mathf.Max(1f, DmCfg.GkRange.Value);
                Vector2 me = transform.position;
                foreach (Player e in PlayerManager.instance.players)
                {
                    if (!Staggered(player, e)) continue;
                    // Marking happens before the range check, so every staggered enemy glows, even
                    // those out of reach.
                    DmStaggerFx.Mark(e);
                    float d = Vector2.Distance(me, e.transform.position);
                    // best shrinks as closer targets are found, so the last one kept is the
                    // nearest within range.
                    if (d <= best && DmAim.Clear(me, e.transform.position)) { target = e; best = d; }
                }
                if (target != null && IsLocal && Alive && !data.isStunned && Time.time >= readyAt)
                    Execute(target);
            }
            catch (Exception ex) { DmLog.Warn("Glory Kill", ex); }
        }

        void Execute(Player t)
        {
            readyAt = Time.time + Mathf.Max(0.5f, DmCfg.GkCooldown.Value);

            Vector2 from = transform.position;
            Vector2 at = t.transform.position;
            Vector2 d = (at - from).sqrMagnitude > 0.0001f ? (at - from).normalized : Vector2.right;
            // Stop point: the gap minus both radii and 0.1. Example: target 10 away with radii of
            // 0.5 each gives 10 - 1.1 = 8.9 ahead of the owner.
            float dist = Players.Radius(player) + Players.Radius(t) + 0.1f;
            Vector2 front = Ahead(from, d, Mathf.Max(0f, Vector2.Distance(from, at) - dist));

            // The warp and the cooldown on all copies happen before the damage is applied.
            DmGloryKill(player.playerID, t.playerID, front.x, front.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DmGloryKillEffect), nameof(DmGloryKill), player.playerID, t.playerID, front.x, front.y);

            float hp = t.data.health;
            // Damage is the current health plus the larger of 10 and 20% of max. Example: 25 HP
            // and 100 max gives 25 + 20 = 45, more than the target has.
            DmNet.Unblockable(t, player, d, hp + Mathf.Max(10f, t.data.maxHealth * 0.2f));
            DmNet.Heal(player, Mathf.Max(0f, DmCfg.GkHeal.Value));

            var bp = GetComponent<DmBloodPunchEffect>();
            if (bp != null) bp.Grant();

            DmLog.Once("glory", $"Glory Kill executed player {t.playerID} at {hp:0} HP.");
        }

        [UnboundRPC]
        public static void DmGloryKill(int playerID, int targetID, float x, float y)
        {
            Player p = Players.ById(playerID);
            Player t = Players.ById(targetID);
            // A missing target does not abort; the effects centre on the sent point instead.
            if (p == null || p.data == null || p.data.dead) return;

            // Every copy of this effect, remote ones too, starts the cooldown, so the copies share
            // it and the gauges match the owner's.
            foreach (var fx in p.GetComponents<DmGloryKillEffect>()) fx.readyAt = Time.time + Mathf.Max(0.5f, DmCfg.GkCooldown.Value);

            Vector2 from = p.transform.position;
            // from is captured before the warp, so the beam runs from the old position to the new
            // one.
            Warp.MoveTo(p, new Vector2(x, y));

            Vector2 at = t != null ? (Vector2)t.transform.position : new Vector2(x, y);
            Vector2 d = (at - from).sqrMagnitude > 0.0001f ? (at - from).normalized : Vector2.right;

            Sfx.Play("dm_glory", 1f, UnityEngine.Random.Range(0.95f, 1.05f));

            Fx.Beam(from, new Vector2(x, y), 0.9f, DmColors.A(DmColors.Stagger, 0.6f), 0.2f);
            Fx.Flash(at, 4f, DmColors.A(DmColors.Hot, 0.95f), 0.2f);
            Fx.Ring(at, 0.3f, 4f, DmColors.Stagger, 0.3f);
            Fx.Ring(at, 0.2f, 3f, DmColors.StaggerBlue, 0.24f);
            Fx.Spawn(DmSprites.Fist, at - d * 0.5f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg, 1.2f, 2.2f, Color.white, 0.25f);
            Fx.Sparks(at, d, 160f, 22, 8f, 20f, DmColors.Blood, 0.4f, 0.16f);
            Fx.Sparks(at, -d, 120f, 10, 5f, 12f, DmColors.Stagger, 0.3f, 0.12f);
            Fx.Shake(d * 2.4f);
        }
    }
}
