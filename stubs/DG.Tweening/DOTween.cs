// Stand-in for DOTween (DG.Tweening): the DOTween entry points and the hidden component that moves every tween on each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static partial class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        public static bool defaultAutoKill = true;
        public static float timeScale = 1f;

        private static readonly List<Tween> tweens = new List<Tween>();
        private static DOTweenComponent component;

        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            Ensure();
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Register(new ValueTweener<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Register(new ValueTweener<int>(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * t)));
        }

        public static Sequence Sequence()
        {
            return Register(new Sequence());
        }

        /// <summary>Kills every tween whose target or id is the given object; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
            {
                if (!t.active) continue;
                if (Matches(t, targetOrId))
                {
                    KillTween(t, complete);
                    n++;
                }
            }
            return n;
        }

        /// <summary>Whether a live tween has the given object as target or id.</summary>
        public static bool IsTweening(object targetOrId)
        {
            foreach (var t in tweens)
                if (t.active && Matches(t, targetOrId)) return true;
            return false;
        }

        static bool Matches(Tween t, object targetOrId)
        {
            return Equals(t.target, targetOrId) || Equals(t.id, targetOrId);
        }

        public static int KillAll(bool complete = false)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
            {
                if (!t.active) continue;
                KillTween(t, complete);
                n++;
            }
            return n;
        }

        internal static T Register<T>(T t) where T : Tween
        {
            Ensure();
            tweens.Add(t);
            return t;
        }

        /// <summary>A tween put into a sequence is moved on by the sequence, not by the frame loop.</summary>
        internal static void Adopt(Tween t)
        {
            t.isSequenced = true;
            tweens.Remove(t);
        }

        internal static void KillTween(Tween t, bool complete)
        {
            if (t == null || !t.active) return;
            if (complete) t.GotoEnd();
            if (!t.active) return;
            t.active = false;
            t.isPlaying = false;
            tweens.Remove(t);
            var seq = t as Sequence;
            if (seq != null) seq.KillChildren();
            if (t.onKill != null) t.onKill();
        }

        private static void Ensure()
        {
            if (component != null) return;
            // The component was destroyed (the engine was reset): tweens of the old world go with it.
            if (!ReferenceEquals(component, null)) tweens.Clear();
            var go = new GameObject("[DOTween]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            component = go.AddComponent<DOTweenComponent>();
        }

        internal static void Update(float deltaTime)
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || !t.isPlaying || t.isSequenced) continue;
                // Safe mode: a tween whose step throws (its target gone) is killed, the others play on.
                try { t.Advance(deltaTime * timeScale * t.timeScale); }
                catch (Exception e) { UnityEngine.Debug.LogWarning("DOTween safe mode: " + e.Message); KillTween(t, false); }
            }
        }
    }

    /// <summary>The hidden component that moves the tweens on by the engine's frame time.</summary>
    public partial class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Update(Time.deltaTime);
        }
    }

    public static partial class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            float v = from;
            return DOTween.To(() => v, x => { v = x; onVirtualUpdate(x); }, to, duration);
        }
    }
}
