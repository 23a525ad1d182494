/*
 * Builds an orbit of up to six thorn sprites around the player and, on the local client, launches
 * a ready thorn at the nearest reachable foe when Fervour can pay for it. The slot count comes
 * from the config base plus the capped copy count. Each slot's regrow time lives in regrowAt. The
 * launching client picks the slot, the target and the start point, then runs BlRpcCante locally
 * and sends it to the other clients. Every client therefore marks the slot as regrowing and spawns
 * its own BlCanteThorn. That thorn steers, hits and deals damage, but only the owner's client
 * applies the damage.
 */
using System.Collections.Generic;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous
{
    /// <summary>
    /// Cante Jondo: a StS-style orbit of thorn slots. Thorns regrow after a while; when a
    /// foe is near and one is ready (and Fervour allows), it launches at them.
    /// </summary>
    public class BlCante : Technique
    {
        /// <summary>
        /// Fixed array size, so Slots is clamped to this value and the arrays below never need
        /// resizing when copies change.
        /// </summary>
        private const int MaxSlots = 6;
        private const float OrbitRadius = 1.5f;
        private const float OrbitSpeed = 150f;
        private float angle;
        private float nextScan;
        /// <summary>
        /// Time.time at which each slot's thorn is back; 0 means ready, and a slot is hidden and
        /// unusable until Time.time reaches its value.
        /// </summary>
        private readonly float[] regrowAt = new float[MaxSlots];
        private readonly UnityEngine.SpriteRenderer[] orbit = new SpriteRenderer[MaxSlots];

        internal int Slots
        {
            get
            {
                // Example: CanteThorns 3 with 2 capped copies gives 3 + 1 = 4 slots; the clamp
                // keeps the result within 1..6 whatever the config says.
                int n = Copies.Capped<BlCante>(player, BlConfig.CanteMaxCopies.Value);
                return UnityEngine.Mathf.Clamp(BlConfig.CanteThorns.Value + (n - 1), 1, MaxSlots);
            }
        }

        private void Start()
        {
            // Creates all six renderers up front and disables them, so Update only toggles and
            // moves them and never allocates while playing.
            BlFervour.EnsureBar(player);
            UnityEngine.Sprite thorn = Fx.Sprite("bl_thorn", 0.5f, 0.5f) ?? Visuals.StarSprite;
            for (int i = 0; i < MaxSlots; i++)
            {
                orbit[i] = BlFx.Make("CanteOrbit", thorn, Color.white, 18);
                orbit[i].enabled = false;
            }
        }

        /// <summary>New point: the thorns grow back.</summary>
        internal void ResetForPoint()
        {
            // Zero is always in the past, so every slot counts as ready on the next Update.
            for (int i = 0; i < MaxSlots; i++) regrowAt[i] = 0f;
        }

        internal Vector2 SlotPos(int i, int count)
        {
            // Spreads count slots evenly from the shared spin angle, in degrees. With count 4 the
            // slots sit at angle, +90, +180 and +270. Max(1, …) keeps count 0 from dividing by
            // zero.
            float a = (angle + i * (360f / UnityEngine.Mathf.Max(1, count))) * Mathf.Deg2Rad;
            return (Vector2)transform.position + new Vector2(UnityEngine.Mathf.Cos(a), UnityEngine.Mathf.Sin(a)) * OrbitRadius;
        }

        private void Update()
        {
            // One orbit per player: the first copy draws and launches it, sized by the copy count.
            if (GetComponent<BlCante>() != this) return;
            // Spins at 150 degrees per second, so one full turn takes 2.4 seconds on every client.
            angle += OrbitSpeed * Time.deltaTime;
            int slots = Slots;
            bool vis = player != null && BodyVisibility.Visible(player);
            for (int i = 0; i < MaxSlots; i++)
            {
                SpriteRenderer r = orbit[i];
                if (r == null) continue;
                bool ready = Time.time >= regrowAt[i];
                // A slot is drawn only if the body is visible, it is within the current slot count
                // and its thorn has regrown.
                r.enabled = vis && i < slots && ready;
                if (!r.enabled) continue;
                Vector2 pos = SlotPos(i, slots);
                Vector2 outward = pos - (Vector2)transform.position;
                r.transform.position = pos;
                // Faces the sprite along its outward direction plus 90 degrees, so it keeps the
                // same pose relative to the centre as it circles.
                r.transform.rotation = Quaternion.Euler(0f, 0f, UnityEngine.Mathf.Atan2(outward.y, outward.x) * Mathf.Rad2Deg + 90f);
                // Scale wobbles between 0.67 and 0.83; the + i phase offset keeps neighbouring
                // thorns out of step.
                float pulse = 0.75f + 0.08f * UnityEngine.Mathf.Sin(Time.time * 9f + i);
                r.transform.localScale = new Vector3(pulse, pulse, 1f);
            }

            // Only the owner's client picks targets, and at most every 0.1 s, so the enemy scan
            // does not run every frame.
            if (!IsLocal || !Alive || Time.time < nextScan) return;
            nextScan = Time.time + 0.1f;
            TryLaunch(slots);
        }

        private void TryLaunch(int count)
        {
            // Ready slot?
            int slot = -1;
            // Takes the lowest-numbered ready slot within the current count.
            for (int i = 0; i < count; i++)
                if (Time.time >= regrowAt[i]) { slot = i; break; }
            if (slot < 0) return;

            // Nearest live foe in range with line of sight.
            float range = UnityEngine.Mathf.Max(1f, BlConfig.CanteRange.Value);
            Player target = null;
            // Starts at range squared, so only foes within range can win; with range 8, a foe at
            // distance 7 (49 ≤ 64) qualifies. The range is floored at 1.
            float best = range * range;
            foreach (Player q in BlNet.Enemies(player))
            {
                float d = ((Vector2)q.transform.position - (Vector2)transform.position).sqrMagnitude;
                // The <= comparison means a later foe at exactly the same distance replaces an
                // earlier one. Foes behind a wall are skipped even if nearer.
                if (d <= best && !BlNet.Wall(transform.position, q.transform.position)) { target = q; best = d; }
            }
            if (target == null) return;
            // Fervour is spent only once a slot and a target both exist; if the spend fails,
            // nothing launches and the slot stays ready.
            if (!BlFervour.TrySpend(player, BlConfig.CanteCost.Value)) return;

            // The start point is computed here and sent along, so every client spawns the thorn at
            // the same spot despite small differences in orbit angle.
            Vector2 from = SlotPos(slot, count);
            BlRpcCante(player.playerID, slot, target.playerID, from.x, from.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(BlCante), nameof(BlRpcCante), player.playerID, slot, target.playerID, from.x, from.y);
            BlLog.Once("cante", "Cante Jondo launched a thorn for the first time.");
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void BlRpcCante(int ownerID, int slot, int targetID, float x, float y)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null) return;
            BlCante c = owner.GetComponent<BlCante>();
            // Runs on every client, including the sender through the direct call, so the slot's
            // regrow timer matches everywhere. The regrow delay is at least 0.2 s, and slots
            // outside 0..5 are ignored.
            if (c != null && slot >= 0 && slot < MaxSlots) c.regrowAt[slot] = Time.time + UnityEngine.Mathf.Max(0.2f, BlConfig.CanteRegrow.Value);
            // If the target id no longer resolves, Spawn receives null and the thorn glides
            // straight up until it expires or hits terrain.
            BlCanteThorn.Spawn(owner, Players.ById(targetID), new Vector2(x, y));
            Sfx.Play("bl_thorn", 0.6f, UnityEngine.Random.Range(0.9f, 1.05f));
        }

        private void OnDisable()
        {
            // Hides the orbit while the component is disabled; Update turns the sprites back on
            // when it runs again.
            foreach (SpriteRenderer r in orbit) if (r != null) r.enabled = false;
        }

        private void OnDestroy()
        {
            // The renderers are their own GameObjects, so they are destroyed explicitly along with
            // this component.
            foreach (SpriteRenderer r in orbit) if (r != null) UnityEngine.Object.Destroy(r.gameObject);
        }
    }

    /// <summary>One launched thorn: steers toward its target's last body, hits on contact.</summary>
    public class BlCanteThorn : MonoBehaviour
    {
        /// <summary>
        /// Seconds before a thorn removes itself whether or not it has hit anything.
        /// </summary>
        private const float Life = 0.9f;
        /// <summary>
        /// Example: at 60 fps one frame allows 900 / 60 = 15 degrees of turn.
        /// </summary>
        private const float Turn = 900f;        // degrees/second steering limit
        private const float HitRadius = 0.45f;

        /// <summary>
        /// Every thorn alive, so ClearAll can remove them all at once; OnDestroy takes each one out
        /// again.
        /// </summary>
        private static readonly List<BlCanteThorn> Live = new List<BlCanteThorn>();

        private Player owner;
        private Player target;
        private Vector2 vel;
        private float age;
        private float nextSpark;
        private SpriteRenderer sr;

        internal static void Spawn(Player owner, Player target, Vector2 from)
        {
            var go = new GameObject("GV_BlCanteThorn");
            go.transform.position = from;
            var t = go.AddComponent<BlCanteThorn>();
            t.owner = owner;
            t.target = target;
            Vector2 dir = target != null ? (Vector2)target.transform.position - from : Vector2.up;
            // Initial heading points straight at the target, or straight up when there is no
            // target or the target sits on the spawn point. Speed is at least 4.
            t.vel = (dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector2.up) * UnityEngine.Mathf.Max(4f, BlConfig.CanteSpeed.Value);
            t.sr = BlFx.Make("Thorn", Fx.Sprite("bl_thorn", 0.5f, 0.5f) ?? Visuals.StarSprite, Color.white, 19, go.transform);
            t.sr.transform.localPosition = Vector3.zero;
            t.sr.transform.localScale = new Vector3(0.95f, 0.95f, 1f);
            Live.Add(t);
        }

        internal static void ClearAll()
        {
            // Iterates over a copy so that removals from Live during destruction cannot disturb
            // the loop; the final Clear empties the list regardless.
            foreach (BlCanteThorn t in new List<BlCanteThorn>(Live)) if (t != null) Destroy(t.gameObject);
            Live.Clear();
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            if (age >= Life) { Destroy(gameObject); return; }

            Vector2 pos = transform.position;

            // Steer toward the live, reachable target; a lost or spent target means a straight glide.
            if (target != null && target.data != null && !target.data.dead && target.gameObject.activeInHierarchy)
            {
                Vector2 to = (Vector2)target.transform.position - pos;
                float maxTurn = Turn * dt * Mathf.Deg2Rad;
                // SignedAngle returns degrees, so the per-frame limit is converted back to degrees
                // for the clamp; the heading turns toward the target by at most that much.
                float step = UnityEngine.Mathf.Clamp(Vector2.SignedAngle(vel, to), -maxTurn * Mathf.Rad2Deg, maxTurn * Mathf.Rad2Deg) * Mathf.Deg2Rad;
                float cos = UnityEngine.Mathf.Cos(step), sinA = UnityEngine.Mathf.Sin(step);
                // A 2D rotation by step, so the thorn keeps its speed and only changes direction.
                vel = new Vector2(vel.x * cos - vel.y * sinA, vel.x * sinA + vel.y * cos);

                // Hit test uses the position before this frame's move. It also runs only while the
                // target is alive and active, so a thorn with a lost target never makes contact.
                if (to.magnitude <= HitRadius + Players.Radius(target)) { Contact(); return; }
            }

            Vector2 travel = vel * dt;
            float dist = travel.magnitude;
            // Casts along this frame's path; a terrain hit shorter than the travel distance, minus
            // a small margin, ends the thorn with sparks instead of moving it.
            if (dist > 1e-4f && Technique.CastTerrain(pos, travel / dist, dist, out _) < dist - 1e-3f)
            {
                Fx.Sparks(pos, -vel, 90f, 6, 3f, 7f, BlColors.Crimson, 0.2f, 0.1f);
                Destroy(gameObject);
                return;
            }

            transform.position = pos + travel;
            transform.rotation = Quaternion.Euler(0f, 0f, UnityEngine.Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg);
            if (Time.time >= nextSpark)
            {
                // Trail sparks are emitted at most every 0.03 s, not every frame.
                nextSpark = Time.time + 0.03f;
                Fx.Spark(pos, -vel * 0.1f, 0.12f, BlColors.Crimson, 0.2f, 17);
            }
        }

        private void Contact()
        {
            Vector2 pos = transform.position;
            // Each client runs its own thorn, but only the owner's client applies damage; the
            // flash and sparks below play everywhere.
            if (owner != null && owner.data != null && Players.IsLocal(owner.data))
            {
                Gun sharedGun = owner.data.weaponHandler != null ? owner.data.weaponHandler.gun : null;
                // Damage is the configured value, floored at 0, times the scale from the owner's
                // gun; with no weapon handler the gun passed is null.
                float dmg = Mathf.Max(0f, BlConfig.CanteDamage.Value) * Technique.DamageScale(sharedGun);
                if (BlNet.Deal(owner, target, vel, dmg, 6f, true)) BlLog.Once("cantehit", "A Cante Jondo thorn struck a foe.");
            }
            Fx.Flash(pos, 1.2f, BlColors.A(BlColors.Crimson, 0.9f), 0.12f);
            Fx.Sparks(pos, vel, 70f, 8, 4f, 10f, BlColors.Crimson, 0.25f, 0.12f);
            Destroy(gameObject);
        }

        private void OnDestroy() { Live.Remove(this); }
    }
}
