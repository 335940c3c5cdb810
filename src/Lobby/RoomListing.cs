/*
 * One row of the room browser. It keeps the RoomInfo it displays, shows it as name and count (for
 * example "Arena (2/4)"), and joins that room by name when clicked.
 */
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

namespace Lobby
{
    public class RoomListing : MonoBehaviourPunCallbacks
    {
        [SerializeField]
        private TMP_Text text;

        public RoomInfo RoomInfo { get; private set; }

        public void SetRoomInfo(RoomInfo roomInfo)
        {
            RoomInfo = roomInfo;
            text.text = roomInfo.Name + " " +
                        "(" +
                        roomInfo.PlayerCount +
                        "/" +
                        roomInfo.MaxPlayers +
                        ")";
        }

        /// <summary>
        /// Uses the stored RoomInfo, so SetRoomInfo must have been called first.
        /// </summary>
        public void OnClick_Button()
            => PhotonNetwork.JoinRoom(RoomInfo.Name);
    }
}
