/*
 * Runs the Exalted Excalibur swing on the owner's client. It lays a beam segment ahead of the
 * player along the aim, then damages and knocks back each enemy whose body reaches that segment.
 * CpRpcCaliburn then draws the beam, locally first and then through an RPC on the other clients,
 * using the endpoints and width the owner's client computed.
 */
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Crossplay
{
    // Exalted Excalibur: a swing fires a golden beam that damages and knocks back enemies along it.
    public class CpExcaliburEffect : MonoBehaviour
    {
        internal static void OnSwing(Player owner)
        {
            // Only the owner's live local player gets past this check; other clients learn of the
            // swing only through the RPC below.
            if (owner == null || !Players.IsLocal(owner.data) || !CpNet.Alive(owner)) return;

            Vector2 aim = CpNet.Aim(owner);
            // The beam starts 0.4 units beyond the owner's body radius, measured along the aim.
            Vector2 start = Technique.Ahead((Vector2)owner.transform.position, aim, Players.Radius(owner) + 0.4f);
            // The length is at least 2 units, and the width is held between 0.2 and 4.
            Vector2 end = start + aim * Mathf.Max(2f, CpCfg.ExBeamLength.Value);
            float width = Mathf.Clamp(CpCfg.ExBeamWidth.Value, 0.2f, 4f);
            float damage = Mathf.Max(0f, CpCfg.ExBeamDamage.Value) * CpNet.Scale(owner);

            int hit = 0;
            foreach (Player e in CpNet.Enemies(owner))
            {
                // An enemy counts when its centre lies within half the width plus its own radius
                // of the segment. With width 1 and radius 0.5, that distance is 1 unit.
                if (Bullets.DistanceToSegment((Vector2)e.transform.position, start, end) > width * 0.5f + Players.Radius(e)) continue;
                // Knockback and the hit count apply only when the damage call reports success.
                if (!CpNet.Damage(owner, e, aim, damage)) continue;
                hit++;
                // The launch direction is the aim tilted upward by 0.3 and renormalised, so a
                // level beam still lifts its targets.
                CpNet.Knock(e, (aim + Vector2.up * 0.3f).normalized * Mathf.Max(0f, CpCfg.ExBeamLaunch.Value), 0.35f);
            }

            // The beam is drawn here first and then replayed on the other clients with the same
            // endpoints and width.
            CpRpcCaliburn(owner.playerID, start.x, start.y, end.x, end.y, width);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(CpExcaliburEffect), nameof(CpRpcCaliburn), owner.playerID, start.x, start.y, end.x, end.y, width);
            CpShots.Open(owner, CpShots.Excalibur, Mathf.Max(0f, CpCfg.ExShotSeconds.Value), false);
            CpLog.First("excalibur", string.Format("Exalted Excalibur: the swing fired its golden beam for the first time ({0} hit).", hit));
        }

        [UnboundRPC]
        public static void CpRpcCaliburn(int playerID, float ax, float ay, float bx, float by, float width)
        {
            try
            {
                Vector2 a = new Vector2(ax, ay);
                Vector2 b = new Vector2(bx, by);
                // A wide gold beam sits under a pale core at 0.38 of the width, with a flash at
                // the start and a ring at the far end.
                Fx.Beam(a, b, width, CpColors.A(CpColors.Gold, 0.8f), 0.32f);
                Fx.Beam(a, b, width * 0.38f, CpColors.A(CpColors.Pale, 1f), 0.24f);
                Fx.Flash(a, width * 2.6f, CpColors.A(CpColors.Gold, 0.9f), 0.18f);
                Fx.Ring(b, 0.3f, width * 2.4f, CpColors.A(CpColors.Pale, 0.85f), 0.25f);
                Vector2 along = b - a;
                // Ten sparks scatter from random points along the beam.
                for (int i = 0; i < 10; i++)
                    Fx.Spark(a + along * UnityEngine.Random.value, UnityEngine.Random.insideUnitCircle * 6f, 0.13f, CpColors.Gold, 0.3f);
                Sfx.Play("cp_caliburn", 0.85f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);
                Fx.Shake(along.normalized * 0.8f);
            }
            catch (System.Exception e) { CpLog.Warn("caliburnfx", "Excalibur visual: " + e.Message); }
        }
    }
}
