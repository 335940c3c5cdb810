using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace LocalizationTools
{
    /// <summary>
    /// Reads the localisation CSV from Resources: a header line "key,en,fr", then one line a key
    /// with one column a language. Fields may be quoted to hold commas; "" inside quotes is a quote.
    /// </summary>
    public class CSVLoader
    {
        private const string FileName = "localisation";

        private readonly List<string[]> _lines = new List<string[]>();

        public void LoadCSV()
        {
            _lines.Clear();
            var csvFile = Resources.Load<TextAsset>(FileName);
            foreach (var line in csvFile.text.Split('\n'))
            {
                var trimmed = line.TrimEnd('\r');
                if (trimmed.Length > 0) _lines.Add(SplitLine(trimmed));
            }
        }

        /// <summary>
        /// Key to text for the column whose header is attributeId ("en" or "fr").
        /// </summary>
        public Dictionary<string, string> GetDictionaryValues(string attributeId)
        {
            var dictionary = new Dictionary<string, string>();
            var column = System.Array.IndexOf(_lines[0], attributeId);
            for (var i = 1; i < _lines.Count; i++)
            {
                var fields = _lines[i];
                if (column < fields.Length && !dictionary.ContainsKey(fields[0]))
                    dictionary.Add(fields[0], fields[column]);
            }

            return dictionary;
        }

        private static string[] SplitLine(string line)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            var inQuotes = false;
            for (var i = 0; i < line.Length; i++)
            {
                var c = line[i];
                if (c == '"' && inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                {
                    field.Append('"');
                    i++;
                }
                else if (c == '"') inQuotes = !inQuotes;
                else if (c == ',' && !inQuotes)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else field.Append(c);
            }

            fields.Add(field.ToString());
            return fields.ToArray();
        }
    }
}
