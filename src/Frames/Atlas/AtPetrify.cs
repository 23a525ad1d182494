/*
 * Casts a tap ability that stuns every enemy within range and cone that is in line of sight and
 * not blocking, and marks them with the Hold status. The owner runs Cast, which records whether
 * anything was hit so NextCooldown can give a one-second cooldown after a miss. The same Cast
 * sends the AtGaze RPC to every client, which draws the cone and puts a stone skin on up to two of
 * the hit foes. Creating this ability also adds the Tectonics ability to the same object, and
 * destroying it removes that ability.
 */
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Frames.Atlas
{
    /// <summary>
    /// Petrify (tap): a short gaze cone; every foe in it that is in sight and not
    /// blocking is turned to stone and stunned for a while. A miss leaves only a
    /// one-second cooldown.
    /// </summary>
    public class AtPetrify : FrAbility
    {
        /// <summary>
        /// Set by each Cast and read by NextCooldown right after it.
        /// </summary>
        private bool missed;

        internal override FrSlot Slot { get { return FrSlot.Tap; } }
        protected override float Cooldown { get { return AtCfg.PtCooldown.Value; } }
        internal override Color PipColor { get { return AtColors.Amber; } }

        protected override void Awake()
        {
            base.Awake();
            // Adds the double-tap ability only if it is not already there, so adding Petrify twice
            // does not add a second Tectonics.
            if (GetComponent<AtTectonics>() == null)
            {
                gameObject.AddComponent<AtTectonics>();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            AtTectonics twin = GetComponent<AtTectonics>();
            if (twin != null)
            {
                Destroy(twin);
            }
        }

        protected override float NextCooldown()
        {
            return missed ? 1f : Cooldown;
        }

        protected override bool Cast()
        {
            Vector2 origin = transform.position;
            Vector2 aim = Aim;
            // Range has a floor of 1 unit, the cone is clamped to 5–90 degrees and the stun to
            // 0.2–3 seconds.
            float range = Mathf.Max(1f, AtCfg.PtRange.Value);
            float cone = Mathf.Clamp(AtCfg.PtCone.Value, 5f, 90f);
            float seconds = Mathf.Clamp(AtCfg.PtSeconds.Value, 0.2f, 3f);

            var hit = new List<int>();
            foreach (Player foe in FrAim.Enemies(player))
            {
                Vector2 d = (Vector2)foe.transform.position - origin;
                // The cone is a half-angle from the aim, so a setting of 30 covers 60 degrees in
                // all. Range counts to the foe's edge, so the foe's radius is added.
                if (d.magnitude > range + Players.Radius(foe) || Vector2.Angle(aim, d) > cone)
                {
                    continue;
                }
                if (FrNet.Blocking(foe) || !FrAim.Sight(origin, foe.transform.position))
                {
                    continue;
                }
                hit.Add(foe.playerID);
                // The stone bonus in Atlas's punch checks for this Hold status together with an
                // AtStoneSkin component.
                FrStatus.Apply(foe, FrStatus.Hold, 1f, seconds);
                FrNet.Stun(foe, seconds, AtColors.Amber);
            }
            missed = hit.Count == 0;
            // Only the first two hit ids are sent, with -1 for an empty slot, so only those foes
            // get a stone skin. Any further foes are stunned and hold the status but show no skin.
            AtGaze(player.playerID, aim.x, aim.y, range, cone,
                hit.Count > 0 ? hit[0] : -1, hit.Count > 1 ? hit[1] : -1, seconds);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(AtPetrify), "AtGaze",
                    new object[] { player.playerID, aim.x, aim.y, range, cone,
                        hit.Count > 0 ? hit[0] : -1, hit.Count > 1 ? hit[1] : -1, seconds });
            }
            FrLog.Once("ATLAS", "petrify", string.Format("Petrify: {0} foe(s) turned to stone.", hit.Count));
            // Returns true even on a miss; the miss only shortens the cooldown through the missed
            // flag.
            return true;
        }

        [UnboundRPC]
        public static void AtGaze(int playerID, float dx, float dy, float range, float cone, int t1, int t2, float seconds)
        {
            Player owner = Players.ById(playerID);
            if (owner == null)
            {
                return;
            }
            Vector2 origin = owner.transform.position;
            Vector2 dir = new Vector2(dx, dy).normalized;
            // the gaze cone, drawn up to the terrain
            for (int i = -3; i <= 3; i++)
            {
                Vector2 ray = FrAim.Rotate(dir, cone * i / 3f);
                Vector2 endAt;
                float to = Technique.CastTerrain(origin, ray, range, out endAt);
                Fx.Beam(origin + ray * 0.6f, origin + ray * to, i == 0 ? 0.5f : 0.25f,
                    FrColors.A(i == 0 ? AtColors.Gold : AtColors.Amber, i == 0 ? 0.75f : 0.45f), 0.3f);
            }
            Fx.Flash(origin + dir * 0.5f, 2f, FrColors.A(AtColors.Gold, 0.6f), 0.15f);
            Sfx.Play("fr_at_petrify", 0.85f, 1f);
            foreach (int id in new int[] { t1, t2 })
            {
                // Skips the -1 placeholder and any id whose player cannot be found on this client.
                Player foe = id >= 0 ? Players.ById(id) : null;
                if (foe == null)
                {
                    continue;
                }
                AtStoneSkin.Show(foe, seconds);
                Fx.Ring(foe.transform.position, 0.3f, 2.4f, FrColors.A(AtColors.Amber, 0.85f), 0.3f);
            }
        }
    }
}
