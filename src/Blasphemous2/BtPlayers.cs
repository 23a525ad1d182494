using System.Collections.Generic;
using ElnoTix.Util;
using UnityEngine;

namespace ElnoTix.Sections.Blasphemous2
{
    /// <summary>
    /// Player lookups the section shares.
    /// </summary>
    internal static class BtPlayers
    {
        /// <summary>All players, nulls filtered.</summary>
        internal static IEnumerable<Player> All()
        {
            // Deferred: nothing runs until enumerated, so the null checks and the copy happen at
            // iteration time.
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null)
            {
                yield break;
            }
            // A copy: the list may change while callbacks run.
            foreach (Player p in new List<Player>(pm.players))
            {
                if (p != null)
                {
                    yield return p;
                }
            }
        }

        /// <summary>
        /// An opponent to the caster: another living, active player on a
        /// different team.
        /// </summary>
        internal static bool IsEnemy(Player me, Player other)
        {
            // activeInHierarchy excludes players whose object is switched off even if not flagged
            // dead.
            return me != null && other != null && other != me && other.data != null &&
                !other.data.dead && other.teamID != me.teamID &&
                other.gameObject.activeInHierarchy;
        }

        /// <summary>Whether a player blocked within the last 0.3 seconds.</summary>
        internal static bool Blocking(Player p)
        {
            // A 0.3 s window after a block, so a launch or check landing just after the block
            // still counts.
            return p != null && p.data != null && p.data.block != null &&
                p.data.block.sinceBlock < 0.3f;
        }

        /// <summary>A player's current gun (can be null), via the weapon handler.</summary>
        internal static Gun GunOf(Player p)
        {
            return p != null && p.data != null && p.data.weaponHandler != null ?
                p.data.weaponHandler.gun : null;
        }
    }
}
