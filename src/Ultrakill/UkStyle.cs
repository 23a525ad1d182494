/*
 * Keeps a per-player style score that damage dealt raises and damage taken lowers, turns it into a
 * rank from 0 to 7, and draws the rank letter above the player. The component subscribes to the
 * damage events of the player's CharacterStatModifiers and rebinds every 60 frames. Each change
 * runs Recompute, which clamps the score, derives the rank and plays rank-up effects. The bullet
 * setup hook reads the rank through DamageMult. The letter and glow sprites are made the first
 * time they must show and are destroyed with the component.
 */
using HarmonyLib;
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;

namespace ElnoTix.Sections.Ultrakill
{
    /* Style Meter.
     * Damage dealt fills the meter, damage taken drains it, and it decays after a grace period without dealing damage.
     * Each rank raises bullet damage and shows a rank letter above the head.
     */
    public class UkStyle : MonoBehaviour
    {
        internal const int MaxRank = 7;

        private Player player;
        private CharacterStatModifiers stats;
        private float style;
        private float lastDealt;
        private float popAt;
        private int rank;
        private SpriteRenderer letter;
        private SpriteRenderer glow;

        internal int Rank { get { return rank; } }

        internal static int RankOf(Player p)
        {
            UkStyle s = p != null ? p.GetComponent<UkStyle>() : null;
            return s != null ? s.rank : 0;
        }

        /// <summary>
        /// Linear in rank: a bonus of 0.1 at rank 7 gives 1.7. A player without the component gets
        /// 1, and a negative bonus setting counts as 0.
        /// </summary>
        internal static float DamageMult(Player p)
        {
            return 1f + Mathf.Max(0f, UkCfg.StBonus.Value) * RankOf(p);
        }

        /// <summary>
        /// Score needed per rank; the floor of 5 keeps Recompute from dividing by zero or a tiny
        /// number.
        /// </summary>
        private static float PerRank { get { return Mathf.Max(5f, UkCfg.StPerRank.Value); } }

        private void Awake()
        {
            player = GetComponent<Player>();
        }

        private void Start()
        {
            Bind();
        }

        /// <summary>
        /// Does nothing while already bound to the current stats object. Otherwise it detaches from
        /// the old object first, so the handlers are not attached twice.
        /// </summary>
        private void Bind()
        {
            CharacterStatModifiers s = player != null && player.data != null ? player.data.stats : null;
            if (s == stats) return;
            Unbind();
            stats = s;
            if (stats == null) return;
            stats.DealtDamageAction += OnDealt;
            stats.WasDealtDamageAction += OnTaken;
        }

        private void Unbind()
        {
            if (stats == null) return;
            stats.DealtDamageAction -= OnDealt;
            stats.WasDealtDamageAction -= OnTaken;
            stats = null;
        }

        private void OnDealt(Vector2 damage, bool selfDamage)
        {
            // Self-damage earns no style.
            if (selfDamage) return;
            style += damage.magnitude;
            lastDealt = Time.time;
            Recompute();
        }

        private void OnTaken(Vector2 damage, bool selfDamage)
        {
            // Damage taken counts even when self-inflicted, scaled by the hit penalty setting.
            style -= damage.magnitude * Mathf.Max(0f, UkCfg.StHitPenalty.Value);
            Recompute();
        }

        private void Recompute()
        {
            // The score is capped at 7.99 ranks' worth, so extra damage cannot bank far beyond
            // rank 7. With 100 per rank the cap is 799, and a score of 350 gives rank 3.
            style = Mathf.Clamp(style, 0f, PerRank * 7.99f);
            int want = Mathf.Clamp(Mathf.FloorToInt(style / PerRank), 0, MaxRank);
            if (want == rank) return;
            bool rising = want > rank;
            rank = want;
            popAt = Time.time;
            // Effects play only on a rise and only for a visible player, so drops are silent.
            // Volume and pitch climb with rank.
            if (rising && rank > 0 && player != null && BodyVisibility.Visible(player))
            {
                Vector2 head = Head();
                Fx.Flash(head, 1.8f, UkColors.A(RankColors[rank], 0.8f), 0.16f);
                Fx.Sparks(head, Vector2.up, 160f, 6 + rank, 3f, 8f, RankColors[rank], 0.3f, 0.1f);
                Sfx.Play("uk_rank", 0.45f + rank * 0.05f, 0.85f + rank * 0.06f, 0f);
            }
            // Logged once per rank, the first time it is reached.
            if (rising)
            {
                UkLog.Once("style_" + rank, string.Format("Style Meter reached rank {0} of {1} for the first time (+{2:0}% bullet damage).", rank, UkStyle.MaxRank, (DamageMult(player) - 1f) * 100f));
            }
        }

        private Vector2 Head()
        {
            // Two units above the body, scaled with the player's size.
            return (Vector2)transform.position + Vector2.up * 2f * UkAim.Scale(player);
        }

        private void Update()
        {
            // Rebinding every 60 frames picks up a stats object that was missing at Start or has
            // been replaced since.
            if (Time.frameCount % 60 == 0) Bind();
            // Decay starts only after the grace time passes without dealing damage, and it is
            // measured per second of frame time.
            if (style > 0f && Time.time - lastDealt > Mathf.Max(0f, UkCfg.StGrace.Value))
            {
                style -= Mathf.Max(0f, UkCfg.StDecay.Value) * Time.deltaTime;
                Recompute();
            }
            bool show = rank > 0 && player != null && BodyVisibility.Visible(player);
            // The sprites are made on the first frame the rank shows; after that they are only
            // toggled on and off.
            if (letter == null)
            {
                if (!show) return;
                glow = Fx.MakeSprite("GV_UkRankGlow", Visuals.GlowSprite, Color.clear, 17, null);
                letter = Fx.MakeSprite("GV_UkRank", UkSprites.Rank(1), Color.white, 18, null);
            }
            letter.enabled = glow.enabled = show && letter.sprite != null;
            if (!show) return;
            Sprite s = UkSprites.Rank(rank);
            if (s != null) letter.sprite = s;
            float sc = UkAim.Scale(player);
            // The pop starts at 1.5x on a rank change and shrinks to 1x over 0.25 s. Ranks 5 and
            // up add a slight pulse, and ranks 6 and 7 rock the letter by up to 4 degrees.
            float pop = 1f + 0.5f * Mathf.Clamp01(1f - (Time.time - popAt) / 0.25f);
            float pulse = rank >= 5 ? 1f + 0.04f * Mathf.Sin(Time.time * 22f) : 1f;
            Vector2 h = Head();
            letter.transform.position = new Vector3(h.x, h.y, 0f);
            letter.transform.localScale = new Vector3(2f * sc * pop * pulse, 2f * sc * pop * pulse, 1f);
            letter.transform.rotation = Quaternion.Euler(0f, 0f, rank >= 6 ? 4f * Mathf.Sin(Time.time * 9f) : 0f);
            glow.transform.position = letter.transform.position;
            glow.transform.localScale = new Vector3(2.1f * sc * pop, 1.4f * sc * pop, 1f);
            glow.color = UkColors.A(RankColors[rank], 0.25f + 0.04f * rank);
        }

        /// <summary>
        /// Zeroes the score and rank on every component; each letter hides on its next Update
        /// because the rank is 0.
        /// </summary>
        internal static void ResetAll()
        {
            foreach (UkStyle s in Object.FindObjectsOfType<UkStyle>())
            {
                s.style = 0f;
                s.rank = 0;
            }
        }

        private void OnDisable()
        {
            if (letter != null) letter.enabled = false;
            if (glow != null) glow.enabled = false;
        }

        private void OnDestroy()
        {
            Unbind();
            if (letter != null) Object.Destroy(letter.gameObject);
            if (glow != null) Object.Destroy(glow.gameObject);
        }

        /// <summary>
        /// Indexed by rank, so it holds eight entries for ranks 0 through 7.
        /// </summary>
        private static readonly Color[] RankColors =
        {
            Color.white, new Color(0.35f, 0.65f, 1f), new Color(0.4f, 1f, 0.45f), new Color(1f, 0.92f, 0.25f),
            new Color(1f, 0.6f, 0.15f), new Color(1f, 0.2f, 0.15f), new Color(1f, 0.15f, 0.12f), new Color(1f, 0.1f, 0.1f),
        };
    }

    // Glow on bullets fired at a high Style Meter rank.
    public class UkStyleBullet : MonoBehaviour
    {
        private SpriteRenderer glow;

        /// <summary>
        /// The glow is parented to the bullet and centred on it, so it follows the bullet and is
        /// destroyed with it.
        /// </summary>
        internal void Init(Color c)
        {
            glow = Fx.MakeSprite("GV_UkStyleBullet", Visuals.GlowSprite, UkColors.A(c, 0.8f), 16, transform);
            glow.transform.localPosition = Vector3.zero;
        }

        private void Update()
        {
            if (glow == null) return;
            // Dividing by the bullet's world x scale keeps the glow's world size steady however
            // the bullet is scaled; a near-zero scale falls back to 1.
            Vector3 ls = transform.lossyScale;
            float inv = Mathf.Abs(ls.x) > 0.001f ? 1f / Mathf.Abs(ls.x) : 1f;
            float pulse = 0.8f + 0.2f * Mathf.Sin(Time.time * 35f);
            glow.transform.localScale = new Vector3(pulse * inv, pulse * inv, 1f);
        }
    }
}
