/*
 * Defines the configurable numbers and the three cards for the Grendel frame, a static belly
 * registry, and the Feast block ability that eats enemy bullets and swallows a nearby foe. Feast
 * runs its checks on the caster's machine, then calls GdFeast locally and broadcasts it, so every
 * machine erases the same bullets and pins the same victim through GdBelly. The caster's machine
 * alone tracks digestion damage, morsel counts and nourishment, and pushes morsel counts to the
 * others with an RPC. GdBelly keeps a static table keyed by victim playerID, and its own Update
 * releases anyone whose Grendel is gone or whose time is well past. Morsels cut incoming damage
 * and raise healing, and LateUpdate draws them as orbiting orbs.
 */
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
namespace ElnoTix.Sections.Frames.Grendel
{
    internal static class GdCfg
    {
        /// <summary>
        /// Every entry stays null until Bind runs, so Bind has to come before any card stat,
        /// cooldown or ability reads a .Value.
        /// </summary>
        internal static BepInEx.Configuration.ConfigEntry<float> Armour, FeastRange, FeastCone, Swallow, Digest, SpitLaunch, FeastCooldown,
            NrSeconds, NrBuff, NrHeal, NrHealPer,
            RgDamage, RgBonus, RgEmpty, RgRadius, RgSpeed, RgSlow, RgStrip, RgToxin, RgExpel, RgCooldown,
            PvSeconds, PvSpeed, PvAccel, PvBounce, PvRam, PvLaunch, PvStrip, PvHeal, PvSlam, PvSlamRadius, PvCooldown;
        internal static BepInEx.Configuration.ConfigEntry<int> MaxMorsels, FoeMorsels;
        /// <summary>
        /// Binds each entry to its default and description under three sections built by FrFmt.Cfg.
        /// Consumers clamp many of these values when they read them, not here.
        /// </summary>
        internal static void Bind(BepInEx.Configuration.ConfigFile c)
        {
            string S = FrFmt.Cfg("GRENDEL", "Grendel");
            Armour = c.Bind(S, "ArmourPerMorsel", 0.06f, "Passive: each morsel in your belly cuts damage you take by this share (canon: armour per enemy eaten)."); MaxMorsels = c.Bind(S, "MaxMorsels", 5, "Most morsels the belly holds."); FoeMorsels = c.Bind(S, "SwallowedFoeMorsels", 3, "A swallowed foe counts as this many morsels while inside.");
            FeastRange = c.Bind(S, "FeastRange", 3.5f, "Block: Feast eats enemy bullets and a foe within this range in front of you ..."); FeastCone = c.Bind(S, "FeastCone", 50f, "... inside this half angle (degrees). Each bullet eaten is a morsel.");
            Swallow = c.Bind(S, "SwallowSeconds", 1.2f, "A swallowed foe stays in your belly this long (hidden, helpless), then you spit them out."); Digest = c.Bind(S, "DigestDamage", 4f, "Digestion damage every 0.3 s while they are inside (x gun damage)."); SpitLaunch = c.Bind(S, "SpitLaunch", 14f, "Knockback when they are spat out."); FeastCooldown = c.Bind(S, "FeastCooldown", 5f, "Seconds (1 s if nothing was eaten).");
            NrSeconds = c.Bind(S, "NourishSeconds", 4f, "Nourish: eating anything makes your hits viral for this long ..."); NrBuff = c.Bind(S, "NourishDamage", 0.2f, "... dealing this much more damage ..."); NrHeal = c.Bind(S, "NourishHeal", 12f, "... and heals you this much ..."); NrHealPer = c.Bind(S, "NourishHealPerMorsel", 3f, "... plus this much per morsel in your belly.");
            string R = FrFmt.Cfg("GRENDEL", "Regurgitate");
            RgDamage = c.Bind(R, "Damage", 24f, "Double-tap block: spit a toxic bile glob; splash damage (x gun damage)."); RgBonus = c.Bind(R, "MorselBonus", 0.3f, "A glob made of a morsel (one is spent) hits this much harder."); RgEmpty = c.Bind(R, "EmptyMult", 0.6f, "With an empty belly the glob is this strong."); RgRadius = c.Bind(R, "SplashRadius", 2.5f, "Splash radius."); RgSpeed = c.Bind(R, "Speed", 24f, "Glob speed (it arcs)."); RgSlow = c.Bind(R, "Slow", 0.4f, "Splashed foes move this much slower for 2 s ..."); RgStrip = c.Bind(R, "ArmourStrip", 0.2f, "... take this much more damage for 3 s ..."); RgToxin = c.Bind(R, "ToxinDamage", 10f, "... and this much toxin over 2 s (x gun damage)."); RgExpel = c.Bind(R, "ExpelLaunch", 22f, "A swallowed foe is expelled as the glob at this speed."); RgCooldown = c.Bind(R, "Cooldown", 3f, "Seconds.");
            string P = FrFmt.Cfg("GRENDEL", "Pulverize");
            PvSeconds = c.Bind(P, "Seconds", 4f, "Fire + block: roll as a ball this long (no shooting)."); PvSpeed = c.Bind(P, "RollSpeed", 24f, "Top rolling speed."); PvAccel = c.Bind(P, "RollAccel", 70f, "Rolling acceleration."); PvBounce = c.Bind(P, "Bounce", 0.55f, "Share of a hard landing's speed you bounce back up with."); PvRam = c.Bind(P, "RamDamage", 22f, "Rolling into a foe (x gun damage) ..."); PvLaunch = c.Bind(P, "RamLaunch", 18f, "... throws them this hard ..."); PvStrip = c.Bind(P, "ArmourStrip", 0.2f, "... and strips armour: they take this much more damage for 3 s."); PvHeal = c.Bind(P, "HealPerSecond", 6f, "You heal this much per second while rolling fast."); PvSlam = c.Bind(P, "SlamDamage", 12f, "A hard landing slams a quake (x gun damage) ..."); PvSlamRadius = c.Bind(P, "SlamRadius", 2.5f, "... this wide."); PvCooldown = c.Bind(P, "Cooldown", 5f, "Seconds after the ball opens.");
        }
    }
    /// <summary>Grendel: eat bullets and foes, armour and heal with every bite.</summary>
    public class GdGrendelCard : FrCard<GdGrendel>
    {
        protected override string Art => "fr_gd_frame"; protected override string Section => "GRENDEL";
        protected override string GetTitle() => "Grendel";
        protected override string GetDescription() => "Block: Feast on bullets and a close foe. Each bite armours and heals.";
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Swallow", FrFmt.Secs(GdCfg.Swallow.Value)), S.Good("Armour/Bite", FrFmt.Pct0(GdCfg.Armour.Value)), S.Good("Nourish", FrFmt.Pct(GdCfg.NrBuff.Value)) };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }
    public class GdRegurgitateCard : FrCard<GdRegurgitate>
    {
        protected override string Art => "fr_gd_regurgitate"; protected override string Section => "GRENDEL";
        protected override string GetTitle() => "Regurgitate";
        protected override string GetDescription() => "Double-tap block: spit toxic bile. A swallowed foe becomes the bile.";
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Splash", FrFmt.Num(GdCfg.RgDamage.Value)), S.Good("Slow", FrFmt.Pct0(GdCfg.RgSlow.Value)), S.Good("Cooldown", FrFmt.Secs(GdCfg.RgCooldown.Value)) };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }
    public class GdPulverizeCard : FrCard<GdPulverize>
    {
        protected override string Art => "fr_gd_pulverize"; protected override string Section => "GRENDEL";
        protected override string GetTitle() => "Pulverize";
        protected override string GetDescription() => "Fire + block: curl into a ball, roll and bounce into foes, heal.";
        protected override CardInfoStat[] GetStats() => new[] { S.Good("Ram", FrFmt.Num(GdCfg.PvRam.Value)), S.Good("Ball Form", FrFmt.Secs(GdCfg.PvSeconds.Value)), S.Good("Heal/s", FrFmt.Num(GdCfg.PvHeal.Value)) };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }
    /// <summary>
    /// The belly. While a foe is swallowed they are hidden and pinned inside Grendel.
    /// Releasing them puts them back at the given spot.
    /// </summary>
    public class GdBelly : MonoBehaviour
    {
        /// <summary>
        /// The single hidden GameObject component whose Update works as the release valve. Swallow
        /// creates it the first time anyone is swallowed and keeps it across scene loads.
        /// </summary>
        private static GdBelly runner;
        /// <summary>victim playerID -> entry.</summary>
        private static readonly Dictionary<int, Entry> Inside = new Dictionary<int, Entry>();
        /// <summary>
        /// Who swallowed whom and the Time.time at which the stay should end.
        /// </summary>
        private sealed class Entry
        {
            public Player Grendel, Victim;
            public float Until;
        }
        internal static Player VictimOf(Player grendel)
        {
            // Scans every entry, so it returns the first victim it finds for this Grendel. Cast
            // allows only one victim at a time, so there should be no more than one.
            foreach (Entry e in Inside.Values) if (e.Grendel == grendel && e.Victim != null) return e.Victim;
            return null;
        }
        internal static bool IsInside(Player p)
        {
            return p != null && Inside.ContainsKey(p.playerID);
        }
        /// <summary>Called on every machine (via GdFeast): pin the victim inside Grendel.</summary>
        internal static void Swallow(Player g, Player v, float seconds)
        {
            if (g == null || v == null) return;
            // Keyed by victim, so swallowing someone who is already inside overwrites the old
            // entry and resets the timer.
            Inside[v.playerID] = new Entry { Grendel = g, Victim = v, Until = Time.time + seconds };
            FrHide.Set(v, "belly", true, true);
            // on the victim's own machine: pin the body
            if (Players.IsLocal(v.data) && v.data.playerVel != null)
            {
                PlayerVelocity pv = v.data.playerVel;
                // Each physics step, Pin freezes the victim and drags them to Grendel. It stops
                // pinning once Grendel is missing or dead.
                FrMove.Movers[pv] = vel => Pin(vel, v, g);
                FrMove.NoGravity.Add(pv);
                FrRunner.Ensure();
            }
            if (runner == null)
            {
                GameObject go = new GameObject("GV_FrGdBelly");
                DontDestroyOnLoad(go);
                runner = go.AddComponent<GdBelly>();
            }
        }
        private static bool Pin(PlayerVelocity pv, Player v, Player g)
        {
            if (g == null || g.data == null || g.data.dead) return false;
            FrNet.VelocityField.SetValue(pv, Vector2.zero);
            // Sits 0.1 above Grendel's position, so the hidden body tracks Grendel as he moves.
            Warp.MoveTo(v, (Vector2)g.transform.position + Vector2.up * 0.1f);
            return true;
        }
        internal static void Release(Player v, Vector2 at)
        {
            if (v == null) return;
            // Removal runs on every machine. Removing a mover or gravity entry that was never
            // added, as on non-owning machines, changes nothing.
            Inside.Remove(v.playerID);
            FrHide.Set(v, "belly", false, true);
            if (v.data != null && v.data.playerVel != null)
            {
                FrMove.Movers.Remove(v.data.playerVel);
                FrMove.NoGravity.Remove(v.data.playerVel);
            }
            // A dead victim is only unhidden, not moved.
            if (v.data != null && !v.data.dead) Warp.MoveTo(v, at);
        }
        /// <summary>A new round: bellies do not survive the restart cycle.</summary>
        internal static void ReleaseAll()
        {
            // Iterates a copy because Release removes entries from Inside during the loop.
            foreach (Entry e in new List<Entry>(Inside.Values))
            {
                if (e.Victim != null) Release(e.Victim, e.Victim.transform.position);
            }
            Inside.Clear();
        }
        private void Update()
        {
            if (Inside.Count == 0) return;
            foreach (KeyValuePair<int, Entry> kv in new List<KeyValuePair<int, Entry>>(Inside))
            {
                Entry e = kv.Value;
                // Grendel counts as gone if he was destroyed, has no data, is dead or is inactive
                // in the scene.
                bool broken = e.Grendel == null || e.Grendel.data == null || e.Grendel.data.dead || !e.Grendel.gameObject.activeInHierarchy;
                if (e.Victim == null) { Inside.Remove(kv.Key); continue; }
                // The timer has a 1 s grace because Digest normally spits at Until. For example, a
                // swallow at time 10 with 1.2 s gives Until 11.2, and the valve only fires after
                // 12.2.
                if (broken || Time.time > e.Until + 1f)
                {
                    // safety valve: Grendel is gone or the timer ran out --> let them out
                    Release(e.Victim, e.Grendel != null ? (Vector2)e.Grendel.transform.position + Vector2.up * 0.8f : (Vector2)e.Victim.transform.position);
                }
            }
        }
    }
    /// <summary>Grendel's block: Feast. Eat every enemy bullet in a cone in front of you and a close foe, who is kept inside for a moment. Every bite armours and heals.</summary>
    public class GdGrendel : FrAbility, IFrTaking
    {
        internal override FrSlot Slot => FrSlot.Tap;
        protected override float Cooldown => GdCfg.FeastCooldown.Value;
        /// <summary>Nothing in range: the cooldown is slashed.</summary>
        protected override float NextCooldown() => missed ? 1f : Cooldown;
        private bool missed;
        internal override Color PipColor => GdColors.Bile;

        /// <summary>Morsels in the belly (a swallowed foe counts for more, while inside).</summary>
        internal int morsels;
        /// <summary>
        /// Caps the belly at 12 orbs and morsels whatever the config says. A negative config value
        /// gives 0, so nothing can be stored.
        /// </summary>
        internal int Max => Mathf.Clamp(GdCfg.MaxMorsels.Value, 0, 12);
        private readonly List<SpriteRenderer> orbs = new List<SpriteRenderer>();

        /// <summary>
        /// Registers with FrRegistry so that ResetAll can reach every Grendel.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            FrRegistry<GdGrendel>.All.Add(this);
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            FrRegistry<GdGrendel>.All.Remove(this);
            // The orbs are separate GameObjects, so they have to be destroyed along with the
            // ability.
            foreach (SpriteRenderer o in orbs) if (o != null) Destroy(o.gameObject);
        }
        /// <summary>
        /// Zeroes morsels only on this machine and sends no RPC. Every machine has to call it on
        /// its own.
        /// </summary>
        internal static void ResetAll() { FrRegistry<GdGrendel>.ForEach(g => { g.morsels = 0; }); }
        internal static GdGrendel Of(Player p)
        {
            return p != null ? p.GetComponent<GdGrendel>() : null;
        }

        /// <summary>
        /// Bites is the count used for armour and healing: stored morsels plus the swallowed-foe
        /// bonus, capped at Max. For example, with 2 morsels, a foe worth 3 and Max 5, Bites is 5.
        /// With 4 morsels it would still be 5.
        /// </summary>
        internal int Bites => Mathf.Min(Max, morsels + (GdBelly.VictimOf(player) != null ? Mathf.Max(0, GdCfg.FoeMorsels.Value) : 0));

        /// <summary>Passive: every morsel in the belly trims the damage taken.</summary>
        public bool Taking(Player dealer, bool gun, float damage, ref float mult)
        {
            int b = Bites;
            // Each bite removes Armour from the multiplier, with a floor of zero. At 0.06 and 5
            // bites, mult is scaled by 0.7. At 0.25 and 5 bites, 1 - 1.25 clamps to 0 and all
            // damage is cancelled.
            if (b > 0) mult *= Mathf.Clamp01(1f - Mathf.Clamp01(GdCfg.Armour.Value) * b);
            return false;
        }
        internal void SetMorsels(int n)
        {
            // Anything eaten past Max is dropped. For example, 4 morsels plus 3 eaten with Max 5
            // stores 5.
            n = Mathf.Clamp(n, 0, Max);
            // Applies the value on this machine first, then sends the same value to the others, so
            // every client draws the same number of orbs.
            GdMorsels(player.playerID, n);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(GdGrendel), nameof(GdMorsels), player.playerID, n);
        }
        [UnboundRPC]
        public static void GdMorsels(int playerID, int n)
        {
            GdGrendel g = Of(Players.ById(playerID));
            if (g != null) g.morsels = n;
        }

        protected override bool Cast()
        {
            Vector2 me = transform.position;
            Vector2 aim = Aim;
            // Range is at least 1. The cone is a half angle clamped to 10 to 90 degrees, and the
            // same values go into the RPC so other machines use the same cone.
            float range = Mathf.Max(1f, GdCfg.FeastRange.Value), cone = Mathf.Clamp(GdCfg.FeastCone.Value, 10f, 90f);
            int eaten = EatBullets(player, me, aim, range, cone);

            Player foe = null;
            // No new swallow while a victim is already inside. Bullets are still eaten.
            if (GdBelly.VictimOf(player) == null) // one at a time
            {
                foe = FrAim.NearestInCone(player, me, aim, range, cone, true);
                // A blocking foe escapes, and so does a foe already inside any belly.
                if (foe != null && (FrNet.Blocking(foe) || GdBelly.IsInside(foe))) foe = null;
            }
            float secs = Mathf.Clamp(GdCfg.Swallow.Value, 0.3f, 3f);
            // Runs locally before the broadcast, so GdBelly already lists the victim when Nourish
            // reads Bites a few lines below.
            GdFeast(player.playerID, aim.x, aim.y, range, cone, foe != null ? foe.playerID : -1, secs);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(GdGrendel), nameof(GdFeast), player.playerID, aim.x, aim.y, range, cone, foe != null ? foe.playerID : -1, secs);
            // Morsels are updated before Nourish so the heal counts them. For example, with 0
            // morsels, 2 bullets eaten and a foe swallowed, Bites is 5 and the heal is 12 + 3 × 5
            // = 27.
            if (eaten > 0) SetMorsels(morsels + eaten);
            if (foe != null)
            {
                // The stun lasts 0.1 s longer than the swallow, so the foe is still stunned for a
                // moment after being spat out.
                FrNet.Stun(foe, secs + 0.1f, GdColors.Bile);
                // Digestion runs only on the caster's machine, which deals the damage and decides
                // when to spit.
                StartCoroutine(Digest(foe, secs));
            }
            missed = eaten == 0 && foe == null;
            if (!missed) Nourish();
            FrLog.Once("GRENDEL", "feast", "Feast: ate " + eaten + " bullet(s)" + (foe != null ? " and swallowed player " + foe.playerID : "") + ".");
            return true;
        }

        /// <summary>Grabs every enemy bullet in the cone. Returns the count eaten.</summary>
        internal static int EatBullets(Player g, Vector2 me, Vector2 aim, float range, float cone)
        {
            int eaten = 0;
            foreach (Bullets.Entry b in Bullets.All())
            {
                // Skips destroyed bullets and any bullet not counted as an enemy of g.
                if (b.Go == null || !Bullets.IsEnemyOf(b, g)) continue;
                Vector2 off = (Vector2)b.Go.transform.position - me;
                // Distance gets 0.5 of slack beyond range. The angle is unsigned, so the cone
                // spans cone degrees on each side of aim.
                if (off.magnitude > range + 0.5f || Vector2.Angle(aim, off) > cone) continue;
                Vector2 at = b.Go.transform.position;
                Bullets.Erase(b, FrColors.A(GdColors.Bile, 0.8f));
                // Each eaten bullet leaves a glow that drifts toward the eater's position.
                Fx.Drift(Visuals.GlowSprite, at, (me - at) * 5f, 0.4f, FrColors.A(GdColors.Bile, 0.9f), 0.2f, 0f, 18);
                eaten++;
            }
            return eaten;
        }
        private void Nourish()
        {
            float secs = Mathf.Clamp(GdCfg.NrSeconds.Value, 0.5f, 8f);
            // The buff strength is limited to 0 to 2 and the duration to 0.5 to 8 s.
            FrStatus.Apply(player, FrStatus.Buff, Mathf.Clamp(GdCfg.NrBuff.Value, 0f, 2f), secs);
            // The flat heal and the per-bite heal are floored at zero, so a negative config value
            // cannot cause damage.
            FrNet.Heal(player, Mathf.Max(0f, GdCfg.NrHeal.Value) + Mathf.Max(0f, GdCfg.NrHealPer.Value) * Bites);
            GdNourishFx(player.playerID, secs);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(GdGrendel), nameof(GdNourishFx), player.playerID, secs);
        }

        /// <summary>Digestion: damage every 0.3 s; when the timer ends, spit them out.</summary>
        private System.Collections.IEnumerator Digest(Player v, float secs)
        {
            // The first tick lands 0.3 s in, so a 1.2 s swallow deals about four ticks of
            // digestion.
            float end = Time.time + secs;
            while (Time.time < end)
            {
                yield return new WaitForSeconds(0.3f);
                // Stops early, without spitting, if this ability is no longer alive, the victim
                // died, or the victim was already released some other way. In the last case
                // GdBelly or another caller has already let them out.
                if (!Alive || v == null || v.data == null || v.data.dead || !GdBelly.IsInside(v)) yield break;
                FrNet.Damage(v, player, Vector2.down, Dmg(GdCfg.Digest.Value));
            }
            // Spits along Grendel's current aim at the end of the swallow, not the aim at the
            // moment of the bite.
            if (GdBelly.IsInside(v)) Spit(v, Aim, Mathf.Max(0f, GdCfg.SpitLaunch.Value));
        }
        /// <summary>Releases a swallowed foe ahead of Grendel and throws them along the given direction.</summary>
        internal void Spit(Player v, Vector2 dir, float launch)
        {
            if (v == null) return;
            // Drops the victim 1.3 ahead of Grendel along dir.
            Vector2 at = Technique.Ahead(transform.position, dir, 1.3f);
            GdRelease(player.playerID, v.playerID, at.x, at.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(GdGrendel), nameof(GdRelease), player.playerID, v.playerID, at.x, at.y);
            // The launch is tilted slightly upward before scaling. For example, a dir of (1,0)
            // becomes (1,0.25) normalized, about (0.97,0.24), and at 14 launch that is about
            // (13.6,3.4).
            if (launch > 0f) StartCoroutine(LaunchNextFrame(v, (dir + Vector2.up * 0.25f).normalized * launch));
        }
        /// <summary>The knockback goes after the drop, or the body stays frozen at zero velocity and the impulse is spent.</summary>
        private System.Collections.IEnumerator LaunchNextFrame(Player v, Vector2 vel)
        {
            // Waits one frame before launching.
            yield return null;
            if (v != null) FrNet.Launch(v, vel, 0.4f);
        }

        // ---------------------------------------------------------------- RPCs

        [UnboundRPC]
        public static void GdFeast(int playerID, float dx, float dy, float range, float cone, int foeID, float seconds)
        {
            Player g = Players.ById(playerID);
            if (g == null) return;
            // The aim is normalized again, so the mouth offset below does not depend on the length
            // of the vector that was sent.
            Vector2 me = g.transform.position, aim = new Vector2(dx, dy).normalized;
            // The eater's machine already erased its bullets in Cast, so it skips this step. Other
            // machines erase the same cone from their own bullet lists.
            if (!Players.IsLocal(g.data)) EatBullets(g, me, aim, range, cone); // the eater's machine already ate them
            // The mouth sits just past half the range, along the aim.
            Vector2 mouth = me + aim * (range * 0.55f);
            FxSprite maw = Fx.Spawn(FrFx.Get("gd_maw", Visuals.GlowSprite), mouth, Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg, range * 0.9f, range * 0.6f, Color.white, 0.3f, 20);
            // When aiming left, the sprite is rotated past 90 degrees, so it is flipped vertically
            // to stay upright.
            if (maw != null && aim.x < 0f)
            {
                SpriteRenderer sr = maw.GetComponent<SpriteRenderer>();
                if (sr != null) sr.flipY = true;
            }
            Fx.Sparks(mouth, -aim, 70f, 10, 4f, 10f, GdColors.Bile, 0.3f, 0.12f);
            Sfx.Play("fr_gd_chomp", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f), 0f);
            Player v = foeID >= 0 ? Players.ById(foeID) : null;
            if (v == null) return;
            // Swallow runs on every machine so the victim is hidden everywhere. Only the victim's
            // own machine pins the body.
            GdBelly.Swallow(g, v, seconds);
            Fx.Flash(v.transform.position, 2f, FrColors.A(GdColors.Flesh, 0.7f), 0.15f);
            Sfx.Play("fr_gd_gulp", 0.9f, 1f, 0f);
        }
        [UnboundRPC]
        public static void GdRelease(int playerID, int victimID, float x, float y)
        {
            Player v = Players.ById(victimID);
            if (v == null) return;
            // Every machine releases the victim at the same coordinates the spitter chose.
            GdBelly.Release(v, new Vector2(x, y));
            Fx.Sparks(new Vector2(x, y), Vector2.up, 200f, 16, 4f, 11f, GdColors.Bile, 0.4f, 0.14f);
            Fx.Flash(new Vector2(x, y), 2.2f, FrColors.A(GdColors.Toxin, 0.6f), 0.18f);
            Sfx.Play("fr_gd_spit", 0.85f, 1f, 0f);
        }
        [UnboundRPC]
        public static void GdNourishFx(int playerID, float seconds)
        {
            Player g = Players.ById(playerID);
            if (g == null) return;
            FrAura.Show(g, "nourish", FrColors.A(GdColors.Viral, 0.9f), seconds, 2.6f);
            // The aura always shows, but the sparks only appear while Grendel's body is visible.
            if (BodyVisibility.Visible(g)) Fx.Sparks(g.transform.position, Vector2.up, 360f, 12, 3f, 8f, GdColors.Viral, 0.4f, 0.12f);
            Sfx.Play("fr_gd_nourish", 0.6f, 1f, 0f);
        }

        // -------------------------------------------------------------------- visual: the belly (round bile orbs)

        private void LateUpdate()
        {
            // Orbs are hidden whenever Grendel is dead or his body is not visible.
            bool show = player != null && Alive && BodyVisibility.Visible(player);
            while (orbs.Count < Max) orbs.Add(FrFx.Make("GdMorsel", Visuals.GlowSprite, GdColors.Bile, 19, null));
            float scale = FrAim.Scale(player);
            for (int i = 0; i < orbs.Count; i++)
            {
                // The orbs show stored morsels only. A swallowed foe adds to Bites but is not
                // drawn.
                bool on = show && i < morsels;
                orbs[i].enabled = on;
                if (!on) continue;
                // The orbs are spread evenly around the orbit. With Max 5 they are 72 degrees
                // apart, and the whole ring turns at 1.8 radians per second.
                float a = Time.time * 1.8f + i * Mathf.PI * 2f / Mathf.Max(1, Max);
                // An ellipse 0.85 wide and 0.25 tall, centred 0.25 below the player and scaled
                // with the player's size.
                orbs[i].transform.position = (Vector2)player.transform.position + new Vector2(Mathf.Cos(a) * 0.85f, -0.25f + Mathf.Sin(a) * 0.25f) * scale;
                // Each orb pulses in size by 15% with its own phase, so they do not throb
                // together.
                float s = 0.32f * scale * (1f + 0.15f * Mathf.Sin(Time.time * 6f + i));
                orbs[i].transform.localScale = new Vector3(s, s, 1f);
                orbs[i].color = Color.Lerp(GdColors.Bile, GdColors.Toxin, 0.5f + 0.5f * Mathf.Sin(Time.time * 3f + i));
            }
        }
        private void OnDisable()
        {
            // LateUpdate stops while the component is disabled, so the orbs are hidden here or
            // they would freeze where they were.
            foreach (SpriteRenderer o in orbs) if (o != null) o.enabled = false;
        }
    }
}
