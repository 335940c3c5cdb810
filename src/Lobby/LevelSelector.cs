/*
 * Steps through a list of levels with left and right buttons, showing the entry at position and
 * disabling each arrow at its end of the range. Every step copies position into
 * CreateRoomMenu.roomType and RoomListingMenu.roomLookingFor, so created rooms and the room filter
 * use the same level index.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lobby
{
    public class LevelSelector : MonoBehaviour
    {
        public int position;

        public List<string>       levelList = new List<string>();
        public List<string>       levelNames = new List<string>();
        
        public TextMeshProUGUI    display;
        public Button             left;
        public Button             right;

        [SerializeField] private CreateRoomMenu  createRoomMenu;
        [SerializeField] private RoomListingMenu roomListing;

        private void Start()
        {
            display.text        = levelList[position];
            // At position 0 the left button is off, and with three names the right button is off
            // at position 2; this keeps the steps below within range.
            left.interactable   = position != 0;
            right.interactable  = position != levelNames.Count - 1;
        }

        public void Right()
        {
            if (position >= levelNames.Count) return;
            
            position++;
            
            display.text        = levelList[position];
            left.interactable   = position != 0;
            right.interactable  = position != levelNames.Count - 1;
            
            UpdateRoomPreferences();
        }

        public void Left()
        {

            if (position < 0)  return;
            
            position--;
            
            display.text        = levelList[position];
            left.interactable   = position != 0;
            right.interactable  = position != levelNames.Count - 1;

            UpdateRoomPreferences();
        }

        private void UpdateRoomPreferences()
        {
            createRoomMenu.roomType = position;
            roomListing.roomLookingFor = position;
        }
    }
}
