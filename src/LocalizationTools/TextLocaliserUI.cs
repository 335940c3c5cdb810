using TMPro;
using UnityEngine;

namespace LocalizationTools
{
    // TextMeshPRO only for UI
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TextLocaliserUI : MonoBehaviour
    {
        // Reference to the attached text
        private TextMeshProUGUI _textField;
        
        // Keyname from CSV
        public string key;

        /// <summary>
        /// The text is set once at Start. A later language change shows only when the object is
        /// created again. A missing key gives null text.
        /// </summary>
        private void Start()
        {
            _textField = GetComponent<TextMeshProUGUI>();

            // Get actual localised value and set text in localized UI
            var value = LocalisationSystem.GetLocalisedValue(key);
            _textField.text = value;
        }
    }
}
