// Stand-in for DOTween (DG.Tweening): the text typing shortcut on TextMesh Pro texts (their colour and fade go through the Graphic shortcuts).
using System;
using TMPro;

namespace DG.Tweening
{
    public static partial class ShortcutExtensionsTMPText
    {
        /// <summary>Types the text out: the shown part grows to the whole end value.</summary>
        public static Tweener DOText(this TMP_Text target, string endValue, float duration, bool richTextEnabled = true)
        {
            string end = endValue ?? "";
            return ShortcutExtensions.Func(target, duration, null, (p, loop) =>
            {
                int n = (int)Math.Round(end.Length * Math.Min(1f, p));
                target.text = end.Substring(0, Math.Max(0, Math.Min(end.Length, n)));
            });
        }
    }
}
