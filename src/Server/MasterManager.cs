using GameManagement;
using Photon.Pun;
using UnityEngine;

namespace Server
{
    /// <summary>
    /// Entry point for networked play: the connection settings, and spawning and removing room
    /// objects so that every client sees the same ones.
    /// </summary>
    public static class MasterManager
    {
        private static GameSettings _gameSettings;

        public static GameSettings GameSettings
        {
            get
            {
                if (!_gameSettings) _gameSettings = ScriptableObject.CreateInstance<GameSettings>();
                return _gameSettings;
            }
        }

        /// <summary>
        /// Spawns a room object from the prefab, with the parent's view id as its one
        /// instantiation datum; OnPhotonInstantiate on the new object uses it to find its parent.
        /// </summary>
        public static void NetworkInstantiateSceneObjects(int parentViewId, GameObject prefab, Vector3 position, Quaternion rotation)
        {
            // Room objects are found by prefab name, so the prefab is cached under that name first.
            if (PhotonNetwork.PrefabPool is DefaultPool pool && !pool.ResourceCache.ContainsKey(prefab.name))
                pool.ResourceCache.Add(prefab.name, prefab);

            PhotonNetwork.InstantiateRoomObject(prefab.name, position, rotation, 0, new object[] {parentViewId});
        }

        /// <summary>
        /// Asks the master to destroy a networked object, through GameManager's RPC_NetworkDestroy.
        /// </summary>
        public static void NetworkDestroy(GameObject obj)
        {
            GameManager.Instance.photonView.RPC("RPC_NetworkDestroy", RpcTarget.MasterClient,
                obj.GetComponent<PhotonView>().ViewID);
        }
    }
}
