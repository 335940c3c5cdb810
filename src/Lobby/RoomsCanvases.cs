/*
 * Hub for the lobby scene's canvases. On Awake it hands itself to the create/join and current-room
 * canvases so they can reach each other and the settings panel. It also toggles the settings panel
 * and returns to the main menu.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lobby
{
    public class RoomsCanvases : MonoBehaviour
    {
        [SerializeField]
        private CreateOrJoinRoomCanvas createOrJoinRoomCanvas;

        [SerializeField]
        private CurrentRoomCanvas currentRoomCanvas;

        [SerializeField]
        private GameObject settingsCanvas;

        public CurrentRoomCanvas CurrentRoomCanvas => currentRoomCanvas;
        public GameObject SettingsCanvas => settingsCanvas;

        private void Awake() => Initialize();

        public void Initialize()
        {
            createOrJoinRoomCanvas.Initialize(this);
            CurrentRoomCanvas.Initialize(this);
        }

        public void ToggleSettings()
        {
            settingsCanvas.SetActive(!settingsCanvas.activeSelf);
        }

        public void MainMenu()
        {
            // Disconnects from Photon before loading scene 0, so the main menu starts without a
            // network session.
            PhotonNetwork.Disconnect();
            SceneManager.LoadScene(0);
        }
    }
}
