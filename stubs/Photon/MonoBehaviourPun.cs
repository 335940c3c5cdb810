// Stand-in for Photon PUN (Photon.Pun): MonoBehaviourPun, MonoBehaviourPunCallbacks and DefaultPool.
// Not Photon's code; written from the scripts' calls.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    /// <summary>A script with quick access to the PhotonView of its GameObject.</summary>
    public class MonoBehaviourPun : MonoBehaviour
    {
        private PhotonView _photonView;

        /// <summary>The PhotonView of this GameObject (looked up once, then kept), or null.</summary>
        public PhotonView photonView
        {
            get
            {
                if (_photonView == null) _photonView = GetComponent<PhotonView>();
                return _photonView;
            }
        }
    }

    /// <summary>
    /// A script that receives PUN's callbacks while it is enabled: it registers in OnEnable and leaves
    /// in OnDisable, so overrides must call the base methods.
    /// </summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnEnable() => PhotonServer.AddTarget(this);

        public virtual void OnDisable() => PhotonServer.RemoveTarget(this);

        #region Callbacks

        /// <summary>Connected to the server (ConnectUsingSettings).</summary>
        public virtual void OnConnectedToMaster()
        {
        }

        public virtual void OnDisconnected(DisconnectCause cause)
        {
        }

        /// <summary>Answer to GetCustomRoomList.</summary>
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList)
        {
        }

        /// <summary>This client created a room (OnJoinedRoom follows).</summary>
        public virtual void OnCreatedRoom()
        {
        }

        public virtual void OnCreateRoomFailed(short returnCode, string message)
        {
        }

        public virtual void OnJoinedRoom()
        {
        }

        public virtual void OnPlayerEnteredRoom(Player newPlayer)
        {
        }

        public virtual void OnPlayerLeftRoom(Player otherPlayer)
        {
        }

        public virtual void OnMasterClientSwitched(Player newMasterClient)
        {
        }

        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
        {
        }

        #endregion
    }

    /// <summary>Where PhotonNetwork finds prefabs by name: ResourceCache first, else Resources (then cached).</summary>
    public class DefaultPool
    {
        public readonly Dictionary<string, GameObject> ResourceCache = new Dictionary<string, GameObject>();

        internal GameObject Find(string prefabId)
        {
            if (ResourceCache.TryGetValue(prefabId, out var prefab) && prefab != null) return prefab;
            prefab = Resources.Load<GameObject>(prefabId);
            if (prefab != null) ResourceCache[prefabId] = prefab;
            return prefab;
        }
    }
}
