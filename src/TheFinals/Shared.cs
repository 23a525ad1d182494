/*
 * Supplies shared machinery for the class effects: terrain-layer lookup and carve wrappers with
 * diagnostics, stackable speed multipliers, and dash and hang motions that override a body's
 * velocity each physics tick. A dash or hang is stored in a static dictionary keyed by the body's
 * PlayerVelocity. A Harmony prefix on PlayerVelocity.FixedUpdate ticks that entry and writes the
 * velocity through TfNet.VelocityField, while a second prefix skips Gravity for that body.
 * TfDash.Begin ensures the persistent TfRunner exists, whose per-frame Update runs the dash
 * watchdog and then the Tick event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HarmonyLib;
using UnboundLib;
using ElnoTix.Util;

namespace ElnoTix.Sections.TheFinals
{
    /// <summary>Finds game terrain layers at runtime: some scenes actually put map pieces on unusual layers, so nothing is hardcoded.</summary>
    internal static class TfTerrain
    {
        /// <summary>
        /// Instance id of the map the cached layer belongs to, or 0 when there was no map.
        /// </summary>
        private static int cachedMap;
        /// <summary>
        /// -1 means no layer has been resolved yet.
        /// </summary>
        private static int cachedLayer = -1;

        /// <summary>Layer of carvable map pieces (map scan with fallbacks). Depends on the map: cached per map, not for the process.</summary>
        internal static int Layer
        {
            get
            {
                try
                {
                    Map map = MapManager.instance != null && MapManager.instance.currentMap != null ? MapManager.instance.currentMap.Map : null;
                    int id = map != null ? map.GetInstanceID() : 0;
                    // The cache is reused only while the current map's id matches, so a new map
                    // triggers a fresh scan.
                    if (cachedLayer >= 0 && id == cachedMap) return cachedLayer;
                    cachedMap = id;
                    // Inactive children are skipped; the first solid, non-trigger collider whose
                    // layer is in TerrainMask decides the layer.
                    if (map != null)
                        foreach (Collider2D c in map.GetComponentsInChildren<Collider2D>(false))
                            if (c != null && !c.isTrigger && (1 << c.gameObject.layer & Core.Technique.TerrainMask) != 0)
                                return cachedLayer = c.gameObject.layer;
                    // Fallback: the lowest set bit of TerrainMask, e.g. a mask with only bit 3 set
                    // gives layer 3.
                    int terrain = Core.Technique.TerrainMask;
                    for (int l = 0; l < 32; l++)
                        if ((terrain & (1 << l)) != 0) return cachedLayer = l;
                }
                catch (Exception e) { TfLog.Warn("layer", "Terrain layer lookup failed: " + e.Message); }
                // On failure or an empty mask, layer 0 is cached, so the lookup is not retried
                // until the map id changes.
                return cachedLayer = 0;
            }
        }

        /// <summary>
        /// Carves a disc from the map pieces and returns how many pieces changed; a carve exception
        /// is logged and reported as 0.
        /// </summary>
        internal static int Circle(Vector2 at, float radius, string tag)
        {
            // Radii at or below 0.05 carve nothing and return 0.
            if (radius <= 0.05f) return 0;
            try
            {
                int n = Terrain.TerrainCarve.CarveCircle(at, radius, Terrain.CarveFilter.All, 1.3f);
                // The log key includes the tag, so each caller's first successful carve is
                // reported separately.
                if (n > 0) TfLog.First("carve:" + tag, string.Format("{0} carved {1} map piece(s) for the first time (circle r {2:0.0}).", tag, n, radius));
                return n;
            }
            catch (Exception e) { TfLog.Warn("carve:" + tag, tag + " carve failed: " + e.Message); return 0; }
        }

        /// <summary>
        /// Same contract as Circle, with the disc swept along the segment from a to b.
        /// </summary>
        internal static int Capsule(Vector2 a, Vector2 b, float radius, string tag)
        {
            if (radius <= 0.05f) return 0;
            try
            {
                int n = Terrain.TerrainCarve.CarveCapsule(a, b, radius, Terrain.CarveFilter.All, 1.3f);
                if (n > 0) TfLog.First("carve:" + tag, string.Format("{0} carved {1} map piece(s) for the first time (capsule r {2:0.0}).", tag, n, radius));
                return n;
            }
            catch (Exception e) { TfLog.Warn("carve:" + tag, tag + " carve failed: " + e.Message); return 0; }
        }

        /// <summary>When a carve changed nothing: logs the colliders at the spot and whether a carvable piece is there.</summary>
        internal static void ExplainNoCarve(Vector2 at, string tag)
        {
            // Diagnostic only: a failure here is logged and never thrown to the caller.
            try
            {
                System.Text.StringBuilder found = new System.Text.StringBuilder();
                int n = 0;
                // Looks 0.35 units around the spot; triggers are skipped and at most six colliders
                // are described.
                foreach (Collider2D c in Physics2D.OverlapCircleAll(at, 0.35f))
                {
                    if (c == null || c.isTrigger || n >= 6) continue;
                    bool terr = (Core.Technique.TerrainMask & (1 << c.gameObject.layer)) != 0;
                    found.Append(n == 0 ? "" : "; ").Append('\'').Append(c.name).Append("' ").Append(c.GetType().Name)
                         .Append(" layer ").Append(c.gameObject.layer).Append(terr ? " (terrain mask)" : " (not terrain mask)");
                    n++;
                }
                // The carve-layer probe starts 0.4 above the spot and runs 0.8 down, so it spans
                // 0.4 on either side.
                bool carvable = Terrain.TerrainCarve.Raycast(at + Vector2.up * 0.4f, Vector2.down, 0.8f, out _);
                TfLog.Warn("nocarve:" + tag, string.Format("{0}: the carve at ({1:0.0},{2:0.0}) changed no map piece (carvable piece there: {3}). ", tag, at.x, at.y, carvable)
                    + "Colliders there: " + (n == 0 ? "none" : found.ToString()));
            }
            catch (Exception e) { TfLog.Warn("nocarve:" + tag, tag + " carve diagnostic failed: " + e.Message); }
        }
    }

    /// <summary>Reversible speed mods. Keys per source so several can stack and expire independently.</summary>
    public class TfMoveMods : MonoBehaviour
    {
        /// <summary>
        /// Key → {multiplier, expiry time in Time.time seconds}.
        /// </summary>
        private readonly Dictionary<string, float[]> sources = new Dictionary<string, float[]>();
        /// <summary>
        /// Product currently folded into movementSpeed; 1 means the stat is untouched.
        /// </summary>
        private float applied = 1f;
        private CharacterData data;

        /// <summary>
        /// Only the local player is affected; calling again with the same key replaces that entry
        /// and its expiry.
        /// </summary>
        internal static void Set(Player p, string key, float mult, float seconds)
        {
            if (p == null || p.data == null || !Players.IsLocal(p.data)) return;
            TfMoveMods m = p.GetComponent<TfMoveMods>() ?? p.gameObject.AddComponent<TfMoveMods>();
            // The multiplier is clamped to 0.05..10. A negative duration becomes 0, so the entry
            // expires on the next Update.
            m.sources[key] = new float[] { Mathf.Clamp(mult, 0.05f, 10f), Time.time + Mathf.Max(0f, seconds) };
            m.Apply();
        }

        internal static void Clear(Player p, string key)
        {
            TfMoveMods m = p != null ? p.GetComponent<TfMoveMods>() : null;
            // Reapplies only when the key was actually present.
            if (m != null && m.sources.Remove(key)) m.Apply();
        }

        internal static void ClearAll()
        {
            // Reaches every live instance in the scene, e.g. at round boundaries.
            foreach (TfMoveMods m in FindObjectsOfType<TfMoveMods>()) m.RestoreAll();
        }

        private void Awake() { data = GetComponent<CharacterData>(); }

        private void Update()
        {
            if (sources.Count == 0) return;
            List<string> dead = null;
            foreach (KeyValuePair<string, float[]> kv in sources)
                if (Time.time >= kv.Value[1]) (dead ?? (dead = new List<string>())).Add(kv.Key);
            if (dead == null) return;
            foreach (string k in dead) sources.Remove(k);
            Apply();
        }

        /// <summary>
        /// Divides out the old product and multiplies in the new one: with applied 0.5 and total
        /// 1.5, speed is multiplied by 3, turning base*0.5 into base*1.5.
        /// </summary>
        private void Apply()
        {
            float total = 1f;
            foreach (float[] v in sources.Values) total *= v[0];
            if (data == null) data = GetComponent<CharacterData>();
            // Skips the write when the product is unchanged, avoiding drift from repeated divide
            // and multiply.
            if (data == null || data.stats == null || Mathf.Approximately(total, applied)) return;
            data.stats.movementSpeed *= total / applied;
            applied = total;
        }

        /// <summary>
        /// With no sources the total is 1, so Apply undoes whatever is still applied.
        /// </summary>
        private void RestoreAll() { sources.Clear(); Apply(); }
        private void OnDisable() { RestoreAll(); }
        private void OnDestroy() { RestoreAll(); }
    }

    /// <summary>An actively driven body motion. Stepped before PlayerVelocity.FixedUpdate (by the Harmony prefix), which sets PlayerVelocity.velocity for that physics tick (Gravity is skipped meanwhile, TfDashGravityPatch). OnStep gives per-tick carry (displacement scaled by time), OnEnd the settle.</summary>
    internal sealed class TfDashRun
    {
        public Player Owner;
        public CharacterData Data;
        public PlayerVelocity Pv;
        public Vector2 Dir;
        public Vector2 StartPos;
        /// <summary>
        /// Left is the distance still to cover, TimeLeft a time budget, and ExitKeep the fraction
        /// of Speed allowed along Dir when gliding out.
        /// </summary>
        public float Speed, Left, TimeLeft, ExitKeep, StartedAt;
        public int Ticks;
        /// <summary>
        /// Set on the first physics tick; the watchdog uses it to spot a run that is never ticked.
        /// </summary>
        public bool Seen;
        public string Tag;
        /// <summary>
        /// OnStep receives (position at tick start, planned position after the tick); OnEnd
        /// receives whether the run arrived.
        /// </summary>
        public Action<Vector2, Vector2> OnStep;
        public Action<bool> OnEnd;
    }

    internal static class TfDash
    {
        /// <summary>
        /// At most one run per body; Begin replaces any existing run.
        /// </summary>
        internal static readonly Dictionary<PlayerVelocity, TfDashRun> Runs = new Dictionary<PlayerVelocity, TfDashRun>();

        internal static bool Begin(Player p, Vector2 dir, float distance, float speed, float exitKeep, string tag,
            Action<Vector2, Vector2> onStep = null, Action<bool> onEnd = null)
        {
            if (p == null || p.data == null || p.data.playerVel == null || TfNet.VelocityField == null) return false;
            // Near-zero distances, very low speeds and zero directions are rejected, returning
            // false with nothing started.
            if (distance <= 0.05f || speed <= 0.5f || dir.sqrMagnitude < 0.0001f) return false;
            PlayerVelocity pv = p.data.playerVel;
            TfDashRun old;
            // The previous run ends without a glide, and its OnEnd is called with false.
            if (Runs.TryGetValue(pv, out old)) Finish(old, glide: false);
            TfDashRun run = new TfDashRun
            {
                Owner = p, Data = p.data, Pv = pv, Dir = dir.normalized,
                Speed = speed, Left = distance,
                TimeLeft = distance / speed * 1.6f + 0.05f,
                ExitKeep = Mathf.Clamp01(exitKeep), StartedAt = Time.time,
                StartPos = p.transform.position, Tag = tag, OnStep = onStep, OnEnd = onEnd
            };
            Runs[pv] = run;
            // Velocity is set immediately, not only from the next tick.
            TfNet.VelocityField.SetValue(pv, run.Dir * speed);
            TfRunner.Ensure();
            return true;
        }

        internal static bool IsDashing(CharacterData d)
        {
            return d != null && d.playerVel != null && Runs.Count > 0 && Runs.ContainsKey(d.playerVel);
        }

        internal static void Tick(PlayerVelocity pv)
        {
            TfDashRun run;
            if (!Runs.TryGetValue(pv, out run)) return;
            run.Seen = true;
            CharacterData d = run.Data;
            // If any of these conditions fails, the run ends at once without a glide.
            bool alive = d != null && !d.dead && d.isPlaying && !d.isStunned && TfNet.Simulated(d) && run.Owner != null && run.Owner.gameObject.activeInHierarchy;
            float dt = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
            if (!alive) { Finish(run, glide: false); return; }
            // Ends when the distance is spent or the time budget runs out; a run counts as arrived
            // when at most 0.25 units remained.
            if (run.Left <= 0.001f || run.TimeLeft <= 0f) { Finish(run, glide: true, arrived: run.Left <= 0.25f); return; }
            if (dt <= 0f) return; // paused: keep the path, spend no distance
            // Final tick covers only the remaining distance.
            float step = run.Speed * dt > run.Left ? run.Left / dt : run.Speed;
            TfNet.VelocityField.SetValue(pv, run.Dir * step);
            Vector2 from = run.Owner.transform.position;
            // A failing OnStep is logged, and the run continues.
            try { if (run.OnStep != null) run.OnStep(from, from + run.Dir * step * dt); }
            catch (Exception e) { TfLog.Warn("dashstep:" + run.Tag, run.Tag + " dash step failed: " + e.Message); }
            // Left counts the planned distance, not the measured motion, so blocked movement still
            // uses up the run.
            run.Left -= step * dt;
            run.TimeLeft -= dt;
            run.Ticks++;
        }

        internal static void Finish(TfDashRun run, bool glide, bool arrived = false)
        {
            if (run == null) return;
            TfDashRun cur;
            // The entry is removed only if it still holds this run, so finishing a run that was
            // already replaced keeps the newer one.
            if (Runs.TryGetValue(run.Pv, out cur) && cur == run) Runs.Remove(run.Pv);
            try
            {
                if (glide && run.Pv != null && TfNet.VelocityField != null)
                {
                    // Fling off the end: the along-path part capped, the lateral part untouched.
                    Vector2 vel = (Vector2)TfNet.VelocityField.GetValue(run.Pv);
                    float along = Vector2.Dot(vel, run.Dir);
                    float cap = run.Speed * run.ExitKeep;
                    // With Speed 40 and ExitKeep 0.5, an along-path speed of 40 is cut to 20,
                    // while the perpendicular part stays as it is.
                    if (along > cap) TfNet.VelocityField.SetValue(run.Pv, vel - run.Dir * (along - cap));
                }
                // Proof-of-life once the run has ticked.
                if (run.Ticks > 0 && run.Owner != null)
                {
                    float moved = ((Vector2)run.Owner.transform.position - run.StartPos).magnitude;
                    TfLog.First("dash:" + run.Tag, string.Format("{0} dash OK (TfDashPatch on PlayerVelocity.FixedUpdate is running): moved {1:0.0} units in {2} ticks.", run.Tag, moved, run.Ticks));
                }
                // OnEnd runs inside the try, so a failing callback is logged and not thrown to the
                // caller.
                if (run.OnEnd != null) run.OnEnd(arrived);
            }
            catch (Exception e) { TfLog.Warn("dashend:" + run.Tag, run.Tag + " dash end failed: " + e.Message); }
        }

        /// <summary>
        /// Ends the player's run, if any, with no glide and arrived false.
        /// </summary>
        internal static void Stop(Player p)
        {
            if (p == null || p.data == null || p.data.playerVel == null) return;
            TfDashRun run;
            if (Runs.TryGetValue(p.data.playerVel, out run)) Finish(run, glide: false);
        }

        /// <summary>Hand back control mid-flight: glide at the remaining speed.</summary>
        internal static void LetGo(Player p)
        {
            if (p == null || p.data == null || p.data.playerVel == null) return;
            TfDashRun run;
            if (Runs.TryGetValue(p.data.playerVel, out run)) Finish(run, glide: true);
        }

        /// <summary>Runner safety net: a run that never ticked (hook missing) or lost its owner must not be held forever.</summary>
        internal static void Watchdog()
        {
            if (Runs.Count == 0) return;
            List<TfDashRun> stale = null;
            foreach (TfDashRun run in Runs.Values)
            {
                bool gone = run.Owner == null || run.Pv == null || !run.Owner.gameObject.activeInHierarchy;
                // A run not ticked within 0.5 s of starting counts as unhooked.
                bool unhooked = !run.Seen && Time.time - run.StartedAt > 0.5f;
                if (unhooked) TfLog.Warn("dashstall", "A dash started but PlayerVelocity.FixedUpdate never ticked it: TfDashPatch is not running.");
                // Any run older than 3 s is also dropped, whatever its progress.
                if (gone || unhooked || Time.time - run.StartedAt > 3f)
                    (stale ?? (stale = new List<TfDashRun>())).Add(run);
            }
            // Finishing happens after the loop because Finish removes entries from Runs.
            if (stale != null) foreach (TfDashRun run in stale) Finish(run, glide: false);
        }

        internal static void ClearAll()
        {
            // Iterates a copy because Finish mutates Runs; OnEnd is cleared first, so no end
            // callbacks fire on a full clear.
            foreach (TfDashRun run in new List<TfDashRun>(Runs.Values)) { run.OnEnd = null; Finish(run, glide: false); }
            Runs.Clear();
        }
    }

    internal static class TfHang
    {
        /// <summary>Spring toward a fixed point (Grappling Hook): velocity = (point - owner) * stiffness, hooked like the dash.</summary>
        private const float Stiffness = 14f;
        private const float MaxPull = 30f;
        private sealed class Run { public Player Owner; public CharacterData Data; public Vector2 Point; public int Ticks; }
        /// <summary>
        /// Begin overwrites any existing hang for the body and zeroes its velocity.
        /// </summary>
        private static readonly Dictionary<PlayerVelocity, Run> Runs = new Dictionary<PlayerVelocity, Run>();

        internal static int Count { get { return Runs.Count; } }

        internal static bool Begin(Player p, Vector2 point)
        {
            if (p == null || p.data == null || p.data.playerVel == null || TfNet.VelocityField == null) return false;
            Runs[p.data.playerVel] = new Run { Owner = p, Data = p.data, Point = point };
            TfNet.VelocityField.SetValue(p.data.playerVel, Vector2.zero);
            return true;
        }

        internal static void End(Player p)
        {
            if (p != null && p.data != null && p.data.playerVel != null) Runs.Remove(p.data.playerVel);
        }

        internal static bool IsHanging(CharacterData d)
        {
            return d != null && d.playerVel != null && Runs.Count > 0 && Runs.ContainsKey(d.playerVel);
        }

        internal static void Tick(PlayerVelocity pv)
        {
            Run r;
            if (!Runs.TryGetValue(pv, out r)) return;
            CharacterData d = r.Data;
            // A dead, stunned, unsimulated or inactive owner drops the hang silently, with no end
            // callback.
            if (d == null || d.dead || !d.isPlaying || d.isStunned || !TfNet.Simulated(d) || r.Owner == null || !r.Owner.gameObject.activeInHierarchy)
            { Runs.Remove(pv); return; }
            Vector2 v = (r.Point - (Vector2)r.Owner.transform.position) * Stiffness;
            if (v.sqrMagnitude > MaxPull * MaxPull) v = v.normalized * MaxPull;
            TfNet.VelocityField.SetValue(pv, v);
            // Fires only on the tick where the counter reaches 30.
            if (++r.Ticks == 30) TfLog.First("hang", "Grappling Hook hang OK (held on the rope for 30 physics ticks).");
        }

        internal static void ClearAll() { Runs.Clear(); }
    }

    /// <summary>Pre-step of the engine's velocity update: a running dash or hang sets the velocity right before it.</summary>
    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class TfDashPatch
    {
        private static void Prefix(PlayerVelocity __instance)
        {
            // && binds tighter than ||, so this returns when no run exists at all or when the
            // instance is null.
            if (TfDash.Runs.Count == 0 && TfHang.Count == 0 || __instance == null) return;
            try
            {
                // A dash takes precedence; a hang on the same body waits until the dash is gone.
                if (TfDash.Runs.ContainsKey(__instance)) TfDash.Tick(__instance);
                else TfHang.Tick(__instance);
            }
            catch (Exception e)
            {
                // After a failure, this body's dash and every hang are dropped, so the error
                // cannot repeat each tick.
                TfDash.Runs.Remove(__instance);
                TfHang.ClearAll();
                TfLog.Warn("dashtick", "Dash/hang tick failed (further errors hidden): " + e);
            }
        }
    }

    /// <summary>While a dash or hang is active, Gravity's FixedUpdate is skipped only for that player.</summary>
    [HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    internal static class TfDashGravityPatch
    {
        /// <summary>
        /// Returning false makes Harmony skip Gravity.FixedUpdate, but only for a body with an
        /// active dash or hang.
        /// </summary>
        private static bool Prefix(Gravity __instance)
        {
            if (TfDash.Runs.Count == 0 && TfHang.Count == 0 || __instance == null) return true;
            CharacterData cd = __instance.GetComponent<CharacterData>();
            return !TfDash.IsDashing(cd) && !TfHang.IsHanging(cd);
        }
    }

    /// <summary>Per-frame (not per physics tick) runner for The Finals machinery: dash watchdog + tick events.</summary>
    public class TfRunner : MonoBehaviour
    {
        private static TfRunner instance;
        /// <summary>Per-frame hook for effects that animate after the cast (expanding rings, growing puddles, timed zones). Subscribers null-check their closures (they may hold destroyed objects).</summary>
        internal static event Action Tick;

        internal static void Ensure()
        {
            if (instance != null) return;
            // Created once and kept across scene loads, so later Ensure calls do nothing.
            GameObject go = new GameObject("GV_TfRunner");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<TfRunner>();
        }

        private void Update()
        {
            // Each stage has its own try, so a failing watchdog does not stop Tick subscribers.
            try { TfDash.Watchdog(); } catch (Exception e) { TfLog.Warn("runner", "Runner: " + e.Message); }
            // Copies the delegate to a local first, so the null check and the call use the same
            // invocation list.
            try { Action t = Tick; if (t != null) t(); }
            catch (Exception e) { TfLog.Warn("runnertick", "Runner tick: " + e.Message); }
        }
    }
}
