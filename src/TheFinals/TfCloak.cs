using System;
using System.Collections.Generic;
using UnboundLib.Networking;
using UnityEngine;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.TheFinals
{
    /// <summary>Cloaking Device: a survival trigger, no button.</summary>
    /// <remarks>
    /// A heavy enough hit cloaks the owner for a while, hiding them from other players and
    /// slowing them. The next shot ends the cloak and is fired as a stronger decloak shot.
    /// </remarks>
    public class TfCloak : Technique
    {
        internal const string CardName = "Cloaking Device";
        private const float VolleyWindow = 0.06f;

        internal float readyAt;

        private float remaining;
        private bool applied;
        private float revealedAt = -99f;
        private SpriteRenderer shimmer;
        private readonly List<Renderer> hiddenRenderers = new List<Renderer>();
        private readonly List<Canvas> hiddenCanvases = new List<Canvas>();

        internal bool Cloaked { get { return remaining > 0f; } }

        protected override void Awake()
        {
            base.Awake();
            TfRegistry<TfCloak>.All.Add(this);
        }

        private void OnDisable() { EndCloak(); }

        private void OnDestroy()
        {
            TfRegistry<TfCloak>.All.Remove(this);
            EndCloak();
            if (shimmer != null) Destroy(shimmer.gameObject);
        }

        internal static void RearmAll() =>
            TfRegistry<TfCloak>.ForEach(c => { c.EndCloak(); c.readyAt = 0f; });

        /// <summary>
        /// Extra copies add ClPerCopy each, capped at ClMaxCopies; e.g. duration 4, per copy 1,
        /// three copies gives 6 s. The result is never below 0.3 s.
        /// </summary>
        internal static float DurationFor(int copies) =>
            Mathf.Max(0.3f, TfConfig.ClDuration.Value
                            + Mathf.Max(0f, TfConfig.ClPerCopy.Value)
                              * (Mathf.Clamp(copies, 1, Mathf.Max(1, TfConfig.ClMaxCopies.Value)) - 1));

        /// <summary>Called on the owner's real damage (HealthHandler.DoDamage patch).</summary>
        internal void OnHurt(float amount)
        {
            if (!IsLocal || !Alive || Cloaked || Time.time < readyAt) return;
            // Only a single hit at or above the trigger amount cloaks; smaller hits do not add up.
            if (amount < Mathf.Max(0f, TfConfig.ClTrigger.Value)) return;

            float duration = DurationFor(Copies.Of<TfCloak>(player));
            readyAt = Time.time + Mathf.Max(0.5f, TfConfig.ClCooldown.Value);

            RPCA_TfCloak(player.playerID, duration);
            if (Players.Networked) UnboundLib.NetworkingManager.RPC_Others(typeof(TfCloak), nameof(RPCA_TfCloak),
                player.playerID, duration);

            // The movement penalty is keyed by "cloak" and lasts for the cloak's duration.
            TfMoveMods.Set(player, "cloak", TfConfig.ClMoveSpeed.Value, duration);
            TfLog.First("cloak", $"Cloaking Device triggered for the first time ({duration:0.0}s).");
        }

        [UnboundRPC]
        public static void RPCA_TfCloak(int playerID, float seconds)
        {
            Player player = Players.ById(playerID);
            TfCloak cloak = player != null ? player.GetComponent<TfCloak>() : null;
            if (cloak == null || player.data == null || player.data.dead) return;

            cloak.readyAt = Mathf.Max(cloak.readyAt, Time.time + Mathf.Max(0.5f, TfConfig.ClCooldown.Value) - 0.1f);
            // A repeat trigger extends the cloak only if longer than what remains.
            cloak.remaining = Mathf.Max(cloak.remaining, seconds);
            cloak.Apply();

            Vector2 at = (Vector2)player.transform.position;
            Fx.Flash(at, 2.6f, TfColors.A(TfColors.Cyan, 0.7f), 0.18f);
            for (int i = 0; i < 6; i++)
            {
                float x = at.x + (i - 2.5f) * 0.22f;
                Fx.Beam(new Vector2(x, at.y - 0.9f), new Vector2(x, at.y + 0.9f + UnityEngine.Random.value * 0.6f),
                        0.07f, TfColors.A(TfColors.Cyan, 0.8f), 0.3f);
            }
            Sfx.Play("tf_cloak", 0.8f);
        }

        /// <summary>
        /// Called for every bullet the gun fires. While cloaked, and for a short window after the
        /// decloak, the bullet becomes a stronger decloak shot; returns true for such a bullet.
        /// </summary>
        internal bool OnShot(GameObject bullet)
        {
            // The flag is read before EndCloak clears it, so the first shot still counts as a
            // decloak shot.
            bool cloaked = Cloaked;
            if (cloaked)
            {
                revealedAt = Time.time;
                EndCloak();
                Sfx.Play("tf_decloak", 0.8f);
            }

            // Bullets fired within 0.06 s of the reveal share the boost, so a multi-bullet volley
            // is boosted as a whole.
            if (bullet == null || (!cloaked && Time.time - revealedAt > VolleyWindow)) return false;

            // Already marked: don't boost it twice.
            if (bullet.GetComponent<TfDecloakBullet>() != null) return true;

            ProjectileHit hit = bullet.GetComponent<ProjectileHit>();
            // The multiplier is floored at 1, so a low setting never weakens the shot.
            if (hit != null) hit.damage *= Mathf.Max(1f, TfConfig.ClDecloak.Value);

            bullet.AddComponent<TfDecloakBullet>().Init();
            TfLog.First("decloak", "Cloaking Device decloak shot fired for the first time.");
            return true;
        }

        private void Update()
        {
            if (!Cloaked) return;

            // Forced end: death or round-end.
            if (data == null || data.dead || !data.isPlaying)
            {
                EndCloak();
                return;
            }

            // TimeHandler.deltaTime is used, so the cloak follows the game's own time scale.
            remaining -= TimeHandler.deltaTime;
            if (remaining <= 0f) { EndCloak(); return; }

            // Keep the hidden renderers dark while the cloak runs.
            foreach (Renderer r in hiddenRenderers)
                if (r != null && r.enabled) r.enabled = false;

            if (shimmer != null && shimmer.enabled)
            {
                float wave = 0.5f + 0.5f * Mathf.Sin(Time.time * 7f);
                // Fainter offline, where the body itself is hidden too.
                float full = Photon.Pun.PhotonNetwork.OfflineMode ? 0.1f + 0.08f * wave : 0.25f + 0.15f * wave;
                shimmer.color = TfColors.A(TfColors.Cyan, full);
                shimmer.transform.localScale = Vector3.one * 2.4f * (0.95f + 0.1f * wave);
            }
        }

        private void Apply()
        {
            // Apply runs once per cloak; a second run would record already hidden renderers and
            // never restore them.
            if (applied) return;
            applied = true;

            if (shimmer == null)
            {
                shimmer = Visuals.MakeWorldSprite("GV_TfCloakShimmer", transform,
                    Fx.Sprite("tf_hex", 0.5f, 0.5f) ?? Visuals.GlowSprite,
                    TfColors.A(TfColors.Cyan, 0f), gameObject.layer, 20);
                shimmer.transform.localPosition = Vector3.zero;
                shimmer.transform.localScale = Vector3.one * 2.4f;
            }

            // The body is hidden on other players' clients, and offline. The owner sees the
            // shimmer instead.
            bool offline = Photon.Pun.PhotonNetwork.OfflineMode;
            bool isOwner = IsLocal;
            if (offline || !isOwner)
            {
                foreach (Transform root in VisualRoots())
                {
                    foreach (Renderer r in root.GetComponentsInChildren<Renderer>(true))
                        if (r != null && r.enabled && r != shimmer) { r.enabled = false; hiddenRenderers.Add(r); }
                    foreach (Canvas c in root.GetComponentsInChildren<Canvas>(true))
                        if (c != null && c.enabled) { c.enabled = false; hiddenCanvases.Add(c); }
                }
            }
            // The owner sees the shimmer online; offline the shimmer shows alongside the hidden
            // body.
            shimmer.enabled = offline || isOwner;
        }

        /// <summary>Everything the body draws: the owner, the gun and the unparented parts.</summary>
        private IEnumerable<Transform> VisualRoots()
        {
            yield return transform;
            Gun g = Gun;
            if (g != null) yield return g.transform;
            // Unparented parts live outside the player hierarchy and are found by their parent
            // link.
            foreach (Unparent up in FindObjectsOfType<Unparent>())
                if (up != null && up.parent == transform) yield return up.transform;
        }

        /// <summary>Restore the hidden renderers and the movement speed.</summary>
        internal void EndCloak()
        {
            remaining = 0f;
            // remaining is cleared first, so Cloaked is false even if nothing was ever hidden.
            if (!applied) return;

            applied = false;
            foreach (Renderer r in hiddenRenderers) if (r != null) r.enabled = true;
            foreach (Canvas c in hiddenCanvases) if (c != null) c.enabled = true;
            hiddenRenderers.Clear();
            hiddenCanvases.Clear();
            if (shimmer != null) shimmer.enabled = false;

            if (player != null)
            {
                TfMoveMods.Clear(player, "cloak");
                // The flash is skipped for an inactive object, such as when OnDisable calls here.
                if (gameObject.activeInHierarchy) Fx.Flash(transform.position, 2f, TfColors.A(TfColors.Cyan, 0.6f), 0.15f);
            }
        }
    }

    /// <summary>
    /// Marks the shot fired on decloak with a pulsing glow.
    /// </summary>
    public class TfDecloakBullet : MonoBehaviour
    {
        private SpriteRenderer glow;

        internal void Init()
        {
            glow = Fx.MakeSprite("GV_TfDecloakGlow", Visuals.GlowSprite, TfColors.A(TfColors.Cyan, 0.9f), 16, transform);
            glow.transform.localPosition = Vector3.zero;
        }

        private void Update()
        {
            if (glow == null) return;
            float pulse = 1.1f + 0.25f * Mathf.Sin(Time.time * 32f);
            Vector3 p = transform.lossyScale;
            // Dividing by the bullet's scale keeps the glow the same world size on scaled bullets;
            // a near-zero scale falls back to 1.
            float ix = Mathf.Abs(p.x) > 0.001f ? 1f / Mathf.Abs(p.x) : 1f;
            glow.transform.localScale = new Vector3(pulse * ix, pulse * ix, 1f);
        }
    }

    /// <summary>
    /// Cloak trigger: postfix on the owner's damage; a blocked hit does not count.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.DoDamage))]
    internal static class TfCloakTriggerPatch
    {
        private static void Postfix(CharacterData ___data, Vector2 damage, bool ignoreBlock, bool __runOriginal)
        {
            // Skipped original damage and zero damage must not trigger the cloak.
            if (!__runOriginal || ___data == null || ___data.dead || damage == Vector2.zero) return;
            // A hit absorbed by a block does not count, unless the hit ignores blocking.
            if (!ignoreBlock && ___data.block != null && ___data.block.IsBlocking()) return;

            try
            {
                TfCloak cloak = ___data.GetComponent<TfCloak>();
                if (cloak != null) cloak.OnHurt(damage.magnitude);
            }
            catch (Exception e) { TfLog.Warn("cloaktrigger", "Cloaking Device trigger: " + e.Message); }
        }
    }
}
