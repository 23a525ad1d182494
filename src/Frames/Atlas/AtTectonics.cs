/*
 * Runs a double-tap ability that alternates between two actions. If no wall stands, Cast places
 * one beside the player on the ground and sets a 0.3-second cooldown so the next double tap can
 * roll it. If a wall stands, Cast sends it rolling as a boulder and starts the full cooldown. When
 * a raised wall disappears without being rolled, Update starts the full cooldown instead. The
 * static RPCs spawn the wall and the boulder on every client from the values the owner sends.
 */
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Frames.Atlas
{
    /// <summary>
    /// Tectonics (double-tap): plant a stone wall, or - while one stands - roll it: a
    /// boulder that launches enemies and breaks on target or wall.
    /// </summary>
    public class AtTectonics : FrAbility
    {
        /// <summary>
        /// True after the last Cast rolled a boulder; NextCooldown reads it to choose the full
        /// cooldown.
        /// </summary>
        private bool rolled;
        private bool wallRaised; // this activation raised a wall that has not been rolled yet

        internal override FrSlot Slot { get { return FrSlot.Double; } }
        protected override float Cooldown { get { return AtCfg.TcCooldown.Value; } }
        internal override Color PipColor { get { return AtColors.Rust; } }

        protected override float NextCooldown()
        {
            return rolled ? Cooldown : 0.3f; // a short wait so the raised wall can be rolled
        }

        private void Update()
        {
            // Checks only on the owner while the ability is ready and a raised wall is waiting to
            // be rolled.
            if (!IsLocal || !Ready || rolled)
            {
                return;
            }
            // The wall is gone without being rolled: start the full cooldown.
            if (AtWall.Of(player) == null && wallRaised)
            {
                wallRaised = false;
                StartCooldown(Cooldown);
            }
        }

        protected override bool Cast()
        {
            AtWall wall = AtWall.Of(player);
            Vector2 aim = Aim;
            if (wall != null)
            {
                rolled = true;
                wallRaised = false;
                // An aim that is not steep, with a vertical part under 0.6, is snapped to straight
                // left or right, and a zero x counts as right. For example, (-0.9, 0.43) rolls as
                // (-1, 0), while (0.6, 0.8) is kept.
                Vector2 dir = Mathf.Abs(aim.y) < 0.6f ? new Vector2(Mathf.Sign(aim.x == 0f ? 1f : aim.x), 0f) : aim;
                // The owner creates the projectile id and sends it in the RPC, so every client
                // spawns the boulder under the same id.
                int id = FrProj.NewId(player);
                AtRoll(player.playerID, id, dir.x, dir.y);
                if (Players.Networked)
                {
                    NetworkingManager.RPC_Others(typeof(AtTectonics), "AtRoll",
                        new object[] { player.playerID, id, dir.x, dir.y });
                }
                FrLog.Once("ATLAS", "boulder", "Tectonics: the wall rolled out as a boulder.");
                return true;
            }
            rolled = false;
            // Same side rule as the roll: a zero x places the wall to the right.
            float side = Mathf.Sign(aim.x == 0f ? 1f : aim.x);
            // The wall goes at least 0.8 units to the side, at the player's height.
            Vector2 origin = (Vector2)transform.position + new Vector2(side * Mathf.Max(0.8f, AtCfg.WlDistance.Value), 0f);
            Vector2 floor;
            // Casts down from 0.5 above that point for up to 6 units. A hit 2 units down puts the
            // foot 1.5 below the player's height.
            float drop = Technique.CastTerrain(origin + Vector2.up * 0.5f, Vector2.down, 6f, out floor);
            Vector2 foot = origin + Vector2.up * 0.5f + Vector2.down * Mathf.Min(drop, 6f);
            if (drop >= 6f)
            {
                foot = origin + Vector2.down * 1f; // no ground below: place it one unit down
            }
            AtRaise(player.playerID, foot.x, foot.y, side);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(AtTectonics), "AtRaise",
                    new object[] { player.playerID, foot.x, foot.y, side });
            }
            wallRaised = true;
            FrLog.Once("ATLAS", "wall", "Tectonics: a stone wall rose.");
            return true;
        }

        [UnboundRPC]
        public static void AtRaise(int playerID, float x, float y, float side)
        {
            Player owner = Players.ById(playerID);
            if (owner == null)
            {
                return;
            }
            AtWall.Spawn(owner, new Vector2(x, y), side);
        }

        [UnboundRPC]
        public static void AtRoll(int playerID, int id, float dx, float dy)
        {
            Player owner = Players.ById(playerID);
            // Does nothing on a client where the owner or the owner's wall cannot be found.
            AtWall wall = AtWall.Of(owner);
            if (owner == null || wall == null)
            {
                return;
            }
            // The wall's center is read before Crumble, because it is the boulder's starting
            // point.
            Vector2 center = wall.Center;
            wall.Crumble(false);
            Vector2 dir = new Vector2(dx, dy).normalized;
            FrProj boulder = FrProj.Spawn(id, owner, center, dir * Mathf.Max(4f, AtCfg.BdSpeed.Value),
                FrFx.Get("at_boulder", Visuals.DotSprite), 2.1f, Color.white, FrColors.A(AtColors.Amber, 0.35f));
            boulder.Align = false;
            // The spin sign is opposite to the horizontal direction, so the boulder turns forward
            // as it moves.
            boulder.Spin = -dir.x * 360f; // it rolls
            boulder.Radius = 1f;
            boulder.Life = 2.2f;
            // No gravity when rolled flat along the ground.
            boulder.Gravity = Mathf.Abs(dir.y) < 0.1f ? 0f : 18f;
            boulder.Trail = FrColors.A(AtColors.Stone, 0.8f);
            boulder.OnWall = (q, at, nrm) => AtWall.Rubble(at, 1.4f);
            boulder.OnExpire = q => AtWall.Rubble(q.Pos, 1.2f);
            boulder.OnPlayer = (q, victim) =>
            {
                // Damage follows the boulder owner's gun scale, and the launch happens only when
                // FrNet.Damage reports the hit went through.
                float dmg = Mathf.Max(0f, AtCfg.BdDamage.Value) * FrNet.GunScale(q.Owner);
                if (FrNet.Damage(victim, q.Owner, q.Vel, dmg))
                {
                    FrNet.Launch(victim, (q.Vel.normalized + Vector2.up * 0.4f).normalized
                        * Mathf.Max(0f, AtCfg.BdLaunch.Value), 0.5f);
                }
                // The rubble effect plays at the victim both here and, by RPC, on the other
                // clients, whether or not the damage went through.
                AtWall.AtRubbleFx(victim.transform.position.x, victim.transform.position.y, 1.8f);
                if (Players.Networked)
                {
                    NetworkingManager.RPC_Others(typeof(AtWall), "AtRubbleFx",
                        new object[] { victim.transform.position.x, victim.transform.position.y, 1.8f });
                }
            };
            Sfx.Play("fr_at_boulder", 0.9f, 1f);
        }
    }
}
