/*
 * Groups the in-room view. Initialize hands the shared RoomsCanvases to the player list and the
 * leave menu, and Show or Hide switch the whole object, child menus included, on or off.
 */
using UnityEngine;

namespace Lobby
{
    public class CurrentRoomCanvas : MonoBehaviour
    {
        [SerializeField]
        private PlayerListingMenu     playerListingMenu;

        [SerializeField]
        private LeaveRoomMenu         leaveRoomMenu;

        private RoomsCanvases         _roomsCanvases;

        public LeaveRoomMenu LeaveRoomMenu => leaveRoomMenu;

        public void Initialize(RoomsCanvases canvases)
        {
            _roomsCanvases       = canvases;
            playerListingMenu.Initialize(canvases);
            leaveRoomMenu.Initialize(canvases);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }
        
        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
