// Stand-in for Photon's server (the host side of the Photon PUN stand-in): an in-process loopback server whose
// one client is PhotonNetwork. Not Photon's code. It answers on Engine.Frame and forgets everything on
// Engine.Reset; tests use its public members to play the other players.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    /// <summary>The server: rooms, answers queued for the client, callback targets and the view registry.</summary>
    public static class PhotonServer
    {
        /// <summary>View ids handed out start here; ids the host gives scene views should stay below.</summary>
        public const int FirstViewId = 1001;

        private static readonly List<Action> _queue = new List<Action>();
        private static readonly List<MonoBehaviourPunCallbacks> _targets = new List<MonoBehaviourPunCallbacks>();
        private static readonly List<Room> _rooms = new List<Room>();
        private static readonly Dictionary<int, PhotonView> _views = new Dictionary<int, PhotonView>();
        private static HashSet<string> _lastListed = new HashSet<string>();
        private static int _lastViewId = FirstViewId - 1;

        private static readonly Regex _comparison = new Regex(@"^\s*(\w+)\s*(<=|>=|<>|!=|=|<|>)\s*('[^']*'|-?\d+(?:\.\d+)?)\s*$");

        static PhotonServer()
        {
            Engine.Frame += Deliver;
            Engine.Resetting += Reset;
        }

        /// <summary>Touched by the client classes so that the static constructor has run.</summary>
        internal static void Init()
        {
        }

        #region Host side

        /// <summary>
        /// Lists a room made by others: in that lobby (null: the default one), with those properties
        /// (all shown in the lobby) and playerCount server players "Player 1"... (the first is master).
        /// </summary>
        public static Room ListRoom(string name, TypedLobby lobby, Hashtable lobbyProperties, int playerCount, byte maxPlayers)
        {
            if (string.IsNullOrEmpty(name) || FindRoom(name) != null) throw new InvalidOperationException($"Room name '{name}' is empty or taken.");
            if (playerCount < 1 || (maxPlayers != 0 && playerCount > maxPlayers)) throw new ArgumentOutOfRangeException(nameof(playerCount));
            var properties = lobbyProperties ?? new Hashtable();
            var room = new Room(name, new RoomOptions
            {
                MaxPlayers = maxPlayers,
                CustomRoomProperties = properties,
                CustomRoomPropertiesForLobby = properties.Keys.Select(k => k.ToString()).ToArray()
            }, lobby);
            for (var i = 1; i <= playerCount; i++) room.Add(new Player(0, "Player " + i));
            _rooms.Add(room);
            return room;
        }

        /// <summary>Takes a room off the server (not the client's own).</summary>
        public static void RemoveRoom(string name)
        {
            var room = FindRoom(name);
            if (room != null && room == PhotonNetwork.CurrentRoom) throw new InvalidOperationException("The client is in that room.");
            _rooms.Remove(room);
        }

        /// <summary>The visible rooms of a lobby whose lobby-listed properties meet the filter.</summary>
        public static List<RoomInfo> Query(TypedLobby lobby, string sqlLobbyFilter) => RoomList(lobby, ParseFilter(sqlLobbyFilter), false);

        /// <summary>A player joins the client's room: OnPlayerEnteredRoom.</summary>
        public static Player JoinPlayer(string nickName, Hashtable properties = null)
        {
            var room = ClientRoom();
            if (!room.CanJoin) throw new InvalidOperationException($"Room '{room.Name}' is closed or full.");
            var player = new Player(0, nickName);
            if (properties != null) player.Merge(properties);
            Enqueue(() =>
            {
                if (PhotonNetwork.CurrentRoom != room) return;
                if (!room.CanJoin)
                {
                    Debug.LogError($"PhotonServer: room '{room.Name}' is closed or full; {nickName} did not join.");
                    return;
                }
                room.Add(player);
                Raise(t => t.OnPlayerEnteredRoom(player));
            });
            return player;
        }

        /// <summary>A player leaves the client's room: OnPlayerLeftRoom, then OnMasterClientSwitched if it was the master.</summary>
        public static void LeavePlayer(Player player)
        {
            var room = ClientRoom();
            if (Equals(player, PhotonNetwork.LocalPlayer)) throw new InvalidOperationException("The local player leaves with PhotonNetwork.LeaveRoom.");
            Enqueue(() =>
            {
                if (PhotonNetwork.CurrentRoom != room || !IsIn(room, player)) return;
                var masterMoved = room.Remove(player);
                var master = room.MasterClient;
                Raise(t => t.OnPlayerLeftRoom(player));
                if (masterMoved) Raise(t => t.OnMasterClientSwitched(master));
            });
        }

        /// <summary>Hands the master role of the client's room to that player: OnMasterClientSwitched.</summary>
        public static void SwitchMaster(Player player)
        {
            var room = ClientRoom();
            Enqueue(() =>
            {
                if (PhotonNetwork.CurrentRoom != room || !IsIn(room, player) || room.MasterActor == player.ActorNumber) return;
                room.MasterActor = player.ActorNumber;
                Raise(t => t.OnMasterClientSwitched(player));
            });
        }

        /// <summary>A player of the room changes its properties: OnPlayerPropertiesUpdate.</summary>
        public static void SetPlayerProperties(Player player, Hashtable changes)
        {
            var copy = changes.Copy();
            Enqueue(() =>
            {
                player.Merge(copy);
                if (PhotonNetwork.CurrentRoom != null && IsIn(PhotonNetwork.CurrentRoom, player))
                    Raise(t => t.OnPlayerPropertiesUpdate(player, copy));
            });
        }

        /// <summary>An RPC another player sent reaches this client (arguments through the server).</summary>
        public static void ReceiveRpc(Player sender, PhotonView view, string methodName, params object[] args)
        {
            Enqueue(() =>
            {
                if (view != null && PhotonNetwork.CurrentRoom != null) view.Execute(methodName, args, sender, true);
            });
        }

        /// <summary>The server drops the client: OnDisconnected(cause).</summary>
        public static void DropClient(DisconnectCause cause) => Enqueue(() => PhotonNetwork.Drop(cause));

        /// <summary>The custom type PhotonPeer.RegisterType registered under that code.</summary>
        public static bool TryGetRegisteredType(byte code, out Type type, out SerializeMethod serialize, out DeserializeMethod deserialize)
        {
            var r = PhotonPeer.Find(code);
            type = r?.Type;
            serialize = r?.Serialize;
            deserialize = r?.Deserialize;
            return r != null;
        }

        /// <summary>Forgets rooms, queued answers, callback targets, views, custom types and the client's state.</summary>
        public static void Reset()
        {
            _queue.Clear();
            _targets.Clear();
            _rooms.Clear();
            _views.Clear();
            _lastListed = new HashSet<string>();
            _lastViewId = FirstViewId - 1;
            PhotonPeer.Clear();
            PhotonNetwork.ResetClient();
        }

        private static Room ClientRoom() => PhotonNetwork.CurrentRoom ?? throw new InvalidOperationException("The client is in no room.");

        private static bool IsIn(Room room, Player player) =>
            room.Players.TryGetValue(player.ActorNumber, out var seated) && ReferenceEquals(seated, player);

        #endregion

        #region Answers and callbacks

        internal static void Enqueue(Action answer) => _queue.Add(answer);

        /// <summary>Runs the answers queued before this frame, in order.</summary>
        private static void Deliver()
        {
            var due = _queue.ToArray();
            _queue.Clear();
            foreach (var answer in due) Guarded(answer);
        }

        /// <summary>Runs it as the engine runs scripts: what it throws is logged and kept in Engine.Errors.</summary>
        private static void Guarded(Action action) => Engine.Call(action, nameof(Action.Invoke));

        internal static void AddTarget(MonoBehaviourPunCallbacks target)
        {
            if (!_targets.Contains(target)) _targets.Add(target);
        }

        internal static void RemoveTarget(MonoBehaviourPunCallbacks target) => _targets.Remove(target);

        /// <summary>Calls back every script registered when the call starts.</summary>
        internal static void Raise(Action<MonoBehaviourPunCallbacks> callback)
        {
            foreach (var target in _targets.ToArray())
            {
                if (target != null) Guarded(() => callback(target));
            }
        }

        #endregion

        #region Rooms and lobby filters

        internal static Room FindRoom(string name) => _rooms.FirstOrDefault(r => r.Name == name);

        internal static void AddRoom(Room room) => _rooms.Add(room);

        internal static void RemoveRoom(Room room) => _rooms.Remove(room);

        /// <summary>
        /// The visible rooms of a lobby that meet the filter; for the client, the rooms of its previous list
        /// that are gone come back with RemovedFromList.
        /// </summary>
        internal static List<RoomInfo> RoomList(TypedLobby lobby, Func<Room, bool> filter, bool forClient)
        {
            var listed = _rooms.Where(r => r.IsVisible && r.PlayerCount > 0 && TypedLobby.Same(r.Lobby, lobby) && filter(r)).ToList();
            var list = listed.Select(r => new RoomInfo(r.Name, r.PlayerCount, r.MaxPlayers, false)).ToList();
            if (!forClient) return list;
            var names = new HashSet<string>(listed.Select(r => r.Name));
            list.AddRange(_lastListed.Where(n => !names.Contains(n)).Select(n => new RoomInfo(n, 0, 0, true)));
            _lastListed = names;
            return list;
        }

        /// <summary>
        /// An SQL-lobby filter: comparisons of lobby properties with numbers or 'text' (=, &lt;&gt;, !=, &lt;,
        /// &gt;, &lt;=, &gt;=) joined by AND and OR (AND first). Empty: every room.
        /// </summary>
        internal static Func<Room, bool> ParseFilter(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter)) return room => true;
            var anyOf = Regex.Split(filter, @"\s+OR\s+", RegexOptions.IgnoreCase)
                .Select(part => Regex.Split(part, @"\s+AND\s+", RegexOptions.IgnoreCase).Select(ParseComparison).ToArray())
                .ToArray();
            return room => anyOf.Any(allOf => allOf.All(test => test(room)));
        }

        private static Func<Room, bool> ParseComparison(string text)
        {
            var match = _comparison.Match(text);
            if (!match.Success) throw new FormatException($"Not a lobby filter comparison: '{text}'.");
            var key = match.Groups[1].Value;
            var op = match.Groups[2].Value;
            var literal = match.Groups[3].Value;
            object expected = literal.StartsWith("'")
                ? literal.Substring(1, literal.Length - 2)
                : (object) double.Parse(literal, CultureInfo.InvariantCulture);
            return room =>
            {
                var order = Compare(room.LobbyProperty(key), expected);
                switch (op)
                {
                    case "=": return order == 0;
                    case "<": return order < 0;
                    case ">": return order > 0;
                    case "<=": return order <= 0;
                    case ">=": return order >= 0;
                    default: return order != null && order != 0;
                }
            };
        }

        /// <summary>A property against a literal; null (SQL's unknown) when missing or of another kind.</summary>
        private static int? Compare(object actual, object expected)
        {
            if (expected is string text) return actual is string s ? string.CompareOrdinal(s, text) : (int?) null;
            if (actual == null || actual is string || !actual.GetType().IsPrimitive) return null;
            return Convert.ToDouble(actual, CultureInfo.InvariantCulture).CompareTo((double) expected);
        }

        #endregion

        #region Views

        internal static int NewViewId()
        {
            do _lastViewId++;
            while (_views.ContainsKey(_lastViewId));
            return _lastViewId;
        }

        internal static void Register(PhotonView view)
        {
            if (view.ViewID != 0 && !view.gameObject.IsPrefab) _views[view.ViewID] = view;
        }

        internal static void Unregister(PhotonView view)
        {
            if (_views.TryGetValue(view.ViewID, out var known) && ReferenceEquals(known, view)) _views.Remove(view.ViewID);
        }

        /// <summary>Another live view holds this view's id.</summary>
        internal static bool IsTakenByOther(PhotonView view) =>
            _views.TryGetValue(view.ViewID, out var known) && !ReferenceEquals(known, view) && known != null;

        internal static PhotonView FindView(int viewId) => _views.TryGetValue(viewId, out var view) && view != null ? view : null;

        #endregion
    }
}
