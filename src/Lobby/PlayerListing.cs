/*
 * Shows one player's name and ready state in the lobby list. SetPlayerInfo binds the entry to a
 * Player and draws it. After that, Photon's property-change callback redraws it whenever that same
 * player's "Name" or "Ready" property changes, and the master client's entry is tinted with
 * masterClientColor.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

namespace Lobby
{
    public class PlayerListing : MonoBehaviourPunCallbacks
    {
        [SerializeField]
        private TMP_Text     text;

        public Player        Player { get; private set; }

        [SerializeField]
        private Color        masterClientColor;

        public bool          ready;

        public void SetPlayerInfo(Player player)
        {
            Player = player;
            SetPlayerText(player);
        }

        public override void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
        {
            base.OnPlayerPropertiesUpdate(targetPlayer, changedProps);
            
            // Every listing receives the callback for any player's change, so changes for other
            // players are ignored here.
            if(targetPlayer == null || !Equals(targetPlayer, Player)) return;
            
            if(changedProps.ContainsKey("Name") || changedProps.ContainsKey("Ready"))
                SetPlayerText(targetPlayer);
        }

        private void SetPlayerText(Player player)
        {
            // Checks for ready
            if (player.CustomProperties.ContainsKey("Ready"))
            {
                // When the property is absent the previous ready value is kept, so a fresh entry
                // starts as not ready.
                ready         = (bool) player.CustomProperties["Ready"];
            }
            
            string playerName = player.NickName;
            
            if (player.CustomProperties.ContainsKey("Name"))
            {
                playerName    = (string) player.CustomProperties["Name"];
            }

            
            
            if (ready)
            {
                text.text     = playerName + "\n(Ready)";
            }
            else
            {
                text.text     = playerName + "\n(Not Ready)";
            }

            // Entries for players other than the master client return here without setting a
            // colour.
            if (!Equals(PhotonNetwork.MasterClient, player)) return;
            text.color        = masterClientColor;
            text.faceColor    = masterClientColor;
        }
    }
}
