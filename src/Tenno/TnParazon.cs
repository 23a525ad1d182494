/*
 * Executes an enemy when the owner's shot finds that enemy at or below a health fraction. TryMercy
 * runs on the shooter's machine and applies a per-round cooldown. It then runs TnMercyRpc locally
 * and sends it to the other clients, and each client plays the blade, effects and damage. Update
 * separately keeps one mark sprite per qualifying enemy, and TnMercyBlade animates the thrown
 * blade and then destroys itself.
 */
using UnityEngine;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Tenno
{
    // Parazon Mercy: shooting a foe whose HP is at or below the configured fraction executes them.
    // The shooter decides; an RPC then plays the execution and deals the mercy damage on every client.
    public class TnParazon : Technique
    {
        /// <summary>
        /// Records the round in which the cooldown was last used. A mismatch with TnRound.Epoch
        /// means a new round has started.
        /// </summary>
        private int epoch = -1;
        private float readyAt;
        /// <summary>
        /// Holds one reusable mark sprite per enemy player ID. Marks are created on first need and
        /// then only toggled on and off.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, SpriteRenderer> marks
            = new System.Collections.Generic.Dictionary<int, SpriteRenderer>();

        /// <summary>
        /// The fraction is clamped to 0.01–0.95, so a config of 0 or 1 can neither disable
        /// executions nor make them fire at full health.
        /// </summary>
        internal static float Threshold => Mathf.Clamp(TnConfig.ParaThreshold.Value, 0.01f, 0.95f);

        // Called on the shooter's machine.
        internal static void TryMercy(Player shooter, Player target, Vector2 dir)
        {
            var q = shooter.GetComponent<TnParazon>();
            if (q == null || target.data.dead) return;
            // On the first call of a new round, readyAt resets to 0, so the cooldown from the
            // previous round does not carry over.
            if (q.epoch != TnRound.Epoch) { q.epoch = TnRound.Epoch; q.readyAt = 0f; }
            if (Time.time < q.readyAt) return;                     // our execution cooldown, not a bullet cooldown
            // This check comes before the cooldown is set, so shots at enemies above the threshold
            // cost nothing.
            if (TnNet.HealthFraction(target) > Threshold) return;  // misses are free
            // The execution cooldown is never shorter than 0.5 s.
            q.readyAt = Time.time + Mathf.Max(0.5f, TnConfig.ParaCooldown.Value);
            // The damage is three times max health plus 100. For example, max 100 gives 400, which
            // is more than any health at or below max.
            var damage = target.data.maxHealth * 3f + 100f;
            TnMercyRpc(shooter.playerID, target.playerID, damage, dir.x, dir.y);
            if (Players.Networked) UnboundLib.NetworkingManager.RPC_Others(typeof(TnParazon), nameof(TnMercyRpc),
                shooter.playerID, target.playerID, damage, dir.x, dir.y);
            TnLog.First("mercy", $"Parazon Mercy executed player {target.playerID} for the first time (threshold {Threshold * 100f:0}%).");
        }

        // Everyone.
        [UnboundLib.Networking.UnboundRPC]
        public static void TnMercyRpc(int shooterID, int targetID, float damage, float dx, float dy)
        {
            var shooter = Players.ById(shooterID);
            var target = Players.ById(targetID);
            // A target that is missing or already dead gets no effects and no damage, even when
            // the shooter is unknown.
            if (target == null || target.data == null || target.data.dead) return;
            var at = (Vector2)target.transform.position;
            var dir = new Vector2(dx, dy);
            // A near-zero direction falls back to right, so that Normalize and the sparks, shake
            // and damage vector still have a direction.
            if (dir.sqrMagnitude < 0.0001f) dir = Vector2.right;
            dir.Normalize();
            if (shooter != null) TnMercyBlade.Fly(shooter.transform.position, at);
            Sfx.Play("tn_mercy", 1f);
            Fx.Flash(at, 4.5f, TnColors.A(TnColors.Mercy, 0.95f), 0.25f);
            Fx.Ring(at, 0.4f, 5f, TnColors.A(TnColors.White, 0.9f), 0.35f);
            var burst = Fx.Sprite("tn_mercy", 0.5f, 0.5f);
            if (burst != null) Fx.Spawn(burst, at, 0f, 1.6f, 3.2f, Color.white, 0.6f, 21);
            Fx.Beam(at + new Vector2(-1.8f, 1.8f), at + new Vector2(1.8f, -1.8f), 0.35f, TnColors.A(TnColors.White, 0.95f), 0.3f);
            Fx.Beam(at + new Vector2(-1.8f, -1.8f), at + new Vector2(1.8f, 1.8f), 0.35f, TnColors.A(TnColors.Mercy, 0.95f), 0.3f);
            Fx.Sparks(at, dir, 360f, 16, 8f, 16f, TnColors.Mercy, 0.4f, 0.14f);
            Fx.Shake(dir * 2f);
            try
            {
                // The damage is dealt inside the RPC on every client, and the try/catch keeps a
                // failure there from escaping the RPC handler.
                if (damage > 0f && target.data.healthHandler != null)
                    target.data.healthHandler.TakeDamage(dir * damage, at, null, shooter, true, true);
            }
            catch (System.Exception ex) { TnLog.Warn("mercy", $"Mercy damage failed: {ex.Message}"); }
        }

        // Each client keeps a mark over any revealed qualifying enemy so even the Parazon holder sees
        // why the shot will execute. Marks are visuals only; detection never depends on them.
        private void Update()
        {
            var pm = PlayerManager.instance;
            if (pm == null || player == null) return;
            var show = Alive && BodyVisibility.Visible(player);
            for (int i = 0; i < pm.players.Count; i++)
            {
                var e = pm.players[i];
                if (e == null || e == player) continue;
                // An enemy is marked only while the owner is alive and visible, the enemy can be
                // hit, the enemy is at or below the threshold, and the enemy is visible.
                var q = show && TnNet.Hittable(player, e) && TnNet.HealthFraction(e) <= Threshold
                    && BodyVisibility.Visible(e);
                marks.TryGetValue(e.playerID, out var m);
                if (!q) { if (m != null) m.enabled = false; continue; }
                if (m == null)
                {
                    // Falls back to the star sprite when the mercy art is not available.
                    var face = Fx.Sprite("tn_mercy", 0.5f, 0.5f) ?? Visuals.StarSprite;
                    m = Fx.MakeSprite("GV_TnMercyMark", face, Color.white, 24);
                    marks[e.playerID] = m;
                    TnLog.First("mercy_mark", "Parazon marked an enemy under the Mercy threshold for the first time.");
                }
                m.enabled = true;
                // The height offset scales with the enemy's size, so the mark stays above larger
                // bodies.
                var s = Mathf.Abs(e.transform.lossyScale.x);
                // The pulse runs from 0.7 to 1.0, which gives a scale of 0.56–0.8 and an alpha of
                // 0.925–1.0.
                var pulse = 0.85f + 0.15f * Mathf.Sin(Time.time * 9f);
                m.transform.position = e.transform.position
                    + new Vector3(0f, 1.5f * s + 0.08f * Mathf.Sin(Time.time * 3f), 0f);
                m.transform.localScale = new Vector3(0.8f * pulse, 0.8f * pulse, 1f);
                m.color = new Color(1f, 1f, 1f, 0.75f + 0.25f * pulse);
            }
        }

        private void OnDisable()
        {
            // The marks are hidden but kept, so re-enabling the component reuses them.
            foreach (var m in marks.Values) if (m != null) m.enabled = false;
        }

        private void OnDestroy()
        {
            foreach (var m in marks.Values) if (m != null) Destroy(m.gameObject);
            marks.Clear();
        }
    }

    // The execution blade: flies from the shooter to the victim trailing a chain, then fades.
    // Spawned on every client from the execution RPC; no network components.
    public class TnMercyBlade : MonoBehaviour
    {
        /// <summary>
        /// Time, in seconds, for the blade to reach the target. After that it holds for Hold
        /// seconds, so the whole effect lasts 0.41 s.
        /// </summary>
        private const float Travel = 0.16f;
        private const float Hold = 0.25f;
        private Vector2 from, to;
        private float age;
        private SpriteRenderer blade, chain;

        /// <summary>
        /// The new object destroys itself in Update once its time runs out. The blade and chain
        /// sprites are separate objects that OnDestroy removes with it.
        /// </summary>
        internal static void Fly(Vector2 from, Vector2 to)
        {
            var go = new GameObject("GV_TnMercyBlade");
            var b = go.AddComponent<TnMercyBlade>();
            b.from = from;
            b.to = to;
            b.chain = Fx.MakeSprite("GV_TnMercyChain", Fx.BeamSprite, TnColors.A(TnColors.Mercy, 0.8f), 18);
            b.blade = Fx.MakeSprite("GV_TnMercyBladeSprite", Fx.Sprite("tn_blade", 0.5f, 0.5f) ?? Visuals.StarSprite, Color.white, 20);
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= Travel + Hold) { Destroy(gameObject); return; }
            var t = Mathf.Clamp01(age / Travel);
            // Smoothstep eases the movement in and out. For example, t = 0.25 maps to 0.156 and t
            // = 0.5 maps to 0.5.
            var p = Vector2.Lerp(from, to, t * t * (3f - 2f * t)); // smoothstep: eases in and out
            var d = to - from;
            var angle = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            // Alpha stays at 1 during travel and then falls linearly to 0 across the hold.
            var fade = age > Travel ? 1f - (age - Travel) / Hold : 1f;
            if (blade != null)
            {
                blade.transform.position = p;
                blade.transform.rotation = Quaternion.Euler(0f, 0f, angle);
                blade.transform.localScale = new Vector3(1.6f, 1.6f, 1f);
                blade.color = new Color(1f, 1f, 1f, fade);
            }
            if (chain != null)
            {
                // The chain is stretched from the origin to the blade's current position, so it
                // grows with the blade.
                Fx.Stretch(chain, from, p, 0.12f);
                chain.color = TnColors.A(TnColors.Mercy, 0.8f * fade);
            }
        }

        private void OnDestroy()
        {
            if (blade != null) Destroy(blade.gameObject);
            if (chain != null) Destroy(chain.gameObject);
        }
    }
}
