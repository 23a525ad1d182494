/*
 * Implements three abilities of the Mesa frame, plus a Harmony patch and a projectile glow. MsMesa
 * banks a share of the gun damage its owner deals. Casting it arms the bank, and the next gun hit
 * while armed adds the whole bank as flat damage. MsGalleryShatter cuts incoming gun damage, sends
 * every Nth hit back, and its cast lassos the nearest enemy in a cone to pull, jam and self-buff.
 * MsPeacemaker roots and jams its owner for a few seconds while firing auto-aimed shots by forcing
 * the gun's shoot direction. Those shots carry the Marker multiplier, which the
 * ApplyProjectileStats postfix detects to attach MsPeaceGlow. Each visual RPC handler runs locally
 * first, then is sent to the other clients.
 */
using System.Reflection;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Frames.Mesa
{
    // --- TAP: Ballistic Battery -----------------------------------------------

    public class MsMesa : FrAbility, IFrDealing, IFrDealt
    {
        internal override FrSlot Slot => FrSlot.Tap;
        protected override float Cooldown => MsCfg.BbCooldown.Value;
        internal override Color PipColor => MsColors.Gold;

        /// <summary>
        /// Stored bonus damage, capped at BbMax; the arm check and the bank bar both need at least
        /// 1.
        /// </summary>
        internal float bank;
        /// <summary>
        /// Time.time at which arming lapses; 0 means disarmed.
        /// </summary>
        internal float armUntil;
        private bool Armed => Time.time < armUntil;
        /// <summary>
        /// Set by Dealing so that the following Dealt call does not bank damage from the hit that
        /// just spent the bank.
        /// </summary>
        private bool releasing;
        private SpriteRenderer barBack, barFill, handGlow;

        protected override void Awake()
        {
            base.Awake();
            // Registered so ResetAll can reach every instance.
            FrRegistry<MsMesa>.All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            FrRegistry<MsMesa>.All.Remove(this);
            if (barBack != null) Destroy(barBack.gameObject);
            if (barFill != null) Destroy(barFill.gameObject);
            if (handGlow != null) Destroy(handGlow.gameObject);
        }

        /// <summary>
        /// Clears bank and arm state on every registered instance; releasing is left as is.
        /// </summary>
        internal static void ResetAll()
        {
            FrRegistry<MsMesa>.ForEach(m =>
            {
                m.bank = 0f;
                m.armUntil = 0f;
            });
        }

        public void Dealing(Player victim, bool gun, ref float mult, ref float add)
        {
            // Only the owning client, on a gun hit, while armed and with at least 1 banked, adds
            // the bank. For example, bank 37 gives add += 37.
            if (!gun || !IsLocal || !Armed || bank < 1f) return;
            add += bank;
            Vector2 pos = victim.transform.position;
            // MsUnload also zeroes armUntil, so one arm spends the bank on a single hit only.
            MsUnload(player.playerID, pos.x, pos.y, bank);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(MsMesa), nameof(MsUnload), player.playerID, pos.x, pos.y, bank);
            FrLog.Once("MESA", "unload", $"Ballistic Battery unloaded {bank:0} extra damage.");
            bank = 0f;
            releasing = true;
        }

        public void Dealt(Player victim, bool gun, float damage)
        {
            if (!gun || !IsLocal) return;
            if (releasing) { releasing = false; return; }
            // Share is clamped to 0..2 and the cap to at least 0. Example: bank 20, damage 50,
            // share 0.3, max 60 gives min(60, 35) = 35.
            bank = Mathf.Min(Mathf.Max(0f, MsCfg.BbMax.Value), bank + damage * Mathf.Clamp(MsCfg.BbShare.Value, 0f, 2f));
        }

        protected override bool Cast()
        {
            // Refuses to cast with nothing banked or while already armed.
            if (bank < 1f || Armed) return false;
            float seconds = Mathf.Clamp(MsCfg.BbArm.Value, 0.5f, 10f);
            MsArm(player.playerID, seconds);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(MsMesa), nameof(MsArm), player.playerID, seconds);
            FrLog.Once("MESA", "arm", $"Ballistic Battery armed ({bank:0} banked).");
            return true;
        }

        [UnboundRPC]
        public static void MsArm(int playerID, float seconds)
        {
            var p = Players.ById(playerID);
            var m = p != null ? p.GetComponent<MsMesa>() : null;
            if (m == null) return;
            // A non-positive duration disarms at once and skips the cast effects.
            m.armUntil = seconds > 0f ? Time.time + seconds : 0f;
            if (seconds > 0f)
            {
                FrFx.Cast(p, MsColors.Gold, MsColors.Teal);
                Sfx.Play("fr_ms_arm", 0.8f, 1f, 0f);
            }
        }

        [UnboundRPC]
        public static void MsUnload(int playerID, float x, float y, float amount)
        {
            var p = Players.ById(playerID);
            var m = p != null ? p.GetComponent<MsMesa>() : null;
            // Clears the arm on every client; the burst still plays if the player or component is
            // not found.
            if (m != null) m.armUntil = 0f;
            Vector2 at = new Vector2(x, y);
            // Effect size follows the amount: 40 gives 1, 100 is clamped to 2, and 10 is clamped
            // to 0.6.
            float s = Mathf.Clamp(amount / 40f, 0.6f, 2f);
            Fx.Ring(at, 0.2f, 2.6f * s, FrColors.A(MsColors.Gold, 0.9f), 0.25f);
            Fx.Star(at, 2f * s, MsColors.Ivory, 0.25f);
            Fx.Sparks(at, Vector2.up, 360f, 16, 5f, 14f, MsColors.Gold, 0.35f, 0.13f);
            Sfx.Play("fr_ms_unload", 0.9f, 1f, 0f);
        }

        private void LateUpdate()
        {
            if (player == null) return;
            // The hand glow is created the first time it is needed, then only toggled on and off.
            bool armedNow = Armed && Alive && BodyVisibility.Visible(player) && data.hand != null;
            if (handGlow == null && armedNow)
                handGlow = FrFx.Make("MsHand", Visuals.GlowSprite, MsColors.Gold, 18);
            if (handGlow != null)
            {
                handGlow.enabled = armedNow;
                if (armedNow)
                {
                    handGlow.transform.position = data.hand.position;
                    // Pulses between 0.7 and 1.1.
                    float p = 0.9f + 0.2f * Mathf.Sin(Time.time * 12f);
                    handGlow.transform.localScale = new Vector3(p, p, 1f);
                    handGlow.color = FrColors.A(MsColors.Gold, 0.75f);
                }
            }

            // The bank bar is only for the owning client, with at least 1 banked and the pip
            // setting on.
            bool show = IsLocal && Alive && bank >= 1f && BodyVisibility.Visible(player) && FrCfg.AbilityPips.Value;
            if (barBack == null && show)
            {
                // Both bars are created together, so the null check on barBack below also covers
                // barFill.
                barBack = FrFx.Make("MsBankBack", Fx.BeamSprite, new Color(0.05f, 0.04f, 0.08f, 0.7f), 27);
                barFill = FrFx.Make("MsBank", Fx.BeamSprite, MsColors.Gold, 28);
            }
            if (barBack == null) return;
            barBack.enabled = barFill.enabled = show;
            if (!show) return;
            float scale = FrAim.Scale(player);
            float width = 0.9f * scale;
            // Left end of the bar, centered over the player at 2.2 times the player's scale.
            Vector2 o = (Vector2)transform.position + new Vector2(-width * 0.5f, 2.2f * scale);
            // The background sticks out 0.03 past each end and is thicker than the fill (0.12
            // against 0.07), so it frames it.
            Fx.Stretch(barBack, o - Vector2.right * 0.03f, o + Vector2.right * (width + 0.03f), 0.12f);
            // Fill fraction of the cap, with a divisor of at least 1. Example: bank 30, max 60
            // gives 0.5, so the fill is 0.45 times the scale wide, never under 0.02.
            float frac = Mathf.Clamp01(bank / Mathf.Max(1f, MsCfg.BbMax.Value));
            Fx.Stretch(barFill, o, o + Vector2.right * Mathf.Max(0.02f, width * frac), 0.07f);
            // While armed, the fill flashes between gold and ivory.
            barFill.color = Armed
                ? Color.Lerp(MsColors.Gold, MsColors.Ivory, 0.5f + 0.5f * Mathf.Sin(Time.time * 10f))
                : MsColors.Gold;
        }

        private void OnDisable()
        {
            // Only hides the sprites; LateUpdate turns them back on once its conditions hold
            // again.
            if (barBack != null) barBack.enabled = false;
            if (barFill != null) barFill.enabled = false;
            if (handGlow != null) handGlow.enabled = false;
        }
    }

    // --- DOUBLE: Shooting Gallery ---------------------------------------------

    public class MsGalleryShatter : FrAbility, IFrTaking
    {
        internal override FrSlot Slot => FrSlot.Double;
        protected override float Cooldown => MsCfg.GlCooldown.Value;
        /// <summary>
        /// After a blocked lasso, the next cooldown is 1.5 s instead of the configured one.
        /// </summary>
        protected override float NextCooldown() => failed ? 1.5f : Cooldown;
        internal override Color PipColor => MsColors.Teal;

        private int count;
        private bool failed;

        public bool Taking(Player dealer, bool gun, float damage, ref float mult)
        {
            if (!gun || player == null || !Alive) return false;
            // ShReduce is clamped to 0..1; for example, 0.25 scales the damage taken by 0.75.
            mult *= Mathf.Clamp01(1f - Mathf.Clamp01(MsCfg.ShReduce.Value));
            count++;
            // Every ShEvery-th gun hit is sent back, unless ShEvery is 0 or less or the dealer is
            // blocking. With 3, hits 3, 6, 9 reflect.
            bool reflect = MsCfg.ShEvery.Value > 0 && count % Mathf.Max(1, MsCfg.ShEvery.Value) == 0 && !FrNet.Blocking(dealer);
            // The shield effect plays on every gun hit, reflected or not.
            MsShatterFx(player.playerID, dealer.playerID, reflect);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(MsGalleryShatter), nameof(MsShatterFx), player.playerID, dealer.playerID, reflect);
            if (reflect)
            {
                Vector2 away = dealer.transform.position - player.transform.position;
                // The reflected amount uses the incoming damage before the reduction above, times
                // a share clamped to 0..2.
                FrNet.Damage(dealer, player, away, damage * Mathf.Clamp(MsCfg.ShShare.Value, 0f, 2f));
                FrLog.Once("MESA", "reflect", "Shatter Shield sent a bullet back.");
            }
            // Always returns false, whether or not it reflects.
            return false;
        }

        [UnboundRPC]
        public static void MsShatterFx(int playerID, int dealerID, bool reflect)
        {
            var p = Players.ById(playerID);
            // Nothing plays, sound included, when the player is hidden.
            if (p == null || !BodyVisibility.Visible(p)) return;
            Vector2 hit = p.transform.position;
            float s = FrAim.Scale(p);
            FrFx.Pop(FrFx.Get("ms_hex", Fx.RingSprite), hit, 1.6f * s, 2.2f * s, FrColors.A(MsColors.Teal, 0.75f), 0.22f, 19);
            if (!reflect) return;
            var d = Players.ById(dealerID);
            if (d != null)
            {
                Fx.Beam(hit, d.transform.position, 0.16f, FrColors.A(MsColors.Gold, 0.9f), 0.18f);
                Fx.Flash(d.transform.position, 1.5f, FrColors.A(MsColors.Gold, 0.6f), 0.12f);
            }
            Sfx.Play("fr_ms_ricochet", 0.75f, Random.Range(0.95f, 1.1f), 0f);
        }

        protected override bool Cast()
        {
            // Cleared first so that only a blocked lasso on this cast shortens the cooldown.
            failed = false;
            Vector2 from = transform.position;
            float range = Mathf.Max(2f, MsCfg.GlRange.Value);
            // Looks for the nearest enemy in a 60 degree cone within range, which is at least 2;
            // with no enemy the cast fails.
            Player target = FrAim.NearestInCone(player, from, Aim, range, 60f, true);
            if (target == null) return false;
            bool blocked = FrNet.Blocking(target);
            MsLasso(player.playerID, target.playerID, blocked);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(MsGalleryShatter), nameof(MsLasso), player.playerID, target.playerID, blocked);
            // A blocked lasso still plays its effect and counts as cast, but sets failed so the
            // cooldown is short.
            if (blocked)
            {
                failed = true;
                return true;
            }
            Vector2 pull = from - (Vector2)target.transform.position;
            // Pulls toward the caster, tilted up: a target due right of the caster gives (-1,
            // 0.3), normalized to about (-0.958, 0.287), then scaled by GlPull.
            FrNet.Launch(target, (pull.normalized + Vector2.up * 0.3f).normalized * Mathf.Max(0f, MsCfg.GlPull.Value), 0.3f);
            // Jam length is clamped to 0..5 s, the same range MsLasso uses for the jam marker.
            FrStatus.Apply(target, FrStatus.Jam, 1f, Mathf.Clamp(MsCfg.GlJam.Value, 0f, 5f));
            FrStatus.Apply(player, FrStatus.Buff, Mathf.Clamp(MsCfg.GlBuff.Value, 0f, 2f), Mathf.Max(0.5f, MsCfg.GlBuffSeconds.Value));
            FrLog.Once("MESA", "gallery", $"Shooting Gallery: player {target.playerID}'s gun jammed.");
            return true;
        }

        [UnboundRPC]
        public static void MsLasso(int playerID, int targetID, bool blocked)
        {
            var p = Players.ById(playerID);
            var t = Players.ById(targetID);
            if (p == null || t == null) return;
            Vector2 a = p.transform.position;
            Vector2 b = t.transform.position;
            // The beam bends up by 15% of the distance, at most 2; at distance 10 the midpoint
            // rises by 1.5.
            Vector2 mid = (a + b) * 0.5f + Vector2.up * Mathf.Min(2f, Vector2.Distance(a, b) * 0.15f);
            Fx.Beam(a, mid, 0.1f, FrColors.A(MsColors.Teal, 0.9f), 0.35f);
            Fx.Beam(mid, b, 0.1f, FrColors.A(MsColors.Teal, 0.9f), 0.35f);
            Fx.Spinner(FrFx.Get("ms_lasso", Fx.RingSprite), b, 1.8f, FrColors.A(MsColors.Teal, 0.95f), 0.45f, 720f, 19);
            Sfx.Play("fr_ms_lasso", 0.85f, 1f, 0f);
            if (blocked)
            {
                Fx.Flash(b, 1.4f, FrColors.A(MsColors.Ivory, 0.6f), 0.12f);
                return;
            }
            FrAura.Show(p, "gallery", FrColors.A(MsColors.Gold, 0.9f), Mathf.Max(0.5f, MsCfg.GlBuffSeconds.Value), 2.5f);
            MsJamFx.Show(t, Mathf.Clamp(MsCfg.GlJam.Value, 0f, 5f));
        }
    }

    // --- ULT: Peacemaker --------------------------------------------------------

    public class MsPeacemaker : FrAbility
    {
        /// <summary>
        /// Passed to Gun.Attack as the damage multiplier so the ApplyProjectileStats postfix can
        /// tell these shots apart by exact float match.
        /// </summary>
        internal const float Marker = 0.5805664f;

        internal override FrSlot Slot => FrSlot.Ult;
        /// <summary>
        /// The cooldown covers the active time plus PmCooldown.
        /// </summary>
        protected override float Cooldown => MsCfg.PmSeconds.Value + MsCfg.PmCooldown.Value;
        internal override Color PipColor => MsColors.Sunset;

        internal float until;
        internal bool Active => Time.time < until && Alive;

        /// <summary>
        /// Found by reflection; if it is null, Update fires no shots.
        /// </summary>
        private static readonly FieldInfo ForceShootDirField = AccessTools.Field(typeof(Gun), "forceShootDir");

        protected override void Awake()
        {
            base.Awake();
            FrRegistry<MsPeacemaker>.All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            FrRegistry<MsPeacemaker>.All.Remove(this);
            foreach (var r in guns)
                if (r != null) Destroy(r.gameObject);
        }

        internal static void StopAll()
        {
            FrRegistry<MsPeacemaker>.ForEach(m => m.until = 0f);
        }

        protected override bool Cast()
        {
            // Duration is clamped to 0.5..6 s; the owner is slowed by PmRoot (0..1) and jammed for
            // that same span while Update fires.
            float seconds = Mathf.Clamp(MsCfg.PmSeconds.Value, 0.5f, 6f);
            MsPeaceOn(player.playerID, seconds);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(MsPeacemaker), nameof(MsPeaceOn), player.playerID, seconds);
            FrStatus.Apply(player, FrStatus.Slow, Mathf.Clamp01(MsCfg.PmRoot.Value), seconds);
            FrStatus.Apply(player, FrStatus.Jam, 1f, seconds);
            // The first shot comes 0.1 s after the cast.
            nextShot = Time.time + 0.1f;
            FrLog.Once("MESA", "peacemaker", $"Peacemaker drawn for {seconds:0.0}s.");
            return true;
        }

        [UnboundRPC]
        public static void MsPeaceOn(int playerID, float seconds)
        {
            var p = Players.ById(playerID);
            var m = p != null ? p.GetComponent<MsPeacemaker>() : null;
            if (m == null) return;
            // Set on every client so the twin guns draw everywhere; only the owner's Update fires.
            m.until = Time.time + seconds;
            FrAura.Show(p, "peace", FrColors.A(MsColors.Sunset, 0.9f), seconds, 2.8f);
            FrFx.Cast(p, MsColors.Gold, MsColors.Teal);
            Sfx.Play("fr_ms_draw", 0.95f, 1f, 0f);
        }

        private float nextShot;
        private Coroutine clearDir;
        private readonly SpriteRenderer[] guns = new SpriteRenderer[2];

        private void Update()
        {
            if (!IsLocal || !Active || Time.time < nextShot) return;
            // The interval is at least 0.04 s, so there are never more than 25 shots a second.
            nextShot = Time.time + Mathf.Max(0.04f, MsCfg.PmInterval.Value);
            Gun g = Gun;
            if (g == null || ForceShootDirField == null) return;
            Vector2 from = transform.position;
            Vector2 a = AimOwner();
            // Cone is clamped to 5..180 degrees and range to at least 3; with no target the shot
            // follows the owner's aim.
            float cone = Mathf.Clamp(MsCfg.PmCone.Value, 5f, 180f);
            Player target = FrAim.NearestInCone(player, from, a, Mathf.Max(3f, MsCfg.PmRange.Value), cone, true);
            Vector2 dir = target != null ? ((Vector2)target.transform.position - from).normalized : a;
            // Saved and restored as the larger value below, so a forced shot never lowers the
            // gun's time since its last attack.
            float gate = g.sinceAttack;
            try
            {
                // A pending clear would wipe this new direction early, so it is stopped first.
                if (clearDir != null) StopCoroutine(clearDir);
                Vector3 set = new Vector3(dir.x, dir.y, 0f);
                ForceShootDirField.SetValue(g, set);
                g.Attack(0f, true, Marker, 1f, false);
                // Keeps the direction through the rest of the burst: 3 bursts 0.1 s apart give 0.2
                // + 0.06 = 0.26 s.
                float span = Mathf.Max(0, g.bursts - 1) * Mathf.Max(0f, g.timeBetweenBullets);
                clearDir = StartCoroutine(ClearDir(g, set, span + 0.06f));
            }
            catch (System.Exception e)
            {
                FrLog.Warn("Peacemaker shot", e);
            }
            g.sinceAttack = Mathf.Max(g.sinceAttack, gate);
        }

        /// <summary>
        /// After the delay, the forced direction is zeroed only if it still holds this shot's
        /// vector, leaving any other value in place.
        /// </summary>
        private System.Collections.IEnumerator ClearDir(Gun g, Vector3 set, float delay)
        {
            yield return new WaitForSeconds(delay);
            clearDir = null;
            if (g != null && (Vector3)ForceShootDirField.GetValue(g) == set)
                ForceShootDirField.SetValue(g, Vector3.zero);
        }

        private void LateUpdate()
        {
            bool show = Active && BodyVisibility.Visible(player) && data.hand != null;
            // Two pistols sit 0.35 either side of the aim line and 0.2 ahead of the hand. Each
            // wobbles up to 4 degrees at its own phase and flips when aiming left.
            for (int k = 0; k < 2; k++)
            {
                if (guns[k] == null)
                {
                    if (!show) continue;
                    guns[k] = FrFx.Make("MsRegulator", FrFx.Get("ms_regulator", Visuals.GlowSprite), Color.white, 18);
                }
                guns[k].enabled = show;
                if (show)
                {
                    Vector2 a = FrAim.AimOf(player);
                    Vector2 side = new Vector2(-a.y, a.x) * (k == 0 ? 0.35f : -0.35f);
                    Vector2 at = (Vector2)data.hand.position + side + a * 0.2f;
                    guns[k].transform.position = at;
                    guns[k].transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(a.y, a.x) * Mathf.Rad2Deg + Mathf.Sin(Time.time * 40f + k) * 4f);
                    guns[k].flipY = a.x < 0f;
                    float s = 0.9f * FrAim.Scale(player);
                    guns[k].transform.localScale = new Vector3(s, s, 1f);
                }
            }
        }

        private void OnDisable()
        {
            // Ends the active window so disabling also stops firing.
            until = 0f;
            foreach (var r in guns)
                if (r != null) r.enabled = false;
        }
    }

    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class MsPeaceShotPatch
    {
        /// <summary>
        /// Runs after every ApplyProjectileStats call and reacts only when damageM equals Marker
        /// exactly.
        /// </summary>
        private static void Postfix(GameObject obj, float damageM)
        {
            if (damageM != MsPeacemaker.Marker || obj == null) return;
            try
            {
                // Checked first so the same projectile never gets a second glow.
                if (obj.GetComponent<MsPeaceGlow>() == null) obj.AddComponent<MsPeaceGlow>();
            }
            catch (System.Exception e)
            {
                FrLog.Warn("Peacemaker shot glow", e);
            }
        }
    }

    /// <summary>
    /// Puts a pulsing gold glow on a Peacemaker projectile as a child sprite and throws a spark
    /// every 0.05 s while it exists.
    /// </summary>
    public class MsPeaceGlow : MonoBehaviour
    {
        private SpriteRenderer glow;
        private float timer;

        private void Start()
        {
            glow = FrFx.Make("MsShotGlow", Visuals.GlowSprite, FrColors.A(MsColors.Gold, 0.85f), 16, transform);
            glow.transform.localPosition = Vector3.zero;
        }

        private void Update()
        {
            if (glow == null) return;
            Vector3 ls = transform.lossyScale;
            // Divides out the projectile's world x scale so the glow keeps its own size. A lossy
            // scale of 2 gives 0.5, and scales under 0.001 use 1.
            float inv = Mathf.Abs(ls.x) > 1e-3f ? 1f / Mathf.Abs(ls.x) : 1f;
            // Pulses between 0.525 and 0.735 before that correction.
            float p = 0.7f * (0.9f + 0.15f * Mathf.Sin(Time.time * 30f));
            glow.transform.localScale = new Vector3(p * inv, p * inv, 1f);
            // The timer starts at 0, so the first spark comes on the first frame.
            timer -= Time.deltaTime;
            if (timer > 0f) return;
            timer = 0.05f;
            Fx.Spark(transform.position, Random.insideUnitCircle * 2f, 0.09f, FrColors.A(MsColors.Sunset, 0.85f), 0.2f, 15);
        }
    }
}
