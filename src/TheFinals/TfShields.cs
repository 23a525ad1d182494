/*
 * Block-triggered barriers: Mesh Shield raises a wall along the aim, and Dome Shield raises a
 * bubble around the bearer that also heals. On block, the local machine checks and sets the
 * cooldown, then runs the raise RPC itself and on the other machines. Each receiver pushes its own
 * cooldown forward and starts a TfBarrier. Barriers sit in a static list with one per owner and
 * kind. Each frame a barrier places its sprites, erases projectiles inside its shape and attaches
 * TfEnergized to the owner's bullets crossing it, which multiplies their hit damage once. Per-type
 * registries let RearmAll reset every cooldown.
 */
using ElnoTix.Core;
using ElnoTix.Util;
using System.Collections.Generic;
using System.Linq;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Visuals = ElnoTix.Util.Visuals;

namespace ElnoTix.Sections.TheFinals;

// Mesh Shield: deploys a barrier wall in front of the bearer for a while. Projectiles crossing
// it are erased, and the bearer's own shots that pass through hit harder.
public class TfMeshShield : BlockTechnique
{
    internal const string CardName = "Mesh Shield";

    internal float readyAt;                 // local clock

    protected override void Awake()
    {
        base.Awake();
        // Registering here is what lets RearmAll reach this instance; OnDestroy removes it again.
        TfRegistry<TfMeshShield>.All.Add(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        TfRegistry<TfMeshShield>.All.Remove(this);
    }

    // Clears every Mesh Shield cooldown.
    internal static void RearmAll()
    {
        TfRegistry<TfMeshShield>.ForEach(m => m.readyAt = 0f);
    }

    protected override void OnBlock()
    {
        // Only the owner's machine decides to raise, and readyAt holds the earliest time of the
        // next raise.
        if (!IsLocal || !Alive || Time.time < readyAt)
        {
            return;
        }
        if (GetComponent<TfDome>() != null)
        {
            return;                                 // a bearer of both raises the dome instead
        }

        // The aim direction becomes an angle in degrees so the RPC carries only plain numbers.
        Vector2 dir = AimOwner();
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        float duration = Mathf.Max(0.3f, TfConfig.MsDuration.Value);
        // The cooldown runs from the moment of raising and is floored at 0.5 seconds.
        readyAt = Time.time + Mathf.Max(0.5f, TfConfig.MsCooldown.Value);

        RPCA_TfMesh(player.playerID, angle, duration);
        if (Players.Networked)
        {
            NetworkingManager.RPC_Others(typeof(TfMeshShield), nameof(RPCA_TfMesh), player.playerID, angle, duration);
        }
        TfLog.First("mesh", "Mesh Shield raised for the first time.");
    }

    [UnboundRPC]
    public static void RPCA_TfMesh(int playerID, float angle, float seconds)
    {
        Player p = Players.ById(playerID);
        if (p == null || p.data == null || p.data.dead)
        {
            return;
        }
        TfMeshShield m = p.GetComponent<TfMeshShield>();
        if (m != null)
        {
            // Receivers push their copy of the cooldown forward, 0.1 seconds short, and Max never
            // shortens it. Example: a cooldown of 4 at time 10 gives 13.9, so the owner keeps its
            // own 14.
            m.readyAt = Mathf.Max(m.readyAt, Time.time + Mathf.Max(0.5f, TfConfig.MsCooldown.Value) - 0.1f);
        }
        // False marks a wall, and the angle sets which way it faces.
        TfBarrier.Begin(p, angle, seconds, false);
        Sfx.Play("tf_shield", 0.8f, 1.1f);
    }
}

// Dome Shield: a bubble around the bearer. Erases incoming projectiles, powers up the bearer's own
// shots that pass through, and heals the bearer for the bubble's lifetime.
public class TfDome : BlockTechnique
{
    internal const string CardName = "Dome Shield";

    internal float readyAt;

    protected override void Awake()
    {
        base.Awake();
        TfRegistry<TfDome>.All.Add(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        TfRegistry<TfDome>.All.Remove(this);
    }

    internal static void RearmAll()
    {
        TfRegistry<TfDome>.ForEach(d => d.readyAt = 0f);
    }

    protected override void OnBlock()
    {
        if (!IsLocal || !Alive || Time.time < readyAt)
        {
            return;
        }

        float duration = Mathf.Max(0.3f, TfConfig.DsDuration.Value);
        readyAt = Time.time + Mathf.Max(0.5f, TfConfig.DsCooldown.Value);

        RPCA_TfDome(player.playerID, duration);
        if (Players.Networked)
        {
            NetworkingManager.RPC_Others(typeof(TfDome), nameof(RPCA_TfDome), player.playerID, duration);
        }
        TfLog.First("dome", "Dome Shield raised for the first time.");
    }

    [UnboundRPC]
    public static void RPCA_TfDome(int playerID, float seconds)
    {
        Player p = Players.ById(playerID);
        if (p == null || p.data == null || p.data.dead)
        {
            return;
        }
        TfDome d = p.GetComponent<TfDome>();
        if (d != null)
        {
            d.readyAt = Mathf.Max(d.readyAt, Time.time + Mathf.Max(0.5f, TfConfig.DsCooldown.Value) - 0.1f);
        }
        // The dome passes angle 0 because its shape does not use it. The healing lasts the same
        // seconds at the configured rate, floored at 0.
        TfBarrier.Begin(p, 0f, seconds, true);
        TfHealing.Begin(p, seconds, Mathf.Max(0f, TfConfig.DsHps.Value), false);
        Sfx.Play("tf_shield", 0.9f, 0.8f);
        Sfx.Play("tf_heal", 0.6f, 1.15f);
    }
}

// The active barrier itself, run on every machine from the raise RPC.
public class TfBarrier : MonoBehaviour
{
    private static readonly List<TfBarrier> Live = new List<TfBarrier>();

    private Player owner;
    private float angle;
    private float life;
    private float age;
    private bool dome;

    private readonly List<SpriteRenderer> parts = new List<SpriteRenderer>();
    private float zapCooldown;

    // A later raise retires the owner's older barrier of the same kind instead of stacking two deep.
    internal static void Begin(Player owner, float angle, float seconds, bool dome)
    {
        // Only a barrier with the same owner and kind is retired; a barrier of the other kind is
        // left standing.
        foreach (TfBarrier old in Live.ToArray())
        {
            if (old != null && old.owner == owner && old.dome == dome)
            {
                Destroy(old.gameObject);
            }
        }
        TfBarrier b = new GameObject(dome ? "GV_TfDome" : "GV_TfMesh").AddComponent<TfBarrier>();
        b.owner = owner;
        b.angle = angle;
        b.life = seconds;
        b.dome = dome;
        // The list backs ClearAll and the same-kind lookup; OnDestroy removes the entry.
        Live.Add(b);
        b.Build();
        b.Tick();                                    // is in its place on the first frame
    }

    internal static void ClearAll()
    {
        foreach (TfBarrier b in Live.ToArray())
        {
            if (b != null)
            {
                Destroy(b.gameObject);
            }
        }
        // Destroy takes effect later, so the list is emptied now rather than waiting for each
        // OnDestroy.
        Live.Clear();
    }

    private bool meshStrip;
    private bool meshVertical;

    private void Build()
    {
        if (dome)
        {
            // Tick indexes the dome parts as 0 fill, 1 ring and 2 rotating ring, so this order
            // must stay.
            parts.Add(Fx.MakeSprite("GV_TfDomeFill", Visuals.GlowSprite, TfColors.A(TfColors.Cyan, 0.16f), 13));
            parts.Add(Fx.MakeSprite("GV_TfDomeRing", Fx.RingSprite, TfColors.A(TfColors.Cyan, 0.95f), 15));
            parts.Add(Fx.MakeSprite("GV_TfDomeRing2", Fx.RingSprite, TfColors.A(TfColors.Magenta, 0.7f), 14));
        }
        else
        {
            // Wall parts are 0 glow and 1 panel. Without a strip sprite the panel falls back to a
            // cyan beam.
            parts.Add(Fx.MakeSprite("GV_TfMeshGlow", Fx.BeamSprite, TfColors.A(TfColors.Cyan, 0.35f), 14));
            Sprite strip = Fx.StripSprite("tf_mesh", out meshVertical);
            meshStrip = strip != null;
            parts.Add(Fx.MakeSprite("GV_TfMeshPanel", strip ?? Fx.BeamSprite,
                meshStrip ? Color.white : TfColors.Cyan, 15));
        }
    }

    private float Radius => Mathf.Max(1f, TfConfig.DsRadius.Value) * Scale;
    /// <summary>
    /// Example: an owner radius of 1.06 gives Scale 2, so a dome radius setting of 3 becomes 6. The
    /// setting is floored at 1 and Scale at 0.6.
    /// </summary>
    private float Scale => owner != null ? Mathf.Max(0.6f, Players.Radius(owner) / 0.53f) : 1f;

    /// <summary>
    /// The wall's center sits the set distance ahead along the angle, and its ends lie half the
    /// width to either side on the perpendicular. Example: angle 90 gives forward (0,1) and side
    /// (-1,0), so a width of 2 at Scale 1 spans center ± (1,0).
    /// </summary>
    private void Panel(out Vector2 a, out Vector2 b, out Vector2 center)
    {
        float rad = angle * Mathf.Deg2Rad;
        Vector2 fwd = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
        Vector2 side = new Vector2(-fwd.y, fwd.x);
        center = (Vector2)owner.transform.position + fwd * Mathf.Max(0.6f, TfConfig.MsDistance.Value) * Scale;
        float half = Mathf.Max(0.5f, TfConfig.MsWidth.Value) * 0.5f * Scale;
        a = center - side * half;
        b = center + side * half;
    }

    private void Update()
    {
        age += Time.deltaTime;
        // The barrier ends when its lifetime runs out, when the owner dies, or when the owner's
        // object is inactive.
        if (owner == null || age >= life || owner.data == null || owner.data.dead ||
            !owner.gameObject.activeInHierarchy)
        {
            Destroy(gameObject);
            return;
        }
        Tick();
    }

    private void Tick()
    {
        if (owner == null)
        {
            return;
        }
        // This counts down on every tick and gates the zap sound.
        zapCooldown -= Time.deltaTime;

        // Brief pop in and out so it reads as activating.
        float pop = Mathf.Clamp01(age / 0.12f);
        // Alpha ramps up over the first 0.12 seconds and down over the last 0.25. Example: life 3
        // at age 2.9 gives 0.1 / 0.25 = 0.4.
        float alpha = Mathf.Min(pop, Mathf.Clamp01((life - age) / 0.25f));

        bool visible = BodyVisibility.Visible(owner) || !dome;   // dome rides the visibility cloak
        int erased;

        if (dome)
        {
            Vector2 c = owner.transform.position;
            float r = Radius;
            parts[0].transform.position = c;
            parts[0].transform.localScale = Vector3.one * r * 2.3f;
            parts[1].transform.position = c;
            parts[1].transform.localScale = Vector3.one * r * 2f * (1f + 0.02f * Mathf.Sin(age * 18f));
            parts[2].transform.position = c;
            parts[2].transform.localScale = Vector3.one * r * 1.9f;
            parts[2].transform.rotation = Quaternion.Euler(0f, 0f, age * 90f);

            parts[0].color = TfColors.A(TfColors.Cyan, 0.16f * alpha);
            parts[1].color = TfColors.A(TfColors.Cyan, 0.95f * alpha);
            parts[2].color = TfColors.A(TfColors.Magenta, 0.6f * alpha);

            // Equal endpoints make the capsule a circle of the dome radius. The count of erased
            // projectiles feeds the zap sound.
            erased = Bullets.EraseInCapsule(c, c, r, owner, TfColors.Cyan);
            Energize(c, c, r, TfConfig.DsEnergize.Value);
        }
        else
        {
            Panel(out Vector2 a, out Vector2 b, out _);
            float thick = 0.35f * Scale;
            Fx.Stretch(parts[0], a, b, thick * 3f);
            SpriteRenderer panel = parts[1];
            if (meshStrip)
            {
                Fx.PlaceStrip(panel, meshVertical, a, b, thick * 1.6f);
            }
            else
            {
                Fx.Stretch(panel, a, b, thick);
            }
            parts[0].color = TfColors.A(TfColors.Cyan, (0.3f + 0.1f * Mathf.Sin(age * 14f)) * alpha);
            panel.color = meshStrip ? new Color(1f, 1f, 1f, 0.95f * alpha) : TfColors.A(TfColors.Cyan, 0.9f * alpha);

            // The erase band is 0.15 wider than the drawn panel and the energize band is 0.25
            // wider, so the owner's shots are caught slightly farther out.
            erased = Bullets.EraseInCapsule(a, b, thick + 0.15f, owner, TfColors.Cyan);
            Energize(a, b, thick + 0.25f, TfConfig.MsEnergize.Value);
        }

        foreach (SpriteRenderer part in parts)
        {
            if (part != null)
            {
                part.enabled = visible;
            }
        }
        if (erased > 0 && zapCooldown <= 0f)
        {
            // At most one zap sound plays per 0.08 seconds, however many projectiles vanish.
            zapCooldown = 0.08f;
            Sfx.Play("tf_zap", 0.5f, UnityEngine.Random.Range(1f, 1.2f));
        }
    }

    // The bearer's own bullets that pass through hit harder: the hit's damage is multiplied once.
    private void Energize(Vector2 a, Vector2 b, float radius, float mult)
    {
        // A multiplier of 1 or less leaves bullets untouched.
        if (mult <= 1f)
        {
            return;
        }
        foreach (Bullets.Entry e in Bullets.AllNoCopy())
        {
            // A bullet already carrying TfEnergized is skipped, and this holds across frames and
            // across the owner's other barrier.
            if (e.Go == null || e.Owner != owner ||
                Bullets.DistanceToSegment(e.Go.transform.position, a, b) > radius ||
                e.Go.GetComponent<TfEnergized>() != null)
            {
                continue;
            }
            e.Go.AddComponent<TfEnergized>().Init(e.Hit, mult);
            TfLog.First("energize", (dome ? "Dome Shield" : "Mesh Shield") + " energized a bullet for the first time.");
        }
    }

    private void OnDisable()
    {
        foreach (SpriteRenderer p in parts)
        {
            if (p != null)
            {
                p.enabled = false;       // the wall drops the moment something disables it
            }
        }
    }

    private void OnDestroy()
    {
        Live.Remove(this);
        // The sprites are separate objects, so they are destroyed here along with the barrier.
        foreach (SpriteRenderer p in parts)
        {
            if (p != null)
            {
                Destroy(p.gameObject);
            }
        }
        parts.Clear();
    }
}

// A bullet a shield energized: its hit damage is multiplied once and it carries a spinning glow.
public class TfEnergized : MonoBehaviour
{
    private SpriteRenderer glow;

    internal void Init(ProjectileHit hit, float mult)
    {
        if (hit != null)
        {
            // The multiplier is floored at 1, so it never lowers damage.
            hit.damage *= Mathf.Max(1f, mult);
        }
        // The glow is made with the bullet's transform, and its local position is zeroed so it
        // sits on the bullet.
        glow = Fx.MakeSprite("GV_TfEnergized", Fx.Sprite("tf_hex") ?? Visuals.GlowSprite,
            TfColors.A(TfColors.Cyan, 0.9f), 16, transform);
        glow.transform.localPosition = Vector3.zero;

        Fx.Flash(transform.position, 0.9f, TfColors.A(TfColors.Cyan, 0.8f), 0.1f);
    }

    private void Update()
    {
        if (glow == null)
        {
            return;
        }
        Vector3 s = transform.lossyScale;
        float inv = Mathf.Abs(s.x) > 0.001f ? 1f / Mathf.Abs(s.x) : 1f;
        float size = 0.75f * inv;                     // constant on screen across bullet sizes
        glow.transform.localScale = new Vector3(size, size, 1f);
        // The glow spins at 400 degrees per second.
        glow.transform.Rotate(0f, 0f, 400f * Time.deltaTime);
    }
}
