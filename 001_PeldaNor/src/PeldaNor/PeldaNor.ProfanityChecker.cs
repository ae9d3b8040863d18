/*
 * Tells whether a phrase contains none of the configured words, comparing without regard to case.
 * IsPhraseValid negates HasProfanityWords, which splits the phrase on single spaces and returns
 * true at the first piece that matches any entry.
 */
using System;
using UnityEngine;

namespace PeldaNor
{
    [Serializable]
    public class ProfanityChecker : MonoBehaviour
    {
        public string[] words;

        public bool IsPhraseValid(string phrase)
        {
            return !HasProfanityWords(phrase);
        }

        bool HasProfanityWords(string text)
        {
            var words_to_check = text.Split(' ');
            int len = words.Length;
            for (int i = 0; i < len; i++)
            {
                for (int j = 0; j < words_to_check.Length; j++)
                {
                    string wc = words_to_check[j];
                    string w = words[i];
                    // An entry starting with an asterisk matches anywhere inside a piece; Trim
                    // strips asterisks from both ends, so '*cat' and '*cat*' act alike.
                    if (w.StartsWith("*"))
                    {
                        if (wc.IndexOf(w.Trim('*'), StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return true;
                        }
                    }
                    else if (w.EndsWith("*"))
                    {
                        // An entry that ends but does not start with an asterisk is a prefix
                        // match: 'cat*' flags 'Catalog' because IndexOf returns 0.
                        if (wc.IndexOf(w.TrimEnd('*'), StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (wc.Equals(w, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
