/*
 * Shows an island name in a UI Text and triggers a text-change animation. If any character carries
 * diacritics it uses a fallback font; otherwise it restores the font the Text had at Awake. Hide
 * triggers its animation only while a name is showing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class HubUIIslandNameRenderer : MonoBehaviour
    {
        [SerializeField] Text _Text;
        [SerializeField] Animator _Animator;
        [SerializeField] Font _fallbackFont;
        Font _mainFont;

        bool _IsShowing;

        void Awake()
        {
            this._mainFont = this._Text.font;
        }

        private bool IsWordWithDiacritics(string str)
        {
            for (int i = 0; i < str.Length; i++)
            {
                if (this.IsLetterWithDiacritics(str[i]))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsLetterWithDiacritics(char c)
        {
            string original = c.ToString();
            //Normalize every letter accent into 2 chars (Normalization Form D)
            string normalized = original.Normalize(NormalizationForm.FormD);
            // Under Form D an accented letter splits into a base letter plus combining marks, e.g.
            // "é" becomes "e" and U+0301, length 2. A plain letter stays one char and returns
            // false.
            if (normalized.Length > 1)
            {
                // Every trailing char must be a nonspacing mark, so other multi-char
                // decompositions are not counted.
                if (Char.IsLetter(normalized[0]) && normalized.Skip(1).All(c2 => CharUnicodeInfo.GetUnicodeCategory(c2) == UnicodeCategory.NonSpacingMark))
                {
                    return true;
                }
            }
            return false;
        }

        public void Show(string text)
        {
            if (this.IsWordWithDiacritics(text))
            {
                this._Text.font = this._fallbackFont;
            }
            else
            {
                this._Text.font = this._mainFont;
            }

            TextHelper.SetText(_Text, text, false);

            _Animator.SetTrigger("Text_change");
            _IsShowing = true;
        }

        public void Hide()
        {
            // Prevents repeated Hide calls from queuing extra "Hidden" triggers.
            if (_IsShowing)
            {
                _Animator.SetTrigger("Hidden");
                _IsShowing = false;
            }
        }
    }
}
