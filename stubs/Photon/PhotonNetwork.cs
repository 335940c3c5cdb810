// Stand-in for Photon PUN (Photon.Pun): PhotonNetwork, the one client of the loopback server in PhotonServer.cs.
// Not Photon's code; written from the scripts' calls. Operations are answered on a later frame (Engine.Frame),
// in call order; network instantiation and RPCs run at once.
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Photon.Pun
{
    /// <summary>The local client: connection, lobby, rooms, players, scene loading and network objects.</summary>
    public static class PhotonNetwork
    {
        private static bool _connecting;
        private static bool _joining;
        private static bool _leaving;
        private static bool _lobbyBeforeRoom;

        static PhotonNetwork() => PhotonServer.Init();

        #region Settings and state

        public static int SendRate { get; set; } = 30;
        public static int SerializationRate { get; set; } = 10;
        public static bool AutomaticallySyncScene { get; set; }
        public static string GameVersion { get; set; }

        public static string NickName
        {
            get => LocalPlayer.NickName;
            set => LocalPlayer.NickName = value;
        }

        /// <summary>Where Instantiate finds prefabs by name.</summary>
        public static DefaultPool PrefabPool { get; set; } = new DefaultPool();

        public static bool IsConnected { get; private set; }

        /// <summary>In the lobby of JoinLobby; left while in a room, back after leaving it.</summary>
        public static bool InLobby { get; private set; }

        public static Room CurrentRoom { get; private set; }
        public static Player LocalPlayer { get; private set; } = new Player(-1, "");
        public static Player MasterClient => CurrentRoom?.MasterClient;
        public static bool IsMasterClient => CurrentRoom != null && Equals(CurrentRoom.MasterClient, LocalPlayer);

        /// <summary>The players of the current room by actor number (none outside rooms).</summary>
        public static Player[] PlayerList =>
            CurrentRoom == null ? new Player[0] : CurrentRoom.Players.Values.OrderBy(p => p.ActorNumber).ToArray();

        #endregion

        #region Connection and lobby

        /// <summary>Connects; OnConnectedToMaster follows.</summary>
        public static bool ConnectUsingSettings()
        {
            if (IsConnected || _connecting) return Refuse("ConnectUsingSettings: already connected.");
            _connecting = true;
            PhotonServer.Enqueue(() =>
            {
                if (!_connecting) return;
                _connecting = false;
                IsConnected = true;
                PhotonServer.Raise(t => t.OnConnectedToMaster());
            });
            return true;
        }

        /// <summary>Leaves any room and disconnects; OnDisconnected(DisconnectByClientLogic) follows.</summary>
        public static void Disconnect()
        {
            if (IsConnected || _connecting) PhotonServer.Enqueue(() => Drop(DisconnectCause.DisconnectByClientLogic));
        }

        /// <summary>Joins the default lobby.</summary>
        public static bool JoinLobby()
        {
            if (!IsConnected || CurrentRoom != null || _joining || InLobby) return false;
            PhotonServer.Enqueue(() => InLobby = IsConnected && CurrentRoom == null);
            return true;
        }

        /// <summary>
        /// Asks (outside rooms) for the rooms of an SQL lobby whose lobby-listed properties meet the
        /// filter, e.g. "C0 = 3"; OnRoomListUpdate answers.
        /// </summary>
        public static bool GetCustomRoomList(TypedLobby typedLobby, string sqlLobbyFilter)
        {
            if (!IsConnected || CurrentRoom != null || typedLobby?.Type != LobbyType.SqlLobby)
                return Refuse("GetCustomRoomList: needs a connection, no room and an SQL lobby.");
            var filter = PhotonServer.ParseFilter(sqlLobbyFilter);
            PhotonServer.Enqueue(() =>
            {
                if (!IsConnected || CurrentRoom != null) return;
                var rooms = PhotonServer.RoomList(typedLobby, filter, true);
                PhotonServer.Raise(t => t.OnRoomListUpdate(rooms));
            });
            return true;
        }

        #endregion

        #region Rooms

        /// <summary>
        /// Joins the open, not full room of that name (OnJoinedRoom), or creates it, this client as its
        /// master (OnCreatedRoom, then OnJoinedRoom); a room of that name that is closed or full gives
        /// OnCreateRoomFailed.
        /// </summary>
        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
        {
            if (!CanEnterRoom(roomName)) return false;
            var created = new Room(roomName, roomOptions ?? new RoomOptions(), typedLobby);
            _joining = true;
            PhotonServer.Enqueue(() =>
            {
                _joining = false;
                if (!IsConnected || CurrentRoom != null) return;
                var room = PhotonServer.FindRoom(roomName);
                if (room == null)
                {
                    PhotonServer.AddRoom(created);
                    Enter(created);
                    PhotonServer.Raise(t => t.OnCreatedRoom());
                    PhotonServer.Raise(t => t.OnJoinedRoom());
                }
                else if (room.CanJoin)
                {
                    Enter(room);
                    PhotonServer.Raise(t => t.OnJoinedRoom());
                }
                else PhotonServer.Raise(t => t.OnCreateRoomFailed(32766, $"Room '{roomName}' exists and is closed or full."));
            });
            return true;
        }

        /// <summary>Joins an existing open, not full room (OnJoinedRoom).</summary>
        public static bool JoinRoom(string roomName)
        {
            if (!CanEnterRoom(roomName)) return false;
            _joining = true;
            PhotonServer.Enqueue(() =>
            {
                _joining = false;
                if (!IsConnected || CurrentRoom != null) return;
                var room = PhotonServer.FindRoom(roomName);
                if (room == null || !room.CanJoin)
                {
                    Debug.LogError($"PhotonNetwork.JoinRoom: no open room '{roomName}' with a free place.");
                    return;
                }
                Enter(room);
                PhotonServer.Raise(t => t.OnJoinedRoom());
            });
            return true;
        }

        /// <summary>Leaves the current room, back to the lobby the client was in.</summary>
        public static bool LeaveRoom()
        {
            if (CurrentRoom == null || _leaving) return false;
            _leaving = true;
            PhotonServer.Enqueue(() =>
            {
                _leaving = false;
                if (CurrentRoom == null) return;
                ExitRoom();
                InLobby = _lobbyBeforeRoom;
            });
            return true;
        }

        /// <summary>
        /// Merges into the local player's properties (a null value removes its key). In a room the change
        /// goes through the server and comes back with OnPlayerPropertiesUpdate; at once and silently when
        /// the room does not broadcast property changes to all.
        /// </summary>
        public static bool SetPlayerCustomProperties(Hashtable customProperties)
        {
            if (customProperties == null) return false;
            var changes = customProperties.Copy();
            var player = LocalPlayer;
            if (CurrentRoom == null || !CurrentRoom.BroadcastPropsChangeToAll)
            {
                player.Merge(changes);
                return true;
            }
            PhotonServer.Enqueue(() =>
            {
                player.Merge(changes);
                if (CurrentRoom != null) PhotonServer.Raise(t => t.OnPlayerPropertiesUpdate(player, changes));
            });
            return true;
        }

        public static void LoadLevel(string levelName) => SceneManager.LoadScene(levelName);

        private static bool CanEnterRoom(string roomName)
        {
            if (IsConnected && CurrentRoom == null && !_joining && !string.IsNullOrEmpty(roomName)) return true;
            return Refuse("entering a room needs a connection, a room name, no room and no join under way.");
        }

        private static void Enter(Room room)
        {
            _lobbyBeforeRoom = InLobby;
            InLobby = false;
            room.Add(LocalPlayer);
            CurrentRoom = room;
        }

        /// <summary>Takes the local player out of its room; an empty room is gone.</summary>
        private static void ExitRoom()
        {
            var room = CurrentRoom;
            if (room == null) return;
            room.Remove(LocalPlayer);
            if (room.PlayerCount == 0) PhotonServer.RemoveRoom(room);
            LocalPlayer.ActorNumber = -1;
            CurrentRoom = null;
        }

        /// <summary>The connection ends (client's or server's doing): out of room and lobby, OnDisconnected.</summary>
        internal static void Drop(DisconnectCause cause)
        {
            if (!IsConnected && !_connecting) return;
            ExitRoom();
            IsConnected = _connecting = _joining = _leaving = InLobby = _lobbyBeforeRoom = false;
            PhotonServer.Raise(t => t.OnDisconnected(cause));
        }

        private static bool Refuse(string why)
        {
            Debug.LogError("PhotonNetwork." + why);
            return false;
        }

        #endregion

        #region Network objects

        /// <summary>Instantiates a prefab (by name) owned by the local player; in a room only.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (CurrentRoom != null) return NetworkInstantiate(prefabName, position, rotation, data, LocalPlayer);
            Refuse($"Instantiate({prefabName}): only in a room.");
            return null;
        }

        /// <summary>Instantiates a prefab (by name) owned by the room; by the master client only.</summary>
        public static GameObject InstantiateRoomObject(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (IsMasterClient) return NetworkInstantiate(prefabName, position, rotation, data, null);
            Refuse($"InstantiateRoomObject({prefabName}): only the master client can.");
            return null;
        }

        /// <summary>Destroys a networked object this client owns (the master: any).</summary>
        public static void Destroy(GameObject targetGo)
        {
            if (targetGo == null) return;
            var view = targetGo.GetComponent<PhotonView>();
            if (view != null && CurrentRoom != null && (view.IsMine || IsMasterClient)) Object.Destroy(targetGo);
            else Refuse($"Destroy({targetGo.name}): not a networked object this client may destroy.");
        }

        public static PhotonView GetPhotonView(int viewID) => PhotonView.Find(viewID);

        /// <summary>
        /// Copies the prefab while it is held inactive, so that the copy's PhotonViews get id, owner and
        /// data before their Awake; then activates the copy and calls OnPhotonInstantiate on its scripts.
        /// </summary>
        private static GameObject NetworkInstantiate(string prefabName, Vector3 position, Quaternion rotation, object[] data, Player owner)
        {
            var prefab = PrefabPool.Find(prefabName);
            if (prefab == null || prefab.GetComponent<PhotonView>() == null)
            {
                Refuse($"Instantiate: no prefab '{prefabName}' with a PhotonView in the pool or in Resources.");
                return null;
            }
            // A scene object used as template is not held (its copy wakes before it gets its identity).
            var hold = prefab.IsPrefab && prefab.activeSelf;
            if (hold) prefab.SetActive(false);
            GameObject copy;
            try
            {
                copy = Object.Instantiate(prefab, position, rotation);
            }
            finally
            {
                if (hold) prefab.SetActive(true);
            }
            void Identify(Transform node)
            {
                foreach (var view in node.gameObject._components.OfType<PhotonView>())
                {
                    view._ownerActorNr = owner?.ActorNumber ?? 0;
                    view.InstantiationData = data;
                    view.ViewID = PhotonServer.NewViewId();
                }
                for (var i = 0; i < node.childCount; i++) Identify(node.GetChild(i));
            }
            Identify(copy.transform);
            if (hold) copy.SetActive(true);
            var info = new PhotonMessageInfo(owner ?? MasterClient, copy.GetComponent<PhotonView>());
            foreach (var script in copy._components.OfType<IPunInstantiateMagicCallback>().ToArray()) script.OnPhotonInstantiate(info);
            return copy;
        }

        #endregion

        /// <summary>A fresh, disconnected client (Engine.Reset).</summary>
        internal static void ResetClient()
        {
            _connecting = _joining = _leaving = _lobbyBeforeRoom = false;
            IsConnected = InLobby = false;
            CurrentRoom = null;
            LocalPlayer = new Player(-1, "");
            SendRate = 30;
            SerializationRate = 10;
            AutomaticallySyncScene = false;
            GameVersion = null;
            PrefabPool.ResourceCache.Clear();
        }
    }
}
