/*
 * Builds a room from the lobby UI and asks Photon to join it or create it. Initialize stores the
 * shared RoomsCanvases, which OnCreatedRoom later uses to show the current-room view.
 * LevelSelector writes roomType, and it travels with the room as a lobby-visible property.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lobby
{
    public class CreateRoomMenu : MonoBehaviourPunCallbacks
    {
        [SerializeField]
        private TMP_InputField        inputField;

        [SerializeField]
        private TMP_Text              roomName;

        [SerializeField]
        private Slider                maxPlayers;

        private RoomsCanvases         _roomsCanvases;

        public int                    roomType;

        public void Initialize(RoomsCanvases canvases)
        {
            _roomsCanvases       = canvases;
        }

        public void OnClick_CreateRoom()
        {
            if(!PhotonNetwork.IsConnected) return;

            var roomNameFinal = roomName.text;
            bool isBlank      = true;
            // The scan covers every character but the last. An empty or one-character name, or one
            // that is all spaces apart from its last character, falls back to the local nickname.
            for (int i = 0; i < roomNameFinal.Length - 1; i++)
            {
                if (roomNameFinal[i] != ' ')
                    isBlank = false;
            }

            if (isBlank)
                roomNameFinal = PhotonNetwork.LocalPlayer.NickName;

            // The slider value is truncated to a byte, so 4.7 gives 4 players. "C0" is listed for
            // the lobby so the room type can be filtered there.
            var roomOptions   = new RoomOptions()
            {
                MaxPlayers                   = (byte)maxPlayers.value, 
                BroadcastPropsChangeToAll    = true,
                CustomRoomProperties         = new Hashtable
                {
                    {"C0", roomType}
                },
                CustomRoomPropertiesForLobby = new[] {"C0"},
            };

            var typedLobby    = new TypedLobby("lobby", LobbyType.SqlLobby);
            
            // Joins the named room if it already exists in that lobby and creates it otherwise.
            PhotonNetwork.JoinOrCreateRoom(roomNameFinal, roomOptions, typedLobby);
        }

        // Host join a room 
        public override void OnCreatedRoom()
        {
            // Only runs on the client that created the room, not when JoinOrCreateRoom joined an
            // existing one.
            Debug.Log("Created room successfully !");
            _roomsCanvases.CurrentRoomCanvas.Show();
            if(_roomsCanvases.SettingsCanvas.activeSelf)
                _roomsCanvases.ToggleSettings();
        }

        public override void OnCreateRoomFailed(short returnCode, string message)
        {
            Debug.Log("Room creation failed... " + message);
        }
    }
}
