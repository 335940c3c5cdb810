/*
 * Backs the in-game settings menu: Toggle shows or hides its canvas, and Quit returns to scene 0.
 * In a networked game the master client stops GameManager's coroutines and sends AllQuit to
 * everyone so the whole room leaves together, while any other client leaves and disconnects on its
 * own.
 */
using GameManagement;
using Photon.Pun;
using RichPresence;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace PlayerManagement {
    public class SettingsInGame : MonoBehaviour
    {
        [SerializeField] private GameObject canvasSettings;
    
        // Toggles the Canvas of the Menu
        public void Toggle()
        {
            canvasSettings.SetActive(!canvasSettings.activeSelf);
        }
    
        // Quits back to MainMenu
        public void Quit()
        {
            if (GameManager.Instance._isInServer)
            {
                if (PhotonNetwork.IsMasterClient)
                {
                    GameManager.Instance.StopAllCoroutines();
                    GetComponent<PhotonView>().RPC("AllQuit", RpcTarget.AllViaServer);
                }
                else
                {
                    PhotonNetwork.LeaveRoom();
                    PhotonNetwork.Disconnect();
                    SceneManager.LoadScene(0);
                    Object.FindObjectOfType<StatusManagement>()?.MainMenu();
                }
            }
            else
            {
                Object.FindObjectOfType<StatusManagement>()?.MainMenu();
                SceneManager.LoadScene(0);
            }
        }

        [PunRPC]
        public void AllQuit()
        {
            // This runs through AllViaServer on every client, the master included, so each one
            // leaves the room, disconnects and loads scene 0.
            Object.FindObjectOfType<StatusManagement>()?.MainMenu();
            PhotonNetwork.LeaveRoom();
            PhotonNetwork.Disconnect();
            SceneManager.LoadScene(0);
        }
    }
}
