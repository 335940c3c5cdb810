// Stand-in for Photon Realtime (Photon.Realtime): Player, RoomInfo, Room, RoomOptions, TypedLobby, LobbyType,
// DisconnectCause. Not Photon's code; written from the scripts' calls.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    /// <summary>A player in a room; players are equal when their actor numbers are.</summary>
    public class Player
    {
        internal Player(int actorNumber, string nickName)
        {
            ActorNumber = actorNumber;
            NickName = nickName;
        }

        /// <summary>Number of the player in its room (-1 while the local player is in none).</summary>
        public int ActorNumber { get; internal set; }

        public string NickName { get; set; }

        public Hashtable CustomProperties { get; } = new Hashtable();

        public override bool Equals(object obj) => obj is Player other && other.ActorNumber == ActorNumber;

        public override int GetHashCode() => ActorNumber;

        /// <summary>Merges changes into the properties; a null value removes its key.</summary>
        internal void Merge(Hashtable changes)
        {
            foreach (var pair in changes)
            {
                if (pair.Value == null) CustomProperties.Remove(pair.Key);
                else CustomProperties[pair.Key] = pair.Value;
            }
        }
    }

    /// <summary>What a room list tells about a room.</summary>
    public class RoomInfo
    {
        private readonly int _playerCount;

        internal RoomInfo(string name, int playerCount, byte maxPlayers, bool removedFromList)
        {
            Name = name;
            _playerCount = playerCount;
            MaxPlayers = maxPlayers;
            RemovedFromList = removedFromList;
        }

        public string Name { get; }

        public virtual int PlayerCount => _playerCount;

        /// <summary>0 means no limit.</summary>
        public byte MaxPlayers { get; }

        /// <summary>True in a list update for a room that is no longer listed.</summary>
        public bool RemovedFromList { get; }
    }

    /// <summary>A room of the server, with its players (the client's CurrentRoom is the server's room itself).</summary>
    public class Room : RoomInfo
    {
        internal Room(string name, RoomOptions options, TypedLobby lobby) : base(name, 0, options.MaxPlayers, false)
        {
            Lobby = lobby;
            BroadcastPropsChangeToAll = options.BroadcastPropsChangeToAll;
            if (options.CustomRoomProperties != null) CustomProperties = options.CustomRoomProperties.Copy();
            LobbyKeys = options.CustomRoomPropertiesForLobby?.ToArray() ?? new string[0];
        }

        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();

        public override int PlayerCount => Players.Count;

        /// <summary>A closed room takes no more players.</summary>
        public bool IsOpen { get; set; } = true;

        /// <summary>An invisible room is left out of room lists.</summary>
        public bool IsVisible { get; set; } = true;

        public Hashtable CustomProperties { get; } = new Hashtable();

        internal TypedLobby Lobby { get; }
        internal string[] LobbyKeys { get; }
        internal bool BroadcastPropsChangeToAll { get; }
        internal int MasterActor { get; set; }
        internal int NextActor { get; set; } = 1;

        internal Player MasterClient => Players.TryGetValue(MasterActor, out var p) ? p : null;

        internal bool CanJoin => IsOpen && (MaxPlayers == 0 || PlayerCount < MaxPlayers);

        /// <summary>Seats a player under the next actor number; the first one becomes the master.</summary>
        internal void Add(Player player)
        {
            player.ActorNumber = NextActor++;
            Players[player.ActorNumber] = player;
            if (MasterClient == null) MasterActor = player.ActorNumber;
        }

        /// <summary>Removes a player; true when the master role moved (to the lowest actor number left).</summary>
        internal bool Remove(Player player)
        {
            Players.Remove(player.ActorNumber);
            if (player.ActorNumber != MasterActor || Players.Count == 0) return false;
            MasterActor = Players.Keys.Min();
            return true;
        }

        /// <summary>The properties lobby lists show: only those named in CustomRoomPropertiesForLobby.</summary>
        internal object LobbyProperty(string key) => LobbyKeys.Contains(key) ? CustomProperties[key] : null;
    }

    /// <summary>Options of a room being created.</summary>
    public class RoomOptions
    {
        public byte MaxPlayers { get; set; }
        public bool BroadcastPropsChangeToAll { get; set; } = true;
        public Hashtable CustomRoomProperties { get; set; }
        public string[] CustomRoomPropertiesForLobby { get; set; }
    }

    public enum LobbyType : byte
    {
        Default = 0,
        SqlLobby = 2
    }

    /// <summary>A lobby: rooms are listed in the lobby (name and type) they were created in.</summary>
    public class TypedLobby
    {
        public TypedLobby(string name, LobbyType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public LobbyType Type { get; }

        /// <summary>Same lobby: same name and type; null and the unnamed default lobby are one.</summary>
        internal static bool Same(TypedLobby a, TypedLobby b)
        {
            bool IsDefault(TypedLobby l) => l == null || (string.IsNullOrEmpty(l.Name) && l.Type == LobbyType.Default);
            if (IsDefault(a) || IsDefault(b)) return IsDefault(a) && IsDefault(b);
            return a.Name == b.Name && a.Type == b.Type;
        }
    }

    /// <summary>Why the client was disconnected.</summary>
    public enum DisconnectCause
    {
        None,
        DisconnectByClientLogic,
        DisconnectByServerLogic,
        ServerTimeout,
        ClientTimeout
    }
}
