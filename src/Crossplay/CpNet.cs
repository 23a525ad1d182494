using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using ElnoTix.Core;
using ElnoTix.Util;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ElnoTix.Sections.Crossplay;

// Shared combat plumbing. Every modded player in a Crossplay match applies its realm's effect to its
// own actions on itself, so damage and control of the hostile player is relayed to that player's own
// client as an RPC: exactly the pattern Marvel and One Piece use. Cosmetics stay local.
[SuppressMessage("Blocker", "RPC003:RegisterRPCs", Justification = "handlers are found by method name")]
public static class CpNet
{
    private static int idCounter;

    /// <summary>
    /// Packs the owner into the millions: player 3's fifth id is 3000005. The counter wraps every
    /// million, and a null owner shares the block with player 0.
    /// </summary>
    internal static int NextId(Player owner) => (owner != null ? owner.playerID : 0) * 1000000 + (++idCounter % 1000000);

    /// <summary>
    /// Inactive objects count as dead here, so a player hidden between rounds is never targeted,
    /// healed or relayed to.
    /// </summary>
    internal static bool Alive(Player p) => p != null && p.data != null && !p.data.dead && p.gameObject.activeInHierarchy;

    /// <summary>
    /// Same-team players and the caller itself are never enemies; a null caller has none.
    /// </summary>
    internal static bool IsEnemy(Player me, Player other) =>
        me != null && Alive(other) && other != me && other.teamID != me.teamID;

    // A blocking target is immune: Parry, Crossguard, Shield Saw and the One Piece
    // guard all route through Blocking(), and one branch means a friendly block never eats damage.
    internal static bool Blocking(Player p) => p != null && p.data != null && p.data.block != null && p.data.block.IsBlocking();

    // --- the local player's own picture of who is against it -----------------------------------

    /// <summary>Living players on another team.</summary>
    internal static List<Player> Enemies(Player me)
    {
        List<Player> list = [];
        // Before a match has a player manager this yields an empty list rather than throwing, so
        // callers can loop unguarded.
        if (PlayerManager.instance == null || PlayerManager.instance.players == null)
        {
            return list;
        }
        foreach (Player p in PlayerManager.instance.players)
        {
            if (IsEnemy(me, p))
            {
                list.Add(p);
            }
        }
        return list;
    }

    /// <summary>Nothing in the way between two points: the walls, the floor.
    ///
    /// Bodies are not walls. A body between two points is a body in the way, and whether a shot can
    /// reach anyone behind it is the server's physics to settle — the same judgement every other
    /// projectile card already leaves to it. Refusing a shot here because something stands in it
    /// meant a shot could never report a hit at all, because the target always stood somewhere.</summary>
    internal static bool Clear(Vector2 a, Vector2 b)
    {
        Vector2 d = b - a;
        float dist = d.magnitude;
        // Points closer than 0.05 units count as clear without casting, which also avoids dividing
        // by a zero distance.
        if (dist < 0.05f)
        {
            return true;
        }
        Vector2 normal;
        // Allows 0.05 units of slack so a target touching a wall surface still counts as in the
        // clear.
        return Technique.CastTerrain(a, d / dist, dist, out normal) >= dist - 0.05f;
    }

    internal static Player Nearest(Player me, Vector2 from, float range, bool needSight)
    {
        Player best = null;
        // Compared as squared distances to avoid a square root per foe; a foe exactly at range
        // still qualifies.
        float bestD = range * range;
        foreach (Player p in Enemies(me))
        {
            // Only what this client can actually see. A foe standing in the fog of Nox's heart is not
            // standing near you, and you cannot know it is there.
            if (!BodyVisibility.Visible(p))
            {
                continue;
            }
            float d = ((Vector2)p.transform.position - from).sqrMagnitude;
            if (d > bestD)
            {
                continue;
            }
            // The sight test runs last because it is the only one that casts against terrain.
            if (needSight && !Clear(from, p.transform.position))
            {
                continue;
            }
            best = p;
            bestD = d;
        }
        return best;
    }

    /// <summary>
    /// Always returns a unit vector, falling back through live input, last input, character aim and
    /// finally right.
    /// </summary>
    internal static Vector2 Aim(Player p)
    {
        CharacterData data = p != null ? p.data : null;
        if (data == null)
        {
            return Vector2.right;
        }
        Vector2 d = data.input != null ? data.input.aimDirection : Vector2.zero;
        // Sprinting zeroes the live input; what you are aiming resumes when you stop.
        if (d.sqrMagnitude < 0.01f && data.input != null)
        {
            d = data.input.lastAimDirection;
        }
        if (d.sqrMagnitude < 0.01f)
        {
            d = data.aimDirection;
        }
        if (d.sqrMagnitude < 0.01f)
        {
            d = Vector2.right;
        }
        return d.normalized;
    }

    internal static Gun GunOf(Player p) =>
        p != null && p.data != null && p.data.weaponHandler != null ? p.data.weaponHandler.gun : null;

    // How much this round's gun amplifies what that player deals:
    // a Marvel or Dark Souls card in one hand multiplies every slam, bolt, blast and kunai this
    // player throws, locally and on the foe's screen alike. Clamped so a stack of DmgMult cards
    // cannot make a blast one-shot the world.
    internal static float Scale(Player p) => Mathf.Clamp(Technique.DamageScale(GunOf(p)), 0.4f, 3.5f);

    // --- sending --------------------------------------------------------------------------------

    /// <summary>Hurt a foe. Returns whether the blow landed. A blocking target is immune:
    /// Parry, Crossguard and Shield Saw all block here.</summary>
    internal static bool Damage(Player dealer, Player target, Vector2 dir, float amount)
    {
        if (!Alive(target) || amount <= 0f || target.data.healthHandler == null)
        {
            return false;
        }
        if (Blocking(target))
        {
            return false;
        }
        // A zero direction becomes straight up so the damage vector is never zero length.
        Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
        target.data.healthHandler.CallTakeDamage(d * amount, (Vector2)target.transform.position, null, dealer, true);
        return true;
    }

    internal static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");

    /// <summary>Fling a foe: its own client sets its stored velocity and keeps it flying for a
    /// while.</summary>
    internal static void Knock(Player target, Vector2 velocity, float flying)
    {
        // Negligible pushes send nothing over the network.
        if (target == null || velocity.sqrMagnitude < 0.0001f)
        {
            return;
        }
        // Applied locally first, then relayed; the handler itself drops every copy that does not
        // reach the target's own client.
        CpRpcKnock(target.playerID, velocity.x, velocity.y, flying);
        if (Players.Networked)
        {
            NetworkingManager.RPC_Others(typeof(CpNet), nameof(CpRpcKnock), target.playerID, velocity.x, velocity.y, flying);
        }
    }

    [UnboundRPC]
    public static void CpRpcKnock(int playerID, float vx, float vy, float flying)
    {
        Player target = Players.ById(playerID);
        // Only the target's own client writes its velocity; blocking also cancels a knock that
        // arrives after the block started.
        if (!Alive(target) || !Players.IsLocal(target.data) || Blocking(target))
        {
            return;
        }
        try
        {
            PlayerVelocity pv = target.data.playerVel;
            if (VelocityField != null && pv != null)
            {
                Vector2 cur = (Vector2)VelocityField.GetValue(pv);
                Vector2 push = new(vx, vy);
                // Keep the part of the body's own motion that runs with the blow, capped at 8 units.
                float along = Mathf.Max(0f, Vector2.Dot(cur, push.normalized));
                VelocityField.SetValue(pv, push + push.normalized * Mathf.Min(along, 8f));
            }
            if (target.data.healthHandler != null)
            {
                // Max, not add, so overlapping knocks never extend each other's flight time.
                target.data.healthHandler.flyingFor = Mathf.Max(target.data.healthHandler.flyingFor, flying);
            }
        }
        catch (Exception e)
        {
            CpLog.Warn("knock", $"Knockback failed: {e.Message}");
        }
    }

    internal static void Daze(Player target, float seconds)
    {
        if (!Alive(target) || seconds <= 0f)
        {
            return;
        }
        CpRpcDaze(target.playerID, seconds);
        if (Players.Networked)
        {
            NetworkingManager.RPC_Others(typeof(CpNet), nameof(CpRpcDaze), target.playerID, seconds);
        }
    }

    [UnboundRPC]
    public static void CpRpcDaze(int playerID, float seconds)
    {
        Player target = Players.ById(playerID);
        if (!Alive(target))
        {
            return;
        }
        // Any stun is capped at 2 seconds whatever the sender asked; Hold itself ignores non-local
        // players.
        CpInputLock.Hold(target, Mathf.Clamp(seconds, 0f, 2f));
    }

    internal static void Silence(Player target, float seconds)
    {
        if (!Alive(target) || seconds <= 0f)
        {
            return;
        }
        CpRpcSilence(target.playerID, seconds);
        if (Players.Networked)
        {
            NetworkingManager.RPC_Others(typeof(CpNet), nameof(CpRpcSilence), target.playerID, seconds);
        }
    }

    [UnboundRPC]
    public static void CpRpcSilence(int playerID, float seconds)
    {
        Player target = Players.ById(playerID);
        if (!Alive(target) || target.data.silenceHandler == null)
        {
            return;
        }
        try
        {
            // The game's own path, not a flag of our own: SilenceHandler.IsSilenced drives both the
            // firing gate and its UI.
            target.data.silenceHandler.RPCA_AddSilence(Mathf.Clamp(seconds, 0f, 2f));
        }
        catch (Exception e)
        {
            CpLog.Warn("silence", $"Silence failed: {e.Message}");
        }
    }

    /// <summary>Heal a player by an absolute amount, on its own client (enemies have no
    /// networked health — the victim's own client heals itself).</summary>
    internal static void Heal(Player p, float amount)
    {
        if (!Alive(p) || amount <= 0f)
        {
            return;
        }
        // Unlike Knock and Daze, the handler does not check locality, so every client that
        // receives it calls Heal.
        CpRpcHeal(p.playerID, amount);
        if (Players.Networked)
        {
            NetworkingManager.RPC_Others(typeof(CpNet), nameof(CpRpcHeal), p.playerID, amount);
        }
    }

    [UnboundRPC]
    public static void CpRpcHeal(int playerID, float amount)
    {
        Player p = Players.ById(playerID);
        if (!Alive(p) || p.data.healthHandler == null)
        {
            return;
        }
        try
        {
            p.data.healthHandler.Heal(amount);
        }
        catch (Exception e)
        {
            CpLog.Warn("heal", $"Heal failed: {e.Message}");
        }
    }

    private static readonly FieldInfo GunAmmoField = AccessTools.Field(typeof(Gun), "gunAmmo");

    /// <summary>Top up a player's clip.</summary>
    internal static bool Reload(Player p)
    {
        try
        {
            Gun gun = GunOf(p);
            // The private gunAmmo field is tried first; the child lookup below covers a missing
            // field or a null value.
            GunAmmo ammo = gun != null && GunAmmoField != null ? GunAmmoField.GetValue(gun) as GunAmmo : null;
            if (ammo == null && gun != null)
            {
                // Fall back to the gun's own child: ammo lives beside the shooting component.
                ammo = gun.GetComponentInChildren<GunAmmo>();
            }
            if (ammo == null)
            {
                return false;
            }
            // Returns true once a GunAmmo was found and reloaded, not whether the clip changed.
            ammo.ReloadAmmo(true);
            return true;
        }
        catch (Exception e)
        {
            CpLog.Warn("reload", $"Reload failed: {e.Message}");
            return false;
        }
    }

    /// <summary>Splash on every foe near a point. <paramref name="launch"/> tosses them outward and
    /// up. Returns how many foes were struck.</summary>
    internal static int Blast(Player owner, Vector2 at, float radius, float damage, float launch)
    {
        int struck = 0;
        foreach (Player p in Enemies(owner))
        {
            Vector2 d = (Vector2)p.transform.position - at;
            float dist = d.magnitude;
            // Measured from the body's edge, not its centre.
            if (dist - Players.Radius(p) > radius)
            {
                continue;
            }
            // Walls: a blast beyond close range does not hit a foe on the far side of one.
            if (!Clear(at, p.transform.position) && dist > 1.2f)
            {
                continue;
            }
            Vector2 dir = dist > 0.05f ? d / dist : Vector2.up;
            // Damage falls linearly from full at the centre to 55% at the edge: half the radius
            // out deals 77.5%.
            float falloff = Mathf.Lerp(1f, 0.55f, Mathf.Clamp01(dist / Mathf.Max(0.1f, radius)));
            // A blocked foe is neither counted nor launched.
            if (!Damage(owner, p, dir, damage * falloff))
            {
                continue;
            }
            struck++;
            if (launch > 0f)
            {
                // The launch tilts upward by 0.45 before normalising, and scales with the same
                // falloff as the damage.
                Knock(p, (dir + Vector2.up * 0.45f).normalized * launch * falloff, 0.4f);
            }
        }
        return struck;
    }
}
