/*
 * Whiplash is a hooking technique followed by the card definitions for this section. On the local
 * owner, LateUpdate watches for a jump press made in the air with no jumps left. It starts the
 * cooldown and runs UkWhipThrow locally and, over the network, on the other clients. Every client
 * then flies its own UkHook, but only the owner's copy tests for foes and terrain and reports an
 * outcome through Caught. Caught applies the damage or pull on the owner side, then broadcasts
 * UkWhipCatch so each client attaches or retracts its line and plays the effects. Hooks live in a
 * static map keyed by player ID, with at most one per player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;

namespace ElnoTix.Sections.Ultrakill
{
    /// <summary>Whiplash (jump while out of jumps): hooks a foe to you, or
    /// pulls you to a wall.</summary>
    public class UkWhiplash : Technique
    {
        /// <summary>
        /// Time.time at which the next throw is allowed. LateUpdate sets it for the local owner,
        /// UkWhipThrow sets it for remote copies, and RearmAll sets it to zero.
        /// </summary>
        internal float readyAt;
        /// <summary>
        /// The PlayerJump whose JumpAction currently has OnJump subscribed. BindJump keeps it so it
        /// can unsubscribe when data.jump changes.
        /// </summary>
        private PlayerJump boundJump;
        /// <summary>
        /// Outcome codes shared by Caught, UkWhipCatch and UkHook.Attach. They travel over RPC as
        /// plain ints, so their values must agree on every client.
        /// </summary>
        internal const int CatchMiss = 0;
        internal const int CatchFoe = 1;
        internal const int CatchWall = 2;
        /// <summary>
        /// Frame count of the last real jump. It starts at -1 so that no frame matches before the
        /// first jump.
        /// </summary>
        private int lastJumpFrame = -1;

        /// <summary>
        /// Binds once on start. Update rebinds periodically in case the jump component changes
        /// later.
        /// </summary>
        private void Start() => BindJump();

        // Subscribe to the jump event, so a press that made a real jump this
        // frame does not also throw the hook.
        private void BindJump()
        {
            var j = data != null ? data.jump : null;
            // Returning on an unchanged reference keeps OnJump from being subscribed twice, since
            // every call from Update would otherwise add another handler.
            if (j == boundJump) return;
            if (boundJump != null) boundJump.JumpAction -= OnJump;
            boundJump = j;
            if (boundJump != null) boundJump.JumpAction += OnJump;
        }
        /// <summary>
        /// Stamps the frame so that LateUpdate can treat this frame's jump press as already spent.
        /// </summary>
        private void OnJump() => lastJumpFrame = Time.frameCount;

        /// <summary>Zeroes every whiplash's cooldown.</summary>
        internal static void RearmAll()
        {
            var all = UnityEngine.Object.FindObjectsOfType<UkWhiplash>();
            // A readyAt of 0 makes the `Time.time < readyAt` test in LateUpdate false, so the next
            // eligible press throws at once.
            for (int i = 0; i < all.Length; i++) all[i].readyAt = 0f;
        }

        private void Update()
        {
            // Every 60th frame this catches a jump component that was swapped after Start. When
            // nothing changed, BindJump costs only one comparison.
            if (Time.frameCount % 60 == 0) BindJump();
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the jump component from calling into a destroyed component.
            if (boundJump != null) boundJump.JumpAction -= OnJump;
            boundJump = null;
            // Ends a wall pull that this whiplash may have started through UkMover.
            var m = GetComponent<UkMover>();
            if (m != null) m.End();
            // Also removes the player's live hook. That hook's own OnDestroy then drops its entry
            // from the static map.
            var h = player != null ? UkHook.Of(player.playerID) : null;
            if (h != null) UnityEngine.Object.Destroy(h.gameObject);
        }

        private void LateUpdate()
        {
            // Only the owner's client decides to throw. Other clients learn of the throw through
            // UkWhipThrow.
            if (!IsLocal || data == null || data.input == null) return;
            var input = data.input;
            // LateUpdate runs after this frame's Update calls. A jump event raised during them has
            // already stamped lastJumpFrame, so a press that made a real jump does not also throw
            // the hook.
            if (!input.jumpWasPressed || lastJumpFrame == Time.frameCount) return;
            if (!Alive || data.isStunned || input.stunnedInput || Time.time < readyAt) return;

            // Only in the air with no jumps left, and not right after a jump
            // or a wall grab.
            if (data.isGrounded || data.currentJumps > 0) return;
            // The two limits differ at the boundary. Exactly 0.1 s after a wall grab still blocks
            // a throw, while exactly 0.1 s after a jump allows it.
            if (data.sinceWallGrab <= 0.1f || data.sinceJump < 0.1f) return;

            Vector2 aim = AimOwner();
            // The cooldown has a floor of 0.2 s. For example, with WhCooldown 1.5 at time 10,
            // readyAt becomes 11.5, and a config of 0 still gives 0.2 s. It is set before the
            // throw goes out.
            readyAt = Time.time + Mathf.Max(0.2f, UkCfg.WhCooldown.Value);

            // The origin is computed from the aim with a distance of the body radius plus 0.2. The
            // same origin and aim go to every client, so all of them draw the line from one start.
            Vector2 origin = Ahead(transform.position, aim, Players.Radius(player) + 0.2f);
            // RPC_Others skips the sender, so the throw is run locally first.
            UkWhipThrow(player.playerID, origin.x, origin.y, aim.x, aim.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(UkWhiplash), nameof(UkWhipThrow),
                    player.playerID, origin.x, origin.y, aim.x, aim.y);
            UkLog.Once("whiplash", "Whiplash hook thrown for the first time.");
        }

        [UnboundRPC]
        public static void UkWhipThrow(int playerID, float ox, float oy, float dx, float dy)
        {
            // Throws for an unknown or dead player are dropped on every client.
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead) return;
            UkWhiplash self = p.GetComponent<UkWhiplash>();
            // Remote copies mirror the owner's cooldown. The local owner is skipped because
            // LateUpdate already set readyAt for it.
            if (self != null && !Players.IsLocal(p.data))
                self.readyAt = Time.time + Mathf.Max(0.2f, UkCfg.WhCooldown.Value);
            // Throw destroys any hook this player already had, so a new throw replaces the old
            // line.
            UkHook.Throw(p, new Vector2(ox, oy), new Vector2(dx, dy));
            // The pitch is randomized between 0.95 and 1.08 so repeated throws don't sound
            // identical.
            Sfx.Play("uk_whip", 0.8f, UnityEngine.Random.Range(0.95f, 1.08f), 0f);
        }

        /// <summary>Owner side of a hook outcome: applies it, then tells
        /// every client.</summary>
        /// <remarks>
        /// kind: 0 = the line ran out (`at` = its end), 1 = a foe (`foe` set,
        /// `at` = their position), 2 = a wall or ground (`at` = the contact).
        /// </remarks>
        internal static void Caught(Player owner, int kind, Player foe, Vector2 at)
        {
            if (owner == null) return;

            // A foe without a health handler gets neither damage nor a pull. The catch is still
            // broadcast below so the line attaches.
            if (kind == CatchFoe && foe != null && foe.data != null && foe.data.healthHandler != null)
            {
                Gun g = owner.data.weaponHandler != null ? owner.data.weaponHandler.gun : null;
                // For example, WhDamage 20 with a DamageScale of 1.5 gives 30 damage. A negative
                // config gives 0.
                float dmg = Mathf.Max(0f, UkCfg.WhDamage.Value) * DamageScale(g);
                // The vector points from the foe toward the owner, the same way the pull drags
                // them. If the two overlap within 0.01 units, the damage direction falls back to
                // straight up.
                Vector2 away = (Vector2)owner.transform.position
                    - (Vector2)foe.transform.position;
                // With zero damage the hit is skipped, but the pull below still happens.
                if (dmg > 0f)
                    foe.data.healthHandler.CallTakeDamage(
                        (away.sqrMagnitude > 0.0001f ? away.normalized : Vector2.up) * dmg,
                        foe.transform.position, null, owner, true);
                // The pull targets the owner's position at the moment of the catch, not a point
                // that follows the owner.
                UkNet.Pull(foe, owner.transform.position, UkCfg.WhPullSpeed.Value, UkCfg.WhPullTime.Value);
                UkLog.Once("whip_foe", "Whiplash hooked a foe for the first time (" + dmg.ToString("0") + " damage, dragged).");
            }
            else if (kind == CatchWall)
            {
                // A wall or ground catch pulls the owner toward the contact point through their
                // UkMover.
                UkMover.For(owner).BeginPull(at, UkCfg.WhSelfSpeed.Value, 1.2f, UkCfg.WhSelfTime.Value, "Whiplash pull");
                UkLog.Once("whip_wall", "Whiplash hooked a wall for the first time (pulling you in).");
            }

            // -1 marks "no foe" on the wire, because a Player can't be sent over RPC.
            int foeId = foe != null ? foe.playerID : -1;
            // Damage and pulls happen only in this owner-side method. UkWhipCatch is purely the
            // visual and audio side, run here first and then on the other clients.
            UkWhipCatch(owner.playerID, kind, foeId, at.x, at.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(UkWhiplash), nameof(UkWhipCatch),
                    owner.playerID, kind, foeId, at.x, at.y);
        }

        [UnboundRPC]
        public static void UkWhipCatch(int playerID, int kind, int foeId, float x, float y)
        {
            // The hook may already be gone, for example if the owner died. In that case only the
            // effects play.
            UkHook h = UkHook.Of(playerID);
            if (h != null) h.Attach(kind, Players.ById(foeId), new Vector2(x, y));
            if (kind == CatchMiss) return; // A whiff is just the retract.

            Vector2 at = new Vector2(x, y);
            // The flash and a ring of 8 sparks mark the contact point. The sound is pitched higher
            // for a foe than for a wall.
            Fx.Flash(at, 1.6f, UkColors.A(UkColors.Green, 0.85f), 0.14f);
            Fx.Sparks(at, Vector2.up, 360f, 8, 4f, 10f, UkColors.Green, 0.25f, 0.1f);
            Sfx.Play("uk_hook", 0.85f, kind == CatchFoe ? 1.05f : 0.9f, 0f);
        }
    }

    /// <summary>The line itself: a link from the hand that flies, sticks for a
    /// moment, then comes back (fly / wait / attach / retract).</summary>
    public class UkHook : MonoBehaviour
    {
        /// <summary>
        /// One hook per player ID. Throw overwrites the entry, and OnDestroy removes it only while
        /// it still points at that hook.
        /// </summary>
        private static readonly Dictionary<int, UkHook> ByPlayer = new Dictionary<int, UkHook>();

        /// <summary>
        /// A hook goes from Fly to Attached, Wait or Retract, and then from Retract to destroyed.
        /// Wait is used only by copies that are not the owner's.
        /// </summary>
        private enum State { Fly, Wait, Attached, Retract }

        private Player owner;
        /// <summary>
        /// Only the local owner's copy tests foes and reports outcomes. The other copies just
        /// animate until the owner's result arrives.
        /// </summary>
        private bool isOwner;
        /// <summary>
        /// head is the current tip position, and dir is the unit flight direction.
        /// </summary>
        private Vector2 head;
        private Vector2 dir;
        /// <summary>
        /// Total distance flown, compared against the range to detect a miss.
        /// </summary>
        private float traveled;
        /// <summary>
        /// Countdown shared by the Wait and Attached states. Each of them moves to Retract when it
        /// reaches zero.
        /// </summary>
        private float timer;
        private State state;
        private Player foe;

        private SpriteRenderer line, core, hookSr;

        internal static UkHook Of(int playerID)
        {
            UkHook h;
            return ByPlayer.TryGetValue(playerID, out h) ? h : null;
        }

        internal static void Throw(Player p, Vector2 origin, Vector2 direction)
        {
            UkHook old;
            // Unity defers Destroy to the end of the frame. The old hook's OnDestroy therefore
            // runs after the map already holds the new hook, and its `cur == this` check stops it
            // from removing the new entry.
            if (ByPlayer.TryGetValue(p.playerID, out old) && old != null)
                Destroy(old.gameObject);

            UkHook h = new GameObject("GV_UkHook").AddComponent<UkHook>();
            h.owner = p;
            h.isOwner = Players.IsLocal(p.data);
            h.head = origin;
            // A zero direction falls back to Vector2.right, so the hook always has a unit
            // direction.
            h.dir = direction.sqrMagnitude > 0.0001f ? direction.normalized : Vector2.right;
            // The three sprites are separate objects, so OnDestroy removes them explicitly.
            h.line = Fx.MakeSprite("GV_UkHookLine", Fx.BeamSprite, UkColors.A(UkColors.Green, 0.8f), 16);
            h.core = Fx.MakeSprite("GV_UkHookCore", Fx.BeamSprite, UkColors.A(UkColors.Hot, 0.9f), 17);
            h.hookSr = Fx.MakeSprite("GV_UkHookHead", UkSprites.Hook, Color.white, 18);
            ByPlayer[p.playerID] = h;
        }

        internal static void ClearAll()
        {
            // Iterates over a copy of the values. Clear then empties the map at once. The deferred
            // OnDestroy calls later find no matching entry and leave it alone.
            foreach (UkHook h in new List<UkHook>(ByPlayer.Values))
                if (h != null) Destroy(h.gameObject);
            ByPlayer.Clear();
        }

        /// <summary>kind: 0 = missed (retract), 1 = foe, 2 = wall or ground.</summary>
        internal void Attach(int kind, Player caught, Vector2 at)
        {
            // A miss leaves the head where it stopped and starts the retract from there.
            if (kind == UkWhiplash.CatchMiss) { state = State.Retract; return; }

            head = at;
            foe = kind == UkWhiplash.CatchFoe ? caught : null;
            state = State.Attached;
            // The hold time follows the pull time for a foe or the self-pull time for a wall,
            // clamped to 0.1–1.5 s. For example, WhPullTime 3 holds the line on the foe for 1.5 s.
            timer = kind == UkWhiplash.CatchFoe ? Mathf.Clamp(UkCfg.WhPullTime.Value, 0.1f, 1.5f)
                                                : Mathf.Clamp(UkCfg.WhSelfTime.Value, 0.1f, 1.5f);
        }

        /// <summary>
        /// If there is no owner, this falls back to the head, which gives a zero-length line.
        /// </summary>
        private Vector2 Hand => owner != null ? (Vector2)owner.transform.position : head;

        private void Update()
        {
            // The line ends as soon as its owner is gone or dead.
            if (owner == null || owner.data == null || owner.data.dead)
            {
                Destroy(gameObject); return;
            }
            float dt = Time.deltaTime;

            switch (state)
            {
                case State.Fly: Fly(dt); break;
                // Non-owner copies wait here for the owner's outcome. If UkWhipCatch arrives
                // first, Attach replaces this state.
                case State.Wait:
                    timer -= dt;
                    if (timer <= 0f) state = State.Retract;
                    break;
                case State.Attached:
                    timer -= dt;
                    // Stays on a foe until the pull is over.
                    if (foe != null && foe.data != null && !foe.data.dead) head = foe.transform.position;
                    if (timer <= 0f) state = State.Retract;
                    break;
                case State.Retract:
                    // The head is reeled back toward the moving hand at 160 units per second. For
                    // example, at dt 0.016 the step is 2.56, and the hook is destroyed once it is
                    // within 2.86 of the hand.
                    Vector2 to = Hand - head;
                    float step = 160f * dt;
                    if (to.magnitude <= step + 0.3f) { Destroy(gameObject); return; }
                    head += to.normalized * step;
                    break;
            }

            Draw();
        }

        private void Fly(float dt)
        {
            // Speed has a floor of 10 and range a floor of 3. For example, WhSpeed 60 at dt 0.02
            // moves the head 1.2 units.
            float step = Mathf.Max(10f, UkCfg.WhSpeed.Value) * dt;
            float range = Mathf.Max(3f, UkCfg.WhRange.Value);

            Vector2 next = head + dir * step;

            if (isOwner)
            {
                // A foe on the way: grab them and start the pull back.
                foreach (Player foe in UkAim.Enemies(owner))
                    if (Core.Bullets.DistanceToSegment(foe.transform.position, head, next)
                        <= Players.Radius(foe) + 0.35f)
                    { UkWhiplash.Caught(owner, UkWhiplash.CatchFoe, foe, foe.transform.position); return; }
            }

            // Walls and ground end the throw here — the head stops where it hits.
            Vector2 hit, norm;
            // The terrain cast covers the same step from the current head along dir.
            if (Technique.CastTerrainHit(head, dir, step, out hit, out norm))
            {
                head = hit;
                // The owner reports the wall catch. Other copies stop at the hit point and wait
                // 0.35 s for the owner's result before retracting on their own.
                if (isOwner) UkWhiplash.Caught(owner, UkWhiplash.CatchWall, null, hit);
                else { state = State.Wait; timer = 0.35f; }
                return;
            }

            head = next;
            traveled += step;
            // At full range the owner reports a miss, which makes Attach switch to Retract. Other
            // copies wait 0.3 s instead.
            if (traveled >= range)
            {
                if (isOwner) UkWhiplash.Caught(owner, UkWhiplash.CatchMiss, null, head);
                else { state = State.Wait; timer = 0.3f; }
            }
        }

        private void Draw()
        {
            // All three sprites hide together when the owner's body isn't visible.
            bool on = BodyVisibility.Visible(owner);
            line.enabled = core.enabled = hookSr.enabled = on;
            if (!on) return;
            Vector2 from = Hand;
            // The same span is drawn twice, as a 0.22-wide line and a 0.07-wide core.
            Fx.Stretch(line, from, head, 0.22f);
            Fx.Stretch(core, from, head, 0.07f);
            Vector2 d = head - from;
            // Angle from hand to head in degrees for the hook head sprite. A zero-length span uses
            // 0 to avoid an undefined direction.
            float ang = d.sqrMagnitude > 0.0001f ? Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg : 0f;
            hookSr.transform.position = new Vector3(head.x, head.y, 0f);
            hookSr.transform.rotation = Quaternion.Euler(0f, 0f, ang);
            hookSr.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
        }

        private void OnDestroy()
        {
            UkHook cur;
            // Removes the entry only if it still points at this hook (see Throw).
            if (owner != null && ByPlayer.TryGetValue(owner.playerID, out cur) && cur == this)
                ByPlayer.Remove(owner.playerID);
            if (line != null) Destroy(line.gameObject);
            if (core != null) Destroy(core.gameObject);
            if (hookSr != null) Destroy(hookSr.gameObject);
        }
    }

    /// <summary>Component behind the Fistful of Dollar card; it holds no
    /// logic of its own.</summary>
    public class UkFistful : MonoBehaviour { }

    /// <summary>Marksman Coin: a rail flips a coin; shooting it ricochets the
    /// shot into any foe.</summary>
    public class UkCoinCard : ComponentCard<UkMarksman>
    {
        /// <summary>
        /// All the cards below share this pattern: art key, section name, rarity, display text,
        /// stats and theme color. Each one attaches the component named in its ComponentCard type
        /// argument.
        /// </summary>
        protected override string Art => "uk_coin";
        protected override string Section => "ULTRAKILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Copies can stack. The Coins stat shows the base coin plus the per-copy amount, for
        /// example "1 +2" when CoinPerCopy is 2, with negatives shown as 0.
        /// </summary>
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => "Marksman Coin";
        protected override string GetDescription() => "Shooting flips a coin. Shoot it: the shot ricochets into a foe.";

        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Ricochet Dmg", UkFmt.Mult(UkCfg.CoinMult.Value)),
            S.Good("Coins", "1 +" + Mathf.Max(0, UkCfg.CoinPerCopy.Value)),
            S.Good("Cooldown", UkFmt.Secs(UkCfg.CoinCooldown.Value)),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    public class UkFeedbackerCard : ComponentCard<UkFeedbacker>
    {
        protected override string Art => "uk_feedbacker";
        protected override string Section => "ULTRAKILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Feedbacker";
        protected override string GetDescription() => "Block parries bullets: they fly back at the shooter and heal you.";

        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Parry Damage", UkFmt.Mult(UkCfg.FbMult.Value)),
            S.Good("Parry Heal", "+" + UkFmt.Num(UkCfg.FbHeal.Value)),
            S.Good("Parry Window", UkFmt.Secs(UkCfg.FbWindow.Value)),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }

    public class UkKnuckleCard : ComponentCard<UkKnuckleblaster>
    {
        protected override string Art => "uk_knuckle";
        protected override string Section => "ULTRAKILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Knuckleblaster";
        protected override string GetDescription() => "Block throws a blast punch: huge knockback, wipes bullets nearby.";

        /// <summary>
        /// Knockback has no config value, so its stat is fixed text.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Blast Damage", UkFmt.Num(UkCfg.KbDamage.Value)),
            S.Good("Blast Radius", UkFmt.Num(UkCfg.KbRadius.Value)),
            S.Good("Knockback", "Huge"),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    public class UkWhiplashCard : ComponentCard<UkWhiplash>
    {
        protected override string Art => "uk_whiplash";
        protected override string Section => "ULTRAKILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Whiplash";
        protected override string GetDescription() => "Jump with no jumps left: hook a foe to you, or pull you to a wall.";

        /// <summary>
        /// The stats show the raw config values. The technique itself applies floors of 3 to range
        /// and 0.2 s to cooldown.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Hook Range", UkFmt.Num(UkCfg.WhRange.Value)),
            S.Good("Hook Damage", UkFmt.Num(UkCfg.WhDamage.Value)),
            S.Good("Cooldown", UkFmt.Secs(UkCfg.WhCooldown.Value)),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }

    public class UkRailCard : ComponentCard<UkRailcannon>
    {
        protected override string Art => "uk_railcannon";
        protected override string Section => "ULTRAKILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Copies can stack. The Per Copy CD stat formats RcCdPerCopy as a percent.
        /// </summary>
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => "Electric Railcannon";
        protected override string GetDescription() => "Every few seconds a shot also fires a piercing rail through walls.";

        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Rail Damage", UkFmt.Num(UkCfg.RcDamage.Value)),
            S.Good("Cooldown", UkFmt.Secs(UkCfg.RcCooldown.Value)),
            S.Good("Per Copy CD", S.Pct(UkCfg.RcCdPerCopy.Value)),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    public class UkCoreCard : ComponentCard<UkCoreEject>
    {
        protected override string Art => "uk_core";
        protected override string Section => "ULTRAKILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override bool AllowMultiple => true;

        /// <summary>
        /// Assigns reloadTime from config clamped to 0.2–2, so a config of 3 becomes 2. The Reload
        /// Time stat line formats the unclamped value.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.reloadTime = Mathf.Clamp(UkCfg.CeReload.Value, 0.2f, 2f);
        }

        protected override string GetTitle() => "Core Eject";
        /// <summary>
        /// The per-copy damage share is floored at 0 before it is formatted into the description.
        /// </summary>
        protected override string GetDescription() => "Emptying your gun lobs a core. Shoot it: bigger blast. +" + UkFmt.Share(Mathf.Max(0f, UkCfg.CeDmgPerCopy.Value)) + "/copy";

        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Blast Damage", UkFmt.Num(UkCfg.CeDamage.Value)),
            S.Good("Shot Blast", UkFmt.Mult(UkCfg.CeShotMult.Value)),
            S.Good("Reload Time", S.Pct(UkCfg.CeReload.Value)),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    public class UkDashCard : ComponentCard<UkDash>
    {
        protected override string Art => "uk_dash";
        protected override string Section => "ULTRAKILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Stamina Dash";
        protected override string GetDescription() => "Press down while moving: dash that way, untouchable by bullets.";

        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Charges", Mathf.Clamp(UkCfg.SdCharges.Value, 1, 5).ToString()),
            S.Good("Recharge", UkFmt.Secs(UkCfg.SdRegen.Value)),
            S.Good("Untouchable", UkFmt.Secs(UkCfg.SdIFrames.Value)),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    public class UkBloodCard : ComponentCard<UkBloodFuel>
    {
        protected override string Art => "uk_blood";
        protected override string Section => "ULTRAKILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => "Blood Is Fuel";
        /// <summary>
        /// The per-copy heal share is floored at 0, the same way as Core Eject's per-copy text.
        /// </summary>
        protected override string GetDescription() => "Bullet hits heal you, far more up close. +" + UkFmt.Share(Mathf.Max(0f, UkCfg.BfPerCopy.Value)) + " per copy.";

        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Close Heal", UkFmt.Share(UkCfg.BfClose.Value)),
            S.Good("Far Heal", UkFmt.Share(UkCfg.BfFar.Value)),
            S.Good("Close Range", UkFmt.Num(UkCfg.BfRange.Value)),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    public class UkStyleCard : ComponentCard<UkStyle>
    {
        protected override string Art => "uk_style";
        protected override string Section => "ULTRAKILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Style Meter";
        protected override string GetDescription() => "Dealing damage climbs ranks D to SSS. Each rank: more damage.";

        /// <summary>
        /// The first two stats are bonuses. The S.Bad line marks the drawback that the rank drops
        /// when the player is hit.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Per Rank", "+" + UkFmt.Share(UkCfg.StBonus.Value)),
            S.Good("Max Rank", "SSS"),
            S.Bad("Getting Hit", "Drops"),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    public class UkRicoshotCard : ComponentCard<UkRicoshot>
    {
        protected override string Art => "uk_ricoshot";
        protected override string Section => "ULTRAKILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Ricoshot";
        /// <summary>
        /// The multiplier is printed with up to two decimals, so 1.5 shows as "x1.5" and 2 as "x2".
        /// </summary>
        protected override string GetDescription() => "Rails ricochet off your coins into foes, x" + UkCfg.RiMult.Value.ToString("0.##") + " per coin.";

        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Per Coin", UkFmt.Mult(UkCfg.RiMult.Value)),
            S.Good("Coins", "+" + Mathf.Max(0, UkCfg.RiCoins.Value).ToString()),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    public class UkFistfulCard : ComponentCard<UkFistful>
    {
        protected override string Art => "uk_fistful";
        protected override string Section => "ULTRAKILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override string GetTitle() => "Fistful of Dollar";
        /// <summary>
        /// This card attaches the empty UkFistful marker component, so its behavior is not defined
        /// here.
        /// </summary>
        protected override string GetDescription() => "Block punches your coins into foes. No coin out? Flip one.";

        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Punch Damage", UkFmt.Num(UkCfg.FdDamage.Value)),
            S.Good("Per Coin", UkFmt.Mult(UkCfg.CoinChain.Value)),
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
