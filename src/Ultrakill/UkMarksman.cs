/*
 * Lets a player throw coins when they shoot, then redirects a later shot or block that hits a coin
 * onto the nearest enemy. UkMarksman hooks the gun's shot event. Each accepted shot creates a coin
 * toss that runs on the local client and is sent by RPC to the others, so every client creates
 * coins with the same ids and launch values. Only the owner's client checks its bullets against
 * its armed coins, in UkCoins.Scan. A hit goes to Ricochet, which follows the chain of coins,
 * deals the damage, and sends the ids and the path so other clients pop the same coins and draw
 * the beams. UkCoin moves, bounces and fades each coin on its own client, and removes itself from
 * the shared UkCoins.All list when destroyed.
 */
using System;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Ultrakill
{
    //   Marksman Coin: shooting (off cooldown) tosses coins into the air
    // forward-and-up from the muzzle. Coins arc under gravity and bounce off
    // terrain until they expire.
    //   A coin the owner's own shot passes through ricochets it - the coin
    // dies and strikes the nearest enemy with the bullet's damage times the
    // multiplier, chaining through further coins.
    public class UkMarksman : ElnoTix.Core.Technique
    {
        /// <summary>
        /// Time.time before which shots toss nothing. OnShoot sets it on the owner's client,
        /// UkCoinToss sets it on other clients, and RearmAll resets it to zero. Update shows the
        /// ready chip once the time has passed.
        /// </summary>
        internal float readyAt;
        private Gun boundGun;
        private SpriteRenderer chip;

        private void Start()
        {
            Bind();
        }

        private void Bind()
        {
            // Only the first copy's component binds; further copies scale it through UkStack.
            var gun = GetComponent<UkMarksman>() == this ? Gun : null;
            // When the bound gun is unchanged, nothing needs doing, so the handler is never added
            // to the same gun twice.
            if (gun == boundGun) return;
            // The handler is removed from the old gun before the new gun is bound, so a replaced
            // gun no longer triggers tosses.
            Unbind();
            boundGun = gun;
            if (boundGun != null) boundGun.ShootPojectileAction += OnShoot;
        }

        private void Unbind()
        {
            if (boundGun != null) boundGun.ShootPojectileAction -= OnShoot;
            boundGun = null;
        }

        /// <summary>
        /// The configured cooldown has a floor of 0.3 seconds, however low the setting is.
        /// </summary>
        internal static float Cooldown => Mathf.Max(0.3f, UkCfg.CoinCooldown.Value);

        // Copy-count scaling: +CoinPerCopy coins per added copy of the card,
        // capped at CoinMax; Ricoshot adds RiCoins on top.
        internal static int CoinsPerToss(Player p)
        {
            // Copies beyond the first each add CoinPerCopy coins. For example, CoinPerCopy 1 with
            // 3 copies gives 1 + 1*2 = 3. With a single copy the result is 1.
            int n = 1 + Mathf.Max(0, UkCfg.CoinPerCopy.Value) *
                        (UkStack.Copies(p, "Marksman Coin", 9) - 1);
            // The first clamp applies CoinMax before the Ricoshot bonus, so the bonus can go past
            // CoinMax. The final clamp to 6 still applies after it.
            n = Mathf.Clamp(n, 1, Mathf.Max(1, UkCfg.CoinMax.Value));
            if (p != null && p.GetComponent<UkRicoshot>() != null) n += Mathf.Max(0, UkCfg.RiCoins.Value);
            return Mathf.Clamp(n, 1, 6);
        }

        private void OnShoot(GameObject bullet)
        {
            try
            {
                // Only the shooter's own client tosses, so one shot never creates duplicate tosses
                // from several clients. readyAt is set before Toss runs, so a toss that throws
                // still uses up the cooldown.
                if (!IsLocal || !Alive || Time.time < readyAt) return;
                readyAt = Time.time + Cooldown;
                Toss(player, CoinsPerToss(player), AimOwner(),
                    Mathf.Max(0.5f, UkCfg.CoinLife.Value), 1f, true);
                // CoinsPerToss is computed again here only for the log text.
                UkLog.Once("coin", $"Marksman Coin tossed {CoinsPerToss(player)} coin(s) for the first time.");
            }
            catch (Exception e) { UkLog.Warn("Marksman Coin toss", e); }
        }

        // Shared tosser. N coins spawn locally and on every other client via
        // RPC, spread sideways. `fromShot` also starts the other screens'
        // cooldowns.
        internal static void Toss(Player owner, int n, Vector2 aim, float life, float upScale, bool fromShot)
        {
            if (owner == null) return;
            // The spawn point is taken from Ahead with the player's radius plus 0.25 along the
            // aim, then raised by 0.35.
            Vector2 at = Ahead(owner.transform.position, aim, ElnoTix.Util.Players.Radius(owner) + 0.25f)
                         + Vector2.up * 0.35f;
            // CoinForward is floored at 0 and CoinUp at 1. upScale scales only the upward part:
            // shots pass 1, the Fistful block flip passes 0.8.
            Vector2 vel = aim * Mathf.Max(0f, UkCfg.CoinForward.Value)
                          + Vector2.up * Mathf.Max(1f, UkCfg.CoinUp.Value) * upScale;
            // All coins in a toss share one base id and take baseId + i. NewId keeps the low three
            // bits at zero, and n is at most 6, so a toss's ids never run into the next toss's
            // ids.
            int baseId = UkCoins.NewId();
            // The local client calls the RPC handler directly, so it runs the same code with the
            // same values as the remote clients.
            UkCoinToss(owner.playerID, baseId, n, at.x, at.y, vel.x, vel.y, life, fromShot);
            if (ElnoTix.Util.Players.Networked)
                NetworkingManager.RPC_Others(typeof(UkMarksman), nameof(UkCoinToss),
                    owner.playerID, baseId, n, at.x, at.y, vel.x, vel.y, life, fromShot);
        }

        [UnboundRPC]
        public static void UkCoinToss(int playerID, int baseId, int n,
            float ox, float oy, float vx, float vy, float life, bool fromShot)
        {
            var owner = ElnoTix.Util.Players.ById(playerID);
            // A toss for an unknown or dead owner is ignored on that client.
            if (owner == null || owner.data == null || owner.data.dead) return;
            var tech = owner.GetComponent<UkMarksman>();
            // When the toss came from a shot, remote copies of the owner start the cooldown so
            // their chip matches. The owner's client already set readyAt in OnShoot.
            if (fromShot && tech != null && !ElnoTix.Util.Players.IsLocal(owner.data))
                tech.readyAt = Time.time + Cooldown;
            // n arrives over the network, so it is clamped again here.
            n = Mathf.Clamp(n, 1, 6);
            for (int i = 0; i < n; i++)
            {
                // Coins spread evenly around the launch velocity. For n = 3, side is -2.6, 0 and
                // 2.6, and the two outer coins also get 0.65 more upward speed. For n = 1, side is
                // 0.
                float side = (i - (n - 1) * 0.5f) * 2.6f;
                UkCoin.Spawn(owner, baseId + i, new Vector2(ox, oy),
                    new Vector2(vx + side, vy + Mathf.Abs(side) * 0.25f), life);
            }
            // The pitch is randomized between 0.95 and 1.1.
            ElnoTix.Util.Sfx.Play("uk_coin", 0.7f, UnityEngine.Random.Range(0.95f, 1.1f));
        }

        private void Update()
        {
            // Binding is checked again every 30 frames, which picks up a changed gun or a change
            // in which component comes first.
            if (Time.frameCount % 30 == 0) Bind();
            // Only the owner's client checks bullets against coins. Other clients learn of
            // captures only through the ricochet RPC.
            if (IsLocal && Alive) UkCoins.Scan(player);
            bool show = Alive && Time.time >= readyAt && ElnoTix.Core.BodyVisibility.Visible(player);
            // The chip sprite is created only the first time it has to be shown.
            if (chip == null)
            {
                if (!show) return;
                chip = ElnoTix.Core.Fx.MakeSprite(
                    "GV_UkCoinChip", UkSprites.Coin, Color.white, 15);
            }
            chip.enabled = show;
            if (!show) return;
            float scale = UkAim.Scale(player);
            // face runs between 0 and 1, so the chip's width swings between 20% and 100% of its
            // height, which makes it look like a spinning coin.
            float face = Mathf.Abs(Mathf.Cos(Time.time * 6f));
            chip.transform.position = transform.position
                + new Vector3(-0.75f, 1.15f, 0f) * scale;
            chip.transform.localScale =
                new Vector3(0.32f * scale * (0.2f + 0.8f * face), 0.32f * scale, 1f);
        }

        /// <summary>
        /// Ends the cooldown on every UkMarksman in the scene.
        /// </summary>
        internal static void RearmAll()
        {
            foreach (var t in UnityEngine.Object.FindObjectsOfType<UkMarksman>())
                t.readyAt = 0f;
        }

        /// <summary>
        /// Hides the chip but keeps it, so Update can show it again later.
        /// </summary>
        private void OnDisable()
        {
            if (chip != null) chip.enabled = false;
        }

        /// <summary>
        /// Removes the shot handler and the chip's GameObject, because the chip is created
        /// separately and is not destroyed along with this component.
        /// </summary>
        private void OnDestroy()
        {
            Unbind();
            if (chip != null) UnityEngine.Object.Destroy(chip.gameObject);
        }
    }

    //   The coins themselves. Every client spawns an identical coin (same id
    // and launch values) and animates it locally; capture replicates as a
    // ricochet RPC, so every client pops the same coins.
    public static class UkCoins
    {
        /// <summary>
        /// Every live coin, whatever its owner. Spawn adds coins to it and UkCoin.OnDestroy removes
        /// them.
        /// </summary>
        internal static readonly System.Collections.Generic.List<UkCoin> All =
            new System.Collections.Generic.List<UkCoin>();

        /// <summary>
        /// Captures are collected during the bullet loop and handled after it ends, so no bullet is
        /// erased while the loop is still going through bullets.
        /// </summary>
        private static readonly System.Collections.Generic.List<Pending> Hits =
            new System.Collections.Generic.List<Pending>();

        private static int seq;
        internal const int KindShot = 0;
        internal const int KindPunch = 1;

        /// <summary>
        /// seq moves in steps of 8 inside 15 bits, and the random part is multiplied by 32768, so
        /// the XOR just puts seq in the low 15 bits. For example, r = 5 with seq going from 0 to 8
        /// gives 163848. The largest r, 32766, keeps the value below int.MaxValue.
        /// </summary>
        internal static int NewId() { seq = (seq + 8) & 0x7FF8; return UnityEngine.Random.Range(1, 32767) * 32768 ^ seq; }

        internal static void ClearAll()
        {
            // The loop runs over a copy of the list because each destroyed coin removes itself
            // from All. Clearing All right away empties the list before the destroys happen.
            foreach (var c in All.ToArray()) if (c != null) UnityEngine.Object.Destroy(c.gameObject);
            All.Clear();
        }

        internal static UkCoin Find(int ownerId, int id)
        {
            // Both the owner and the id must match, because ids are only unique within one owner's
            // tosses.
            foreach (var c in All)
                if (c != null && c.Id == id && c.Owner != null && c.Owner.playerID == ownerId) return c;
            return null;
        }

        internal static System.Collections.Generic.List<UkCoin> Armed(Player owner)
        {
            var list = new System.Collections.Generic.List<UkCoin>();
            foreach (var c in All)
                if (c != null && c.Owner == owner && c.Armed) list.Add(c);
            return list;
        }

        /// <summary>
        /// Finds each bullet of this owner that passed within CoinRadius of an armed coin during
        /// the last frame, then ricochets that coin.
        /// </summary>
        internal static void Scan(Player owner)
        {
            if (All.Count == 0) return;
            var coins = Armed(owner);
            if (coins.Count == 0) return;
            float radius = Mathf.Max(0.2f, UkCfg.CoinRadius.Value);
            // The check uses a line segment reaching 1.3 frames back along the bullet's velocity,
            // so a fast bullet cannot skip past a coin between frames. For example, speed 100 and
            // deltaTime 0.016 give a segment 2.08 long.
            float back = Mathf.Max(0.005f, Time.deltaTime) * 1.3f;
            Hits.Clear();
            foreach (var e in ElnoTix.Core.Bullets.AllNoCopy())
            {
                if (e.Go == null || e.Move == null || e.Owner != owner) continue;
                if (!UkAim.ShooterDecides(e)) continue;
                Vector2 now = e.Go.transform.position;
                Vector2 prev = now - (Vector2)e.Move.velocity * back;
                for (int i = 0; i < coins.Count; i++)
                {
                    var c = coins[i];
                    // Each bullet takes at most one coin, because of the break below. Consumed
                    // stops a second bullet from taking the same coin.
                    if (c.Consumed) continue;
                    if (ElnoTix.Core.Bullets.DistanceToSegment(c.Pos, prev, now) > radius) continue;
                    c.Consumed = true;
                    Hits.Add(new Pending { Coin = c, Bullet = e });
                    break;
                }
            }
            foreach (var h in Hits)
            {
                // The bullet's current position is sent as the origin, so other clients can erase
                // their copy of the bullet there. If the bullet is gone, the coin's position is
                // used instead.
                Vector2 syncAt = h.Bullet.Go != null ? (Vector2)h.Bullet.Go.transform.position : h.Coin.Pos;
                // The damage is read before Erase removes the bullet.
                float dmg = UkAim.BulletDamage(h.Bullet.Hit);
                ElnoTix.Core.Bullets.Erase(h.Bullet, UkColors.A(UkColors.Gold, 0.8f));
                Ricochet(owner, h.Coin, dmg * Mathf.Max(0f, UkCfg.CoinMult.Value), syncAt, KindShot);
            }
            Hits.Clear();
        }

        private struct Pending { public UkCoin Coin; public ElnoTix.Core.Bullets.Entry Bullet; }

        // Hops through up to 8 of the owner's armed coins, each the nearest
        // within CoinRange (CoinSight gates by line of sight), consuming them
        // and multiplying `mult` by `perCoin` per hop; then returns the nearest
        // enemy from the last coin. `ids` and `path` collect the hops.
        internal static Player Chain(Player owner, Vector2 from, System.Collections.Generic.List<int> ids,
            System.Collections.Generic.List<Vector2> path, float perCoin, ref float mult)
        {
            // The range has a floor of 3. Distances are compared squared, and best starts at range
            // squared, so only coins within range can be chosen.
            float range = Mathf.Max(3f, UkCfg.CoinRange.Value);
            bool sight = UkCfg.CoinSight.Value;
            for (int step = 0; step < 8; step++)
            {
                UkCoin next = null;
                float best = range * range;
                foreach (var c in All)
                {
                    // Coins that are consumed are skipped. Chain consumes every coin it hops to,
                    // so no coin is visited twice.
                    if (c == null || c.Owner != owner || !c.Armed || c.Consumed) continue;
                    float d = (c.Pos - from).sqrMagnitude;
                    if (d > best) continue;
                    if (sight && !UkAim.Clear(from, c.Pos)) continue;
                    next = c; best = d;
                }
                if (next == null) break;
                next.Consumed = true;
                ids.Add(next.Id);
                path.Add(next.Pos);
                // Each hop multiplies by at least 1. For example, perCoin 1.5 over two hops gives
                // mult = 2.25.
                mult *= Mathf.Max(1f, perCoin);
                from = next.Pos;
            }
            Player target = UkAim.Nearest(owner, from, range, sight);
            // With no target found, the path ends 10 units above the last point, so the beam still
            // has somewhere to go.
            path.Add(target != null ? (Vector2)target.transform.position : from + Vector2.up * 10f);
            return target;
        }

        internal static void Ricochet(Player owner, UkCoin coin, float damage, Vector2 origin, int kind)
        {
            if (owner == null || coin == null) return;
            // The struck coin is consumed before Chain runs. Otherwise Chain would pick it first,
            // since it is at distance 0.
            coin.Consumed = true;
            var ids = new System.Collections.Generic.List<int> { coin.Id };
            var path = new System.Collections.Generic.List<Vector2> { coin.Pos };
            float mult = 1f;
            Player target = Chain(owner, coin.Pos, ids, path, UkCfg.CoinChain.Value, ref mult);
            float dmg = damage * mult;
            int targetId = -1;
            if (target != null && target.data != null && target.data.healthHandler != null && dmg > 0f)
            {
                targetId = target.playerID;
                // The last path point is the target, so the point before it is the last coin
                // hopped to. The push points from that coin toward the target, and its length
                // equals the damage.
                Vector2 from = path.Count >= 2 ? path[path.Count - 2] : coin.Pos;
                Vector2 dir = (Vector2)target.transform.position - from;
                Vector2 push = (dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector2.up) * dmg;
                // Only the capturing client applies the damage. Other clients receive just the
                // ids, the path and the target id.
                target.data.healthHandler.CallTakeDamage(push, target.transform.position, null, owner, true);
            }
            string idsCsv = Ids(ids);
            string pathCsv = Path(path);
            // The local client runs the same handler as the other clients, so every client pops
            // the same coins and draws the same beams.
            UkCoinRicochet(owner.playerID, idsCsv, pathCsv, origin.x, origin.y, kind, targetId);
            if (ElnoTix.Util.Players.Networked)
                NetworkingManager.RPC_Others(typeof(UkCoins), nameof(UkCoinRicochet),
                    owner.playerID, idsCsv, pathCsv, origin.x, origin.y, kind, targetId);
            UkLog.Once(kind == KindPunch ? "coin_punch" : "coin_ricochet",
                $"{(kind == KindPunch ? "Fistful of Dollar punched" : "Marksman Coin ricochet off")} " +
                $"{ids.Count} coin(s) for {dmg:0} damage (target {(targetId >= 0 ? targetId.ToString() : "none")}).");
        }

        [UnboundRPC]
        public static void UkCoinRicochet(int ownerId, string idCsv, string pathCsv,
            float ox, float oy, int kind, int targetId)
        {
            var owner = ElnoTix.Util.Players.ById(ownerId);
            var origin = new Vector2(ox, oy);
            // For a shot, each client erases its copy of the owner's bullet within 2.5 of the
            // origin.
            if (kind == KindShot && owner != null)
                UkAim.EraseRemoteCopy(origin, 2.5f, e => e.Owner == owner, UkColors.A(UkColors.Gold, 0.8f));
            // Ids that fail to parse are skipped. Coins that can no longer be found, for example
            // ones already destroyed, are ignored.
            foreach (var part in (idCsv ?? "").Split(','))
            {
                if (!int.TryParse(part, System.Globalization.NumberStyles.Integer,
                        System.Globalization.CultureInfo.InvariantCulture, out int id)) continue;
                var c = Find(ownerId, id);
                if (c != null) c.Pop();
            }
            var pts = ParsePath(pathCsv);
            if (pts.Count == 0) return;
            var color = kind == KindPunch ? UkColors.Blue : UkColors.Gold;
            // Punch beams start at the owner. Shot beams start where the bullet hit.
            Vector2 from = kind == KindPunch && owner != null ? (Vector2)owner.transform.position : origin;
            // The beams connect one point to the next: origin to first coin, then each following
            // coin, then the target.
            foreach (var to in pts)
            {
                ElnoTix.Core.Fx.Beam(from, to, 0.3f, UkColors.A(color, 0.85f), 0.3f);
                ElnoTix.Core.Fx.Beam(from, to, 0.1f, Color.white, 0.22f);
                from = to;
            }
            Vector2 end = pts[pts.Count - 1];
            if (targetId >= 0)
            {
                ElnoTix.Core.Fx.Flash(end, 2.4f, UkColors.A(UkColors.Yellow, 0.9f), 0.16f);
                ElnoTix.Core.Fx.Star(end, 1.8f, Color.white, 0.25f);
                ElnoTix.Core.Fx.Sparks(end, Vector2.up, 360f, 12, 6f, 16f,
                    UkColors.Yellow, 0.3f, 0.12f);
                ElnoTix.Core.Fx.Shake(Vector2.up * 0.5f);
            }
            // The pitch rises 0.12 for each path point after the first, up to 4 steps. One coin
            // plus a target gives 2 points and a pitch of 1.12.
            ElnoTix.Util.Sfx.Play("uk_ding", 0.8f,
                1f + 0.12f * Mathf.Min(4, pts.Count - 1));
        }

        /// <summary>
        /// Uses invariant culture so the receiving clients' TryParse reads the numbers the same
        /// way.
        /// </summary>
        internal static string Ids(System.Collections.Generic.List<int> ids)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < ids.Count; i++)
            {
                if (i > 0) sb.Append(',');
                sb.Append(ids[i].ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Points are separated by ';' and x,y by ','. Coordinates are written with up to three
        /// decimals in invariant culture, so a comma decimal separator cannot break the format.
        /// </summary>
        internal static string Path(System.Collections.Generic.List<Vector2> pts)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < pts.Count; i++)
            {
                if (i > 0) sb.Append(';');
                sb.Append(pts[i].x.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)).Append(',')
                  .Append(pts[i].y.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Points that are malformed are dropped, and at most 16 points are read. Null or empty
        /// input returns an empty list, which makes UkCoinRicochet return before drawing anything.
        /// </summary>
        internal static System.Collections.Generic.List<Vector2> ParsePath(string s)
        {
            var list = new System.Collections.Generic.List<Vector2>();
            if (string.IsNullOrEmpty(s)) return list;
            foreach (var part in s.Split(';'))
            {
                var xy = part.Split(',');
                if (xy.Length != 2) continue;
                if (float.TryParse(xy[0], System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out float x) &&
                    float.TryParse(xy[1], System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out float y))
                    list.Add(new Vector2(x, y));
                if (list.Count >= 16) break;
            }
            return list;
        }

        //   Fistful of Dollar block behaviour (called by UkFistful): the
        // owner's nearest free coin ricochets for gun-scaled damage; with no
        // coin to punch, the block itself flips a Marksman Coin.
        internal static void Punch(Player owner, Vector2 aim)
        {
            if (owner == null) return;
            UkCoin picked = null;
            float best = float.MaxValue;
            Vector2 from = owner.transform.position;
            foreach (var c in All)
            {
                // Any unconsumed coin at least 0.05 seconds old can be chosen, even one that is
                // not Armed. The search starts at float.MaxValue, so there is no range limit.
                if (c == null || c.Owner != owner || c.Consumed || c.Age < 0.05f) continue;
                float d = (c.Pos - from).sqrMagnitude;
                if (d < best) { picked = c; best = d; }
            }
            if (picked == null)
            {
                UkMarksman.Toss(owner, 1, aim,
                    Mathf.Max(0.5f, UkCfg.FdLife.Value), 0.8f, false);
                UkLog.Once("fistful_flip", "Fistful of Dollar flipped a coin on block (no coin was out).");
                return;
            }
            var gun = owner.data != null && owner.data.weaponHandler != null ? owner.data.weaponHandler.gun : null;
            // FdDamage (floored at 0) is scaled by DamageScale for the owner's current gun. The
            // gun is null when the player has no weapon handler.
            float damage = Mathf.Max(0f, UkCfg.FdDamage.Value) * ElnoTix.Core.Technique.DamageScale(gun);
            Ricochet(owner, picked, damage, from, KindPunch);
        }
    }

    // One flipped coin. Pure visual: motion and collection scan locally; the
    // captor's Ricochet RPC is what changes anyone's state.
    public class UkCoin : UnityEngine.MonoBehaviour
    {
        internal Player Owner;
        internal int Id;
        internal UnityEngine.Vector2 Pos;
        internal bool Consumed;
        private UnityEngine.Vector2 vel;
        private float age;
        private float life;
        private float glintAt;
        private UnityEngine.SpriteRenderer sr;
        private UnityEngine.SpriteRenderer halo;

        internal float Age => age;
        /// <summary>
        /// A coin can be captured only from CoinArm seconds after it spawns until its life runs
        /// out, and only while it is not consumed.
        /// </summary>
        internal bool Armed => !Consumed && age >= UnityEngine.Mathf.Max(0f, UkCfg.CoinArm.Value) && age < life;

        internal static void Spawn(Player owner, int id, UnityEngine.Vector2 at,
            UnityEngine.Vector2 velocity, float lifetime)
        {
            var go = new UnityEngine.GameObject("GV_UkCoin");
            var c = go.AddComponent<UkCoin>();
            c.Owner = owner; c.Id = id; c.Pos = at; c.vel = velocity;
            // The lifetime has a floor of 0.3 seconds.
            c.life = UnityEngine.Mathf.Max(0.3f, lifetime);
            c.halo = ElnoTix.Core.Fx.MakeSprite(
                "GV_UkCoinHalo", ElnoTix.Util.Visuals.GlowSprite,
                UkColors.A(UkColors.Gold, 0.45f), 15, go.transform);
            c.sr = ElnoTix.Core.Fx.MakeSprite(
                "GV_UkCoinFace", UkSprites.Coin, UnityEngine.Color.white, 16, go.transform);
            // The position is set before the coin is added to All, so the first check already sees
            // the spawn point.
            go.transform.position = at;
            UkCoins.All.Add(c);
        }

        private void Update()
        {
            float dt = UnityEngine.Time.deltaTime;
            age += dt;
            // The coin lasts 0.25 seconds past its life, during which it fades out. It is
            // destroyed early if its owner is missing or dead.
            if (Owner == null || Owner.data == null || Owner.data.dead || age >= life + 0.25f)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            vel.y -= UnityEngine.Mathf.Max(0f, UkCfg.CoinGravity.Value) * dt;
            Vector2 step = vel * dt;
            // Terrain is checked along this frame's movement plus 0.15. On a hit, the coin is
            // placed 0.16 off the surface along the normal and bounces with 45% of its speed.
            if (step.sqrMagnitude > 1e-6f &&
                ElnoTix.Core.Technique.CastTerrainHit(Pos, step, step.magnitude + 0.15f,
                    out Vector2 hitAt, out Vector2 n))
            {
                Pos = hitAt + n * 0.16f;
                vel = UnityEngine.Vector2.Reflect(vel, n) * 0.45f;
            }
            else Pos += step;
            transform.position = new UnityEngine.Vector3(Pos.x, Pos.y, 0f);
            // fade drops from 1 to 0 over the 0.25 seconds after life ends. For example, 0.1
            // seconds past life gives 0.6.
            float fade = age > life ? UnityEngine.Mathf.Clamp01(1f - (age - life) / 0.25f) : 1f;
            float spin = UnityEngine.Mathf.Abs(UnityEngine.Mathf.Cos(age * 22f));
            // The face width swings between 15% and 100% of 0.55 to look like a spinning coin.
            sr.transform.localScale = new UnityEngine.Vector3(0.55f * (0.15f + 0.85f * spin), 0.55f, 1f);
            sr.color = new UnityEngine.Color(1f, 1f, 1f, fade);
            float pulse = Armed ? 1f + 0.18f * UnityEngine.Mathf.Sin(age * 30f) : 0.6f;
            halo.transform.localScale = new UnityEngine.Vector3(1.3f * pulse, 1.3f * pulse, 1f);
            halo.color = UkColors.A(UkColors.Gold, (Armed ? 0.5f : 0.25f) * fade);
            // While the coin is armed, a glint appears at most every 0.35 seconds near it.
            if (Armed && UnityEngine.Time.time >= glintAt)
            {
                glintAt = UnityEngine.Time.time + 0.35f;
                ElnoTix.Core.Fx.Star(
                    Pos + UnityEngine.Random.insideUnitCircle * 0.2f,
                    0.7f, UkColors.Hot, 0.18f);
            }
        }

        /// <summary>
        /// Marks the coin consumed, shows the pop effects, and destroys the coin. OnDestroy then
        /// removes it from All.
        /// </summary>
        internal void Pop()
        {
            Consumed = true;
            ElnoTix.Core.Fx.Flash(Pos, 1.8f, UkColors.A(UkColors.Yellow, 0.95f), 0.14f);
            ElnoTix.Core.Fx.Star(Pos, 1.5f, UnityEngine.Color.white, 0.22f);
            ElnoTix.Core.Fx.Sparks(Pos, UnityEngine.Vector2.up, 360f, 8, 4f, 10f,
                UkColors.Gold, 0.25f, 0.1f);
            UnityEngine.Object.Destroy(gameObject);
        }

        private void OnDestroy() { UkCoins.All.Remove(this); }
    }
}
