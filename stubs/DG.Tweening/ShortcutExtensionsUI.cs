// Stand-in for DOTween (DG.Tweening): the shortcut tweens on UI components (Graphic colour and fade, Image fill, Text typing, ScrollRect position).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static partial class DOTweenModuleUI
    {
        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return ShortcutExtensions.Col(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return ShortcutExtensions.Float(target, () => target.color.a, a => target.color = ShortcutExtensions.WithAlpha(target.color, a), endValue, duration);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            if (endValue > 1) endValue = 1; else if (endValue < 0) endValue = 0;
            return ShortcutExtensions.Float(target, () => target.fillAmount, v => target.fillAmount = v, endValue, duration);
        }

        /// <summary>Types the text out: the shown part grows from the current text to the end value.</summary>
        public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true)
        {
            string end = endValue ?? "";
            return ShortcutExtensions.Func(target, duration, null, (p, loop) =>
            {
                int n = (int)Math.Round(end.Length * Math.Min(1f, p));
                target.text = end.Substring(0, Math.Max(0, Math.Min(end.Length, n)));
            });
        }

        public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Float(target, () => target.horizontalNormalizedPosition, v => target.horizontalNormalizedPosition = v, endValue, duration);
        }
    }
}
