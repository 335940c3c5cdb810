using UnityEngine;

namespace DialogueSystem
{
    // Define a set of keys (only locale ones) allowing to display in order a serie of sentences in dialogue box,
    // also a ref to next dialogue define allowing to chain set of dialogues (if options are attached)
    [CreateAssetMenu(fileName = "newDialogue", menuName = "Dialogue/DialogueAsset")]
    public class Dialogue : ScriptableObject
    {
        // Serie of key to get in localisation system
        [SerializeField] public string[] namePerKey;
        /// <summary>
        /// Read pairwise by index with namePerKey, which needs at least as many entries. An empty
        /// name with a key starting with '*' names an action.
        /// </summary>
        [SerializeField] public string[] dialogueKeys;

        // Set of option that will display options in UI
        [SerializeField] public DialogueOption[] options;
    }
}
