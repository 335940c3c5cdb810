/*
 * Plays a Dialogue asset one entry per call and chains to the next dialogue or scene. NewDialogue
 * copies a dialogue's name and text keys into two parallel lists and shows the first entry. Each
 * later call to DisplayNewKey, from the Space key, consumes one pair: it either runs a named
 * action or shows the speaker and the localised sentence. When the keys run out, it shows the
 * dialogue's options as buttons that each start their linked dialogue, or, if there are none, asks
 * CinematicManager for the next scene.
 */
using System;
using System.Collections.Generic;
using CinematicManagement;
using DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CinematicManagement.DialogueSystem
{
    public class DialogueManager : MonoBehaviour
    {
        // Refs currents instantiated keys/options
        private readonly List<GameObject> _instantiatedOptions = new List<GameObject>();
        /// <summary>
        /// Pending keys of the current dialogue, consumed from index 0; each entry pairs with the
        /// same index in _currNameKeys.
        /// </summary>
        private readonly List<string> _currDialogueKeys = new List<string>();
        private readonly List<string> _currNameKeys = new List<string>();
        
        // Custom bound actions
        private Dictionary<string, Func<bool>> _actions;
        
        /// <summary>
        /// Told to move on when a dialogue ends with no options.
        /// </summary>
        [SerializeField] private CinematicManager cm;
        [SerializeField] private Transform choiceBox;
        [SerializeField] private GameObject choicePrefab;
        // NameBox & dialogueBox UI
        [SerializeField] private TextMeshProUGUI nameBox;
        [SerializeField] private TextMeshProUGUI dialogueBox;
        // Dialogue ref
        private Dialogue _dialogue;
        
        /// <summary>
        /// Scene objects used only by the level 1 actions below.
        /// </summary>
        [Header("Level 1")] [SerializeField] private GameObject barman;
        [SerializeField] private Transform objectPlaceholder;
        [SerializeField] private GameObject drink;

        #region Actions Loader
        // Load all actions
        private void Start()
        {
            // Maps action names to callbacks; a dialogue key "*lvl1-get_drink" with an empty
            // speaker runs the "lvl1-get_drink" entry.
            _actions = new Dictionary<string,Func<bool>> {
                {"lvl1-get_drink",() => {
                    // Turns the barman by -180 degrees on Y over one second; the give_drink action
                    // turns him back by +180.
                    LeanTween.rotate(barman, barman.transform.rotation.eulerAngles + new Vector3(0,-180,0), 1);
                    return true;
                }},
                {"lvl1-give_drink",() => {
                    barman.transform.GetChild(0).GetComponent<Animator>().SetBool("condHold", true);
                    LeanTween.rotate(barman, barman.transform.rotation.eulerAngles + new Vector3(0,180,0), 1);
                    // The drink is spawned as a child of objectPlaceholder.
                    Instantiate(drink, objectPlaceholder);
                    return true;
                }},
                {"lvl1-start_game",() => {
                    UnityEngine.SceneManagement.SceneManager.LoadScene("Level 1");
                    return true;
                }},
                {"lvl2-start_game",() => {
                    UnityEngine.SceneManagement.SceneManager.LoadScene("Level 2");
                    return true;
                }},
                {"lvl2-quit_game",() => {
                    UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
                    return true;
                }},
                {"lvl3-start_game",() => {
                    UnityEngine.SceneManagement.SceneManager.LoadScene("Level 3");
                    return true;
                }}
            };
        }
        #endregion

        // Keyboard controls (to skip sentences)
        private void Update()
        {
            // Space steps the dialogue; while option buttons are on screen the call returns early,
            // so only a click can move on.
            if (Input.GetKeyDown(KeyCode.Space))
            {
                DisplayNewKey();
            }
        }

        // Called when a dialogue has finished, go to next dialogue
        public void NewDialogue(Dialogue newDialogue)
        {
            // Destroy all current instantiated options
            while (_instantiatedOptions.Count > 0)
            {
                // Removes from the front until the list is empty, destroying each button before
                // dropping its reference.
                Destroy(_instantiatedOptions[0]);
                _instantiatedOptions.RemoveAt(0);
            }

            // Register new dialogue
            _dialogue = newDialogue;
            // Register local dialogue keys
            foreach (var key in newDialogue.dialogueKeys)
            {
                // The keys are added after any still pending in the list.
                _currDialogueKeys.Add(key);
            }

            // Register local name keys
            foreach (var nameKey in newDialogue.namePerKey)
            {
                _currNameKeys.Add(nameKey);
            }

            // Display first sentence
            DisplayNewKey();
        }

        // Launch the current sentence to be displayed
        private void DisplayNewKey()
        {
            // If current dialogue is badly defined : stop
            if (!_dialogue)
            {
                // Nothing has been registered before the first NewDialogue.
                return;
            }

            // If there are no dialogue keys left, check options
            if (_currDialogueKeys.Count <= 0)
            {
                // If there are no options : switch scenes
                if (_dialogue.options.Length == 0)
                {
                    // The dialogue is over with nothing to choose, so control returns to
                    // CinematicManager.
                    cm.NextScene();
                    return;
                }

                // If the options are already instantiated : abort
                if (_instantiatedOptions.Count > 0)
                {
                    // Stops repeated Space presses from adding duplicate buttons.
                    return;
                }

                // Instantiate all options
                foreach (var option in _dialogue.options)
                {
                    // Instantiate prefab
                    var instance = Instantiate(choicePrefab, Vector3.zero, Quaternion.identity);
                    instance.transform.SetParent(choiceBox);
                    // Recomputes the layout right away so the new button is placed inside the
                    // choice box.
                    instance.GetComponent<RectTransform>().ForceUpdateRectTransforms();

                    // Set label
                    instance.GetComponentInChildren<TextMeshProUGUI>().text =
                        LocalizationTools.LocalisationSystem.GetLocalisedValue(option.optionString);

                    // Register click
                    instance.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        // Start new dialogue
                        NewDialogue(option.dialogue);
                        return;
                    });
                    // Tracked so that the next NewDialogue can destroy it.
                    _instantiatedOptions.Add(instance);
                }

                return;
            }

            // namePerKey must have at least as many entries as dialogueKeys, or this index read
            // fails.
            var speaker = _currNameKeys[0];
            var key = _currDialogueKeys[0];

            // Check if it's an action
            if (string.IsNullOrEmpty(speaker) && key[0] == '*')
            {
                // Strips the leading '*'; a name missing from _actions throws
                // KeyNotFoundException.
                var actionName = key.Substring(1);
                _actions[actionName]();
                _currDialogueKeys.Remove(key);
                // The action consumes its pair and shows nothing, so the next sentence waits for
                // another call.
                _currNameKeys.RemoveAt(0);
                return;
            }

            _currDialogueKeys.Remove(key);
            _currNameKeys.RemoveAt(0);
            // The speaker is shown as written, while the sentence key goes through the
            // localisation lookup.
            nameBox.text = speaker;
            dialogueBox.text = LocalizationTools.LocalisationSystem.GetLocalisedValue(key);
        }
    }
}
