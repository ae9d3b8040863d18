/*
 * Holds the deserialized localization catalog: a default language name, the supported language
 * names and the text entries. It renders them all as one bracketed string for logging. The fields
 * are public so that JsonUtility.FromJson in Service can fill them. Language names stay strings
 * here; Service parses them into SystemLanguage values.
 */
using System.Text;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    [System.Serializable]
    public class Catalog
    {
        public string DefaultLanguage;
        public string[] SupportedLanguages;
        public Entry[] Entries;

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(string.Format("[ Default Language = {0}, Supported Languages = < ", DefaultLanguage.ToString()));

            // Each list is joined with ", ", and the separator is skipped after the last item:
            // with SupportedLanguages = {"English", "Italian"} this part reads < English, Italian
            // >.
            for (int i = 0; i < SupportedLanguages.Length; ++i)
            {
                stringBuilder.Append(SupportedLanguages[i].ToString());
                if (i < SupportedLanguages.Length - 1)
                {
                    stringBuilder.Append(", ");
                }
            }

            stringBuilder.Append(" >, Entries = < ");

            for (int i = 0; i < Entries.Length; ++i)
            {
                stringBuilder.Append(Entries[i].ToString());
                if (i < Entries.Length - 1)
                {
                    stringBuilder.Append(", ");
                }
            }

            stringBuilder.Append(" > ]");

            return stringBuilder.ToString();
        }
    }
}
