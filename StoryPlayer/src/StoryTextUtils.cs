using System;
using ArabicSupport;
using UnityEngine;
using UnityEngine.UI;

namespace StoryPlayer
{
    public static class StoryTextUtils
    {

        /// <summary>
        /// The first two characters are swapped for presentation forms before shaping because their
        /// standard forms render wrongly. One form is swapped back after shaping.
        /// </summary>
        public static string RtlFix(this string str)
        {
            //  These chars render incorrectly when Rtl fixed and as there are equivalent representations, they are replaced with a substitution

            //ی
            //ک
            str = str.Replace('ی', 'ﻱ');
            str = str.Replace('ک', 'ﻙ');

            str = ArabicFixer.Fix(str, true, false);

            //آ
            //ﺃ
            str = str.Replace('ﺃ', 'آ');

            return str;
        }


        /// <summary>
        /// Uses the text already on the component to find where Unity wraps lines, adds explicit
        /// line breaks at those points, then shapes the result. The text argument is used only when
        /// the text fits on one line.
        /// </summary>
        public static void SetRTLText(this Text txtComponent, string text)
        {
            string initialText = txtComponent.text;

            txtComponent.cachedTextGenerator.Populate(initialText,
                txtComponent.GetGenerationSettings(txtComponent.rectTransform.rect.size));

            // This cast yields null if the generator returns a list that is not a List, and then
            // the text is cleared.
            var lines = txtComponent.cachedTextGenerator.lines as System.Collections.Generic.List<UILineInfo>;

            if (lines == null)
            {
                txtComponent.text = String.Empty;
                return;
            }

            if (lines.Count <= 1) //THere is no need to change anything. it is already right
            {
                txtComponent.text = ArabicFixer.Fix(text);
                return;
            }

            string finalLinesText = String.Empty;

            for (int i = 0; i < lines.Count; i++)
            {
                if (i >= lines.Count - 1)
                {
                    finalLinesText += initialText.Substring(lines[i].startCharIdx);

                    continue;
                }

                int startIndex = lines[i].startCharIdx;
                // Each line runs up to the start of the next line, so any wrap-point whitespace
                // stays with the earlier line.
                int length = lines[i + 1].startCharIdx - lines[i].startCharIdx;
                finalLinesText += initialText.Substring(startIndex, length);

                //Need to add a New line only is the string does not containg one already to avoid accumulating them until disaster happpens
                if (finalLinesText.Length > 0
                    && finalLinesText[finalLinesText.Length - 1] != '\n'
                    && finalLinesText[finalLinesText.Length - 1] != '\r')
                {
                    finalLinesText += "\n";
                }
            }

            txtComponent.text = ArabicFixer.Fix(finalLinesText);
        }
    }
}
