/*
 * On a block, the owning client sweeps a cone in its aim direction, damaging enemies within reach
 * and launching those not blocking. It then calls DmCrucibleFx directly and by RPC. On each client
 * that method erases enemy bullets in a slightly wider cone when enabled, and plays the sound. If
 * the owner's body is visible, it also spawns the arc, glow, sparks and a DmSwingFx blade.
 */
namespace ElnoTix.Sections.Doom
{
    using UnboundLib;
    using UnityEngine;
    using ElnoTix.Core;
    using ElnoTix.Util;

    // ----------------------------------------------------------------------
    // Crucible: after blocking, release a cone swing in the aim direction that
    // damages nearby enemies and launches those not blocking; it can also cut
    // enemy bullets inside the arc out of the air.
    // ----------------------------------------------------------------------
    public class DmCrucibleEffect : BlockTechnique
    {
        /// <summary>
        /// Starts far in the past, so the first block always swings.
        /// </summary>
        private float lastSwing = -10f;

        protected override void OnBlock()
        {
            if (!this.IsLocal || !this.Alive) return;
            // Blocks closer than 0.35 s to the last swing do nothing.
            if (Time.time - this.lastSwing < 0.35f) return;
            this.lastSwing = Time.time;

            var dir = this.AimOwner();
            Vector2 myPos = this.transform.position;
            var reach = Mathf.Max(1f, DmCfg.CrReach.Value);
            // Half-angle of the cone. CrArc is clamped to 20–360, so at 360 the half-angle is 180
            // and the angle test never rejects anyone.
            var half = Mathf.Clamp(DmCfg.CrArc.Value, 20f, 360f) * 0.5f;
            var dmg = Mathf.Max(0f, DmCfg.CrDamage.Value) * DmAim.Scale(this.player);
            int hit = 0;

            if (PlayerManager.instance != null)
                foreach (var q in PlayerManager.instance.players)
                {
                    if (!DmAim.IsEnemy(this.player, q)) continue;
                    var off = (Vector2)q.transform.position - myPos;
                    var dist = off.magnitude;
                    if (dist > reach + Players.Radius(q)) continue;
                    // Enemies within 1.2 units skip the angle test, so one standing on top of the
                    // caster is hit even from behind.
                    if (dist > 1.2f && Vector2.Angle(dir, off) > half) continue;
                    if (!DmAim.Clear(myPos, q.transform.position)) continue;
                    // For an enemy at nearly zero distance, the aim direction serves as the hit
                    // and launch direction.
                    var d = dist > 0.05f ? off / dist : dir;
                    DmNet.Hit(q, this.player, d, dmg);
                    // Small launch upward-forward unless the enemy is blocking.
                    if (!DmNet.Blocking(q))
                        DmNet.Launch(q, (d + Vector2.up * 0.3f).normalized * Mathf.Max(0f, DmCfg.CrLaunch.Value), 0.30f);
                    hit++;
                }

            DmCrucibleEffect.DmCrucibleFx(this.player.playerID, dir.x, dir.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DmCrucibleEffect), nameof(DmCrucibleEffect.DmCrucibleFx),
                    new object[] { this.player.playerID, dir.x, dir.y });
            DmLog.Once("crucible", $"Crucible swing ({hit} enemy in the arc, {dmg:0} damage).");
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void DmCrucibleFx(int playerID, float ax, float ay)
        {
            var owner = Players.ById(playerID);
            // A missing or dead owner cuts no bullets and shows no visuals.
            if (owner == null || owner.data == null || owner.data.dead) return;

            var dir = new Vector2(ax, ay);
            if (dir.sqrMagnitude < 0.0001f) dir = Vector2.right;
            dir.Normalize();
            var reach = Mathf.Max(1f, DmCfg.CrReach.Value);
            var half = Mathf.Clamp(DmCfg.CrArc.Value, 20f, 360f) * 0.5f;
            Vector2 pos = owner.transform.position;

            // Cut enemy bullets inside the arc.
            if (DmCfg.CrCutsBullets.Value)
            {
                int cut = 0;
                foreach (var e in Bullets.All())
                {
                    if (e.Go == null || !Bullets.IsEnemyOf(e, owner)) continue;
                    var off = (Vector2)e.Go.transform.position - pos;
                    // Bullets get 0.4 units of extra reach and 10° of extra angle compared with
                    // the player cone.
                    if (off.magnitude > reach + 0.4f) continue;
                    if (Vector2.Angle(dir, off) > half + 10f) continue;
                    Bullets.Erase(e, DmColors.Crucible);
                    cut++;
                }
                if (cut > 0) DmLog.Once("crucut", "Crucible cut an enemy bullet out of the air.");
            }

            Sfx.Play("dm_crucible", 0.9f, UnityEngine.Random.Range(0.95f, 1.06f));

            // Arc visual, only while the body is visible.
            if (!BodyVisibility.Visible(owner)) return;
            var ang = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            Fx.Spawn(DmSprites.Arc, pos, ang, reach * 1.7f, reach * 2.15f,
                DmColors.A(Color.white, 0.95f), 0.22f, 18);
            Fx.Spawn(Visuals.GlowSprite, pos + dir * reach * 0.55f, 0f, reach * 0.6f, reach * 1.4f,
                DmColors.A(DmColors.Crucible, 0.5f), 0.18f, 14);
            DmSwingFx.Show(owner, ang, half, reach);
            for (var i = 0; i < 10; i++)
            {
                // Ten sparks at random angles inside the cone, between 75% and 100% of reach.
                var a = (ang + UnityEngine.Random.Range(-half, half)) * Mathf.Deg2Rad;
                var o = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                Fx.Spark(pos + o * reach * UnityEngine.Random.Range(0.75f, 1f), o * UnityEngine.Random.Range(5f, 12f),
                    0.12f, DmColors.Crucible, 0.25f, 17);
            }
            Fx.Shake(dir * 0.8f);
        }
    }

    // Bright-core sweep blade that interpolates across the cone.
    public class DmSwingFx : MonoBehaviour
    {
        private const float Life = 0.16f;

        private Player player;
        private float ang, half, reach;
        private float age;
        private SpriteRenderer blade;

        /// <summary>
        /// Spawns a blade that follows the player and sweeps from +half to −half around ang over
        /// 0.16 s.
        /// </summary>
        internal static void Show(Player p, float ang, float half, float reach)
        {
            var sr = Fx.MakeSprite("GV_DmSwing", DmSprites.Blade, Color.white, 19);
            var f = sr.gameObject.AddComponent<DmSwingFx>();
            f.player = p;
            f.ang = ang;
            f.half = half;
            f.reach = reach;
            f.blade = sr;
            // Placing the blade at once keeps it from showing a frame at its spawn position.
            f.Update();
        }

        private void Update()
        {
            this.age += Time.deltaTime;
            if (this.age >= Life || this.player == null || !this.player.gameObject.activeInHierarchy)
            {
                Destroy(this.gameObject);
                return;
            }
            float t = Mathf.Clamp01(this.age / Life);
            // Ease-out curve: at t = 0.5, u = 0.75, so most of the sweep happens early.
            float u = 1f - (1f - t) * (1f - t);
            float a = this.ang + Mathf.Lerp(this.half, -this.half, u);
            this.transform.position = this.player.transform.position;
            this.transform.rotation = Quaternion.Euler(0f, 0f, a);
            this.transform.localScale = new Vector3(this.reach, this.reach, 1f);
            // Opacity falls as 1 − t², reaching 0 at the end of the sweep.
            this.blade.color = DmColors.A(Color.white, 1f - t * t);
        }
    }
}
