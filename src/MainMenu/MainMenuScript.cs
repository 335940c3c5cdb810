/*
 * Drives the main menu scene. Opening a submenu moves the camera and swings the fridge door open
 * over 1.5 s, hides the main canvas's children and shows one canvas; closing reverses this over 1
 * s. Coroutines delay the level description and the main buttons until the tweens finish, and each
 * open or close cancels the pending one first.
 */
using System.Collections.Generic;
using LocalizationTools;
using UnityEngine;
using UnityEngine.UI;

namespace MainMenu
{
    /// <summary>
    /// Main script for the main game menu
    /// </summary>
    public class MainMenuScript : MonoBehaviour
    {
        [SerializeField] private GameObject       cam;
        [SerializeField] private GameObject       fridgeDoor;
        
        [SerializeField] private GameObject       mainCanvas;
        [SerializeField] private GameObject[]     canvas;

        [SerializeField] private GameObject       levelDescription;
        
        [SerializeField] private Connect          connectScript;

        /*
         * Switches to the selected menu (canvas)
         */
        public void OpenMenu(int index)
        {
            LeanTween.move(cam,      new Vector3(-2.5f, -0.55f, 1.25f), 1.5f);
            LeanTween.rotate(fridgeDoor, new Vector3(0, 150, 0),        1.5f);
            
            ChangeActiveStateMain(false);
            
            foreach (var t in canvas)
            {
                t.SetActive(false);
            }
            
            // index must be a valid position in canvas; every other canvas has just been turned
            // off.
            canvas[index].SetActive(true);
            // A delayed step of the previous open or close no longer runs.
            StopAllCoroutines();
            // The 1.5 s wait matches the tween length, so the description appears once the camera
            // has arrived.
            StartCoroutine(LevelDescriptionSetActive());
        }

        /*
         * Swtiches back to the main menu (canvas)
         */
        public void CloseMenu()
        {
            LeanTween.move(cam,      Vector3.zero,  1f);
            LeanTween.rotate(fridgeDoor, new Vector3(0, 0, 0), 1f);
            
            foreach (var t in canvas)
            {
                t.SetActive(false);
            }
            
            levelDescription.SetActive(false);
            // Without this, closing within 1.5 s of opening would let the pending coroutine show
            // the description again.
            StopAllCoroutines();
            StartCoroutine(ReActivateMainCanvas());
        }

        private void ChangeActiveStateMain(bool active)
        {
            // Toggles each direct child rather than mainCanvas itself, so the canvas object stays
            // active.
            for (var i = 0; i < mainCanvas.transform.childCount; i++)
            {
                mainCanvas.transform.GetChild(i).gameObject.SetActive(active);
            }
        }

        private IEnumerator<WaitForSeconds> LevelDescriptionSetActive()
        {
            yield return new WaitForSeconds(1.5f);
            levelDescription.SetActive(true);
        }
        
        private IEnumerator<WaitForSeconds> ReActivateMainCanvas()
        {
            yield return new WaitForSeconds(1f);
            ChangeActiveStateMain(true);
        }

        /// <summary>
        /// Changes the current scene to the lobby
        /// </summary>
        public void JoinLobby()
        {
            // The lobby scene loads only after the connection reaches the master server.
            connectScript.Initialize();
        }

        /// <summary>
        /// Closes the game 
        /// </summary>
        public void ExitGame()
        {
            Application.Quit();
        }
    }
}
