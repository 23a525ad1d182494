/*
 * Implements passive card effects that scale a player's bullets and gun. Marks of Martyrdom turns
 * hurts into marks that raise damage and fire rate, and The Unwavering One and the Sisters add
 * crit and mid-air damage multipliers. Harmony postfixes tie these to the game. Bullet setup
 * multiplies each new bullet's damage by every active bonus. The hit postfix plays crit effects
 * and feeds Sarmiento and the Briar on the controlling peer. The damage postfix carves marks, and
 * the cooldown getter shrinks the gun cooldown by the mark count.
 */
using System.Collections.Generic;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous2
{
    // ---------------------------------------------------------- Marks of Martyrdom --

    public class BtMarks : Technique
    {
        /// <summary>
        /// This is the floor on the gap between marks when the hurt was a health-removal tick, so a
        /// stream of small ticks carves at most one mark per second.
        /// </summary>
        private const float TickGap = 1f;
        private int marks;
        /// <summary>
        /// Starting at -10 lets the first hurt pass the gap check for any gap up to ten seconds.
        /// </summary>
        private float lastMark = -10f;
        /// <summary>
        /// Holds one renderer per mark shown above the head; Update grows the list and OnDisable
        /// destroys it.
        /// </summary>
        private readonly List<SpriteRenderer> glyphs = new List<SpriteRenderer>();

        internal int Count => marks;

        /// <summary>
        /// With MaMaxMarks 3, MaMarksPerCopy 1 and two copies, the result is 3 + 1 × 1 = 4; the
        /// Blood Pact's extra marks are added on top, and the total is always clamped to 1..12.
        /// </summary>
        internal int Max
        {
            get
            {
                int copies = Copies.Capped<BtMarks>(player, BtConfig.MaMaxCopies.Value);
                int max = Mathf.Max(1, BtConfig.MaMaxMarks.Value)
                          + Mathf.Max(0, BtConfig.MaMarksPerCopy.Value) * (copies - 1);
                if (GetComponent<BtBloodPactMarker>() != null) max += Mathf.Max(0, BtConfig.BpExtraMarks.Value);
                return Mathf.Clamp(max, 1, 12);
            }
        }

        // Player-side multipliers: the card's own rules, applied where they actually hit in the game.
        internal float DamageMultiplier => 1f + Mathf.Max(0f, BtConfig.MaDamagePerMark.Value) * marks;

        /// <summary>
        /// Dividing the cooldown rather than subtracting from it means the cooldown never reaches
        /// zero. For example, 0.1 per mark with 3 marks gives 1 / 1.3 ≈ 0.77.
        /// </summary>
        internal float CooldownMultiplier
        {
            get
            {
                float speed = Mathf.Max(0f, BtConfig.MaFireRatePerMark.Value) * marks;
                return 1f / (1f + speed);
            }
        }

        /// <summary>
        /// Restoring lastMark to -10 keeps the previous battle's last mark from blocking the first
        /// hurt of the next one.
        /// </summary>
        internal void ResetForBattle()
        {
            marks = 0;
            lastMark = -10f;
        }

        /// <summary>
        /// The tick flag is the damage call's healthRemoval value.
        /// </summary>
        internal void OnHurt(bool tick)
        {
            float gap = tick ? Mathf.Max(TickGap, BtConfig.MaMinGap.Value) : Mathf.Max(0f, BtConfig.MaMinGap.Value);
            // A rejected hurt leaves lastMark alone, so the gap is always measured from the last
            // mark actually carved.
            if (marks >= Max || Time.time - lastMark < gap) return;

            lastMark = Time.time;
            marks++;
            // The pitch rises with each mark carved.
            Sfx.Play("bt_mark", 0.75f, 0.9f + 0.06f * marks);
            if (BodyVisibility.Visible(player))
            {
                var at = (Vector2)transform.position + Vector2.up * Players.Radius(player) * 1.8f;
                BtFx.Glyph("bt_cross", at, 1.4f, BtColors.Crimson, 0.4f);
                Fx.Sparks(at, Vector2.up, 120f, 8, 3f, 7f, BtColors.Crimson, 0.3f, 0.1f);
            }
            // Only the local player's copy writes the log line.
            if (IsLocal) BtLog.Once("mark", $"Marks of Martyrdom carved a mark ({marks}/{Max}).");
        }

        /// <summary>
        /// The glyph list only grows; surplus glyphs are disabled rather than destroyed. All of
        /// them hide while the player is dead or invisible.
        /// </summary>
        private void Update()
        {
            int wanted = marks > 0 && Alive && BodyVisibility.Visible(player) ? marks : 0;
            while (glyphs.Count < wanted)
                glyphs.Add(BtFx.Make("Mark", Fx.Sprite("bt_cross", 0.5f, 0.5f) ?? Visuals.StarSprite,
                    BtColors.Crimson, 19));

            // Glyph size and spacing follow the body's scale but never drop below 0.8 of it.
            float bodyScale = Mathf.Max(0.8f, Mathf.Abs(transform.lossyScale.x));
            for (int i = 0; i < glyphs.Count; i++)
            {
                var g = glyphs[i];
                if (g == null) continue;
                bool shown = wanted > 0 && i < marks;
                g.enabled = shown;
                if (!shown) continue;

                // This centres the row over the body: with 3 marks, i = 0, 1, 2 gives offsets of
                // -0.42, 0 and 0.42 times bodyScale, plus a small sine bob per glyph.
                float spread = (i - (marks - 1) / 2f) * 0.42f * bodyScale;
                g.transform.position = (Vector2)transform.position
                    + new Vector2(spread, 1.75f * bodyScale + 0.05f * Mathf.Sin(Time.time * 3f + i));
                float k = 0.38f * bodyScale;
                g.transform.localScale = new Vector3(k, k, 1f);
                // The star fallback sprite is tinted crimson, and the cross sprite is drawn
                // untinted.
                g.color = g.sprite == Visuals.StarSprite ? BtColors.Crimson : Color.white;
            }
        }

        private void OnDisable()
        {
            // Destroying the glyph objects and clearing the list lets Update rebuild them if the
            // component is enabled again.
            foreach (var g in glyphs) if (g != null) Destroy(g.gameObject);
            glyphs.Clear();
        }

        /// <summary>
        /// If OnDisable already ran, the list is empty here, so nothing is destroyed twice.
        /// </summary>
        private void OnDestroy() => OnDisable();
    }

    // ------------------------------------------------------------ The Unwavering One --

    /// <summary>
    /// The Unwavering One's partner card: steady aim, the same shot swollen — a chance to crit, written in gold.
    /// </summary>
    public class BtUnwavering : MonoBehaviour
    {
        /// <summary>
        /// Chance is the per-copy chance times the copy count, capped by UnChanceMax. For example,
        /// 0.15 with 3 copies gives 0.45, which a cap of 0.4 cuts to 0.4. With no copies the chance
        /// is 0.
        /// </summary>
        internal static float Chance(Player owner)
        {
            int copies = Copies.Of<BtUnwavering>(owner);
            if (copies <= 0) return 0f;
            return Mathf.Clamp01(Mathf.Min(Mathf.Max(0f, BtConfig.UnChance.Value) * copies,
                Mathf.Clamp01(BtConfig.UnChanceMax.Value)));
        }

        /// <summary>
        /// The roll is deterministic: the same seed and salt always give the same value in [0, 1),
        /// since the low 24 bits are divided by 16777216. The crit decision therefore follows the
        /// bullet's randomSeed, not UnityEngine.Random.
        /// </summary>
        internal static float Roll(float seed, uint salt)
        {
            unchecked
            {
                // The float's raw bits are reinterpreted as an int so that every seed value
                // changes the hash.
                int x = System.BitConverter.ToInt32(System.BitConverter.GetBytes(seed), 0) ^ (int)(salt * 2654435769u);
                x = (int)((x ^ ((uint)x >> 16)) * 0x7feb352d);
                x = (int)((x ^ ((uint)x >> 15)) * (int)0x846ca68b);
                return (uint)((x ^ ((uint)x >> 16)) & 0xffffff) / 16777216f;
            }
        }
    }

    // ------------------------------------------------------------ Sisters of the Rosary --

    /// <summary>
    /// The Sisters of the Rosary's partner card: a shot fired mid-air hits harder.
    /// </summary>
    public class BtSisters : MonoBehaviour
    {
        /// <summary>
        /// The result is 1 plus the per-copy bonus times the capped copy count: 0.25 with 2 copies
        /// gives 1.5, and no copies gives 1.
        /// </summary>
        internal static float AirMultiplier(Player owner)
        {
            int copies = Copies.Capped<BtSisters>(owner, BtConfig.SiMaxCopies.Value);
            return 1f + Mathf.Max(0f, BtConfig.SiAirDamage.Value) * copies;
        }

        internal static bool Airborne(Player p)
        {
            if (p == null || p.data == null) return false;
            // Shots count as mid-air only after 0.08 seconds off the ground and never while
            // grabbing a wall.
            return !p.data.isGrounded && p.data.sinceGrounded > 0.08f && !p.data.isWallGrab;
        }
    }

    // ----------------------------------------------------------- shared bullet glow --

    public class BtBulletGlow : MonoBehaviour
    {
        private SpriteRenderer glow;
        private Color color;
        private float size;
        private float sparkTimer;
        /// <summary>
        /// The hit patch reads this to decide whether a landed bullet plays crit effects.
        /// </summary>
        internal bool Crit;

        /// <summary>
        /// Each call adds a new component, so one bullet can carry both a gold crit glow and a pale
        /// Sisters glow; the hit patch checks all of them.
        /// </summary>
        internal static void Add(GameObject bullet, Color c, float size, bool crit)
        {
            var gl = bullet.AddComponent<BtBulletGlow>();
            gl.color = c;
            gl.size = size;
            gl.Crit = crit;
            gl.glow = BtFx.Make("BulletGlow", Visuals.GlowSprite, c, 15, parent: bullet.transform);
            gl.glow.transform.localPosition = Vector3.zero;
        }

        private void Update()
        {
            if (glow == null) return;
            float pulse = size * (0.9f + 0.2f * Mathf.Sin(Time.time * 30f));
            var ls = transform.lossyScale;
            // Dividing by the bullet's own scale keeps the glow at its intended world size; the
            // 0.001 guard avoids dividing by zero.
            float k = Mathf.Abs(ls.x) > 0.001f ? 1f / Mathf.Abs(ls.x) : 1f;
            glow.transform.localScale = new Vector3(pulse * k, pulse * k, 1f);

            sparkTimer -= Time.deltaTime;
            if (sparkTimer > 0f) return;
            // One spark is emitted every 0.05 seconds of flight.
            sparkTimer = 0.05f;
            Fx.Spark(transform.position, Random.insideUnitCircle, 0.1f, color, 0.25f);
        }
    }

    // --------------------------------------------------------- bullet setup & hit patches --

    /// <summary>
    /// Enriches bullets as they are spawned (each peer runs this on its own copies — never networked): crit rolls,
    /// riposte empowerment, mid-air Sisters shots and Sarmiento's stacking gun damage.
    /// </summary>
    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class BtBulletSetupPatch
    {
        /// <summary>
        /// Each bonus multiplies the others. For example, a riposte ×2, marks ×1.3 and a crit ×2
        /// give ×5.2, applied once to the bullet's damage.
        /// </summary>
        private static void Postfix(Gun __instance, GameObject obj, float randomSeed)
        {
            if (obj == null || __instance == null || __instance.player == null) return;
            try
            {
                var owner = __instance.player;
                var bullet = obj.GetComponent<ProjectileHit>();
                if (bullet == null) return;

                float mult = 1f;

                var ruego = owner.GetComponent<BtRuego>();
                // ConsumeRiposte stays true for a short window after the first bullet, so every
                // bullet spawned in that window gets the riposte bonus.
                if (ruego != null && ruego.ConsumeRiposte())
                {
                    mult *= ruego.RiposteMultiplier();
                    if (obj.GetComponent<BtRiposteBullet>() == null) obj.AddComponent<BtRiposteBullet>().Init();
                    BtLog.Once("riposte", $"Riposte shot fired (x{ruego.RiposteMultiplier():0.##} damage).");
                }

                var sarm = owner.GetComponent<BtSarmiento>();
                if (sarm != null && sarm.Stacks > 0) mult *= sarm.DamageMultiplier;

                var mm = owner.GetComponent<BtMarks>();
                if (mm != null && mm.Count > 0) mult *= mm.DamageMultiplier;

                if (owner.GetComponent<BtUnwavering>() != null)
                {
                    float chance = BtUnwavering.Chance(owner);
                    // The fixed salt gives the crit roll its own value from the same seed.
                    if (chance > 0f && BtUnwavering.Roll(randomSeed, 0xB2A1u) < chance)
                    {
                        mult *= Mathf.Max(1f, BtConfig.UnMult.Value);
                        BtBulletGlow.Add(obj, BtColors.A(BtColors.Gold, 0.9f), 1.1f, true);
                        BtLog.Once("crit", "The Unwavering One rolled a crit.");
                    }
                }

                if (owner.GetComponent<BtSisters>() != null && BtSisters.Airborne(owner))
                {
                    mult *= BtSisters.AirMultiplier(owner);
                    BtBulletGlow.Add(obj, BtColors.A(new Color(0.75f, 0.85f, 1f), 0.75f), 0.9f, false);
                    BtLog.Once("sisters", $"The Sisters empowered a mid-air shot (x{BtSisters.AirMultiplier(owner):0.##}).");
                }

                // Damage is only written when some bonus applied.
                if (mult != 1f) bullet.damage *= mult;
            }
            catch (System.Exception e) { BtLog.WarnOnce("bulletsetup", "Bullet setup: " + e.Message); }
        }
    }

    /// <summary>
    /// Reacts on every peer when a bullet actually connects: crit sparks, and on the controlling peer
    /// Sarmiento's stacks and the Briar's growth.
    /// </summary>
    [HarmonyPatch(typeof(ProjectileHit), nameof(ProjectileHit.RPCA_DoHit))]
    internal static class BtBulletHitPatch
    {
        private static void Postfix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint,
            Vector2 vel, int viewID, bool wasBlocked)
        {
            // Hits without a view id and blocked hits are skipped.
            if (__instance == null || viewID == -1 || wasBlocked) return;
            try
            {
                var owner = __instance.ownPlayer;
                if (owner == null) return;

                bool crit = false;
                foreach (var gl in __instance.GetComponents<BtBulletGlow>())
                    if (gl != null && gl.Crit) crit = true;

                // Sarmiento stacks and Briar growth are fed only on the peer that controls the
                // bullet, while crit effects play on every peer.
                var sarm = ___hasControl ? owner.GetComponent<BtSarmiento>() : null;
                var briar = ___hasControl ? owner.GetComponent<BtBriar>() : null;
                // Returning here skips the PhotonView lookup when there is nothing to do.
                if (!crit && sarm == null && briar == null) return;

                var pv = PhotonView.Find(viewID);
                var hit = pv != null ? pv.GetComponent<Player>() : null;
                // Only enemy players on another team count.
                if (hit == null || hit == owner || hit.teamID == owner.teamID) return;

                if (crit)
                {
                    BtFx.Glyph("bt_crit", hitPoint + Vector2.up * 0.6f, 1.6f, BtColors.Gold, 0.35f);
                    Fx.Sparks(hitPoint, vel.sqrMagnitude > 0.01f ? vel.normalized : Vector2.right, 80f, 8, 6f, 14f,
                        BtColors.Gold, 0.25f, 0.12f);
                    Sfx.Play("bt_crit", 0.6f, Random.Range(0.95f, 1.1f));
                }

                // Crit effects above still play on a blocked target; only stacking and growth stop
                // here.
                if (BtPlayers.Blocking(hit)) return;   // a raised guard deflects both stacking and growth

                if (sarm != null) sarm.OnBulletHit();
                if (briar != null) briar.OnBulletHit(hit);
            }
            catch (System.Exception e) { BtLog.WarnOnce("bullethit", "Bullet hit: " + e.Message); }
        }
    }

    // ------------------------------------------------------------- Marks of Martyrdom patches --

    [HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    internal static class BtDamageTakenPatch
    {
        /// <summary>
        /// The health before the damage call is kept in __state for the postfix to compare against.
        /// </summary>
        private static void Prefix(CharacterData ___data, out float __state)
        {
            __state = ___data != null ? ___data.health : 0f;
        }

        private static void Postfix(CharacterData ___data, Player damagingPlayer, bool healthRemoval, float __state)
        {
            // Only a real drop of more than 0.01 health counts, so zero damage, healing and
            // absorbed damage carve no mark.
            if (___data == null || ___data.health >= __state - 0.01f) return;
            try
            {
                var marks = ___data.GetComponent<BtMarks>();
                // A health-removal hurt is passed as a tick, so it is held to the one-second gap.
                if (marks != null) marks.OnHurt(healthRemoval);

                var sarm = ___data.GetComponent<BtSarmiento>();
                // Sarmiento ignores health-removal damage and damage the player dealt to
                // themselves.
                if (sarm != null && !healthRemoval && damagingPlayer != ___data.player) sarm.OnHurt();
            }
            catch (System.Exception e) { BtLog.WarnOnce("hurt", "Damage taken: " + e.Message); }
        }
    }

    /// <summary>
    /// Marks of Martyrdom's fire rate half of the trade — applied where the gun asks for its own cooldown.
    /// </summary>
    [HarmonyPatch(typeof(Gun), "usedCooldown", MethodType.Getter)]
    internal static class BtCooldownPatch
    {
        private static void Postfix(Gun __instance, ref float __result)
        {
            if (__instance == null || __instance.player == null) return;
            try
            {
                var marks = __instance.player.GetComponent<BtMarks>();
                // The cooldown only shrinks while at least one mark is carved.
                if (marks != null && marks.Count > 0) __result *= marks.CooldownMultiplier;
            }
            catch (System.Exception e) { BtLog.WarnOnce("cd", "Cooldown patch: " + e.Message); }
        }
    }
}
