/*
 * Passes the shared RoomsCanvases reference to its create-room and room-list menus and keeps its
 * own copy; those menus hold no reference until Initialize runs.
 */
using UnityEngine;

namespace Lobby
{
    public class CreateOrJoinRoomCanvas : MonoBehaviour
    {
        [SerializeField]
        private CreateRoomMenu        createRoomMenu;

        [SerializeField]
        private RoomListingMenu       roomListingMenu;

        private RoomsCanvases         _roomsCanvases;

        public void Initialize(RoomsCanvases canvases)
        {
            _roomsCanvases      = canvases;
            createRoomMenu.Initialize(canvases);
            roomListingMenu.Initialize(canvases);
        }
    }
}
