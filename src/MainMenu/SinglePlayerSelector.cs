/*
 * Lets the player pick a single-player level and start it. levelIcons, levelText and the two
 * description lists are parallel lists read at the same _levelIndex. The arrows move that index,
 * ChangeLanguage flips the shared LocalisationSystem language between English and French and
 * redraws the description, and PlaySingleGame loads the level's intro scene by name.
 */
using System.Collections.Generic;
using LocalizationTools;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MainMenu
{
    public class SinglePlayerSelector : MonoBehaviour
    {
        /// <summary>
        /// Starts at 0, the first level; every list needs an entry at each index the arrows can
        /// reach.
        /// </summary>
        private int _levelIndex;

        [SerializeField] private List<Sprite>          levelIcons;
        [SerializeField] private List<string>          levelText;
        [SerializeField] private List<string>          levelDescriptionEN = new List<string>();
        [SerializeField] private List<string>          levelDescriptionFR = new List<string>();
        
        [SerializeField] private Button                left;
        [SerializeField] private Button                right;
        [SerializeField] private Image                 levelIconDisplay;
        [SerializeField] private TextMeshProUGUI       textDisplay;
        [SerializeField] private TextMeshProUGUI       buttonText;
        [SerializeField] private TextMeshProUGUI       languageText;
        [SerializeField] private TextMeshProUGUI       descriptionText;
        

        public void Start()
        {
            buttonText.text          = "Play " + levelText[_levelIndex];
            levelIconDisplay.sprite  = levelIcons[_levelIndex];
            // Start always shows the English description, whatever language is currently set.
            descriptionText.text     = levelDescriptionEN[_levelIndex];
        }

        public void ChangeLanguage()
        {
            // Any language other than these two leaves the text and the setting unchanged.
            switch (LocalisationSystem.language)
            {
                case LocalisationSystem.Language.English:
                    descriptionText.text        = levelDescriptionFR[_levelIndex];
                    LocalisationSystem.language = LocalisationSystem.Language.French;
                    break;
                case LocalisationSystem.Language.French:
                    descriptionText.text        = levelDescriptionEN[_levelIndex];
                    LocalisationSystem.language = LocalisationSystem.Language.English;
                    break;
            }

            // Prints the enum name, for example "Language: French".
            languageText.text = "Language: " + LocalisationSystem.language;
        }

        public void ChangeSelection(int step)
        {
            // The step is normally -1 or +1. The arrow buttons are disabled at the first and last
            // level so the index stays in range.
            _levelIndex             += step;
            // Example: from 0 with step +1 the index becomes 1 and the left arrow turns on; with
            // four icons the right arrow turns off at 3.
            left.interactable       =  _levelIndex != 0;
            right.interactable      =  _levelIndex != levelIcons.Count - 1;
            levelIconDisplay.sprite =  levelIcons[_levelIndex];
            textDisplay.text        =  levelText[_levelIndex];
            buttonText.text         =  "Play " + levelText[_levelIndex];
            // Every language except English gets the French text.
            descriptionText.text    =  LocalisationSystem.language == LocalisationSystem.Language.English 
                                                  ? levelDescriptionEN[_levelIndex] : levelDescriptionFR[_levelIndex];
        }
        
        public void PlaySingleGame()
        {
            buttonText.text = "Loading " + levelText[_levelIndex];
            // A level text of "Level 1" loads the scene "Level 1 (Intro)", which has to be in the
            // build's scene list for loading by name to work.
            SceneManager.LoadScene(levelText[_levelIndex] + " (Intro)");
        }
    }
}
