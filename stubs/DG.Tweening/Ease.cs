// Stand-in for DOTween (DG.Tweening): the Ease curves, computed for real.
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
    }

    internal static partial class EaseManager
    {
        /// <summary>
        /// The Back overshoot is fixed at DOTween's default of 1.70158, and the elastic eases use
        /// fixed periods. Evaluate takes no overshoot, amplitude or period, unlike DOTween's ease
        /// evaluation, which takes them from the tween.
        /// </summary>
        private const float Back = 1.70158f;

        /// <summary>Eased progress for time fraction t in [0,1].</summary>
        internal static float Evaluate(Ease ease, float t)
        {
            double x = Math.Max(0.0, Math.Min(1.0, t));
            const double pi = Math.PI;
            switch (ease)
            {
                case Ease.Linear: return (float)x;
                case Ease.InSine: return (float)(1 - Math.Cos(x * pi / 2));
                case Ease.OutSine: return (float)Math.Sin(x * pi / 2);
                case Ease.InOutSine: return (float)(-(Math.Cos(pi * x) - 1) / 2);
                case Ease.InQuad: return (float)(x * x);
                case Ease.Unset:
                case Ease.OutQuad: return (float)(1 - (1 - x) * (1 - x));
                case Ease.InOutQuad: return (float)(x < 0.5 ? 2 * x * x : 1 - Math.Pow(-2 * x + 2, 2) / 2);
                case Ease.InCubic: return (float)(x * x * x);
                case Ease.OutCubic: return (float)(1 - Math.Pow(1 - x, 3));
                case Ease.InOutCubic: return (float)(x < 0.5 ? 4 * x * x * x : 1 - Math.Pow(-2 * x + 2, 3) / 2);
                case Ease.InQuart: return (float)Math.Pow(x, 4);
                case Ease.OutQuart: return (float)(1 - Math.Pow(1 - x, 4));
                case Ease.InOutQuart: return (float)(x < 0.5 ? 8 * Math.Pow(x, 4) : 1 - Math.Pow(-2 * x + 2, 4) / 2);
                case Ease.InQuint: return (float)Math.Pow(x, 5);
                case Ease.OutQuint: return (float)(1 - Math.Pow(1 - x, 5));
                case Ease.InOutQuint: return (float)(x < 0.5 ? 16 * Math.Pow(x, 5) : 1 - Math.Pow(-2 * x + 2, 5) / 2);
                case Ease.InExpo: return (float)(x == 0 ? 0 : Math.Pow(2, 10 * x - 10));
                case Ease.OutExpo: return (float)(x == 1 ? 1 : 1 - Math.Pow(2, -10 * x));
                case Ease.InOutExpo:
                    if (x == 0 || x == 1) return (float)x;
                    return (float)(x < 0.5 ? Math.Pow(2, 20 * x - 10) / 2 : (2 - Math.Pow(2, -20 * x + 10)) / 2);
                case Ease.InCirc: return (float)(1 - Math.Sqrt(1 - x * x));
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (x - 1) * (x - 1));
                case Ease.InOutCirc:
                    return (float)(x < 0.5 ? (1 - Math.Sqrt(1 - 4 * x * x)) / 2 : (Math.Sqrt(1 - Math.Pow(-2 * x + 2, 2)) + 1) / 2);
                case Ease.InElastic:
                    if (x == 0 || x == 1) return (float)x;
                    return (float)(-Math.Pow(2, 10 * x - 10) * Math.Sin((x * 10 - 10.75) * (2 * pi / 3)));
                case Ease.OutElastic:
                    if (x == 0 || x == 1) return (float)x;
                    return (float)(Math.Pow(2, -10 * x) * Math.Sin((x * 10 - 0.75) * (2 * pi / 3)) + 1);
                case Ease.InOutElastic:
                    if (x == 0 || x == 1) return (float)x;
                    return (float)(x < 0.5
                        ? -(Math.Pow(2, 20 * x - 10) * Math.Sin((20 * x - 11.125) * (2 * pi / 4.5))) / 2
                        : Math.Pow(2, -20 * x + 10) * Math.Sin((20 * x - 11.125) * (2 * pi / 4.5)) / 2 + 1);
                case Ease.InBack: return (float)((Back + 1) * x * x * x - Back * x * x);
                case Ease.OutBack: return (float)(1 + (Back + 1) * Math.Pow(x - 1, 3) + Back * Math.Pow(x - 1, 2));
                case Ease.InOutBack:
                {
                    double c2 = Back * 1.525;
                    return (float)(x < 0.5
                        ? Math.Pow(2 * x, 2) * ((c2 + 1) * 2 * x - c2) / 2
                        : (Math.Pow(2 * x - 2, 2) * ((c2 + 1) * (x * 2 - 2) + c2) + 2) / 2);
                }
                case Ease.InBounce: return 1f - OutBounce(1 - x);
                case Ease.OutBounce: return OutBounce(x);
                case Ease.InOutBounce: return (float)(x < 0.5 ? (1 - OutBounce(1 - 2 * x)) / 2 : (1 + OutBounce(2 * x - 1)) / 2);
                case Ease.INTERNAL_Zero: return 1f;
                // Flash, InFlash, OutFlash, InOutFlash and INTERNAL_Custom land here and run
                // linearly. In DOTween the flash eases swing back and forth, and a custom ease
                // follows its own curve or function.
                default: return (float)x;
            }
        }

        private static float OutBounce(double x)
        {
            const double n1 = 7.5625, d1 = 2.75;
            if (x < 1 / d1) return (float)(n1 * x * x);
            if (x < 2 / d1) { x -= 1.5 / d1; return (float)(n1 * x * x + 0.75); }
            if (x < 2.5 / d1) { x -= 2.25 / d1; return (float)(n1 * x * x + 0.9375); }
            x -= 2.625 / d1;
            return (float)(n1 * x * x + 0.984375);
        }
    }
}
