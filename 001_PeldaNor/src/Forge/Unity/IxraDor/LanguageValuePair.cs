/*
 * One translation: a SystemLanguage member name as text and its localized string, filled from the
 * catalog JSON.
 */
namespace Forge.Unity.IxraDor
{
    [System.Serializable]
    public class LanguageValuePair
    {
        public string Language;
        public string Value;

        public override string ToString()
        {
            return string.Format("[ Language = {0}, Value = {1} ]", Language, Value);
        }
    }
}
