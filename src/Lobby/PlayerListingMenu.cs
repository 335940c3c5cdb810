/*
 * Room lobby panel for a Photon room. It keeps one PlayerListing per player, shows the room name
 * and player count, and publishes this client's name, skin, colour and ready state as player
 * custom properties. Non-master clients toggle readiness through an RPC. The master records each
 * player's flag on their listing and starts the level only when the room is full and all others
 * are ready. The room is closed and hidden once full, reopened when someone leaves, and a master
 * client switch makes this client leave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using RichPresence;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Lobby
{
    public class PlayerListingMenu : MonoBehaviourPunCallbacks
    {
        [SerializeField]
        private PlayerListing playerListing;

        [SerializeField]
        private Transform content;

        [SerializeField]
        private Button playButton;

        [SerializeField]
        private TMP_Text readyText;

        /// <summary>
        /// This client's ready toggle; only non-master clients change it, in OnClick_StartGame.
        /// </summary>
        private bool _ready;

        [SerializeField]
        private TMP_Text playerNumber;

        /// <summary>
        /// One listing per room player, matched by Player equality; OnDisable destroys and clears
        /// them all and OnEnable rebuilds them.
        /// </summary>
        private readonly List<PlayerListing> _listing = new List<PlayerListing>();

        private RoomsCanvases _roomsCanvases;

        /// <summary>
        /// The same table is reused, so every SetPlayerCustomProperties call resends all keys set
        /// so far (Name, SkinIndex, ColorIndex, Ready).
        /// </summary>
        private readonly Hashtable _myCustomProperties = new Hashtable();

        [SerializeField]
        private TMP_Text roomName;

        [SerializeField]
        private TMP_InputField inputField;

        /// <summary>
        /// Indexed by ColorIndex, so valid indices are 0 to 7.
        /// </summary>
        private readonly Color[] _colors =
        {
            Color.white, Color.red, Color.green, Color.blue, Color.cyan, Color.magenta, Color.yellow, Color.black
        };

        private StatusManagement _status;
        
        [SerializeField]
        private LevelSelector LevelSelector;

        /// <summary>
        /// Assumes the client is already in a room, because CurrentRoom is dereferenced without a
        /// null check.
        /// </summary>
        public override void OnEnable()
        {
            _status = FindObjectOfType<StatusManagement>();

            _status?.Lobby(
                "Waiting for players: " +
                PhotonNetwork.CurrentRoom.PlayerCount +
                "/" +
                PhotonNetwork.CurrentRoom.MaxPlayers, true, true);
            
            // The base call registers this object for Photon callbacks; without it the OnPlayer…
            // and OnMasterClientSwitched overrides never run.
            base.OnEnable();

            UpdateReadyUI();

            roomName.text = PhotonNetwork.CurrentRoom.Name;
            inputField.placeholder.GetComponent<TMP_Text>().text = PhotonNetwork.LocalPlayer.NickName;

            playerNumber.text = "Players in the room (" +
                                PhotonNetwork.CurrentRoom.PlayerCount +
                                "/" +
                                PhotonNetwork.CurrentRoom.MaxPlayers +
                                ") :";

            GetCurrentRoomPlayers();

            // Each time the panel opens, this client's published name is refreshed and skin and
            // colour are reset to index 0.
            ChangePlayerName();
            ChangeSkinIndex(0);
            ChangeColorIndex(0);
        }

        public override void OnDisable()
        {
            base.OnDisable();

            foreach (var playerListing in _listing)
            {
                Destroy(playerListing.gameObject);
            }
            _listing.Clear();
        }

        /// <summary>
        /// The stored canvases are needed by OnMasterClientSwitched, so this must run before that
        /// callback can fire.
        /// </summary>
        public void Initialize(RoomsCanvases canvases) => _roomsCanvases = canvases;

        private void SetReady(bool state)
        {
            _ready = state;
            readyText.text = _ready ? "Waiting for MasterClient" : "Ready ?";
        }

        private void GetCurrentRoomPlayers()
        {
            if (!PhotonNetwork.IsConnected || PhotonNetwork.CurrentRoom == null ||
                PhotonNetwork.CurrentRoom.Players == null) return;

            foreach (var playerInfo in PhotonNetwork.CurrentRoom.Players)
            {
                AddPlayerListing(playerInfo.Value);
            }
        }

        private void AddPlayerListing(Player player)
        {
            // An already-listed player is refreshed instead of duplicated, so a player arriving
            // via both OnEnable and OnPlayerEnteredRoom gets one row.
            var index = _listing.FindIndex(x => Equals(x.Player, player));
            if (index != -1)
            {
                _listing[index].SetPlayerInfo(player);
            }
            else
            {
                var listing = Instantiate(playerListing, content);
                if (listing == null) return;
                listing.SetPlayerInfo(player);
                _listing.Add(listing);
            }
        }
        
        public override void OnMasterClientSwitched(Player newMasterClient)
        {
            // Any change of master sends this client out through the leave-room menu.
            _roomsCanvases.CurrentRoomCanvas.LeaveRoomMenu.OnClick_LeaveRoom();
        }
        
        public override void OnPlayerEnteredRoom(Player newPlayer)
        {
            AddPlayerListing(newPlayer);
            UpdateReadyUI();
            
            playerNumber.text = "Players in the room (" +
                                PhotonNetwork.CurrentRoom.PlayerCount +
                                "/" +
                                PhotonNetwork.CurrentRoom.MaxPlayers +
                                ") :";
            
            _status?.Lobby(
                "Waiting for players: " +
                PhotonNetwork.CurrentRoom.PlayerCount +
                "/" +
                PhotonNetwork.CurrentRoom.MaxPlayers, true, false);
            
            // When the room becomes full, it is closed and hidden so no one else can find or join
            // it.
            if (PhotonNetwork.CurrentRoom.PlayerCount != PhotonNetwork.CurrentRoom.MaxPlayers) return;
            PhotonNetwork.CurrentRoom.IsOpen = false;
            PhotonNetwork.CurrentRoom.IsVisible = false;
        }

        public override void OnPlayerLeftRoom(Player otherPlayer)
        {
            var index = _listing.FindIndex(x => Equals(x.Player, otherPlayer));

            if (index != -1)
            {
                Destroy(_listing[index].gameObject);
                _listing.RemoveAt(index);
            }
            
            _status?.Lobby(
                "Waiting for players: " +
                PhotonNetwork.CurrentRoom.PlayerCount +
                "/" +
                PhotonNetwork.CurrentRoom.MaxPlayers, true, false);
            
            UpdateReadyUI();
            
            playerNumber.text = "Players in the room (" +
                                PhotonNetwork.CurrentRoom.PlayerCount +
                                "/" +
                                PhotonNetwork.CurrentRoom.MaxPlayers +
                                ") :";

            // After a departure the room is no longer full, so it is made joinable and listed
            // again.
            PhotonNetwork.CurrentRoom.IsOpen = true;
            PhotonNetwork.CurrentRoom.IsVisible = true;
        }

        public void ChangePlayerName()
        {
            // An empty input falls back to the current NickName for the Name property.
            if (string.IsNullOrEmpty(inputField.text))
                _myCustomProperties["Name"] = PhotonNetwork.NickName;
            else
                _myCustomProperties["Name"] = inputField.text;
            
            PhotonNetwork.SetPlayerCustomProperties( _myCustomProperties );

            // The NickName is overwritten only when something was typed.
            if (!string.IsNullOrEmpty(inputField.text))
                PhotonNetwork.NickName = inputField.text;
        }

        public void ChangeSkinIndex(int index)
        {
            _myCustomProperties["SkinIndex"] = index;
            PhotonNetwork.SetPlayerCustomProperties( _myCustomProperties );
        }

        public void ChangeColorIndex(int index)
        {
            _myCustomProperties["ColorIndex"] = index;
            PhotonNetwork.SetPlayerCustomProperties( _myCustomProperties );

            // The input's text takes the chosen colour as a preview.
            inputField.GetComponentInChildren<TMP_Text>().color = _colors[index];
        }

        private void UpdateReadyUI()
        {
            if (PhotonNetwork.CurrentRoom.PlayerCount == PhotonNetwork.CurrentRoom.MaxPlayers)
            {
                if (PhotonNetwork.IsMasterClient)
                {
                    // The master skips itself, and only the master's listings have ready flags
                    // written (see RPC_ChangeReadyState). In a two-player room, only the other
                    // player must be ready.
                    var anyClientNotReady = _listing.Where(playerState => !Equals(playerState.Player, PhotonNetwork.LocalPlayer))
                                                                .Any(playerState => !playerState.ready);

                    if (anyClientNotReady)
                    {
                        readyText.text = "Waiting for Clients to be ready";
                    }
                    else
                    {
                        readyText.text = "Start Game";
                    }
                }
                else
                {
                    // A non-master client shows its own toggle state.
                    readyText.text = _ready ? "Waiting for MasterClient" : "Ready ?";
                }
            }
            else
            {
                readyText.text = "Waiting for players...";
            }
        }

        public void OnClick_StartGame()
        {
            // Both starting and toggling ready are ignored until the room is full.
            if (PhotonNetwork.CurrentRoom.PlayerCount != PhotonNetwork.CurrentRoom.MaxPlayers) return;

            if (PhotonNetwork.IsMasterClient)
            {
                var anyClientNotReady = _listing.Where(playerState => !Equals(playerState.Player, PhotonNetwork.LocalPlayer))
                                                                .Any(playerState => !playerState.ready);
                
                if(anyClientNotReady) return;

                // The room is closed before loading so nobody can join mid-load.
                PhotonNetwork.CurrentRoom.IsOpen = false;
                PhotonNetwork.CurrentRoom.IsVisible = false;
                
                playButton.enabled = false;
                readyText.text = "Loading...";
                // The level name comes from LevelSelector's list at its current position.
                PhotonNetwork.LoadLevel(LevelSelector.levelNames[LevelSelector.position]);
            }
            else
            {
                // The ready state is toggled locally, then sent AllViaServer, so every client,
                // including this one, runs the RPC in server order.
                SetReady(!_ready);
                photonView.RPC("RPC_ChangeReadyState", RpcTarget.AllViaServer, PhotonNetwork.LocalPlayer, _ready);
            }
        }

        [PunRPC]
        private void RPC_ChangeReadyState(Player player, bool ready)
        {
            // Only the master stores readiness on listings, since only the master reads it to gate
            // the start.
            if (PhotonNetwork.IsMasterClient)
            {
                var index = _listing.FindIndex(x => Equals(x.Player, player));
                if (index != -1)
                {
                    _listing[index].ready = ready;
                }
            }

            // Only the player whose state changed publishes it as a custom property.
            if (Equals(player, PhotonNetwork.LocalPlayer))
            {
                _myCustomProperties["Ready"] = ready;
                PhotonNetwork.SetPlayerCustomProperties( _myCustomProperties );
            }

            // Every receiver recomputes its label, so the master switches to "Start Game" once the
            // last client is ready.
            UpdateReadyUI();
        }
    }
}
