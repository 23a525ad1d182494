/*
 * Implements a short evasive dash on block that lets enemy bullets pass through the player for a
 * configured time. OnBlock picks a direction, starts the dash through ElDash and broadcasts
 * ElRpcStep, which records the evade window in the shared Until table on every client. The Harmony
 * prefix on ProjectileHit.Hit reads that table and skips hits on an evading player. When the
 * player also has an ElMoonlight component, the dash damages enemies along its path and fires a
 * moon wave when it ends.
 */
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.EldenRing
{
    /// Transient Moonlight: Bloodhound Step fires a wave the moment it fades.
    public class ElMoonlight : MonoBehaviour
    {
        /// <summary>
        /// Carries no behaviour; ElStep only checks whether this component is present on the
        /// player.
        /// </summary>
        internal const string CardName = "Transient Moonlight";
    }

    /// Bloodhound Step: the lunge carries an evade, and (with Transient Moonlight) draws a wave.
    public class ElStep : BlockTechnique
    {
        internal const string CardName = "Bloodhound Step";

        /// owner -> evading until this time
        internal static readonly System.Collections.Generic.Dictionary<int, float> Until
            = new System.Collections.Generic.Dictionary<int, float>();

        /// Bullets already let through (so each bullet passes only once).
        private static readonly System.Collections.Generic.HashSet<int> Passed
            = new System.Collections.Generic.HashSet<int>();

        /// <summary>
        /// Local cooldown end time, reset to 0 by ClearAll.
        /// </summary>
        private float readyAt;
        /// <summary>
        /// Next time an afterimage may spawn while evading; throttles the trail to one every 0.03
        /// seconds.
        /// </summary>
        private float nextGhost;

        /// <summary>
        /// The Count check is a cheap early exit for the common case where nobody is evading.
        /// </summary>
        internal static bool IsEvading(Player p)
            => p != null && Until.Count > 0 && Until.TryGetValue(p.playerID, out float u) && Time.time < u;

        internal static void ClearAll()
        {
            Until.Clear();
            Passed.Clear();
            foreach (ElStep s in FindObjectsOfType<ElStep>())
            {
                s.readyAt = 0f;
            }
        }

        protected override void OnBlock()
        {
            // Only the owning client acts, so the step starts once and is replicated by RPC.
            if (!IsLocal || !Alive || Time.time < readyAt || ElDash.IsDashing(data))
            {
                return;
            }
            // The cooldown never falls below 0.3 seconds whatever the config says.
            readyAt = Time.time + Mathf.Max(0.3f, ElConfig.StepCooldown.Value);

            Vector2 dir = data.input != null ? (Vector2)data.input.direction : Vector2.zero;
            // Stick input shorter than 0.3 counts as none, so the step goes away from the aim with
            // a slight lift: aim (0.8, 0.2) gives (-1, 0.15), about (-0.99, 0.15) once normalized;
            // near-vertical aim steps right.
            if (dir.sqrMagnitude < 0.09f)
            {
                Vector2 a = AimOwner();
                dir = new Vector2(Mathf.Abs(a.x) > 0.1f ? -Mathf.Sign(a.x) : 1f, 0.15f);
            }
            // A grounded player cannot step into the floor, so the downward part is dropped.
            if (data.isGrounded && dir.y < 0f)
            {
                dir.y = 0f;
            }
            // Straight-down input on the ground leaves a zero vector, which cannot be normalized.
            if (dir.sqrMagnitude < 0.0001f)
            {
                dir = Vector2.right;
            }
            dir.Normalize();
            float evade = Mathf.Max(0.05f, ElConfig.StepEvade.Value);

            // Applied locally first, then sent to the other clients so each one marks the same
            // evade window.
            ElRpcStep(player.playerID, dir.x, dir.y, evade);
            if (Players.Networked)
            {
                UnboundLib.NetworkingManager.RPC_Others(typeof(ElStep), nameof(ElRpcStep),
                    new object[] { player.playerID, dir.x, dir.y, evade });
            }

            bool wave = player.GetComponent<ElMoonlight>() != null;
            // Created per step, so each enemy is cut at most once per step even if the path
            // callback runs many times.
            var cut = new System.Collections.Generic.HashSet<int>();
            float pathDmg = Mathf.Max(0f, ElConfig.TmPathDamage.Value) * ElNet.Power(player);

            // Path damage and the end-of-dash wave are wired in only with Transient Moonlight;
            // otherwise both callbacks are null.
            ElDash.Begin(player, dir, Mathf.Max(0.5f, ElConfig.StepDistance.Value),
                Mathf.Max(5f, ElConfig.StepSpeed.Value), 0.25f, CardName,
                wave ? (a, b) => Cut(a, b, cut, pathDmg) : (System.Action<Vector2, Vector2>)null,
                wave ? (_ => QuickDraw()) : (System.Action<bool>)null);
            ElLog.First("step", $"Bloodhound Step fired for the first time ({evade:0.00}s evade{(wave ? ", Transient Moonlight" : "")}).");
        }

        private void Cut(Vector2 a, Vector2 b, System.Collections.Generic.HashSet<int> cut, float dmg)
        {
            // The hit test is a capsule around the path segment: an enemy is cut when its centre
            // lies within both radii plus 0.6 of it.
            float r = Players.Radius(player) + 0.6f;
            foreach (Player e in ElNet.Enemies(player))
            {
                if (cut.Contains(e.playerID) || Bullets.DistanceToSegment(e.transform.position, a, b) > r + Players.Radius(e))
                {
                    continue;
                }
                cut.Add(e.playerID);
                if (dmg > 0f && e.data.healthHandler != null)
                {
                    // Damage is pushed along the step direction.
                    e.data.healthHandler.CallTakeDamage((b - a).normalized * dmg, e.transform.position, null, player);
                }
                ElLog.First("tmcut", "Transient Moonlight's step cut an enemy for the first time.");
            }
        }

        private void QuickDraw()
        {
            if (!Alive)
            {
                return;
            }
            Vector2 aim = AimOwner();
            Vector2 muzzle = Technique.Ahead(transform.position, aim, Players.Radius(player) + 0.4f);
            // Damage and radius are the Moonlight values scaled by the Transient Moonlight
            // multipliers; damage also scales with the owner's power.
            float dmg = Mathf.Max(0f, ElConfig.MoonDamage.Value) * Mathf.Max(0f, ElConfig.TmWaveDamage.Value) * ElNet.Power(player);
            float rad = Mathf.Max(0.2f, ElConfig.MoonRadius.Value) * Mathf.Max(0.2f, ElConfig.TmWaveRadius.Value);
            ElBolt.Fire(player, ElBolt.Moon, muzzle, aim * Mathf.Max(5f, ElConfig.MoonSpeed.Value), dmg, rad, 1f, 0f);
            ElLog.First("tmwave", "Transient Moonlight quick-draw wave fired for the first time.");
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void ElRpcStep(int playerID, float dx, float dy, float evade)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null)
            {
                return;
            }
            // Runs on every client, so Until is the evade state the hit patch reads on each
            // machine.
            Until[playerID] = Time.time + evade;
            Sfx.Play("el_step", 0.85f, UnityEngine.Random.Range(0.95f, 1.08f));
            // The sound plays even when the body is hidden; only the visuals are skipped.
            if (!BodyVisibility.Visible(p))
            {
                return;
            }
            Vector2 c = p.transform.position;
            Fx.Flash(c, 2.4f, ElColors.A(ElColors.Mist, 0.7f));
            Fx.Sparks(c, -new Vector2(dx, dy), 90f, 12, 4f, 10f, ElColors.A(ElColors.Mist, 0.9f), 0.35f);
            ElStep s = p.GetComponent<ElStep>();
            if (s != null)
            {
                // Lets the afterimage trail begin on the very next Update.
                s.nextGhost = 0f;
            }
        }

        /// Called by the global hit patch when a bullet reaches an evading player.
        internal static void OnPass(Player target, ProjectileHit bullet)
        {
            // A bullet already seen returns here with no effects; the hit patch still skips its
            // hit.
            if (!Passed.Add(bullet.GetInstanceID()))
            {
                return;
            }
            // Bounds the set's size; after clearing, a bullet seen before would show its effect
            // again.
            if (Passed.Count > 512)
            {
                Passed.Clear();
            }
            ElLog.First("pass", "Bloodhound Step let an enemy bullet pass through for the first time.");
            if (BodyVisibility.Visible(target))
            {
                Fx.Ring(bullet.transform.position, 0.3f, 1.8f, ElColors.A(ElColors.Mist, 0.6f), 0.3f);
            }
        }

        private void Update()
        {
            if (player == null || !IsEvading(player) || !Alive)
            {
                // Expired windows are removed here, which keeps Until empty so the hit patch's
                // early exit applies.
                if (player != null && Until.TryGetValue(player.playerID, out float u) && Time.time >= u)
                {
                    Until.Remove(player.playerID);
                }
                return;
            }
            if (Time.time < nextGhost || !BodyVisibility.Visible(player))
            {
                return;
            }
            nextGhost = Time.time + 0.03f;
            ElFx.Ghost(player, ElColors.Mist, 0.3f, 0.4f);
            Fx.Spark(transform.position + (Vector3)(UnityEngine.Random.insideUnitCircle * 0.6f),
                UnityEngine.Random.insideUnitCircle * 2f, 0.18f,
                ElColors.A(new Color(0.55f, 0.5f, 0.55f), 0.7f), 0.4f, 13);
        }

        private void OnDisable()
        {
            if (player != null)
            {
                Until.Remove(player.playerID);
            }
            // Ends both the evade window and any dash in progress so neither outlives the
            // component.
            ElDash.Stop(player);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (player != null)
            {
                Until.Remove(player.playerID);
            }
        }
    }

    /// Global patch: a bullet meeting an evading player passes through instead of hitting, as
    /// long as the shot is not from a teammate and the target is not mid-block.
    [HarmonyLib.HarmonyPatch(typeof(ProjectileHit), "Hit", new System.Type[] { typeof(HitInfo), typeof(bool) })]
    internal static class ElStepHitPatch
    {
        // High priority runs this ahead of normal-priority prefixes so the pass-through decision
        // comes first.
        [HarmonyLib.HarmonyPriority(HarmonyLib.Priority.High)]
        private static bool Prefix(ProjectileHit __instance, HitInfo hit, bool __runOriginal)
        {
            // Unstoppable projectiles always hit, even an evading player.
            if (ElnoTix.Core.Unstoppable.Is(__instance))
            {
                return true;
            }
            // __runOriginal false means an earlier prefix already cancelled the hit, so nothing is
            // changed.
            if (ElStep.Until.Count == 0 || !__runOriginal || __instance == null || hit == null || hit.transform == null)
            {
                return true;
            }
            try
            {
                Player target = hit.transform.GetComponentInParent<Player>();
                // A blocking target is left to the normal hit path.
                if (target == null || !ElStep.IsEvading(target) || ElNet.Blocking(target))
                {
                    return true;
                }
                Player striker = __instance.ownPlayer;
                // Own and team shots are not evaded; a bullet with no owner skips this check and
                // can pass.
                if (striker != null && (striker == target || striker.teamID == target.teamID))
                {
                    return true;
                }
                ElStep.OnPass(target, __instance);
                // Returning false skips the original Hit, so the bullet does nothing to the
                // target.
                return false;
            }
            catch (System.Exception ex)
            {
                ElLog.Warn("stephit", "Bloodhound Step hit check failed: " + ex.Message);
                // On any error the hit proceeds normally.
                return true;
            }
        }
    }
}
