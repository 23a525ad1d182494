// Stand-in for Photon PUN in offline mode: one local client owns every view.
using System.Collections.Generic;
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static bool OfflineMode = true;
        /// <summary>
        /// PUN reports true only while the client is in a room, but this stub's InRoom always gives
        /// true.
        /// </summary>
        public static bool InRoom { get { return true; } }
    }

    public class PhotonView : MonoBehaviour
    {
        private static readonly Dictionary<int, PhotonView> Views = new Dictionary<int, PhotonView>();
        private int viewID;

        public int ViewID
        {
            get { return viewID; }
            set { Views.Remove(viewID); viewID = value; Views[value] = this; }
        }

        public bool IsMine { get { return true; } }

        public static PhotonView Find(int viewID)
        {
            return Views.TryGetValue(viewID, out PhotonView v) && v != null ? v : null;
        }
    }
}
