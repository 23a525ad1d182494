/*
 * Empowers one shot per cooldown. The owner hooks the gun's projectile event, and when charged it
 * multiplies the shot's damage, tags the bullet with TnVoidRound and sends the bullet's view ID to
 * other clients. Those clients tag the matching bullet, or keep the ID in Pending for a second
 * when the bullet is not found yet. OnHit knocks back and silences the target and broadcasts the
 * burst effects. An orbiting orb shows while the charge is ready.
 */
namespace ElnoTix.Sections.Tenno
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnboundLib;
    using UnboundLib.Networking;
    using ElnoTix.Core;
    using ElnoTix.Util;
    using ElnoTix.Cards;

    // Void Blast: when charged, a shot loads void energy that hits harder, knocks back and jams the struck.
    public class TnVoidBlast : Technique
    {
        /// <summary>
        /// Maps bullet view IDs to an expiry time, for tags that arrive before their bullet exists.
        /// </summary>
        internal static readonly Dictionary<int, float> Pending = new Dictionary<int, float>();
        internal float readyAt;
        private int epoch = -1;
        internal static float Cooldown(Player p)
        {
            int n = Copies.Capped<TnVoidBlast>(p, Mathf.Max(1, TnConfig.VbMaxCopies.Value));
            // Each extra copy multiplies the cooldown by the per-copy factor. With a 6-second
            // base, a factor of 0.8 and 3 copies, that gives 6 × 0.64 = 3.84 seconds, with a floor
            // of 0.5.
            return Mathf.Max(0.5f, TnConfig.VbCooldown.Value * Mathf.Pow(Mathf.Clamp(TnConfig.VbCooldownPerCopy.Value, 0.1f, 1f), n - 1));
        }
        private void Start()
        {
            Bind();
        }

        private Gun boundGun;

        private void Bind()
        {
            // Only the first copy's component binds; further copies shorten its charge.
            Gun g = GetComponent<TnVoidBlast>() == this ? Gun : null;
            // Rebinding is skipped when the gun is unchanged, so the handler is never added twice.
            if (g == boundGun) return;
            Unbind();
            boundGun = g;
            if (boundGun != null) boundGun.ShootPojectileAction += OnShoot;
        }

        private void Unbind()
        {
            if (boundGun != null) boundGun.ShootPojectileAction -= OnShoot;
            boundGun = null;
        }

        private void OnShoot(GameObject bullet)
        {
            // A failure is logged as a warning instead of propagating into the gun's shooting.
            try
            {
                if (!IsLocal || !Alive || bullet == null) return;
                CheckEpoch();
                if (Time.time < readyAt) return;
                ProjectileHit h = bullet.GetComponent<ProjectileHit>();
                if (h == null) return; // only projectiles that can hit
                readyAt = Time.time + Cooldown(player);
                // The damage multiplier is floored at 1, so a charged shot never does less damage.
                h.damage *= Mathf.Max(1f, TnConfig.VbDamage.Value);
                if (bullet.GetComponent<TnVoidRound>() == null) bullet.AddComponent<TnVoidRound>().Init();
                int viewID = h.view != null ? h.view.ViewID : -1;
                // Only bullets with a network view can be matched on other clients.
                if (Players.Networked && viewID >= 0)
                    NetworkingManager.RPC_Others(typeof(TnVoidBlast), nameof(TnVoidRoundRpc), player.playerID, viewID);
                Sfx.Play("tn_voidshot", 0.7f, UnityEngine.Random.Range(0.97f, 1.05f), 0f);
                TnLog.First("voidblast", $"Void Blast charged a shot for the first time (charge {Cooldown(player):0.#}s).");
            }
            catch (Exception e) { TnLog.Warn("voidblast", "Void Blast failed: " + e.Message); }
        }

        [UnboundRPC]
        public static void TnVoidRoundRpc(int playerID, int viewID)
        {
            Player caster = Players.ById(playerID);
            TnVoidBlast blast = caster != null ? caster.GetComponent<TnVoidBlast>() : null;
            // Remote copies restart the caster's cooldown so that their orb hides in step.
            if (blast != null) blast.readyAt = Time.time + Cooldown(caster);
            Sfx.Play("tn_voidshot", 0.6f, 1f, 0f);
            Bullets.Entry e = TnNet.FindBullet(viewID);
            if (e != null && e.Go != null)
            {
                if (e.Go.GetComponent<TnVoidRound>() == null) e.Go.AddComponent<TnVoidRound>().Init();
                return;
            }
            // Overflow past 32 entries clears the whole map instead of evicting single entries.
            if (Pending.Count > 32) Pending.Clear();
            Pending[viewID] = Time.time + 1f;
        }

        internal static void OnHit(Player shooter, Player target, Vector2 hitPoint, Vector2 dir)
        {
            float k = Mathf.Max(0f, TnConfig.VbKnockback.Value), sil = Mathf.Max(0f, TnConfig.VbSilence.Value);
            // An extra upward 5 is added, so even a horizontal hit lifts the target.
            if (k > 0f) TnNet.Knock(target, dir * k + Vector2.up * 5f, 0.35f);
            TnNet.Silence(target, sil);
            // Called locally and sent to the others, so every client shows the burst.
            TnVoidBurstRpc(hitPoint.x, hitPoint.y, dir.x, dir.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(TnVoidBlast), nameof(TnVoidBurstRpc), hitPoint.x, hitPoint.y, dir.x, dir.y);
            TnLog.First("voidblast_hit", $"Void Blast hit player {target.playerID} for the first time (jam {sil:0.#}s).");
        }

        [UnboundRPC]
        public static void TnVoidBurstRpc(float x, float y, float dx, float dy)
        {
            Vector2 p = new Vector2(x, y), d = new Vector2(dx, dy);
            Sfx.Play("tn_burst", 0.75f, 1.15f, 0f);
            Fx.Flash(p, 3.4f, TnColors.A(TnColors.White, 0.95f), 0.18f);
            Fx.Ring(p, 0.2f, 4.2f, TnColors.A(TnColors.Void, 0.9f), 0.32f);
            Fx.Ring(p, 0.1f, 2.6f, TnColors.A(TnColors.Deep, 0.85f), 0.4f);
            TnFx.Shards(p, 10, 13f, TnColors.A(TnColors.Void, 0.95f), 0.45f, 0.45f);
            Fx.Shake(d * 1.2f);
        }

        private void CheckEpoch()
        {
            if (epoch == TnRound.Epoch) return;
            epoch = TnRound.Epoch;
            readyAt = 0f; // each round starts fully charged
        }

        private SpriteRenderer orb, orbGlow; // the loaded shot, shown beside the player

        private void Update()
        {
            // Rebinds every 30 frames to pick up a changed or newly available gun.
            if (Time.frameCount % 30 == 0) Bind();
            CheckEpoch();
            bool show = boundGun != null && Alive && Time.time >= readyAt && BodyVisibility.Visible(player);
            if (orb == null)
            {
                // The sprites are created lazily on the first Update.
                orb = Fx.MakeSprite("GV_TnVoidOrb", Fx.Sprite("tn_orb", 0.5f, 0.5f) ?? Visuals.GlowSprite, Color.clear, 20);
                orbGlow = Fx.MakeSprite("GV_TnVoidOrbGlow", Visuals.GlowSprite, Color.clear, 19);
            }
            orb.enabled = orbGlow.enabled = show;
            if (!show) return;
            float sc = Mathf.Abs(this.transform.lossyScale.x);
            // a slow orbit around the player so the loaded shot reads at a glance
            float pulse = 1f + 0.12f * Mathf.Sin(Time.time * 12f);
            float a = Time.time * 4f;
            // The orb orbits on an ellipse of 0.9 by 0.45, scaled with the player, at 4 radians
            // per second, centred 0.25 above the player.
            Vector3 pos = this.transform.position + new Vector3(Mathf.Cos(a) * 0.9f * sc, 0.25f * sc + Mathf.Sin(a) * 0.45f * sc, 0f);
            orb.transform.position = orbGlow.transform.position = pos;
            orb.transform.localScale = new Vector3(0.38f * sc * pulse, 0.38f * sc * pulse, 1f);
            orbGlow.transform.localScale = new Vector3(1.1f * sc * pulse, 1.1f * sc * pulse, 1f);
            orb.color = Color.white;
            orbGlow.color = TnColors.A(TnColors.Void, 0.6f);
        }

        private void OnDisable() { if (orb != null) orb.enabled = false; if (orbGlow != null) orbGlow.enabled = false; }

        private void OnDestroy()
        {
            Unbind();
            if (orb != null) UnityEngine.Object.Destroy(orb.gameObject);
            if (orbGlow != null) UnityEngine.Object.Destroy(orbGlow.gameObject);
        }
    }

    // marks one shot as empowered; radiates void light.
    public class TnVoidRound : MonoBehaviour
    {
        internal bool Spent;
        private SpriteRenderer glow;
        private float sparkTimer;

        internal void Init()
        {
            glow = Fx.MakeSprite("GV_TnVoidRoundGlow", Visuals.GlowSprite, TnColors.A(TnColors.Void, 0.95f), 16, transform);
            glow.transform.localPosition = Vector3.zero;
        }

        private void Update()
        {
            if (glow == null) return;
            float pulse = 1.3f + 0.25f * Mathf.Sin(Time.time * 32f);
            Vector3 s = transform.lossyScale;
            // Dividing by the bullet's x scale keeps the glow's world size near the pulse value of
            // 1.05 to 1.55. A scale near zero leaves the divisor at 1.
            float invX = Mathf.Abs(s.x) > 0.001f ? 1f / Mathf.Abs(s.x) : 1f;
            glow.transform.localScale = new Vector3(pulse * invX, pulse * invX, 1f);
            sparkTimer -= Time.deltaTime;
            if (sparkTimer <= 0f)
            {
                // Emits a spark every 0.02 seconds while the bullet lives.
                sparkTimer = 0.02f;
                Fx.Spark(transform.position, UnityEngine.Random.insideUnitCircle * 3f, 0.14f, TnColors.White, 0.25f, 15);
            }
        }
    }
}
