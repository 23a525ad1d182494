/*
 * Implements Ash's block ability, which throws seeking shurikens, and the bleed passive fed by
 * IFrDealt. Cast picks a target and a projectile id on the caster's machine, then runs AhThrow
 * locally and sends the same arguments to other players, so each machine spawns matching
 * projectiles. A shuriken hit deals scaled damage, may start a bleed, and broadcasts AhHitFx for
 * the slash effect. AhUtil holds the bleed rule and the cut visual that the hit effects use.
 */
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;

namespace ElnoTix.Sections.Frames.Ash
{
    // ---- Block: Shuriken — 2-throw seeking shuriken. ----

    public class AhAsh : FrAbility, IFrDealt
    {
        internal override FrSlot Slot { get { return FrSlot.Tap; } }
        protected override float Cooldown { get { return AhCfg.ShCooldown.Value; } }
        internal override Color PipColor { get { return AhColors.Crimson; } }

        /// <summary>
        /// Passive bleed. Only gun hits of at least 1 damage start one, and AhUtil.Bleed scales the
        /// hit by BleedShare.
        /// </summary>
        public void Dealt(Player victim, bool gun, float damage)
        {
            if (!gun || damage < 1f) return;
            AhUtil.Bleed(victim, player, damage);
            FrLog.Once("ASH", "bleed", "Ash: a bullet hit opened a bleed.");
        }

        /// <summary>
        /// The throw starts 0.7 units ahead of the player along the aim. The target is the nearest
        /// foe in a 100° cone, with the seek range floored at 3. A null target is sent as -1.
        /// </summary>
        protected override bool Cast()
        {
            Vector2 aim = Aim;
            Vector2 from = Technique.Ahead(transform.position, aim, 0.7f);
            Player target = FrAim.NearestInCone(player, from, aim,
                Mathf.Max(3f, AhCfg.ShRange.Value), 100f, false);
            int count = Mathf.Clamp(AhCfg.ShCount.Value, 1, 6);
            int id = FrProj.NewId(player);
            AhThrow(player.playerID, id, from.x, from.y, aim.x, aim.y,
                target != null ? target.playerID : -1, count);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(AhAsh), "AhThrow", player.playerID, id, from.x, from.y, aim.x, aim.y,
                    target != null ? target.playerID : -1, count);
            FrLog.Once("ASH", "shuriken", "Shuriken: " + count + " thrown.");
            return true;
        }

        /// <summary>
        /// This is an RPC entry point, so the count is clamped again here for values arriving from
        /// other machines.
        /// </summary>
        [UnboundRPC]
        public static void AhThrow(int playerID, int id, float x, float y, float dx, float dy, int targetID, int count)
        {
            var p = Players.ById(playerID);
            if (p == null) return;
            count = Mathf.Clamp(count, 1, 6);
            var target = targetID >= 0 ? Players.ById(targetID) : null;
            var dir = new Vector2(dx, dy).normalized;
            for (int i = 0; i < count; i++)
            {
                // The shurikens fan evenly across 28°. With 3 shurikens, i/(2) gives 0, 0.5 and 1,
                // so the spreads are -14°, 0° and 14°. A single shuriken flies straight.
                float spread = count == 1 ? 0f : Mathf.Lerp(-14f, 14f, i / (float)(count - 1));
                var shot = FrAim.Rotate(dir, spread) * Mathf.Max(5f, AhCfg.ShSpeed.Value);
                // Each shuriken gets its own id, id × 8 + i. Because i stays below 6, the ids from
                // one throw fit within one block of 8.
                var pr = FrProj.Spawn(id * 8 + i, p, new Vector2(x, y), shot,
                    FrFx.Get("ah_shuriken", Visuals.StarSprite), 0.75f, Color.white, FrColors.A(AhColors.Crimson, 0.5f));
                pr.Homing = target;
                pr.Turn = Mathf.Max(0f, AhCfg.ShTurn.Value);
                pr.Life = 1.5f;
                pr.Radius = 0.35f;
                pr.Align = false;
                pr.Spin = 1100f;
                pr.Trail = FrColors.A(AhColors.Crimson, 0.7f);
                pr.OnWall = delegate(FrProj q, Vector2 at, Vector2 nrm)
                {
                    Fx.Sparks(at, nrm, 90f, 6, 4f, 10f, AhColors.Steel, 0.2f, 0.09f);
                };
                pr.OnPlayer = delegate(FrProj q, Player victim)
                {
                    // Damage is ShDamage times the owner's gun scale. A bleed follows only if
                    // FrNet.Damage reports that the hit landed.
                    float d = Mathf.Max(0f, AhCfg.ShDamage.Value) * FrNet.GunScale(q.Owner);
                    if (FrNet.Damage(victim, q.Owner, q.Vel, d))
                        AhUtil.Bleed(victim, q.Owner, d);
                    AhHitFx(q.Owner.playerID, victim.transform.position.x, victim.transform.position.y, q.Vel.x, q.Vel.y);
                    if (Players.Networked)
                        NetworkingManager.RPC_Others(typeof(AhAsh), "AhHitFx",
                            q.Owner.playerID, victim.transform.position.x, victim.transform.position.y, q.Vel.x, q.Vel.y);
                };
            }
            Sfx.Play("fr_ah_throw", 0.8f, UnityEngine.Random.Range(0.95f, 1.08f));
        }

        [UnboundRPC]
        public static void AhHitFx(int playerID, float x, float y, float dx, float dy)
        {
            var d = new Vector2(dx, dy);
            // The cut is drawn across the shuriken's path, perpendicular to its velocity. When the
            // velocity is near zero, it falls back to a vertical cut.
            AhUtil.Cut(new Vector2(x, y), d.sqrMagnitude > 0.01f ? FrAim.Rotate(d.normalized, 90f) : Vector2.up, 1.6f, 0.12f);
            Sfx.Play("fr_ah_cut", 0.6f, UnityEngine.Random.Range(1f, 1.15f));
        }
    }

    internal static class AhUtil
    {
        /// <summary>
        /// Starts a damage-over-time on the victim worth hit × BleedShare (share clamped to 0–2)
        /// over at least 0.5 seconds. Null players and hits of 0.5 or less are ignored.
        /// </summary>
        internal static void Bleed(Player victim, Player dealer, float hit)
        {
            if (victim == null || dealer == null || hit <= 0.5f) return;
            FrNet.Dot(victim, dealer, hit * Mathf.Clamp(AhCfg.BleedShare.Value, 0f, 2f),
                Mathf.Max(0.5f, AhCfg.BleedSeconds.Value), AhColors.Blood);
        }

        /// <summary>
        /// Draws a slash of length len centred on at: a wide, faint crimson beam under a narrow
        /// steel core, plus blood sparks along dir.
        /// </summary>
        internal static void Cut(Vector2 at, Vector2 dir, float len, float width)
        {
            var a = at - dir * len * 0.5f;
            var b = at + dir * len * 0.5f;
            Fx.Beam(a, b, width * 2.4f, FrColors.A(AhColors.Crimson, 0.55f), 0.22f);
            Fx.Beam(a, b, width, FrColors.A(AhColors.Steel, 0.95f), 0.16f);
            Fx.Sparks(at, dir, 60f, 7, 6f, 14f, AhColors.Blood, 0.3f, 0.11f);
        }
    }
}
