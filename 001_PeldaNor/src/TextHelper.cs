/*
 * Prepares strings for UI display. Unescape expands Regex escapes and eight-digit \U code points.
 * SetText replaces full-width punctuation. In right-to-left mode it also right-aligns
 * left-anchored Text, wraps long multi-line text, and shapes the result with ArabicFixer.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using ArabicSupport;
using PeldaNor;

public static class TextHelper {
    public static string Unescape (string str) {
        StringBuilder sb = new StringBuilder();

        int startIndex = 0;

        while (true)
        {
            int backIndex = IndexOfBackslashU(str, startIndex);

            if (backIndex == -1)
            {
                return sb.Append(Regex.Unescape(str.Substring(startIndex))).ToString();
            }

            sb.Append(Regex.Unescape(str.Substring(startIndex, backIndex - startIndex)));

            // Takes exactly eight hex digits after the marker, so "\U0001F600" parses to 0x1F600
            // and is appended as a surrogate pair; fewer remaining characters make Substring
            // throw.
            string hex = str.Substring(backIndex + 2, 8);

            sb.Append(char.ConvertFromUtf32(int.Parse(hex, NumberStyles.HexNumber)));

            // Skips the two-character marker plus the eight digits.
            startIndex = backIndex + 10;
        }
    }

    private static int IndexOfBackslashU(string str, int startIndex)
    {
        while(true)
        {
            int index = str.IndexOf("\\U", startIndex);

            if (index == -1) 
                return index;

            bool found = true;
            // A \U counts only after an even run of backslashes: in "\\U" one preceding backslash
            // flips found to false, so the search resumes past it.
            for (int i = index - 1; i >= 0 && str[i] == '\\'; i--)
                found = !found;

            if (found)
                return index;

            startIndex = index + 2;
        }
    }

    public static void SetText (this Text target, string text, bool singleLine = false)
    {
        text = StringWithFullWidthCharactersReplaced(text);

        if(DeviceUtils.IsRTL)
        {
            if(target.alignment == TextAnchor.UpperLeft)
            {
                target.alignment = TextAnchor.UpperRight;
            }
            else if(target.alignment == TextAnchor.MiddleLeft)
            {
                target.alignment = TextAnchor.MiddleRight;
            }
            else if(target.alignment == TextAnchor.LowerLeft)
            {
                target.alignment = TextAnchor.LowerRight;
            }

            // Single-line text skips manual wrapping and the font changes.
            if(!singleLine)
            {
                text = ProcessText(target, text);
            }
            target.text = ArabicFixer.Fix(text, true, false);
        }
        else
        {
            target.text = text;
        }
    }

    private static string StringWithFullWidthCharactersReplaced(string originalString)
    {
        // Each full-width mark becomes its ASCII form followed by a space.
        return originalString.Replace ("，", ", ")
                             .Replace ("！", "! ")
                             .Replace ("？", "? ")
                             .Replace ("；", "; ")
                             .Replace ("：", ": ");
    }

    public static string SetText (this string text)
    {
        text = StringWithFullWidthCharactersReplaced(text);

        if(DeviceUtils.IsRTL)
        {
            text = ArabicFixer.Fix(text, true, false);
        }
        
        return text;
    }

    private static string ProcessText (Text target, string text)
    {
        // Greater than because the total number of characters per line is equal to Floor(pixel width / average char pixel width).
        int charPerLine = (int)(target.rectTransform.rect.width / 15.137f);
        // For example, a width of 300 gives 300 / 15.137 = 19.8, truncated to 19.
        if (text.Length > charPerLine) {
            target.resizeTextForBestFit = false;
            target.fontSize = 30;

            int totalCharForLine = charPerLine;
            string[] words = text.Split (' ');
            string newText = "";
            for (int i = 0; i < words.Length; i++) {
                // The threshold grows by charPerLine after each break and is compared with the
                // whole built string. With charPerLine 10 and "hello world again", " hello" (6)
                // plus "world" reaches 11, so a break is added. The threshold becomes 20, and the
                // length 12 plus 5 keeps "again" on that line.
                if (newText.Length + words [i].Length >= totalCharForLine) {
                    newText += "\n";
                    totalCharForLine += charPerLine;
                } else {
                    newText += " ";
                }
                newText += words [i];
            }

            // Remove leftover at the end.
            if (newText.EndsWith ("\n")) {
                newText = newText.Remove (newText.Length - 1);
            }

            // Trim drops the space added before the first word.
            return newText.Trim ();
        }

        return text;
    }

    public static string Reverse( string s )
    {
        // Reverses UTF-16 code units one by one.
        char[] charArray = s.ToCharArray();
        System.Array.Reverse( charArray );
        return new string( charArray );
    }
}
