/*
 * Connects to Photon when the player chooses to join the lobby and reports progress on the lobby
 * button's label. Initialize applies the network rates, nickname and game version, then starts the
 * connection. OnConnectedToMaster joins the lobby and loads scene 1, and OnDisconnected prints the
 * cause on the same label.
 */
using Photon.Pun;
using Photon.Realtime;
using Server;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MainMenu
{
    public class Connect : MonoBehaviourPunCallbacks
    {
        // Custom Functions
        #region Custom Functions
    
        public void Initialize()
        {
            lobbyButton.text          = "Connecting to server ...";
        
            // Setting net parameters
            PhotonNetwork.SendRate               = 20;
            PhotonNetwork.SerializationRate      = 10;
            // With automatic scene sync, clients in a room load whatever level the master client
            // loads.
            PhotonNetwork.AutomaticallySyncScene = true;
        
            // Set up player Nickname
            PhotonNetwork.NickName               = MasterManager.GameSettings.NickName;

            // Set up the game version so debug is somewhat easier
            PhotonNetwork.GameVersion            = MasterManager.GameSettings.GameVersion;

            // Only starts the connection; the scene change happens later in OnConnectedToMaster.
            PhotonNetwork.ConnectUsingSettings();
        }
        #endregion

        // Photon Callbacks 
        #region Photon Callbacks
    
        public override void OnConnectedToMaster()
        {
            lobbyButton.text                      = "Connected to server !";
        
        
            // set text of button to the player's nickname
            lobbyButton.text = PhotonNetwork.LocalPlayer.NickName;
            
            //Join the lobby
            if (PhotonNetwork.InLobby) return;
            
            // Skipped when already in a lobby, in which case scene 1 is not loaded either.
            PhotonNetwork.JoinLobby();
            SceneManager.LoadScene(1);
        }

        public override void OnDisconnected(DisconnectCause cause)
        {
            lobbyButton.text                      = $"Disconnected because {cause}";
        }

        #endregion
    
        // Variables
        #region Variables
    
        [SerializeField]
        private TMP_Text lobbyButton;
    
        #endregion


    }
}
