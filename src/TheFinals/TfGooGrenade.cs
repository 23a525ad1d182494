/*
 * Turns bullets into goo rounds and resolves their impacts into blob clusters. Chance gives the
 * per-bullet goo probability from the holder's card copies, TfGooBullet dresses a marked bullet
 * with a wobbling, dripping glob, and TfGoo.Burst picks which of seven layout positions around the
 * impact are clear of terrain and players, encodes them as a bitmask and spawns them locally and,
 * when networked, on other clients through TfGooNet. The first Spawn hooks SlowTick onto TfRunner,
 * and that tick slows local players touching goo owned by another team.
 */
using UnityEngine;

namespace ElnoTix.Sections.TheFinals
{
    // Goo Grenade card. While held, each bullet has a chance to carry goo instead
    // of being normal: the round bursts on impact into an organic cluster (center
    // + a ring of touching globs, nothing spawned inside terrain), and any enemy
    // player touching it is slowed.
    public class TfGooRounds : MonoBehaviour
    {
        internal const string CardName = "Goo Grenade";

        // Per-copy chance, capped by config.
        internal static float Chance(Player p)
        {
            // With no copies the chance is 0; otherwise it is the base chance plus GooPerCopy per
            // extra copy, capped by GooChanceMax and by 1, e.g. base 0.2, per-copy 0.1 and three
            // copies give 0.4 unless the cap is lower. A negative per-copy value counts as 0.
            int n = ElnoTix.Cards.Copies.Of<TfGooRounds>(p);
            if (n <= 0) return 0f;
            return UnityEngine.Mathf.Clamp01(UnityEngine.Mathf.Min(
                TfConfig.GooChance.Value + UnityEngine.Mathf.Max(0f, TfConfig.GooPerCopy.Value) * (n - 1),
                TfConfig.GooChanceMax.Value));
        }
    }

    // Marks a bullet that will spawn goo on impact.
    public class TfGooBullet : MonoBehaviour
    {
        internal bool Used;
        private UnityEngine.SpriteRenderer glob;
        private float drip;

        internal void Init()
        {
            glob = ElnoTix.Core.Fx.MakeSprite("GV_TfGooGlob",
                ElnoTix.Core.Fx.Sprite("tf_goo") ?? ElnoTix.Util.Visuals.DotSprite,
                TfColors.A(UnityEngine.Color.white, 0.95f), 16, transform);
            // A zero local position centres the glob on the bullet's transform.
            glob.transform.localPosition = UnityEngine.Vector3.zero;
        }

        // The bullet may be scaled, so the renderer sits in a scaled local space —
        // normalize back to a wobbling blob.
        private void Update()
        {
            if (glob == null) return;
            var ls = transform.lossyScale;
            // un cancels the bullet's world x scale, so scale 2 gives 0.5; a near-zero scale falls
            // back to 1 rather than dividing by it. The x scale is used for both axes.
            float un = UnityEngine.Mathf.Abs(ls.x) > 0.001f ? 1f / UnityEngine.Mathf.Abs(ls.x) : 1f;
            // gentle wobble
            float wob = 0.55f + 0.06f * UnityEngine.Mathf.Sin(UnityEngine.Time.time * 18f);
            // Width wobbles between 0.49 and 0.61 while height is 1.15 minus width (times un), so
            // the glob squashes one way as it stretches the other.
            glob.transform.localScale = new UnityEngine.Vector3(wob * un, (1.1f - wob) * un + 0.05f * un, 1f);
            drip -= UnityEngine.Time.deltaTime;
            // A drip particle falls every 0.05 s; drip starts at 0, so the first falls on the
            // first update.
            if (drip <= 0f)
            {
                drip = 0.05f;
                ElnoTix.Core.Fx.Drift(ElnoTix.Util.Visuals.DotSprite, transform.position,
                    UnityEngine.Vector2.down * 1.5f, 0.14f, TfColors.A(TfColors.Goo, 0.8f), 0.35f, 0f, 15);
            }
        }
    }

    internal static class TfGoo
    {
        private static bool tickHooked;

        // Center glob plus the directions of the hex ring around it.
        private static UnityEngine.Vector2[] BuildLayout()
        {
            // Index 0 is the centre; indices 1 to 6 are unit vectors at 30, 90, ..., 330 degrees.
            // Bit i of a spawn mask selects Layout[i].
            var outPts = new UnityEngine.Vector2[7];
            outPts[0] = UnityEngine.Vector2.zero;
            for (int i = 0; i < 6; i++)
            {
                float a = (i * 60f + 30f) * UnityEngine.Mathf.Deg2Rad;
                outPts[i + 1] = new UnityEngine.Vector2(UnityEngine.Mathf.Cos(a), UnityEngine.Mathf.Sin(a));
            }
            return outPts;
        }

        private static readonly UnityEngine.Vector2[] Layout = BuildLayout();

        /// <summary>
        /// A spacing of 1.55 radii is under two radii, so ring blobs overlap the centre and their
        /// neighbours; radius 0.5 gives spacing 0.775.
        /// </summary>
        private static float Spacing
            => UnityEngine.Mathf.Max(0.2f, TfConfig.GooBlobRadius.Value) * 1.55f;   // neighbour centre distance (overlap)

        // Impact point + hit normal decide the cluster position on the surface,
        // every member is also checked for terrain overlap. Local spawn first,
        // others over the wire.
        internal static void Burst(Player owner, UnityEngine.Vector2 hitPoint, UnityEngine.Vector2 normal)
        {
            if (owner == null) return;
            float r = UnityEngine.Mathf.Max(0.2f, TfConfig.GooBlobRadius.Value);
            // A too-short normal falls back to up; the centre is lifted 0.75 of a radius off the
            // surface along it.
            UnityEngine.Vector2 n = normal.sqrMagnitude > 0.01f ? normal.normalized : UnityEngine.Vector2.up;
            UnityEngine.Vector2 center = hitPoint + n * r * 0.75f;
            int mask = 0;
            for (int i = 0; i < Layout.Length; i++)
            {
                var p = center + Layout[i] * Spacing;
                // Terrain is tested with only 0.35 of the blob radius, so a blob may partly
                // overlap terrain as long as its core is clear.
                if (ElnoTix.Core.Technique.OverlapsTerrain(p, r * 0.35f)) continue;
                if (OverlapsPlayer(p, r)) continue;                    // never spawn on a body
                mask |= 1 << i;
            }
            // The local client applies the burst directly, and other clients get the same centre
            // and mask, so every client spawns identical positions rather than re-testing terrain
            // and players itself.
            TfGooNet.RPCA_TfGoo(owner.playerID, center.x, center.y, mask);
            if (ElnoTix.Util.Players.Networked)
                UnboundLib.NetworkingManager.RPC_Others(typeof(TfGooNet), nameof(TfGooNet.RPCA_TfGoo),
                    owner.playerID, center.x, center.y, mask);
            TfLog.First("goo", $"Goo Grenade burst for the first time ({CountBits(mask)} blobs).");
        }

        private static bool OverlapsPlayer(UnityEngine.Vector2 p, float blobRadius)
        {
            if (PlayerManager.instance == null) return false;
            foreach (var pl in PlayerManager.instance.players)
            {
                if (pl == null || pl.data == null || pl.data.dead || !pl.gameObject.activeInHierarchy) continue;
                float pr = ElnoTix.Util.Players.Radius(pl);
                // A blob position is rejected when closer than blob radius + player radius + 0.15
                // to any living, active player.
                if (UnityEngine.Vector2.Distance(pl.transform.position, p) < blobRadius + pr + 0.15f) return true;
            }
            return false;
        }

        /// <summary>
        /// Each pass clears the lowest set bit, so the loop runs once per set bit; 0b1011 counts 3.
        /// </summary>
        private static int CountBits(int m) { int c = 0; for (; m != 0; m &= m - 1) c++; return c; }

        internal static void Spawn(Player owner, UnityEngine.Vector2 center, int mask)
        {
            // Hooks the slow tick before any blob exists, so contact is checked from the first
            // blob on.
            EnsureTick();
            float r = UnityEngine.Mathf.Max(0.2f, TfConfig.GooBlobRadius.Value);
            float life = UnityEngine.Mathf.Max(0.5f, TfConfig.GooLife.Value);
            for (int i = 0; i < Layout.Length; i++)
            {
                if ((mask & (1 << i)) == 0) continue;
                // Each blob's grow-in delay is 0.03 s times its index, so the centre appears first
                // and the ring fills in order.
                TfGooBlob.Spawn(owner, center + Layout[i] * Spacing, r, life, i * 0.03f);
            }
            ElnoTix.Core.Fx.Flash(center, 2.4f, TfColors.A(TfColors.Goo, 0.8f), 0.15f);
            ElnoTix.Core.Fx.Sparks(center, UnityEngine.Vector2.up, 360f, 14, 3f, 9f, TfColors.Goo, 0.4f, 0.16f);
            ElnoTix.Util.Sfx.Play("tf_goo", 0.85f, UnityEngine.Random.Range(0.92f, 1.08f));
        }

        private static void EnsureTick()
        {
            // tickHooked keeps SlowTick subscribed only once however many bursts happen.
            if (tickHooked) return;
            tickHooked = true;
            TfRunner.Ensure();
            TfRunner.Tick += SlowTick;
        }

        // Players touching goo owned by another team get a brief slow refresh.
        private static void SlowTick()
        {
            if (TfGooBlob.Live.Count == 0 || PlayerManager.instance == null) return;
            foreach (var pl in PlayerManager.instance.players)
            {
                if (pl == null || pl.data == null || pl.data.dead || !pl.gameObject.activeInHierarchy) continue;
                UnityEngine.Vector2 at = pl.transform.position;
                float pr = ElnoTix.Util.Players.Radius(pl);
                bool sticky = false;
                foreach (var g in TfGooBlob.Live)
                {
                    // Goo skips its owner and the owner's teammates; the first other blob within
                    // blob radius + player radius + 0.12 marks the player as sticky.
                    if (g == null || g.Owner == null || g.Owner == pl || g.Owner.teamID == pl.teamID) continue;
                    if (UnityEngine.Vector2.Distance(at, g.Pos) <= g.Radius + pr + 0.12f) { sticky = true; break; }
                }
                if (sticky)
                {
                    // Only the client whose player this is applies the goo move modifier; contact
                    // is rechecked every tick, so the modifier is set again for as long as it
                    // lasts.
                    if (ElnoTix.Util.Players.IsLocal(pl.data))
                        TfMoveMods.Set(pl, "goo", TfConfig.GooSlow.Value, 0.2f);
                    // Drip visuals run for any visible sticky player, on about a quarter of ticks.
                    if (UnityEngine.Random.value < 0.25f && ElnoTix.Core.BodyVisibility.Visible(pl))
                        ElnoTix.Core.Fx.Drift(ElnoTix.Util.Visuals.DotSprite, at + UnityEngine.Random.insideUnitCircle * pr,
                            UnityEngine.Vector2.down * 1.2f, 0.16f, TfColors.A(TfColors.Goo, 0.85f), 0.5f, 0f, 18);
                }
            }
        }

        internal static void ClearAll() => TfGooBlob.ClearAll();
    }

    public static class TfGooNet
    {
        [UnboundLib.Networking.UnboundRPC]
        public static void RPCA_TfGoo(int playerID, float x, float y, int mask)
        {
            // Each receiving client looks the player up by ID; an unknown ID drops the burst.
            var p = Util.Players.ById(playerID);
            if (p == null) return;
            TfGoo.Spawn(p, new UnityEngine.Vector2(x, y), mask);
        }
    }
}
