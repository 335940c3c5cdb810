/*
 * Leaves the Photon room when its button is clicked, then hides the in-room view, runs
 * RoomsCanvases.Initialize again and closes the settings panel if it is open.
 */
using Photon.Pun;
using UnityEngine;

namespace Lobby
{
    public class LeaveRoomMenu : MonoBehaviour
    {
        private RoomsCanvases        _roomsCanvases;

        public void Initialize(RoomsCanvases canvases)
        {
            _roomsCanvases      = canvases;
        }
        public void OnClick_LeaveRoom()
        {
            PhotonNetwork.LeaveRoom();
            _roomsCanvases.CurrentRoomCanvas.Hide();
            _roomsCanvases.Initialize();
            if(_roomsCanvases.SettingsCanvas.activeSelf)
                _roomsCanvases.ToggleSettings();
        }
    }
}
