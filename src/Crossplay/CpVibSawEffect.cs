/*
 * Fires saw projectiles for a player from two triggers. OnBlocked runs when a block meets an
 * enemy's bullet and hurls a large saw back at the shooter. A cooldown gates it, and it shares
 * that cooldown with the shield saw. OnOwnerShot counts the owner's shots and flings a small saw
 * along the aim every Nth shot. Each throw spawns its bolt on the owner's client, paints the
 * cosmetic flash there, and sends that flash to other clients by RPC. ResetAll zeroes every
 * instance's counter and cooldown.
 */
using ElnoTix.Core;
using ElnoTix.Sections.Doom;
using ElnoTix.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace ElnoTix.Sections.Crossplay;

// Effect wiring for the realms whose effect is per shot rather than per round.

/// <summary>Vibranium Saw: a block against a foe's bullet hurls a saw back at the shooter, and every
/// few shots the owner flings a small saw along its aim.</summary>
public class CpVibSawEffect : CpShotTechnique
{
    private int shots;
    private float readyAt;

    internal static void ResetAll()
    {
        foreach (CpVibSawEffect effect in FindObjectsOfType<CpVibSawEffect>())
        {
            effect.shots = 0;
            effect.readyAt = 0f;
        }
    }

    internal void OnBlocked(DmShieldSawEffect saw, GameObject projectile)
    {
        if (!IsLocal || !Alive || Time.time < readyAt || projectile == null)
        {
            return;
        }
        ProjectileHit hit = projectile.GetComponent<ProjectileHit>();
        Player shooter = hit != null ? hit.ownPlayer : null;
        if (!CpNet.IsEnemy(player, shooter))
        {
            return;
        }
        // The cooldown never drops below 0.3s. A configured 0.1 still waits 0.3s.
        readyAt = Time.time + Mathf.Max(0.3f, CpCfg.VsCooldown.Value);
        if (saw != null)
        {
            // Copying the deadline puts the shield saw on the same cooldown as this throw.
            saw.readyAt = readyAt;
        }
        Vector2 from = transform.position;
        Vector2 dir = ((Vector2)shooter.transform.position - from).normalized;
        // If the shooter stands on the owner's position, normalizing gives zero, so the owner's
        // aim is used instead.
        if (dir.sqrMagnitude < 0.01f)
        {
            dir = AimOwner();
        }
        Vector2 spawn = Technique.Ahead(from, dir, Players.Radius(player) + 0.6f);
        // Damage is scaled by the owner's gun through CpNet.Scale.
        float damage = Mathf.Max(0f, CpCfg.VsSawDamage.Value) * CpNet.Scale(player);
        CpBolt.Fire(player, CpBolt.Saw, spawn, dir * Mathf.Max(8f, CpCfg.VsSawSpeed.Value), damage, shooter, 0f);
        // The local call paints this client, and RPC_Others paints every other client, so each
        // screen shows the flash once.
        CpRpcSawThrow(spawn.x, spawn.y, true);
        if (Players.Networked)
        {
            NetworkingManager.RPC_Others(typeof(CpVibSawEffect), nameof(CpRpcSawThrow), spawn.x, spawn.y, true);
        }
        CpLog.First("vibsaw", $"Vibranium Saw hurled at player {shooter.playerID} after a block.");
    }

    protected override void OnOwnerShot(Vector2 muzzle, Vector2 aim, float bulletDamage)
    {
        shots++;
        // The Max(1, …) prevents a modulo by zero. With a setting of 3, shots 3, 6 and 9 throw.
        if (shots % Mathf.Max(1, CpCfg.VsShotEvery.Value) != 0)
        {
            return;
        }
        Vector2 spawn = Technique.Ahead(transform.position, aim, Players.Radius(player) + 0.5f);
        float damage = Mathf.Max(0f, CpCfg.VsShotDamage.Value) * CpNet.Scale(player);
        CpBolt.Fire(player, CpBolt.ShotSaw, spawn, aim * Mathf.Max(8f, CpCfg.VsShotSpeed.Value), damage, null, 0f);
        CpRpcSawThrow(spawn.x, spawn.y, false);
        if (Players.Networked)
        {
            NetworkingManager.RPC_Others(typeof(CpVibSawEffect), nameof(CpRpcSawThrow), spawn.x, spawn.y, false);
        }
        CpLog.First("shotsaw", "Vibranium Saw: a shot flung its small saw for the first time.");
    }

    [UnboundRPC]
    public static void CpRpcSawThrow(float x, float y, bool big)
    {
        Vector2 at = new(x, y);
        Fx.Flash(at, big ? 2f : 1.3f, CpColors.A(CpColors.Star, 0.85f), 0.12f);
        Fx.Ring(at, 0.2f, big ? 2.2f : 1.4f, CpColors.A(CpColors.Steel, 0.9f), 0.2f);
        // The sound is skipped if the same name played within the default 0.08s gap.
        CpFx.Throttled("cp_saw", big ? 0.85f : 0.55f, big ? 1f : 1.2f);
    }
}
