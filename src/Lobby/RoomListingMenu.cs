/*
 * Room browser. Once initialised it polls every second while in the lobby: it clears all rows,
 * then asks Photon for the rooms of an SQL lobby whose C0 property equals roomLookingFor.
 * OnRoomListUpdate adds, refreshes or removes rows keyed by room name. Joining a room stops the
 * polling, shows the current-room canvas, clears the rows and closes settings if they are open.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Lobby
{
    [RequireComponent(typeof(Transform))]
    public class RoomListingMenu : MonoBehaviourPunCallbacks
    {
        [SerializeField]
        private RoomListing roomListing;

        [SerializeField]
        private Transform content;

        private readonly List<RoomListing> _listing = new List<RoomListing>();

        private RoomsCanvases _roomsCanvases;

        /// <summary>
        /// Value matched against C0 in the room query; for example 3 builds the filter "C0 = 3".
        /// </summary>
        public int roomLookingFor;

        public void Initialize(RoomsCanvases canvases)
        {
            _roomsCanvases = canvases;
            StartCoroutine(UpdateRoomList());
        }

        public override void OnJoinedRoom()
        {
            // Stops the polling loop so the list is not rebuilt while inside a room; only
            // Initialize starts it again.
            StopAllCoroutines();
            _roomsCanvases.CurrentRoomCanvas.Show();
            content.DestroyChildren();
            _listing.Clear();
            if (_roomsCanvases.SettingsCanvas.activeSelf) _roomsCanvases.ToggleSettings();
            
        }

        public override void OnRoomListUpdate(List<RoomInfo> roomList)
        {
            foreach (var info in roomList)
            {
                if (info.RemovedFromList)
                {
                    // Rows are matched by room name; a removal for a room with no row is ignored.
                    var index = _listing.FindIndex(x => x.RoomInfo.Name == info.Name);
                    if (index != -1)
                    {
                        Destroy(_listing[index].gameObject);
                        _listing.RemoveAt(index);
                    }
                }
                else
                {
                    var index = _listing.FindIndex(x => x.RoomInfo.Name == info.Name);
                    if (index == -1)
                    {
                        var listing = Instantiate(roomListing, content);
                        if (listing == null) continue;
                        listing.SetRoomInfo(info);
                        _listing.Add(listing);
                    }
                    else
                    {
                        _listing[index].SetRoomInfo(info);
                    }
                }
            }
        }

        private IEnumerator<WaitForSeconds> UpdateRoomList()
        {
            while (true)
            {
                yield return new WaitForSeconds(1);

                if (PhotonNetwork.InLobby)
                {
                    // The query targets the SQL-type lobby named "lobby".
                    var typedLobby = new TypedLobby("lobby", LobbyType.SqlLobby);

                    // Rows are cleared before each query so the list reflects only the latest
                    // response.
                    while (_listing.Count > 0)
                    {
                        Destroy(_listing[0].gameObject);
                        _listing.RemoveAt(0);
                    }

                    PhotonNetwork.GetCustomRoomList(typedLobby, "C0 = " + roomLookingFor);
                }
            }
        }
    }
}
