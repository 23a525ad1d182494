/*
 * Shared targeting helpers for the warframe effects. IsEnemy filters players, and Nearest returns
 * the closest player that passes it within a range. AimOf turns a player's aim into a unit
 * direction, Scale gives a size factor for effects, and FreeSpot returns the first offset around a
 * point that is inside the map bounds and clear of terrain, or the centre with false.
 */
using ElnoTix.Core;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.Warframe
{
    internal static class WaAim
    {
        internal static bool IsEnemy(Player owner, Player p)
        {
            // A player counts as an enemy only if both players are non-null and distinct, and the
            // target has data, is alive, is active in the hierarchy and is on another team.
            return p != null && owner != null && p != owner && p.data != null && !p.data.dead &&
                p.gameObject.activeInHierarchy && p.teamID != owner.teamID;
        }

        internal static Player Nearest(Player owner, Vector2 from, float range)
        {
            if (PlayerManager.instance == null)
            {
                return null;
            }

            Player best = null;
            // min starts at range, so only players strictly closer than range can win. When two
            // players are at the same distance, the one earlier in the list is kept.
            float min = range;
            foreach (Player p in PlayerManager.instance.players)
            {
                if (!IsEnemy(owner, p))
                {
                    continue;
                }

                float d = Vector2.Distance(from, p.transform.position);
                if (d < min)
                {
                    best = p;
                    min = d;
                }
            }

            return best;
        }

        internal static Vector2 AimOf(Player p)
        {
            CharacterData data = p != null ? p.data : null;
            Vector2 a = data != null && data.input != null ? data.input.aimDirection : Vector2.zero;
            // Each fallback applies only below a squared length of 0.01 (a length of 0.1), in this
            // order: input aim, then last input aim, then the character's own aim, then right.
            if (a.sqrMagnitude < 0.01f && data != null && data.input != null)
            {
                a = data.input.lastAimDirection;
            }
            if (a.sqrMagnitude < 0.01f && data != null)
            {
                a = data.aimDirection;
            }
            if (a.sqrMagnitude < 0.01f)
            {
                a = Vector2.right;
            }

            return a.normalized;
        }

        internal static float Scale(Player p)
        {
            return p != null ? Mathf.Max(0.8f, Mathf.Abs(p.transform.lossyScale.x)) : 1f;
        }

        internal static bool FreeSpot(Vector2 center, Vector2[] offsets, float radius, out Vector2 spot)
        {
            foreach (Vector2 o in offsets)
            {
                Vector2 candidate = center + o;
                if (MapBounds.Contains(candidate, -1.2f) && !Technique.OverlapsTerrain(candidate, radius))
                {
                    spot = candidate;
                    return true;
                }
            }

            spot = center;
            return false;
        }
    }
}
