/*
 * Keeps a regrowing stock of blades hovering over a player and fires them all on each shot. Update
 * grows stored on the player's first component toward Max and draws one sprite per whole blade at
 * an arc slot. OnOwnerShot runs ElRpcGlintLaunch locally and by RPC on the others. That call takes
 * the launched count out of stored and spawns one bolt per blade in a 14° fan. Slot is shared by
 * drawing and launching, so each bolt starts where its blade was drawn.
 */
namespace ElnoTix.Sections.EldenRing
{
    using System.Collections.Generic;
    using ElnoTix.Cards;
    using ElnoTix.Core;
    using ElnoTix.Util;
    using UnboundLib;
    using UnboundLib.Networking;
    using UnityEngine;

    // Glintblade Phalanx: blades hover above the owner. Each shot launches every stored blade
    // along the aim in a small fan, then the count regrows over time.
    public class ElGlintPhalanx : ElShotTechnique
    {
        internal const string CardName = "Glintblade Phalanx";
        /// <summary>
        /// Sprite pool that only grows; unused entries are disabled, and all of them are destroyed
        /// in OnDestroy.
        /// </summary>
        private readonly List<SpriteRenderer> blades = new List<SpriteRenderer>();

        internal static int Max(Player p)
        {
            int copies = Copies.Of<ElGlintPhalanx>(p);
            // Example: GlintMax 3 and GlintPerCopy 1 with 3 copies gives 3 + 1 * 2 = 5, then
            // clamped to the range 1 to GlintCap.
            return Mathf.Clamp(ElConfig.GlintMax.Value + Mathf.Max(0, ElConfig.GlintPerCopy.Value) * Mathf.Max(0, copies - 1), 1, Mathf.Max(1, ElConfig.GlintCap.Value));
        }

        internal static void ClearAll()
        {
            foreach (ElGlintPhalanx phalanx in FindObjectsOfType<ElGlintPhalanx>())
            {
                // Empties every instance's stock; it then regrows through Update.
                phalanx.stored = 0f;
            }
        }

        internal static Vector2 Slot(Player p, int i, int n)
        {
            // Blades spread 26° apart around straight up. Example: n=3 puts them at 64°, 90° and
            // 116°, each 1.2 beyond the player's radius.
            float angle = (90f + (i - (n - 1) * 0.5f) * 26f) * Mathf.Deg2Rad;
            return (Vector2)p.transform.position + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * (Players.Radius(p) + 1.2f);
        }

        /// <summary>
        /// Fractional stock; only its whole part counts as blades.
        /// </summary>
        internal float stored;

        protected override void OnOwnerShot(Vector2 muzzle, Vector2 aim, float bulletDamage)
        {
            // Only whole blades launch. Example: a stock of 2.7 launches 2.
            int n = Mathf.FloorToInt(this.stored);
            if (n <= 0)
            {
                return;
            }
            float hitDmg = Mathf.Max(0f, ElConfig.GlintDamage.Value) * ElNet.Power(this.player);
            // The bolts use baseId, baseId+1, and so on up to baseId+n-1 in the RPC.
            int baseId = ElNet.NextId(this.player, n);
            ElGlintPhalanx.ElRpcGlintLaunch(this.player.playerID, baseId, n, aim.x, aim.y, hitDmg);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(ElGlintPhalanx), nameof(ElGlintPhalanx.ElRpcGlintLaunch), this.player.playerID, baseId, n, aim.x, aim.y, hitDmg);
            }
            ElLog.First("glint", $"Glintblade Phalanx launched for the first time ({n} blades, {hitDmg:0} each).");
        }

        [UnboundRPC]
        public static void ElRpcGlintLaunch(int playerID, int baseId, int n, float ax, float ay, float dmg)
        {
            Player p = Players.ById(playerID);
            if (p == null)
            {
                return;
            }
            // The receiver clamps the count to the cap, whatever the sender passed.
            n = Mathf.Clamp(n, 0, Mathf.Max(1, ElConfig.GlintCap.Value));
            ElGlintPhalanx phalanx = p.GetComponent<ElGlintPhalanx>();
            if (phalanx != null)
            {
                // Every client deducts from the first component, the same one Update refills, so
                // the stored counts agree. The stock never goes below 0.
                phalanx.stored = Mathf.Max(0f, phalanx.stored - n);
            }
            Vector2 aim = new Vector2(ax, ay);
            if (aim.sqrMagnitude < 0.0001f)
            {
                aim = Vector2.right;
            }
            aim.Normalize();
            float speed = Mathf.Max(5f, ElConfig.GlintSpeed.Value);
            for (int i = 0; i < n; i++)
            {
                // Fan centred on the aim. Example: n=3 gives -14°, 0° and 14°.
                float offsetDeg = (i - (n - 1) * 0.5f) * 14f;
                float r = offsetDeg * Mathf.Deg2Rad;
                // Standard 2D rotation of the aim by r radians.
                Vector2 dir = new Vector2(aim.x * Mathf.Cos(r) - aim.y * Mathf.Sin(r), aim.x * Mathf.Sin(r) + aim.y * Mathf.Cos(r));
                // Each bolt starts from its blade's slot, not from the muzzle.
                ElBolt.SpawnLocal(p, baseId + i, ElBolt.Glint, ElGlintPhalanx.Slot(p, i, n), dir * speed, dmg, 1f, 0.25f, 0.05f + 0.07f * i);
            }
            Sfx.Play("el_glint", 0.8f);
        }

        protected override void Update()
        {
            base.Update();
            // Only the first component holds blades (the launch RPC draws them from it); the
            // other copies only raise Max.
            if (this.Alive && this.player.GetComponent<ElGlintPhalanx>() == this)
            {
                // One blade per GlintRegen seconds, with the period held at 0.1 or more. Example:
                // 2s regrows half a blade per second up to Max.
                this.stored = Mathf.Min(ElGlintPhalanx.Max(this.player), this.stored + Time.deltaTime / Mathf.Max(0.1f, ElConfig.GlintRegen.Value));
            }
            // No blades are drawn while dead or while the player's body is hidden.
            bool showBlades = this.Alive && ElnoTix.Core.BodyVisibility.Visible(this.player);
            int n = showBlades ? Mathf.FloorToInt(this.stored) : 0;
            Sprite sprite = ElFx.Sprite("el_glintblade", Visuals.StarSprite, 0.5f, 0.5f);
            while (this.blades.Count < n)
            {
                this.blades.Add(Fx.MakeSprite("GV_ElPhalanx", sprite, Color.white, 16, null));
            }
            for (int i = 0; i < this.blades.Count; i++)
            {
                SpriteRenderer blade = this.blades[i];
                if (blade == null)
                {
                    continue;
                }
                // Pooled sprites beyond the current count stay hidden.
                blade.enabled = i < n;
                if (i >= n)
                {
                    continue;
                }
                // Each blade bobs up and down by 0.08, phase-shifted by its index.
                Vector2 pos = ElGlintPhalanx.Slot(this.player, i, n) + Vector2.up * (0.08f * Mathf.Sin(Time.time * 4f + i));
                blade.transform.position = pos;
                // Tilted by -8° per step from the centre slot. Example: n=3 gives 98°, 90° and
                // 82°.
                blade.transform.rotation = Quaternion.Euler(0f, 0f, 90f + (i - (n - 1) * 0.5f) * -8f);
                blade.transform.localScale = new Vector3(0.95f, 0.95f, 1f);
                blade.color = new Color(1f, 1f, 1f, 0.85f + 0.15f * Mathf.Sin(Time.time * 9f + i));
            }
        }

        private void OnDisable()
        {
            // Hides the blades while the component is disabled; Update shows them again once it
            // runs.
            foreach (SpriteRenderer b in this.blades)
            {
                if (b != null)
                {
                    b.enabled = false;
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            foreach (SpriteRenderer b in this.blades)
            {
                if (b != null)
                {
                    // The pooled sprite objects are destroyed here along with the component.
                    Destroy(b.gameObject);
                }
            }
            this.blades.Clear();
        }
    }
}
