/*
 * Ultimate ability that marks the nearest enemy and then hits it with a timed series of clone
 * strikes. Cast sizes the storm from clamped config values and starts the Storm coroutine, which
 * applies damage on this client. AhMark and AhClone run here directly and run on other clients
 * through RPCs, so every client draws matching effects. Each live instance is kept in FrRegistry
 * so that StopAll can cancel every running storm.
 */
namespace ElnoTix.Sections.Frames.Ash {
    using System.Collections;
    using UnboundLib;
    using UnboundLib.Networking;
    using UnityEngine;
    using ElnoTix.Core;
    using ElnoTix.Util;
    public class AhBladeStorm : FrAbility
    {
        internal override FrSlot Slot => FrSlot.Ult;
        /// <summary>
        /// Includes the length of the last storm, which is zero before the first cast.
        /// </summary>
        protected override float Cooldown => stormSeconds + AhCfg.BsCooldown.Value;
        internal override Color PipColor => AhColors.Ember;
        private Coroutine storm;
        private float stormSeconds;
        protected override void Awake()
        {
            base.Awake();
            FrRegistry<AhBladeStorm>.All.Add(this);
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            FrRegistry<AhBladeStorm>.All.Remove(this);
        }
        internal static void StopAll()
        {
            FrRegistry<AhBladeStorm>.ForEach((AhBladeStorm b) =>
            {
                if (b.storm != null) {
                    b.StopCoroutine(b.storm);
                }
                b.storm = null;
            });
        }
        protected override bool Cast()
        {
            Vector2 origin = this.transform.position;
            Player target = FrAim.Nearest(base.player, origin, Mathf.Max(3f, AhCfg.BsRange.Value));
            if (target == null) {
                return false;
            }
            int n = Mathf.Clamp(AhCfg.BsStrikes.Value, 1, 8);
            float interval = Mathf.Clamp(AhCfg.BsGap.Value, 0.08f, 1f);
            // Storm length is the number of strikes times the spacing, plus 0.35s. For example, 4
            // × 0.25 + 0.35 = 1.35s.
            this.stormSeconds = n * interval + 0.35f;
            AhMark(base.player.playerID, target.playerID, this.stormSeconds);
            if (Players.Networked) {
                NetworkingManager.RPC_Others(typeof(AhBladeStorm), nameof(AhMark), base.player.playerID, target.playerID, this.stormSeconds);
            }
            // A new cast replaces any storm still running on this instance.
            if (this.storm != null) {
                StopCoroutine(this.storm);
            }
            this.storm = StartCoroutine(Storm(target, n, interval));
            FrLog.Once("ASH", "bladestorm", $"Blade Storm: {n} clone strikes on player {target.playerID}.");
            return true;
        }
        private IEnumerator Storm(Player t, int n, float gap)
        {
            yield return new WaitForSeconds(0.15f);
            int strike = 0;
            // Indices run from 0 through n inclusive, and index n is the final, heavier strike.
            for (; strike <= n; strike++) {
                // Ends early if the target is gone, is no longer an enemy, or the owner is not
                // alive.
                if (t == null || !FrAim.IsEnemy(base.player, t) || !this.Alive) {
                    break;
                }
                bool final = strike == n;
                Vector2 at = t.transform.position;
                // Each strike turns the spawn point a further 137.5 around the target, giving 25,
                // 162.5 and 300 for strikes 0 to 2, placed 2.4 units out.
                float jitter = strike * 137.5f + 25f;
                Vector2 from = at + FrAim.Rotate(Vector2.right, jitter) * 2.4f;
                AhClone(base.player.playerID, from.x, from.y, at.x, at.y, final);
                if (Players.Networked) {
                    NetworkingManager.RPC_Others(typeof(AhBladeStorm), nameof(AhBladeStorm.AhClone), base.player.playerID, from.x, from.y, at.x, at.y, final);
                }
                Vector2 dir = (at - from).normalized;
                float dmg = Dmg(final ? AhCfg.BsFinal.Value : AhCfg.BsDamage.Value);
                // Bleed and knockback follow only when Damage returns true. Only the final strike
                // launches the target, at speed 14 tilted upward.
                if (FrNet.Damage(t, base.player, dir, dmg)) {
                    AhUtil.Bleed(t, base.player, dmg);
                    FrNet.Launch(t, final ? (dir + Vector2.up * 0.5f).normalized * 14f : Vector2.zero, final ? 0.4f : 0f);
                }
                // Skipping the wait after the final strike lets the coroutine clear storm at once.
                if (!final) {
                    yield return new WaitForSeconds(gap);
                }
            }
            this.storm = null;
        }
        private static void Flip(FxSprite fx, bool left)
        {
            var sr = fx != null ? fx.GetComponent<SpriteRenderer>() : null;
            if (sr != null) {
                sr.flipX = left;
            }
        }
        /// <summary>
        /// Runs on each client, and an unknown target id just skips the effect.
        /// </summary>
        [UnboundRPC]
        public static void AhMark(int playerID, int targetID, float seconds)
        {
            Player t = Players.ById(targetID);
            if (t == null) {
                return;
            }
            AhMarkFx.Show(t, seconds);
            Sfx.Play("fr_ah_mark", 0.8f);
        }
        [UnboundRPC]
        public static void AhClone(int playerID, float fx, float fy, float tx, float ty, bool final)
        {
            Vector2 from = new Vector2(fx, fy);
            Vector2 at = new Vector2(tx, ty);
            // Falls back to right when the start and the target nearly coincide, which avoids a
            // zero direction.
            Vector2 dir = (at - from).sqrMagnitude > 0.01f ? (at - from).normalized : Vector2.right;
            Vector2 behind = at + dir * 2.2f;
            var spr = FrFx.Get("ah_clone", Visuals.GlowSprite);
            Flip(Fx.Spawn(spr, from, 0f, 1.7f, 1.8f, FrColors.A(Color.white, 0.9f), 0.22f, 20), dir.x < 0f);
            Flip(Fx.Spawn(spr, behind, 0f, 1.7f, 1.6f, FrColors.A(Color.white, 0.7f), 0.3f, 20), dir.x < 0f);
            Fx.Beam(from, behind, 0.5f, FrColors.A(AhColors.Shadow, 0.55f), 0.2f);
            // Normal strikes draw one cut at 75 from the strike line. The final strike draws two
            // larger cuts at +45 and -45, forming an X.
            AhUtil.Cut(at, FrAim.Rotate(dir, final ? 45f : 75f), final ? 3.2f : 2.2f, final ? 0.2f : 0.13f);
            if (final) {
                AhUtil.Cut(at, FrAim.Rotate(dir, -45f), 3.2f, 0.2f);
            }
            Fx.Flash(at, final ? 2.6f : 1.6f, FrColors.A(AhColors.Crimson, 0.6f), 0.14f);
            Sfx.Play("fr_ah_cut", final ? 0.95f : 0.7f, final ? 0.85f : UnityEngine.Random.Range(1f, 1.2f));
        }
    }
}
