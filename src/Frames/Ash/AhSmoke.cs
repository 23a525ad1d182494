/*
 * Ability that bursts smoke at the caster, stuns and pushes nearby enemies, and hides the caster
 * for a few seconds. Cast handles the enemies on this client and sends AhSmokeOn to every client.
 * AhSmokeOn plays the effects and sets the hiding deadline in until. Update ends the hiding when
 * that deadline passes or the owner dies, and draws a shimmer only for the local player. Awake
 * also attaches an AhTeleport component, which OnDestroy removes along with the hiding.
 */
namespace ElnoTix.Sections.Frames.Ash {
    using UnboundLib;
    using UnboundLib.Networking;
    using UnityEngine;
    using ElnoTix.Core;
    using ElnoTix.Util;
    public class AhSmoke : FrAbility
    {
        internal override FrSlot Slot => FrSlot.Double;
        protected override float Cooldown => AhCfg.SmCooldown.Value;
        internal override Color PipColor => AhColors.Smoke;
        /// <summary>
        /// Time.time at which hiding ends, where zero or less means not hidden.
        /// </summary>
        internal float until;
        private SpriteRenderer shimmer;
        protected override void Awake()
        {
            base.Awake();
            FrRegistry<AhSmoke>.All.Add(this);
            // Adds AhTeleport only when none is present, which avoids a duplicate.
            if (this.GetComponent<AhTeleport>() == null) {
                this.gameObject.AddComponent<AhTeleport>();
            }
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            FrRegistry<AhSmoke>.All.Remove(this);
            AhTeleport tp = this.GetComponent<AhTeleport>();
            if (tp != null) {
                UnityEngine.Object.Destroy(tp);
            }
            End();
            if (this.shimmer != null) {
                UnityEngine.Object.Destroy(this.shimmer.gameObject);
            }
        }
        internal static void EndAll()
        {
            FrRegistry<AhSmoke>.ForEach((AhSmoke s) =>
            {
                s.End();
            });
        }
        /// <summary>
        /// Clears the deadline, the "smoke" hide flag and the shimmer. It is also used on disable,
        /// on destroy and by EndAll.
        /// </summary>
        private void End()
        {
            this.until = 0f;
            if (this.player != null) {
                FrHide.Set(this.player, "smoke", false, false);
            }
            if (this.shimmer != null) {
                this.shimmer.enabled = false;
            }
        }
        protected override bool Cast()
        {
            float seconds = Mathf.Clamp(AhCfg.SmSeconds.Value, 0.3f, 5f);
            Vector2 origin = this.transform.position;
            AhSmokeOn(base.player.playerID, origin.x, origin.y, seconds);
            if (Players.Networked) {
                NetworkingManager.RPC_Others(typeof(AhSmoke), nameof(AhSmokeOn), base.player.playerID, origin.x, origin.y, seconds);
            }
            float radius = Mathf.Max(0.5f, AhCfg.SmRadius.Value);
            foreach (Player enemy in FrAim.Enemies(base.player)) {
                Vector2 d = (Vector2)enemy.transform.position - origin;
                // An enemy counts as inside when its center is within the radius plus its own
                // radius, for example 3 + 0.5 = 3.5 units. Blocking enemies are skipped.
                if (d.magnitude > radius + Players.Radius(enemy) || FrNet.Blocking(enemy)) {
                    continue;
                }
                FrNet.Stun(enemy, Mathf.Clamp(AhCfg.SmStagger.Value, 0f, 2f), AhColors.Smoke);
                // Pushes the enemy away from the cast point, tilted upward. A negative push
                // setting is treated as zero.
                FrNet.Launch(enemy, (d.normalized + Vector2.up * 0.4f).normalized * Mathf.Max(0f, AhCfg.SmPush.Value), 0.3f);
            }
            FrLog.Once("ASH", "smoke", $"Smoke Screen: hidden for {seconds:0.0}s.");
            return true;
        }
        [UnboundRPC]
        public static void AhSmokeOn(int playerID, float x, float y, float seconds)
        {
            Player p = Players.ById(playerID);
            AhSmoke s = p != null ? p.GetComponent<AhSmoke>() : null;
            if (p == null) {
                return;
            }
            Vector2 at = new Vector2(x, y);
            for (int i = 0; i < 16; i++) {
                Vector2 v = UnityEngine.Random.insideUnitCircle * 6f + Vector2.up * 1.5f;
                // Every third particle (i = 0, 3, ..., 15) is crimson, which makes 6 of the 16.
                Fx.Drift(FrFx.Get("ah_smoke", Visuals.GlowSprite), at + UnityEngine.Random.insideUnitCircle * 0.8f, v, UnityEngine.Random.Range(1.2f, 2.4f), FrColors.A(i % 3 == 0 ? AhColors.Crimson : AhColors.Smoke, 0.75f), UnityEngine.Random.Range(0.8f, 1.4f), UnityEngine.Random.Range(-90f, 90f), 21);
            }
            // Ring size uses this client's own SmRadius setting.
            Fx.Ring(at, 0.4f, Mathf.Max(0.5f, AhCfg.SmRadius.Value) * 2f, FrColors.A(AhColors.Smoke, 0.8f), 0.35f);
            Fx.Flash(at, 3f, FrColors.A(AhColors.Smoke, 0.55f), 0.2f);
            Sfx.Play("fr_ah_smoke", 0.9f);
            // The effects above still play for a player without AhSmoke, but hiding needs the
            // component.
            if (s == null) {
                return;
            }
            s.until = Time.time + seconds;
            FrHide.Set(p, "smoke", true, false);
        }
        private void Update()
        {
            if (this.until <= 0f) {
                return;
            }
            if (Time.time >= this.until || !this.Alive) {
                bool wasHidden = this.until > 0f;
                End();
                // The exit puff is drawn only while the player object is active in the hierarchy.
                if (wasHidden && this.player != null && this.player.gameObject.activeInHierarchy) {
                    Fx.Drift(FrFx.Get("ah_smoke", Visuals.GlowSprite), this.transform.position, Vector2.up * 2f, 1.6f, FrColors.A(AhColors.Smoke, 0.6f), 0.5f, 40f, 21);
                }
                return;
            }
            // The shimmer is shown only on the owning client.
            if (!this.IsLocal) {
                return;
            }
            if (this.shimmer == null) {
                this.shimmer = FrFx.Make("KeepAhShimmer", Visuals.GlowSprite, AhColors.Smoke, 20);
            }
            this.shimmer.enabled = true;
            float pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * 7f);
            this.shimmer.transform.position = this.transform.position;
            // pulse swings from 0 to 1, so the diameter varies between 0.95 and 1.05 × 2.6 ×
            // player scale, and alpha between 0.25 and 0.4.
            float d = 2.6f * FrAim.Scale(this.player) * (0.95f + 0.1f * pulse);
            this.shimmer.transform.localScale = new Vector3(d, d, 1f);
            this.shimmer.color = FrColors.A(AhColors.Smoke, 0.25f + 0.15f * pulse);
        }
        private void OnDisable()
        {
            End();
        }
    }
}
