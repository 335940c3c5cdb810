using System;
using System.Collections.Generic;
using UnityEngine;

namespace LocalizationTools
{
    // Sert à gérer les phrases du jeu
    public class LocalisationSystem : MonoBehaviour
    {
        public enum Language
        {
            English,
            French
        }

        // Current selected language, use in the whole game once initied
        public static Language language;

        // Dictionaries
        private static Dictionary<string, string> _localisedEn;
        private static Dictionary<string, string> _localisedFr;

        // Bool used once for init
        private static bool _isInit;

        // Initiate localization : parse all CSV and load dictionaries
        private static void Init()
        {
            var csvLoader = new CSVLoader();
            csvLoader.LoadCSV();

            _localisedEn = csvLoader.GetDictionaryValues("en");
            _localisedFr = csvLoader.GetDictionaryValues("fr");

            // The CSV is parsed only once, on the first lookup.
            _isInit = true;
        }

        // returns the actual localised value depending on the current language
        public static string GetLocalisedValue(string key)
        {
            if (!_isInit)
                Init();

            string value;

            // A missing key returns null, because TryGetValue leaves value at its default.
            switch (language)
            {
                case Language.English:
                    _localisedEn.TryGetValue(key, out value);
                    break;
                case Language.French:
                    _localisedFr.TryGetValue(key, out value);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return value;
        }
    }
}
