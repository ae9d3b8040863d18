// Stand-in for ArabicSupport's ArabicFixer: shapes Arabic letters into their joined presentation forms and lays Arabic runs out right to left for a left-to-right text renderer; text without Arabic is returned as it is.
using System;
using System.Collections.Generic;
using System.Text;

namespace ArabicSupport
{
    public static partial class ArabicFixer
    {
        // Base letter -> its presentation forms from the Unicode Arabic Presentation Forms-B block,
        // in block order: isolated, final, initial, medial (non-joining-after letters have only the first two).
        private static Dictionary<char, char[]> s_Forms;
        // Alef variant -> lam-alef ligature (isolated, final).
        private static Dictionary<char, char[]> s_LamAlef;

        public static string Fix(string str)
        {
            return Fix(str, true, false);
        }

        public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
        {
            if (string.IsNullOrEmpty(str) || !HasArabic(str)) return str;
            if (!BuildTables()) return str;
            var lines = str.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = HasArabic(lines[i]) ? Reorder(Shape(lines[i], showTashkeel, useHinduNumbers)) : lines[i];
            }
            return string.Join("\n", lines);
        }

        private static bool HasArabic(string s)
        {
            foreach (char c in s) if (c >= '\u0600' && c <= '\u06FF') return true;
            return false;
        }

        private static bool IsTashkeel(char c) { return c >= '\u064B' && c <= '\u0652'; }

        private static bool BuildTables()
        {
            if (s_Forms != null) return true;
            try
            {
                var forms = new Dictionary<char, List<char>>();
                var lamAlef = new Dictionary<char, char[]>();
                for (int code = 0xFE80; code <= 0xFEFC; code++)
                {
                    string k = ((char)code).ToString().Normalize(NormalizationForm.FormKC);
                    if (k.Length == 1 && k[0] >= '\u0621' && k[0] <= '\u064A')
                    {
                        List<char> list;
                        if (!forms.TryGetValue(k[0], out list)) forms[k[0]] = list = new List<char>();
                        list.Add((char)code);
                    }
                    else if (k.Length == 2 && k[0] == '\u0644')
                    {
                        char[] pair;
                        if (!lamAlef.TryGetValue(k[1], out pair)) lamAlef[k[1]] = pair = new char[2];
                        if (pair[0] == '\0') pair[0] = (char)code; else pair[1] = (char)code;
                    }
                }
                var result = new Dictionary<char, char[]>();
                foreach (var kv in forms) result[kv.Key] = kv.Value.ToArray();
                s_LamAlef = lamAlef;
                s_Forms = result;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool JoinsBoth(char c)
        {
            char[] f;
            return c == '\u0640' || (s_Forms.TryGetValue(c, out f) && f.Length >= 4);
        }

        private static bool JoinsBefore(char c)
        {
            char[] f;
            return c == '\u0640' || (s_Forms.TryGetValue(c, out f) && f.Length >= 2);
        }

        private static string Shape(string s, bool showTashkeel, bool useHinduNumbers)
        {
            var letters = new List<char>();
            foreach (char c in s)
            {
                if (IsTashkeel(c) && !showTashkeel) continue;
                letters.Add(useHinduNumbers && c >= '0' && c <= '9' ? (char)('\u0660' + (c - '0')) : c);
            }
            var sb = new StringBuilder();
            for (int i = 0; i < letters.Count; i++)
            {
                char c = letters[i];
                char[] forms;
                if (!s_Forms.TryGetValue(c, out forms))
                {
                    sb.Append(c);
                    continue;
                }
                int p = i - 1;
                while (p >= 0 && IsTashkeel(letters[p])) p--;
                int n = i + 1;
                while (n < letters.Count && IsTashkeel(letters[n])) n++;
                bool joinPrev = p >= 0 && JoinsBoth(letters[p]) && forms.Length >= 2;

                char[] ligature;
                if (c == '\u0644' && n < letters.Count && s_LamAlef.TryGetValue(letters[n], out ligature))
                {
                    sb.Append(joinPrev ? ligature[1] : ligature[0]);
                    for (int t = i + 1; t < n; t++) sb.Append(letters[t]);
                    i = n;
                    continue;
                }

                bool joinNext = n < letters.Count && forms.Length >= 4 && JoinsBefore(letters[n]);
                int form = joinPrev && joinNext ? 3 : joinPrev ? 1 : joinNext ? 2 : 0;
                sb.Append(form < forms.Length ? forms[form] : forms[0]);
            }
            return sb.ToString();
        }

        private static bool IsLeftToRight(char c)
        {
            return (c < '\u0590' && char.IsLetterOrDigit(c)) || (c >= '\u0660' && c <= '\u0669');
        }

        /// <summary>Reverses the line for display, keeping each left-to-right run (Latin words, numbers) in reading order.</summary>
        private static string Reorder(string s)
        {
            var runs = new List<string>();
            int i = 0;
            while (i < s.Length)
            {
                if (IsLeftToRight(s[i]))
                {
                    int j = i;
                    int end = i;
                    while (j < s.Length && (IsLeftToRight(s[j]) || s[j] == '.' || s[j] == ',' || s[j] == ':' || s[j] == ' '))
                    {
                        if (IsLeftToRight(s[j])) end = j;
                        j++;
                    }
                    runs.Add(s.Substring(i, end - i + 1));
                    i = end + 1;
                }
                else
                {
                    char c = s[i];
                    if (c == '(') c = ')'; else if (c == ')') c = '(';
                    runs.Add(c.ToString());
                    i++;
                }
            }
            runs.Reverse();
            return string.Concat(runs);
        }
    }
}
