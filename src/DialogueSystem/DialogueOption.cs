using UnityEngine;

namespace DialogueSystem
{
    // Define an abstract choice that will display an option along with its connected ref to next dialogue to go to
    [CreateAssetMenu(fileName = "newDialogueOption", menuName = "Dialogue/DialogueOptionAsset")]
    public class DialogueOption : ScriptableObject
    {
        /// <summary>
        /// optionString is a localisation key. The dialogue starts when the option is clicked.
        /// </summary>
        [SerializeField] public string optionString;
        [SerializeField] public Dialogue dialogue;
    }
}
