// Stand-in for DOTween (DG.Tweening): the shortcut tweens (DOMove, DOScale, DORotate, DOFade, DOColor, shakes, punches...) on engine objects.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static partial class ShortcutExtensions
    {
        internal static Vector2 Lerp(Vector2 a, Vector2 b, float t) { return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t); }
        internal static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t); }
        internal static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
        internal static Color Lerp(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
        internal static Color WithAlpha(Color c, float a) { return new Color(c.r, c.g, c.b, a); }
        internal static Vector3 Snap(Vector3 v, bool snapping) { return snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v; }

        internal static Tweener Float(object target, DOGetter<float> g, DOSetter<float> s, float end, float duration)
        {
            return DOTween.Register(new ValueTweener<float>(g, s, end, duration, Lerp)).SetTarget(target);
        }
        internal static Tweener V2(object target, DOGetter<Vector2> g, DOSetter<Vector2> s, Vector2 end, float duration)
        {
            return DOTween.Register(new ValueTweener<Vector2>(g, s, end, duration, Lerp)).SetTarget(target);
        }
        internal static Tweener V3(object target, DOGetter<Vector3> g, DOSetter<Vector3> s, Vector3 end, float duration)
        {
            return DOTween.Register(new ValueTweener<Vector3>(g, s, end, duration, Lerp)).SetTarget(target);
        }
        internal static Tweener Col(object target, DOGetter<Color> g, DOSetter<Color> s, Color end, float duration)
        {
            return DOTween.Register(new ValueTweener<Color>(g, s, end, duration, Lerp)).SetTarget(target);
        }
        internal static Tweener Func(object target, float duration, Action startup, Action<float, int> apply)
        {
            var t = DOTween.Register(new FuncTweener(duration, startup, apply)).SetTarget(target);
            t.easeType = Ease.Linear;
            return t;
        }

        /// <summary>A random shake offset at time t: about vibrato random directions per second, fading to zero at the end.</summary>
        internal static Func<float, Vector3> ShakeOffsets(float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut)
        {
            int n = Math.Max(2, (int)Math.Round(vibrato * duration));
            var rnd = new System.Random();
            var pts = new Vector3[n + 1];
            double spread = Math.Max(0f, Math.Min(180f, randomness)) * Math.PI / 180.0;
            double angle = rnd.NextDouble() * 2 * Math.PI;
            for (int i = 1; i < n; i++)
            {
                angle += Math.PI + (rnd.NextDouble() * 2 - 1) * spread;
                float amp = fadeOut ? 1f - (float)i / n : 1f;
                float z = (float)(rnd.NextDouble() * 2 - 1);
                pts[i] = new Vector3(strength.x * (float)Math.Cos(angle) * amp, strength.y * (float)Math.Sin(angle) * amp, strength.z * z * amp);
            }
            return t =>
            {
                float p = Math.Max(0f, Math.Min(1f, t)) * n;
                int i = Math.Min(n - 1, (int)p);
                return Lerp(pts[i], pts[i + 1], p - i);
            };
        }

        /// <summary>A punch offset at time t: swings vibrato times about zero and dies away (elasticity 0..1 sets how far it swings back).</summary>
        internal static Vector3 PunchOffset(Vector3 punch, int vibrato, float elasticity, float t)
        {
            double swing = Math.Sin(t * Math.PI * Math.Max(1, vibrato));
            if (swing < 0) swing *= Math.Max(0f, Math.Min(1f, elasticity));
            return punch * (float)(swing * (1 - t));
        }

        // Transform

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return V3(target, () => target.position, v => target.position = Snap(v, snapping), endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return V3(target, () => target.localPosition, v => target.localPosition = Snap(v, snapping), endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.localPosition.y, y =>
            {
                var p = target.localPosition;
                target.localPosition = new Vector3(p.x, snapping ? (float)Math.Round(y) : y, p.z);
            }, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return V3(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return Float(target, () => target.localScale.x, x =>
            {
                var s = target.localScale;
                target.localScale = new Vector3(x, s.y, s.z);
            }, endValue, duration);
        }

        private static Tweener Rotate(Transform target, Vector3 endValue, float duration, RotateMode mode, bool local)
        {
            Vector3 start = new Vector3(0, 0, 0), end = endValue;
            Func<Vector3> get = () => local ? target.localEulerAngles : target.eulerAngles;
            Action<Vector3> set = v => { if (local) target.localEulerAngles = v; else target.eulerAngles = v; };
            return Func(target, duration, () =>
            {
                start = get();
                // Both add modes add endValue to the start Euler angles of whichever space
                // DORotate or DOLocalRotate picked. In DOTween, WorldAxisAdd turns by endValue
                // about the world axes and LocalAxisAdd about the local axes, whichever of the two
                // calls is used.
                if (mode == RotateMode.WorldAxisAdd || mode == RotateMode.LocalAxisAdd) end = start + endValue;
                else if (mode == RotateMode.Fast)
                    end = new Vector3(start.x + Mathf.DeltaAngle(start.x, endValue.x), start.y + Mathf.DeltaAngle(start.y, endValue.y), start.z + Mathf.DeltaAngle(start.z, endValue.z));
            }, (t, loop) => set(Lerp(start, end, t))).SetEase(DOTween.defaultEaseType);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, endValue, duration, mode, false);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, endValue, duration, mode, true);
        }

        /// <summary>
        /// Returns one tweener whose height follows the absolute sine, with numJumps arcs over the
        /// whole move. DOTween's DOLocalJump returns a Sequence, in which a separate Y tween rises
        /// out-quad and falls back once per jump.
        /// </summary>
        public static Tweener DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            Vector3 start = new Vector3(0, 0, 0);
            return Func(target, duration, () => start = target.localPosition, (t, loop) =>
            {
                var p = Lerp(start, endValue, t);
                p.y += jumpPower * (float)Math.Abs(Math.Sin(Math.PI * Math.Max(1, numJumps) * t));
                target.localPosition = Snap(p, snapping);
            });
        }

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return DOShakePosition(target, duration, new Vector3(strength, strength, strength), vibrato, randomness, snapping, fadeOut);
        }

        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            Vector3 start = new Vector3(0, 0, 0);
            var shake = ShakeOffsets(duration, strength, vibrato, randomness, fadeOut);
            return Func(target, duration, () => start = target.position, (t, loop) => target.position = Snap(start + shake(t), snapping));
        }

        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            Vector3 start = new Vector3(0, 0, 0);
            var shake = ShakeOffsets(duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut);
            return Func(target, duration, () => start = target.localScale, (t, loop) => target.localScale = start + shake(t));
        }

        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            Vector3 start = new Vector3(0, 0, 0);
            var shake = ShakeOffsets(duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut);
            return Func(target, duration, () => start = target.localEulerAngles, (t, loop) => target.localEulerAngles = start + shake(t));
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 start = new Vector3(0, 0, 0);
            return Func(target, duration, () => start = target.localScale, (t, loop) => target.localScale = start + PunchOffset(punch, vibrato, elasticity, t));
        }

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 start = new Vector3(0, 0, 0);
            return Func(target, duration, () => start = target.localEulerAngles, (t, loop) => target.localEulerAngles = start + PunchOffset(punch, vibrato, elasticity, t));
        }

        // RectTransform

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return V2(target, () => target.anchoredPosition, v => target.anchoredPosition = snapping ? new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y)) : v, endValue, duration);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.anchoredPosition.x, x =>
                target.anchoredPosition = new Vector2(snapping ? (float)Math.Round(x) : x, target.anchoredPosition.y), endValue, duration);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.anchoredPosition.y, y =>
                target.anchoredPosition = new Vector2(target.anchoredPosition.x, snapping ? (float)Math.Round(y) : y), endValue, duration);
        }

        public static Tweener DOPivotY(this RectTransform target, float endValue, float duration)
        {
            return Float(target, () => target.pivot.y, y => target.pivot = new Vector2(target.pivot.x, y), endValue, duration);
        }

        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            Vector2 start = new Vector2(0, 0);
            var shake = ShakeOffsets(duration, new Vector3(strength, strength, 0), vibrato, randomness, fadeOut);
            return Func(target, duration, () => start = target.anchoredPosition, (t, loop) =>
            {
                var o = shake(t);
                target.anchoredPosition = new Vector2(start.x + o.x, start.y + o.y);
            });
        }

        // Renderers, materials, camera, audio

        public static Tweener DOColor(this Material target, Color endValue, float duration)
        {
            return Col(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
        {
            return Col(target, () => target.GetColor(property), c => target.SetColor(property, c), endValue, duration);
        }

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return Col(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Float(target, () => target.color.a, a => target.color = WithAlpha(target.color, a), endValue, duration);
        }

        public static Tweener DOColor(this Camera target, Color endValue, float duration)
        {
            return Col(target, () => target.backgroundColor, c => target.backgroundColor = c, endValue, duration);
        }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            if (endValue < 0) endValue = 0; else if (endValue > 1) endValue = 1;
            return Float(target, () => target.volume, v => target.volume = v, endValue, duration);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Float(target, () => target.alpha, a => target.alpha = a, endValue, duration);
        }

        // Kill by target

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

    }
}
