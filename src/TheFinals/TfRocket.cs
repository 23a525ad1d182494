using System.Collections.Generic;
using ElnoTix.Core;
using ElnoTix.Util;
using UnboundLib;
using UnityEngine;
using Visuals = ElnoTix.Util.Visuals;

namespace ElnoTix.Sections.TheFinals;

// The in-flight shell of the low grav rocket launcher. It flies ballistically (accelerating, then
// sagging under its own reduced gravity) and, on the owner's machine, calls the blast when it hits
// cover or an enemy, runs out of life or leaves the map.
public class TfRocket : MonoBehaviour
{
    private static readonly List<TfRocket> Live = new List<TfRocket>();

    private Player owner;
    private int id;
    private bool isOwner;
    private bool boomed;

    private Vector2 pos;
    private Vector2 dir;
    private float age;
    private float smoke;

    private float life;
    private float top;

    private SpriteRenderer body;
    private SpriteRenderer flame;

    private const float Radius = 0.22f;     // collision radius of the shell
    private const float StartSpeed = 14f;   // muzzle exit speed, before the acceleration builds
    private const float RampTime = 0.35f;   // seconds to reach the top speed
    private const float Drop = 2.5f;        // the low grav part: downward acceleration while in flight

    internal static void Spawn(Player owner, int id, Vector2 from, Vector2 dir)
    {
        TfRocket r = new GameObject("GV_TfRocket").AddComponent<TfRocket>();
        r.owner = owner;
        r.id = id;
        r.isOwner = Players.IsLocal(owner.data);
        r.pos = from;
        // A zero or near-zero aim would normalize to garbage, so the shell falls back to flying
        // right.
        r.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right;
        // Life and top speed are floored so a bad config value can't give a shell that dies at
        // once or crawls.
        r.life = Mathf.Max(0.3f, TfConfig.RpgLife.Value);
        r.top = Mathf.Max(5f, TfConfig.RpgSpeed.Value);

        r.flame = Fx.MakeSprite("GV_TfRocketFlame", Visuals.GlowSprite, TfColors.A(TfColors.Orange, 0.9f), 16);
        r.body = Fx.MakeSprite("GV_TfRocketBody", Fx.Sprite("tf_rocket") ?? Visuals.DotSprite, Color.white, 17);
        Live.Add(r);
        r.Place(r.top * 0.4f);
    }

    // Ends the shell with this owner and id once its blast went off.
    internal static void Remove(int ownerID, int id)
    {
        // Iterates a copy because Destroy triggers OnDestroy, which removes from Live mid-loop.
        foreach (TfRocket r in Live.ToArray())
        {
            if (r == null || r.owner == null || r.owner.playerID != ownerID || r.id != id)
            {
                continue;
            }
            // Set before Destroy so a same-frame Update on this shell won't fire a second blast.
            r.boomed = true;
            Destroy(r.gameObject);
        }
    }

    internal static void ClearAll()
    {
        foreach (TfRocket r in Live.ToArray())
        {
            if (r != null)
            {
                Destroy(r.gameObject);
            }
        }
        Live.Clear();
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        age += dt;
        // Non-owner copies never blast themselves; they wait for the owner's RPC, and only expire
        // 1.5 s past life if that RPC never arrives.
        if (owner == null || boomed || (!isOwner && age > life + 1.5f))
        {
            Destroy(gameObject);
            return;
        }

        // Speed ramps linearly from 14 to the top speed over 0.35 s, e.g. with top 30 at age 0.175
        // s it is 22.
        float speed = Mathf.Lerp(StartSpeed, top, Mathf.Clamp01(age / RampTime));
        // The fall term grows with age, so at 2 s the shell sinks 5 units per second on top of its
        // heading.
        Vector2 vel = dir * speed + Vector2.down * Drop * age;
        Vector2 move = vel * dt;

        // Hard cover stops it: cast along the way (the world pile only, never players).
        bool hitCover = false;
        // The cast reaches one radius past the step so the shell's edge, not its centre, meets the
        // wall.
        if (move.magnitude > 0.00001f &&
            Technique.CastTerrainHit(pos, move / move.magnitude, move.magnitude + Radius, out Vector2 hitPos, out Vector2 hitNormal))
        {
            // Backed off 0.1 units along the path so the blast point sits in front of the surface,
            // not inside it.
            pos = hitPos - (move / move.magnitude) * 0.1f;
            hitCover = true;
        }
        else
        {
            pos += move;
        }

        // Only the owner decides the blast; the 8-unit margin lets a shell leave the visible map
        // before it counts as gone.
        if (isOwner && (hitCover || age >= life || TouchesEnemy() || !MapBounds.Contains(pos, 8f)))
        {
            boomed = true;
            // Run locally first, then sent to the others, so every machine runs the same blast
            // with the owner's position.
            TfRpg.RPCA_TfRpgBoom(owner.playerID, id, pos.x, pos.y);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(TfRpg), "RPCA_TfRpgBoom", owner.playerID, id, pos.x, pos.y);
            }
            return;
        }

        // Only non-owners reach here after hitting cover; they freeze there until the blast RPC
        // removes them.
        if (hitCover)
        {
            // A shell that ran into cover stops where it hit.
            dir = Vector2.zero;
        }
        Place(speed);
        smoke -= dt;
        if (smoke <= 0f)
        {
            // A smoke puff every 0.03 s, spawned 0.4 units behind along the travel direction.
            smoke = 0.03f;
            Fx.Drift(Visuals.GlowSprite, pos - vel.normalized * 0.4f, UnityEngine.Random.insideUnitCircle * 0.6f,
                0.45f, TfColors.Smoke, 0.7f, 0f, 12);
        }
    }

    private bool TouchesEnemy()
    {
        foreach (Player player in TfNet.Enemies(owner))
        {
            // The extra 0.15 gives a little contact slack beyond both radii.
            if (Vector2.Distance(player.transform.position, pos) <= Players.Radius(player) + Radius + 0.15f)
            {
                return true;
            }
        }
        return false;
    }

    // Sprite to the ballistic heading, so the shell tips over as it falls.
    private void Place(float speed)
    {
        // Recomputes the same velocity as Update so the sprite points along the current ballistic
        // path.
        Vector2 vel = dir * speed + Vector2.down * Drop * age;
        float deg = vel.sqrMagnitude > 0.01f ? Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg : 0f;
        Vector3 at = new Vector3(pos.x, pos.y, 0f);
        body.transform.position = at;
        body.transform.rotation = Quaternion.Euler(0f, 0f, deg);
        body.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
        Vector2 back = pos - (vel.sqrMagnitude > 0.01f ? vel.normalized : Vector2.right) * 0.55f;
        flame.transform.position = new Vector3(back.x, back.y, 0f);
        // Flame scale flickers between 0.45 and 0.95.
        flame.transform.localScale = Vector3.one * (0.7f + 0.25f * Mathf.Sin(age * 60f));
    }

    private void OnDestroy()
    {
        // Runs for every removal path, keeping Live free of dead shells and destroying the
        // detached sprites.
        Live.Remove(this);
        if (body != null)
        {
            Destroy(body.gameObject);
        }
        if (flame != null)
        {
            Destroy(flame.gameObject);
        }
    }
}
