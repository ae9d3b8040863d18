// Stand-in for DOTween's DOTweenAnimation and DOTweenPath components: the tween a scene sets up on an object, made when it wakes, with play/pause/restart.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum DOTweenAnimationType { None, Move, LocalMove, Rotate, LocalRotate, Scale, Color, Fade }

    public partial class DOTweenAnimation : MonoBehaviour
    {
        public DOTweenAnimationType animationType = DOTweenAnimationType.None;
        public float duration = 1f;
        public float delay;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType = LoopType.Restart;
        public Vector3 endValueV3;
        public float endValueFloat;
        public Color endValueColor = new Color(1, 1, 1, 1);
        public bool autoPlay = true;
        public bool autoKill = false;

        public Tween tween;

        private void Awake()
        {
            CreateTween();
        }

        private void CreateTween()
        {
            switch (animationType)
            {
                case DOTweenAnimationType.Move: tween = transform.DOMove(endValueV3, duration); break;
                case DOTweenAnimationType.LocalMove: tween = transform.DOLocalMove(endValueV3, duration); break;
                case DOTweenAnimationType.Rotate: tween = transform.DORotate(endValueV3, duration); break;
                case DOTweenAnimationType.LocalRotate: tween = transform.DOLocalRotate(endValueV3, duration); break;
                case DOTweenAnimationType.Scale: tween = transform.DOScale(endValueV3, duration); break;
                case DOTweenAnimationType.Color:
                case DOTweenAnimationType.Fade:
                    tween = ColorTween(); break;
                default: return;
            }
            if (tween == null) return;
            tween.SetEase(easeType).SetLoops(loops, loopType).SetDelay(delay).SetAutoKill(autoKill);
            if (!autoPlay) tween.Pause();
        }

        private Tween ColorTween()
        {
            bool fade = animationType == DOTweenAnimationType.Fade;
            var graphic = GetComponent<Graphic>();
            if (graphic != null) return fade ? graphic.DOFade(endValueFloat, duration) : graphic.DOColor(endValueColor, duration);
            var sprite = GetComponent<SpriteRenderer>();
            if (sprite != null) return fade ? sprite.DOFade(endValueFloat, duration) : sprite.DOColor(endValueColor, duration);
            var group = GetComponent<CanvasGroup>();
            if (group != null && fade) return group.DOFade(endValueFloat, duration);
            return null;
        }

        public void DOPlay()
        {
            // Acts only on the tween this component made, which stays null for type None or when
            // no fitting component is found. DOTween's own DOPlay, DOPause and DORestart act
            // through DOTween.Play, Pause and Restart on the game object instead.
            tween.Play();
        }

        public void DOPause()
        {
            tween.Pause();
        }

        public void DORestart()
        {
            if (tween == null || !tween.IsActive()) CreateTween();
            tween.Restart(true);
        }
    }

    public partial class DOTweenPath : MonoBehaviour
    {
        public float duration = 1f;
        public float delay;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType = LoopType.Restart;
        public List<Vector3> wps = new List<Vector3>();
        public bool autoPlay = true;
        public bool autoKill = false;

        public Tween tween;

        private void Awake()
        {
            if (wps == null || wps.Count == 0) return;
            Vector3[] pts = null;
            float[] cum = null;
            tween = ShortcutExtensions.Func(transform, duration, () =>
            {
                pts = new Vector3[wps.Count + 1];
                pts[0] = transform.position;
                for (int i = 0; i < wps.Count; i++) pts[i + 1] = wps[i];
                cum = new float[pts.Length];
                for (int i = 1; i < pts.Length; i++) cum[i] = cum[i - 1] + Vector3.Distance(pts[i - 1], pts[i]);
            }, (t, loop) =>
            {
                float d = t * cum[cum.Length - 1];
                int i = 1;
                while (i < cum.Length - 1 && cum[i] < d) i++;
                float seg = cum[i] - cum[i - 1];
                transform.position = ShortcutExtensions.Lerp(pts[i - 1], pts[i], seg <= 0 ? 1f : (d - cum[i - 1]) / seg);
            });
            tween.SetEase(easeType).SetLoops(loops, loopType).SetDelay(delay).SetAutoKill(autoKill);
            if (!autoPlay) tween.Pause();
        }

        public void DOPlay()
        {
            tween.Play();
        }

        public void DOPause()
        {
            tween.Pause();
        }

        public void DORestart()
        {
            tween.Restart(true);
        }
    }
}
