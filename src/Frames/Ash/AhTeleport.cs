/*
 * Air-jump ability that teleports the caster beside the nearest enemy and strikes it shortly
 * after. Cast picks a free landing spot and runs AhBlink here and on other clients, which moves
 * the player and draws the bursts. It then cuts the caster's velocity and starts Finisher. After
 * 0.08s, Finisher deals damage and sends AhAsh.AhHitFx to every client.
 */
namespace ElnoTix.Sections.Frames.Ash {
    using System.Collections;
    using UnboundLib;
    using UnboundLib.Networking;
    using UnityEngine;
    using ElnoTix.Core;
    using ElnoTix.Util;
    public class AhTeleport : FrAbility
    {
        internal override FrSlot Slot => FrSlot.AirJump;
        protected override float Cooldown => AhCfg.TpCooldown.Value;
        internal override Color PipColor => AhColors.Steel;
        protected override bool Cast()
        {
            Vector2 origin = this.transform.position;
            // Range is never below 3 units, and without a target the cast fails.
            Player target = FrAim.Nearest(base.player, origin, Mathf.Max(3f, AhCfg.TpRange.Value));
            if (target == null) {
                return false;
            }
            Vector2 tPos = target.transform.position;
            Vector2 to = tPos - origin;
            // side points horizontally from the caster toward the target, with an x of exactly 0
            // counted as right, so positive offsets land on the far side. For example, a caster at
            // x 0 and a target at x 5 give a first candidate 1.7 to the right of the target.
            Vector2 side = to.sqrMagnitude > 0.01f ? new Vector2(Mathf.Sign(to.x == 0f ? 1f : to.x), 0f) : Vector2.right;
            Vector2[] candidates = new Vector2[] {
                side * 1.7f,
                side * 1.7f + Vector2.up * 0.8f,
                Vector2.up * 2f,
                -side * 1.7f,
                side * 2.6f,
                -side * 2.6f + Vector2.up
            };
            // If FrAim.FreeSpot yields no spot for these offsets with 0.55, the caster lands 1.8
            // units above the target.
            if (!FrAim.FreeSpot(tPos, candidates, 0.55f, out var dest)) {
                dest = tPos + Vector2.up * 1.8f;
            }
            AhBlink(base.player.playerID, origin.x, origin.y, dest.x, dest.y);
            if (Players.Networked) {
                NetworkingManager.RPC_Others(typeof(AhTeleport), nameof(AhBlink), base.player.playerID, origin.x, origin.y, dest.x, dest.y);
            }
            Warp.ScaleVelocity(base.player, 0.1f);
            base.StartCoroutine(Finisher(target, dest));
            FrLog.Once("ASH", "teleport", $"Teleport: behind player {target.playerID}.");
            return true;
        }
        private IEnumerator Finisher(Player t, Vector2 from)
        {
            yield return new WaitForSeconds(0.08f);
            if (t == null || !FrAim.IsEnemy(base.player, t) || !this.Alive) {
                yield break;
            }
            // Direction runs from the landing spot to the target's current position, falling back
            // to right when the two overlap.
            Vector2 dir = ((Vector2)t.transform.position - from).normalized;
            if (dir.sqrMagnitude < 0.01f) {
                dir = Vector2.right;
            }
            float dmg = Dmg(AhCfg.TpDamage.Value);
            AhAsh.AhHitFx(base.player.playerID, t.transform.position.x, t.transform.position.y, dir.x, dir.y);
            if (Players.Networked) {
                NetworkingManager.RPC_Others(typeof(AhAsh), nameof(AhAsh.AhHitFx), base.player.playerID, t.transform.position.x, t.transform.position.y, dir.x, dir.y);
            }
            // Bleed and launch need Damage to return true. The launch is tilted upward, and a
            // negative TpLaunch counts as zero.
            if (FrNet.Damage(t, base.player, dir, dmg)) {
                AhUtil.Bleed(t, base.player, dmg);
                FrNet.Launch(t, (dir + Vector2.up * 0.35f).normalized * Mathf.Max(0f, AhCfg.TpLaunch.Value), 0.35f);
            }
        }
        [UnboundRPC]
        public static void AhBlink(int playerID, float ax, float ay, float bx, float by)
        {
            Player p = Players.ById(playerID);
            if (p == null) {
                return;
            }
            Vector2 from = new Vector2(ax, ay);
            Vector2 to = new Vector2(bx, by);
            // The move happens inside the RPC, so every client, including the caster's, relocates
            // the player.
            Warp.MoveTo(p, to);
            foreach (Vector2 burst in new Vector2[] { from, to }) {
                // Seven particles at each end alternate between smoke and crimson, starting with
                // smoke.
                for (int i = 0; i < 7; i++) {
                    Fx.Drift(FrFx.Get("ah_smoke", Visuals.GlowSprite), burst + UnityEngine.Random.insideUnitCircle * 0.5f, UnityEngine.Random.insideUnitCircle * 4f, UnityEngine.Random.Range(0.8f, 1.4f), FrColors.A(i % 2 == 0 ? AhColors.Smoke : AhColors.Crimson, 0.7f), 0.6f, 60f, 21);
                }
                Fx.Flash(burst, 1.8f, FrColors.A(AhColors.Crimson, 0.55f), 0.15f);
            }
            Fx.Beam(from, to, 0.08f, FrColors.A(AhColors.Steel, 0.5f), 0.12f);
            Sfx.Play("fr_ah_blink", 0.85f);
        }
    }
}
