using System;
using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Sections.Doom;
using ElnoTix.Util;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace ElnoTix.Sections.Crossplay;

// --- the paint ---------------------------------------------------------------

internal static class CpFx
{
    internal static Sprite Sprite(string name, Sprite fallback, float px = 0.5f, float py = 0.5f) => Fx.Sprite(name, px, py) ?? fallback;

    internal static SpriteRenderer Make(string name, Sprite sprite, Color color, int order, Transform parent = null)
        => Fx.MakeSprite("GV_Cp" + name, sprite, color, order, parent);

    /// <summary>An arc of beam segments around a point, tapering toward both ends.</summary>
    internal static void Arc(Vector2 c, float r, float a0, float a1, Color col, float width, float life, int segs = 8)
    {
        Vector2 prev = c + new Vector2(Mathf.Cos(a0 * Mathf.Deg2Rad), Mathf.Sin(a0 * Mathf.Deg2Rad)) * r;
        for (int i = 1; i <= segs; i++)
        {
            float a = Mathf.Lerp(a0, a1, i / (float)segs) * Mathf.Deg2Rad;
            Vector2 p = c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r;
            // Thinner toward the ends: an open wedge, not a circle
            float t = width * Mathf.Sin(Mathf.PI * (i - 0.5f) / segs);
            // Never drawn thinner than 0.04 units so the tips stay visible.
            Fx.Beam(prev, p, Mathf.Max(0.04f, t), col, life);
            prev = p;
        }
    }

    /// <summary>A jagged line between two points — lightning, darkness, a folding of a dimension.</summary>
    internal static void Zap(Vector2 a, Vector2 b, Color col, float width, float life, int segs = 6, float jitter = 0.45f)
    {
        Vector2 d = b - a;
        // A zero-length line gives a zero side vector, so the zap collapses to a point without
        // error.
        Vector2 side = new Vector2(-d.y, d.x).normalized;
        Vector2 prev = a;
        for (int i = 1; i <= segs; i++)
        {
            Vector2 p = a + d * (i / (float)segs);
            // The last point is not jittered, so the bolt always ends exactly on b.
            if (i < segs)
            {
                p += side * Random.Range(-jitter, jitter);
            }
            Fx.Beam(prev, p, width, col, life);
            prev = p;
        }
    }

    internal static void Motes(Vector2 at, float radius, int n, Color c, float life, float rise = 3f, float size = 0.14f)
    {
        for (int i = 0; i < n; i++)
        {
            Vector2 p = at + Random.insideUnitCircle * radius;
            Fx.Drift(Visuals.GlowSprite, p, new Vector2(Random.Range(-0.6f, 0.6f), rise * Random.Range(0.6f, 1.3f)), size * Random.Range(0.7f, 1.4f), c, life * Random.Range(0.7f, 1.2f), 0f, 15);
        }
    }

    private static readonly Dictionary<string, float> LastSound = [];

    internal static void Throttled(string name, float volume, float pitch, float gap = 0.08f)
    {
        // Repeats of the same sound within the gap are dropped; different names never throttle
        // each other.
        if (LastSound.TryGetValue(name, out float t) && Time.time - t < gap)
        {
            return;
        }
        LastSound[name] = Time.time;
        Sfx.Play(name, volume, pitch);
    }
}

// --- the void -------------------------------------------------------------

/// <summary>Unlimited BFG's finale: its burst opens a sphere of the Void, hurting and
/// freezing every foe caught in it. Riding the caster's own burst relay keeps this
/// networking-neutral: the burst point already arrives on every client, and the damage runs on the
/// caster's own client only.</summary>
public class CpVoidBfgEffect : MonoBehaviour
{
    internal static void OnBurst(int playerID, Vector2 at)
    {
        Player p = Players.ById(playerID);
        // Every BFG burst arrives here, so players without this card are filtered out.
        if (p == null || p.GetComponent<CpVoidBfgEffect>() == null)
        {
            return;
        }
        // Radius is kept between 1 and 10 whatever the setting.
        float r = Mathf.Clamp(CpCfg.UbRadius.Value, 1f, 10f);
        // Painted on every client (like BFG's own burst flare) — the damage beneath runs on the
        // caster's own client only, as everywhere else in this mod.
        GameObject sphere = new("GV_CpVoid");
        sphere.AddComponent<CpVoidSphere>().Init(at, r);
        Sfx.Play("cp_void", 0.9f, Random.Range(0.96f, 1.04f));

        // Only the caster's own living client deals damage, so each burst is applied once across
        // the match.
        if (!Players.IsLocal(p.data) || p.data.dead)
        {
            return;
        }
        float damage = Mathf.Max(0f, CpCfg.UbDamage.Value) * CpNet.Scale(p);
        float freeze = Mathf.Clamp(CpCfg.UbFreeze.Value, 0f, 2f);
        int hit = 0;
        foreach (Player target in CpNet.Enemies(p))
        {
            Vector2 d = (Vector2)target.transform.position - at;
            if (d.magnitude - Players.Radius(target) > r)
            {
                continue;
            }
            // With damage on, a blocking target takes none, so it is not counted as hit or frozen.
            if (damage <= 0f || CpNet.Damage(p, target, d, damage))
            {
                hit++;
                CpNet.Daze(target, freeze);
            }
        }
        CpLog.First("void", $"Unlimited BFG: a burst opened the void for the first time ({hit} foe(s) frozen for {freeze:0.0}s).");
    }
}

/// <summary>The finale's sphere: a starry void opening at the burst, swelling out to full radius and
/// dissolving. Painted on every client at the burst point, which already arrives everywhere.</summary>
public class CpVoidSphere : MonoBehaviour
{
    private SpriteRenderer disc;
    private SpriteRenderer rim;
    private SpriteRenderer stars;
    private float age;
    private float radius;
    private Vector2 at;
    private const float Life = 1.3f;

    internal void Init(Vector2 where, float r)
    {
        at = where;
        radius = r;
        disc = CpFx.Make("VoidDisc", Visuals.DotSprite, CpColors.A(CpColors.VoidDeep, 0.75f), 12);
        stars = CpFx.Make("VoidStars", CpFx.Sprite("cp_void", Visuals.GlowSprite), Color.white, 13);
        rim = CpFx.Make("VoidRim", Fx.RingSprite, CpColors.A(CpColors.Void, 0.95f), 14);
        Fx.Flash(at, r * 2.4f, CpColors.A(CpColors.Void, 0.85f), 0.25f);
        Fx.Shake(Vector2.up * 1.5f);
        // Run once immediately so the sprites are placed and scaled before the first rendered
        // frame.
        Update();
    }

    private void Update()
    {
        age += Time.deltaTime;
        if (age >= Life)
        {
            Destroy(gameObject);
            return;
        }
        // Swell out to the full radius, hold, then dissolve over the last quarter of a second.
        float grow = Mathf.Clamp01(age / 0.15f);
        float fade = Mathf.Clamp01((Life - age) / 0.25f);
        float a = Mathf.Min(grow, fade);
        float scale = radius * 2f * (0.85f + 0.15f * a);
        foreach (SpriteRenderer s in new[] { disc, stars, rim })
        {
            if (s == null)
            {
                continue;
            }
            s.transform.position = at;
            s.transform.localScale = new Vector3(scale, scale, 1f);
        }
        if (stars != null)
        {
            stars.transform.rotation = Quaternion.Euler(0f, 0f, age * 25f);
            stars.color = new Color(1f, 1f, 1f, 0.9f * a);
        }
        if (disc != null)
        {
            disc.color = CpColors.A(CpColors.VoidDeep, 0.7f * a);
        }
        if (rim != null)
        {
            rim.color = CpColors.A(CpColors.Void, 0.95f * a);
        }
    }

    /// <summary>
    /// The sprites are separate objects, not children, so they must be destroyed here.
    /// </summary>
    private void OnDestroy()
    {
        foreach (SpriteRenderer s in new[] { disc, stars, rim })
        {
            if (s != null)
            {
                Destroy(s.gameObject);
            }
        }
    }
}

internal static class CpLater
{
    private struct Job
    {
        public float At;
        public Action Run;
        public string Tag;
    }

    private static readonly List<Job> Jobs = [];

    internal static void After(float seconds, string tag, Action run)
    {
        if (run == null)
        {
            return;
        }
        Jobs.Add(new Job { At = Time.time + Mathf.Max(0f, seconds), Run = run, Tag = tag });
        CpRunner.Ensure();
    }

    internal static void Tick()
    {
        if (Jobs.Count == 0)
        {
            return;
        }
        float t = Time.time;
        // Walks backwards so removing a finished job does not skip the next one; the bounds check
        // guards against a job that cleared the list.
        for (int i = Jobs.Count - 1; i >= 0; i--)
        {
            if (i >= Jobs.Count || Jobs[i].At > t)
            {
                continue;
            }
            Job job = Jobs[i];
            Jobs.RemoveAt(i);
            try
            {
                // A failing job is already removed, so it never retries; its warning is logged
                // once per tag.
                job.Run();
            }
            catch (Exception e)
            {
                CpLog.Warn("later:" + job.Tag, $"{job.Tag} delayed action failed: {e.Message}");
            }
        }
    }

    /// <summary>
    /// Pending jobs are dropped without running.
    /// </summary>
    internal static void ClearAll()
    {
        Jobs.Clear();
    }
}

/// <summary>A persistent component that ticks Crossplay's delayed actions.</summary>
public class CpRunner : MonoBehaviour
{
    private static CpRunner instance;

    internal static void Ensure()
    {
        if (instance != null)
        {
            return;
        }
        GameObject g = new("GV_CpRunner");
        // Survives scene loads so delayed actions keep ticking across rounds.
        DontDestroyOnLoad(g);
        instance = g.AddComponent<CpRunner>();
    }

    private void Update()
    {
        try
        {
            CpLater.Tick();
        }
        catch (Exception e)
        {
            CpLog.Warn("runner", "Runner: " + e.Message);
        }
    }
}

/// <summary>Holds a player's input stunned for a while, on that player's own client only. Input is
/// transport-neutral, so this writes nothing but the local input surface.</summary>
public class CpInputLock : MonoBehaviour
{
    private CharacterData data;
    private float until;
    private bool applied;

    private void Awake() => data = GetComponent<CharacterData>();

    internal static void Hold(Player p, float seconds)
    {
        if (p == null || p.data == null || !Players.IsLocal(p.data) || seconds <= 0f)
        {
            return;
        }
        CpInputLock lk = p.GetComponent<CpInputLock>() ?? p.gameObject.AddComponent<CpInputLock>();
        // Stuns never shorten: a 0.5 second hold during a 1.5 second one leaves the longer end.
        lk.until = Mathf.Max(lk.until, Time.time + seconds);
        lk.Apply();
    }

    internal static void ReleaseAll()
    {
        foreach (CpInputLock lk in FindObjectsOfType<CpInputLock>())
        {
            if (lk != null)
            {
                lk.Release();
            }
        }
    }

    internal void Release()
    {
        until = 0f;
        Apply();
    }

    private void Update() => Apply();

    private void Apply()
    {
        if (data == null || data.input == null || !Players.IsLocal(data))
        {
            // Remote copies of the player are never touched.
            return;
        }
        if (Time.time < until && !data.dead)
        {
            data.input.stunnedInput = true;
            applied = true;
            return;
        }
        // The applied flag ensures this component only hands input back once, and never clears a
        // stun it did not set.
        if (applied)
        {
            // Let the game's own stun state decide once, on release, rather than fighting a live
            // condition from outside it.
            data.input.stunnedInput = data.isStunned;
            applied = false;
        }
    }

    private void OnDisable()
    {
        // A disabled or destroyed lock must not leave the player stuck in its stun.
        until = 0f;
        if (applied && data != null && data.input != null)
        {
            data.input.stunnedInput = data.isStunned;
        }
        applied = false;
    }
}
