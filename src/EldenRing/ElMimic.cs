/*
 * Records the owner's position every frame into a fixed ring buffer and replays it as a silver
 * ghost orb that trails a configured delay behind. GhostPos reads that history, Draw places the
 * orb there each frame, and OnOwnerShot fires a weaker, throttled copy of the owner's shot from
 * around the ghost's position. History is wiped on death, disable or ClearAll, so the ghost sits
 * on the player again until new frames build up.
 */
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnityEngine;

namespace ElnoTix.Sections.EldenRing
{
    /// Mimic Tear helper: a ghost orb mirrors the player's recent history.
    public class ElMimic : ElShotTechnique
    {
        internal const string CardName = "Mimic Tear";
        /// <summary>
        /// One entry is written per frame, so at 60 frames per second the buffer covers about 2.1
        /// seconds; a delay longer than that falls back to the oldest entry.
        /// </summary>
        private const int HistorySize = 128;
        private readonly Vector2[] histPos = new Vector2[HistorySize];
        private readonly float[] histTime = new float[HistorySize];
        /// <summary>
        /// head is the next slot to write; count is how many slots hold valid samples, capped at
        /// HistorySize.
        /// </summary>
        private int head;
        private int count;
        /// <summary>
        /// Starts far in the past so the first shot is never throttled.
        /// </summary>
        private float lastFire = -10f;

        private SpriteRenderer orb;
        private SpriteRenderer rim;
        private SpriteRenderer glow;

        internal static void ClearAll()
        {
            // Only the history is reset; lastFire and the sprites are kept.
            foreach (ElMimic m in FindObjectsOfType<ElMimic>())
            {
                m.count = 0;
            }
        }

        /// The estimated position of the player one delay ago, found by walking back through the history.
        internal Vector2 GhostPos()
        {
            Vector2 here = transform.position;
            if (count == 0)
            {
                return here;
            }
            float target = Time.time - Mathf.Max(0.05f, ElConfig.MimicDelay.Value);
            for (int i = 0; i < count; i++)
            {
                // Walks from newest to oldest: with head 5, i 0 reads slot 4 and i 5 wraps to slot
                // 127.
                int idx = (head - 1 - i + HistorySize) % HistorySize;
                if (histTime[idx] <= target)
                {
                    int later = (idx + 1) % HistorySize;
                    // The newest sample, or a neighbour that is not later in time, has nothing to
                    // blend toward, so its position is used as is.
                    if (i == 0 || histTime[later] <= histTime[idx])
                    {
                        return histPos[idx];
                    }
                    // Example: samples at 9.98 and 10.00 with target 9.99 give f 0.5, the midpoint
                    // of the two positions.
                    float f = Mathf.InverseLerp(histTime[idx], histTime[later], target);
                    return Vector2.Lerp(histPos[idx], histPos[later], f);
                }
            }
            // No sample is old enough yet, so the oldest recorded position is the best available.
            return histPos[(head - count + HistorySize) % HistorySize];
        }

        protected override void OnOwnerShot(Vector2 muzzle, Vector2 aim, float bulletDamage)
        {
            if (Time.time - lastFire < Mathf.Max(0.02f, ElConfig.MimicInterval.Value))
            {
                return; // full-auto guns only echo once per interval
            }
            lastFire = Time.time;

            // Re-express the delayed muzzle relative to the player's *current* position, so a player
            // who moved between shots is not mirrored through their old self; never drop the shot, so
            // a held trigger cannot starve it of shots.
            Vector2 ghost = GhostPos();
            Vector2 now = transform.position;
            Vector2 offset = ghost - now;
            if (offset.sqrMagnitude > 0.01f)
            {
                ghost = Technique.Ahead(now, offset.normalized, offset.magnitude);
            }
            Vector2 muzzleOut = Technique.Ahead(ghost, aim, Players.Radius(player) + 0.2f);
            // Example: a 50 damage bullet with a share of 0.4 echoes 20 damage; a negative value
            // in either factor clamps to 0.
            float echoDamage = Mathf.Max(0f, bulletDamage) * Mathf.Max(0f, ElConfig.MimicShare.Value);
            ElBolt.Fire(player, ElBolt.Mimic, muzzleOut, aim * Mathf.Max(5f, ElConfig.MimicSpeed.Value),
                echoDamage, 1f, Mathf.Clamp01(ElConfig.MimicProcShare.Value), 0f);
            ElLog.First("mimic", $"Mimic Tear mirrored a shot for the first time ({echoDamage:0} damage).");
        }

        protected override void Update()
        {
            base.Update();
            if (!Alive)
            {
                // A dead owner leaves no trail, so the ghost restarts from the respawn position.
                count = 0;
                Show(false);
                return;
            }

            histPos[head] = transform.position;
            histTime[head] = Time.time;
            head = (head + 1) % HistorySize;
            count = Mathf.Min(HistorySize, count + 1);

            Draw();
        }

        private void Draw()
        {
            if (!BodyVisibility.Visible(player))
            {
                Show(false);
                return;
            }
            if (orb == null)
            {
                // Sprites are created on the first visible frame and reused afterward; sort orders
                // 10 to 12 stack halo, orb and rim.
                glow = Fx.MakeSprite("GV_ElMimicHalo", Visuals.GlowSprite, ElColors.A(ElColors.Gold, 0.25f), 10);
                orb = Fx.MakeSprite("GV_ElMimicOrb", Visuals.DotSprite, ElColors.A(ElColors.Silver, 0.32f), 11);
                rim = Fx.MakeSprite("GV_ElMimicRim", Fx.RingSprite, ElColors.A(ElColors.Silver, 0.7f), 12);
            }
            Show(true);

            Vector2 ghost = GhostPos();
            float r = Players.Radius(player);
            // Oscillates between 0.95 and 1.05; scaling width by it and height by its inverse
            // gives a squash-and-stretch wobble.
            float pulse = 1f + 0.05f * Mathf.Sin(Time.time * 7f);
            orb.transform.position = rim.transform.position = glow.transform.position = new Vector3(ghost.x, ghost.y, 0f);
            orb.transform.localScale = new Vector3(r * 2f * pulse, r * 2f / pulse, 1f);
            rim.transform.localScale = new Vector3(r * 2.5f, r * 2.5f, 1f);
            rim.transform.rotation = Quaternion.Euler(0f, 0f, -Time.time * 40f);
            glow.transform.localScale = new Vector3(r * 4f, r * 4f, 1f);

            // Fades the ghost in by distance: with radius 1, a ghost 0.75 away draws at half
            // alpha, and one on top of the player is invisible.
            float separation = Mathf.Clamp01((ghost - (Vector2)transform.position).magnitude / (r * 1.5f));
            orb.color = ElColors.A(ElColors.Silver, 0.32f * separation);
            rim.color = ElColors.A(ElColors.Silver, 0.7f * separation);
            glow.color = ElColors.A(ElColors.Gold, 0.25f * separation);
        }

        private void Show(bool on)
        {
            if (orb != null) orb.enabled = on;
            if (rim != null) rim.enabled = on;
            if (glow != null) glow.enabled = on;
        }

        private void OnDisable()
        {
            // Stale history would make the ghost jump to an old position when re-enabled.
            count = 0;
            Show(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The sprites live on their own objects, so they are destroyed here or they would
            // outlive the component.
            if (orb != null) Destroy(orb.gameObject);
            if (rim != null) Destroy(rim.gameObject);
            if (glow != null) Destroy(glow.gameObject);
        }
    }
}
