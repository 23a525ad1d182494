using System;
using System.Collections.Generic;
using System.Reflection;
using ElnoTix.Cards;
using ElnoTix.Core;
using ElnoTix.Util;
using HarmonyLib;
using UnboundLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ElnoTix.Sections.Blasphemous;

internal static class BlColors
{
    /// <summary>
    /// Alpha is always 1; use A to derive a translucent copy, as the burst helpers do.
    /// </summary>
    internal static readonly Color Crimson = new(0.78f, 0.06f, 0.14f, 1f);
    internal static readonly Color Blood = new(0.42f, 0.02f, 0.07f, 1f);
    internal static readonly Color Gold = new(0.95f, 0.74f, 0.27f, 1f);
    internal static readonly Color PaleGold = new(1f, 0.9f, 0.6f, 1f);
    internal static readonly Color Bone = new(0.94f, 0.89f, 0.78f, 1f);
    internal static readonly Color Candle = new(1f, 0.72f, 0.36f, 1f);
    internal static readonly Color Holy = new(1f, 0.97f, 0.86f, 1f);
    internal static readonly Color Bolt = new(0.78f, 0.9f, 1f, 1f);
    internal static readonly Color Violet = new(0.66f, 0.38f, 0.92f, 1f);
    internal static readonly Color Bile = new(0.76f, 0.8f, 0.3f, 1f);
    internal static readonly Color Ink = new(0.08f, 0.03f, 0.04f, 1f);
    internal static Color A(Color c, float a) => new(c.r, c.g, c.b, a);
}

internal static class BlLog
{
    private static readonly HashSet<string> Seen = new();

    internal static void Once(string key, string message)
    {
        // A key logs only on its first use for the whole session, so per-frame paths can call this
        // freely.
        if (!Seen.Add(key)) return;
        Plugin.Log?.LogInfo($"[BLASPHEMOUS] {message}");
    }

    internal static void Warn(string key, string message)
    {
        // Warnings take a "warn:" prefix so they never share a key with an info message of the
        // same name.
        if (!Seen.Add("warn:" + key)) return;
        Plugin.Log?.LogWarning($"[BLASPHEMOUS] {message}");
    }
}

/// <summary>
///     The per-frame driver: advances strikes and the dash watchdog.
/// </summary>
public class BlRunner : MonoBehaviour
{
    private static BlRunner instance;

    /// <summary>
    /// Lazily creates a single persistent runner; DontDestroyOnLoad keeps it ticking across scene
    /// loads.
    /// </summary>
    internal static void Ensure()
    {
        if (instance != null) return;
        var go = new GameObject("GV_BlRunner");
        Object.DontDestroyOnLoad(go);
        instance = go.AddComponent<BlRunner>();
    }

    private void Update()
    {
        // Each tick runs in its own try so a failing strike cannot stop the dash watchdog, and the
        // other way round.
        try { BlStrikes.Tick(); }
        catch (Exception e) { BlLog.Warn("strikes", $"Strike tick: {e}"); }
        try { BlDash.Watchdog(); }
        catch (Exception e) { BlLog.Warn("dashdog", $"Dash watchdog: {e}"); }
    }
}

/// <summary>
///     Shared target picking, damage and knockback.
/// </summary>
public static class BlNet
{
    /// <summary>True inside ~0.3s of the player's own block.</summary>
    internal static bool Blocking(Player p)
    {
        return p != null && p.data != null && p.data.block != null && p.data.block.sinceBlock < 0.3f;
    }

    internal static bool Hittable(Player owner, Player other)
    {
        if (owner == null || other == null || other == owner || other.data == null) return false;
        if (other.data.dead) return false;
        if (other.teamID == owner.teamID) return false;
        return other.gameObject.activeInHierarchy;
    }

    internal static IEnumerable<Player> Enemies(Player owner)
    {
        var pm = PlayerManager.instance;
        if (pm == null || pm.players == null || owner == null) yield break;
        // Iterates a copy so the player list may change while the caller is still consuming this
        // lazy sequence.
        foreach (var p in new List<Player>(pm.players)) if (Hittable(owner, p)) yield return p;
    }

    internal static Player Nearest(Player owner, Vector2 from, float range)
    {
        Player best = null;
        // Compared squared: a range of 10 admits enemies within 100 squared units, and ties on the
        // edge still count.
        var bestD = range * range;
        foreach (var p in Enemies(owner))
        {
            var d = ((Vector2)p.transform.position - from).sqrMagnitude;
            if (d > bestD) continue;
            best = p;
            bestD = d;
        }
        return best;
    }

    /// <summary>True when solid ground sits between the two points.</summary>
    internal static bool Wall(Vector2 a, Vector2 b)
    {
        var d = b - a;
        var dist = d.magnitude;
        // Points closer than 0.05 never count as walled.
        if (dist < 0.05f) return false;
        var hitDist = ElnoTix.Core.Technique.CastTerrain(a, d / dist, dist, out _);
        // The 0.05 slack stops terrain touching the far point from being read as a wall in
        // between.
        return hitDist < dist - 0.05f;
    }

    /// <summary>
    ///     Deal damage and/or a launch to <paramref name="target" />. The damage goes
    ///     through the target's own health handler; prayer damage earns no Fervour.
    /// </summary>
    internal static bool Deal(Player owner, Player target, Vector2 dir, float damage, float knock, bool prayer)
    {
        // A target within 0.3s of its block takes neither damage nor knockback, and the call
        // reports false.
        if (!Hittable(owner, target) || Blocking(target)) return false;
        var hp = target.data.healthHandler;
        if (hp == null) return false;
        // A zero direction falls back to straight up, so damage and knockback still have a
        // direction.
        var d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
        if (damage > 0f)
        {
            try
            {
                // The damage is real and hurts the target; only the Fervour credit is
                // refused.
                BlFervour.SuppressGain = prayer;
                hp.CallTakeDamage(d * damage, target.transform.position, null, owner, true);
            }
            finally
            {
                BlFervour.SuppressGain = false;
            }
        }
        // Adds a 0.35 upward bias: a sideways knock of 10 becomes (1, 0.35) normalised times 10,
        // about 9.4 across and 3.3 up.
        if (knock > 0f) Launch(target, (d + Vector2.up * 0.35f).normalized * knock);
        return true;
    }

    internal static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");
    internal static readonly FieldInfo SimulatedField = AccessTools.Field(typeof(PlayerVelocity), "simulated");

    /// <summary>
    ///     Sends a velocity impulse to a player: applied locally, and relayed to the
    ///     other clients under online play.
    /// </summary>
    internal static void Launch(Player target, Vector2 v)
    {
        if (target == null) return;
        // Applied here and relayed to others; only the client that owns the player actually
        // changes its velocity.
        BlRpcLaunch(target.playerID, v.x, v.y);
        if (Players.Networked) NetworkingManager.RPC_Others(typeof(BlNet), nameof(BlRpcLaunch), target.playerID, v.x, v.y);
    }

    [UnboundLib.Networking.UnboundRPC]
    public static void BlRpcLaunch(int playerID, float vx, float vy)
    {
        var t = Players.ById(playerID);
        // Only the local owner writes velocity, so the impulse lands once however many clients
        // receive it.
        if (t == null || t.data == null || t.data.dead || !Players.IsLocal(t.data)) return;
        if (Blocking(t)) return;
        try
        {
            if (VelocityField != null && t.data.playerVel != null)
            {
                var cur = (Vector2)VelocityField.GetValue(t.data.playerVel);
                var add = new Vector2(vx, vy);
                // Keep at most 8 of the speed already along the launch.
                var along = Mathf.Max(0f, Vector2.Dot(cur, add.normalized));
                // With speed 12 along the launch and an impulse of 20, the result is 20 + 8 = 28
                // along it; speed against the launch is dropped.
                VelocityField.SetValue(t.data.playerVel, add + add.normalized * Mathf.Min(along, 8f));
            }
            // Marks the target airborne for at least 0.5s without shortening a longer flight
            // already set.
            if (t.data.healthHandler != null) t.data.healthHandler.flyingFor = Mathf.Max(t.data.healthHandler.flyingFor, 0.5f);
        }
        catch (Exception e) { BlLog.Warn("launch", $"Launch failed: {e.Message}"); }
    }
}

/// <summary>
///     Small sprite and burst helpers.
/// </summary>
internal static class BlFx
{
    internal static SpriteRenderer Make(string name, Sprite sprite, Color c, int order, Transform parent = null)
    {
        return ElnoTix.Core.Fx.MakeSprite("GV_Bl" + name, sprite, c, order, parent);
    }

    internal static void Burst(Vector2 at, float size, Color core, Color sparks, int count = 12)
    {
        ElnoTix.Core.Fx.Flash(at, size, BlColors.A(core, 0.9f), 0.18f);
        ElnoTix.Core.Fx.Ring(at, size * 0.2f, size * 1.3f, BlColors.A(sparks, 0.85f), 0.3f);
        ElnoTix.Core.Fx.Sparks(at, Vector2.up, 360f, count, 5f, 12f, sparks, 0.3f, 0.12f);
    }
}

/// <summary>
///     One directed short dash, driven from a PlayerVelocity.FixedUpdate prefix.
///     A watchdog ends any run that stops being ticked.
/// </summary>
internal sealed class BlDashRun
{
    public Player Owner;
    public PlayerVelocity Pv;
    public Vector2 Dir;
    public Vector2 StartPos;
    public float Speed;
    /// <summary>Distance still to travel, measured against PLAYED time only.</summary>
    public float Left;
    /// <summary>Safety budget so a frozen dash still ends.</summary>
    public float TimeLeft;
    public float StartedAt;
    public int Ticks;
    public bool Seen;
    public Action<Vector2, Vector2> OnStep;
    public Action OnEnd;
}

internal static class BlDash
{
    internal static readonly Dictionary<PlayerVelocity, BlDashRun> Runs = new();

    /// <summary>
    ///     Starts a directed short dash. <paramref name="onStep" /> fires once per played
    ///     frame with the path travelled;
    ///     <paramref name="onEnd" /> fires when the travel distance is spent.
    /// </summary>
    internal static bool Begin(Player p, Vector2 dir, float distance, float speed,
        Action<Vector2, Vector2> onStep, Action onEnd)
    {
        if (p == null || p.data == null || p.data.playerVel == null || BlNet.VelocityField == null) return false;
        if (distance <= 0.05f || speed <= 0.5f || dir.sqrMagnitude < 0.0001f) return false;
        var pv = p.data.playerVel;
        // Only one run per PlayerVelocity: a new dash ends the old one without firing its end
        // callback.
        if (Runs.TryGetValue(pv, out var old)) Finish(old, false);
        var run = new BlDashRun
        {
            Owner = p, Pv = pv, Dir = dir.normalized, Speed = speed,
            Left = distance, TimeLeft = distance / speed * 1.6f + 0.05f,
            StartedAt = Time.time, StartPos = p.transform.position,
            OnStep = onStep, OnEnd = onEnd
        };
        Runs[pv] = run;
        // Set it right away so nothing reads a stale velocity this frame.
        BlNet.VelocityField.SetValue(pv, run.Dir * speed);
        BlRunner.Ensure();
        return true;
    }

    internal static bool IsDashing(CharacterData d)
    {
        return d != null && d.playerVel != null && Runs.Count > 0 && Runs.ContainsKey(d.playerVel);
    }

    internal static void Tick(PlayerVelocity pv)
    {
        if (!Runs.TryGetValue(pv, out var run)) return;
        run.Seen = true;
        var d = run.Owner != null ? run.Owner.data : null;
        var live = d != null && !d.dead && d.isPlaying && !d.isStunned && run.Owner.gameObject.activeInHierarchy;
        var played = UnityEngine.Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
        // Only a run still live when it ends fires OnEnd; death, stun or leaving play ends it
        // silently.
        if (run.Left <= 0.001f || run.TimeLeft <= 0f || !live) { Finish(run, live); return; }
        // A frame with no played time is not charged to the dash.
        if (played <= 0f) return;
        // The last step slows so the dash stops exactly on the set distance: 0.3 left at 0.02s
        // played gives 15, not full speed.
        var step = run.Speed * played > run.Left ? run.Left / played : run.Speed;
        BlNet.VelocityField.SetValue(pv, run.Dir * step);
        var a = (Vector2)run.Owner.transform.position;
        try { run.OnStep?.Invoke(a, a + run.Dir * step * played); }
        catch (Exception e) { BlLog.Warn("dashstep", "Dash step failed: " + e); }
        run.Left -= step * played;
        run.TimeLeft -= played;
        run.Ticks++;
    }

    /// <summary>
    ///     Ends a run cleanly: stops forcing the velocity, sheds the excess speed along
    ///     the dash, and (only on a run that got driven) logs that the dash worked.
    /// </summary>
    internal static void Finish(BlDashRun run, bool fire)
    {
        if (run == null) return;
        // Removes the entry only if it is still this run, so finishing a replaced run leaves the
        // newer one in place.
        if (Runs.TryGetValue(run.Pv, out var cur) && cur == run) Runs.Remove(run.Pv);
        try
        {
            if (run.Pv != null && BlNet.VelocityField != null)
            {
                var v = (Vector2)BlNet.VelocityField.GetValue(run.Pv);
                var along = Vector2.Dot(v, run.Dir);
                // Keeps 20% of the dash speed along the path so the player does not stop dead;
                // sideways speed is untouched.
                var keep = run.Speed * 0.2f;
                if (along > keep) BlNet.VelocityField.SetValue(run.Pv, v - run.Dir * (along - keep));
            }
            if (run.Ticks > 0 && run.Owner != null)
            {
                var moved = ((Vector2)run.Owner.transform.position - run.StartPos).magnitude;
                BlLog.Once("dash", $"Mea Culpa Lunge dash OK (PlayerVelocity.FixedUpdate prefix running): moved {moved:0.0} units in {run.Ticks} ticks.");
            }
            if (fire) run.OnEnd?.Invoke();
        }
        catch (Exception e) { BlLog.Warn("dashend", "Dash end failed: " + e.Message); }
    }

    /// <summary>BlRunner.Update: a run that stopped being ticked must not strand the player.</summary>
    internal static void Watchdog()
    {
        if (Runs.Count == 0) return;
        List<BlDashRun> dead = null;
        foreach (var r in Runs.Values)
        {
            var gone = r.Owner == null || r.Pv == null || !r.Owner.gameObject.activeInHierarchy;
            // A run never ticked within 0.5s means the prefix is not running; every run is also
            // capped at 2s of real time.
            var never = !r.Seen && Time.time - r.StartedAt > 0.5f;
            if (never) BlLog.Warn("dashstall", "A lunge started but PlayerVelocity.FixedUpdate never ticked it.");
            if (gone || never || Time.time - r.StartedAt > 2f) (dead ??= new List<BlDashRun>()).Add(r);
        }
        // Finished after the loop because Finish removes entries from the dictionary being
        // enumerated.
        if (dead != null) foreach (var r in dead) Finish(r, false);
    }

    internal static void Cancel(Player p)
    {
        if (p == null || p.data == null || p.data.playerVel == null) return;
        if (Runs.TryGetValue(p.data.playerVel, out var r)) Finish(r, false);
    }

    internal static void ClearAll()
    {
        foreach (var r in new List<BlDashRun>(Runs.Values)) Finish(r, false);
        // Finish only removes runs still mapped to their key; Clear empties anything left.
        Runs.Clear();
    }
}

[HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
internal static class BlDashPatch
{
    private static void Prefix(PlayerVelocity __instance)
    {
        if (BlDash.Runs.Count == 0 || __instance == null) return;
        try { BlDash.Tick(__instance); }
        catch (Exception e) { BlDash.Runs.Remove(__instance); BlLog.Warn("dashtick", "Dash tick failed: " + e); }
    }
}

/// <summary>
///     Gravity yields while a lunge is in flight; it returns the instant the run ends.
/// </summary>
[HarmonyPatch(typeof(Gravity), "FixedUpdate")]
internal static class BlDashGravityPatch
{
    /// <summary>
    /// Returning false skips gravity for that frame only for a player with an active run.
    /// </summary>
    private static bool Prefix(CharacterData ___data) => BlDash.Runs.Count == 0 || !BlDash.IsDashing(___data);
}
