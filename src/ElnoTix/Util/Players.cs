using Photon.Pun;
using UnityEngine;

namespace ElnoTix.Util
{
    internal static class Players
    {
        // Online and in a room: only then do RPCs reach anyone else.
        internal static bool Networked { get { return !PhotonNetwork.OfflineMode && PhotonNetwork.InRoom; } }

        internal static Player ById(int id)
        {
            return PlayerManager.instance != null ? PlayerManager.instance.players.Find(p => p != null && p.playerID == id) : null;
        }

        // This client owns the player.
        internal static bool IsLocal(this CharacterData data)
        {
            return data != null && (data.view == null || data.view.IsMine);
        }

        // Body radius in world units.
        internal static float Radius(this Player p)
        {
            if (p == null) return 0.5f;
            var c = p.GetComponent<CircleCollider2D>();
            return (c != null ? c.radius : 0.5f) * Mathf.Abs(p.transform.lossyScale.x);
        }
    }
}
