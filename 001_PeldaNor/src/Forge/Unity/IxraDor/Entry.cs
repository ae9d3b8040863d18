/*
 * One localized text item: a key plus its translations, one LanguageValuePair per language, and a
 * ToString that lists the pairs for logging. Service walks Localization in array order and keeps
 * the first pair whose language matches the current one.
 */
using System.Text;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    [System.Serializable]
    public class Entry
    {
        public string TextKey;
        public LanguageValuePair[] Localization;

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(string.Format("[ Text Key = {0}, Localization = < ", TextKey));

            for (int i = 0; i < Localization.Length; ++i)
            {
                stringBuilder.Append(Localization[i].ToString());
                if (i < Localization.Length - 1)
                {
                    stringBuilder.Append(", ");
                }
            }

            stringBuilder.Append(" > ]");

            return stringBuilder.ToString();
        }
    }
}
