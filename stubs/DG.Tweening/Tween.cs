// Stand-in for DOTween (DG.Tweening): tweens, tweeners and sequences that play out over the engine's frames and call their callbacks.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }

    public abstract partial class Tween
    {
        public object id;
        public object target;
        public float timeScale = 1f;
        /// <summary>
        /// DOTween's public onRewind callback is not part of this stub, so rewinding a tween here
        /// calls no callback at all, whereas DOTween calls onRewind when a tween is rewound.
        /// </summary>
        public TweenCallback onPlay, onPause, onUpdate, onStepComplete, onComplete, onKill;

        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = DOTween.defaultEaseType;
        internal bool autoKill = DOTween.defaultAutoKill;
        internal bool isSequenced;
        internal bool active = true;
        internal bool isPlaying = true;
        internal bool isComplete;
        internal bool startedUp;
        internal float delayElapsed;
        internal float position;      // time inside the current loop
        internal int completedLoops;
        internal TweenCallback onStart;

        internal abstract float Duration { get; }

        /// <summary>The whole length (all loops plus delay), or -1 when it loops for ever.</summary>
        internal float FullLength
        {
            get { return loops < 0 ? -1f : delay + Duration * Math.Max(1, loops); }
        }

        internal virtual void Startup() { }
        internal abstract void Apply(float loopTime, int loopIndex);
        internal virtual void OnRestart() { }

        internal bool TargetDestroyed()
        {
            var uo = target as UnityEngine.Object;
            return !ReferenceEquals(uo, null) && uo == null;
        }

        /// <summary>Moves the tween on by dt seconds of its own time; fires callbacks on the way.</summary>
        internal void Advance(float dt)
        {
            if (!active || isComplete) return;
            if (TargetDestroyed()) { DOTween.KillTween(this, false); return; }
            if (delayElapsed < delay)
            {
                delayElapsed += dt;
                if (delayElapsed < delay) return;
                dt = delayElapsed - delay;
            }
            if (!startedUp)
            {
                startedUp = true;
                Startup();
                if (onStart != null) onStart();
                if (onPlay != null) onPlay();
            }
            float dur = Duration;
            position += dt;
            while (active && !isComplete)
            {
                if (dur <= 0f || position >= dur)
                {
                    int idx = completedLoops;
                    completedLoops++;
                    bool last = loops >= 0 && completedLoops >= Math.Max(1, loops);
                    Apply(dur, idx);
                    if (onUpdate != null) onUpdate();
                    if (onStepComplete != null) onStepComplete();
                    if (last)
                    {
                        Finish();
                        return;
                    }
                    position = dur <= 0f ? 0f : position - dur;
                    if (dur <= 0f) return;
                    continue;
                }
                Apply(position, completedLoops);
                if (onUpdate != null) onUpdate();
                return;
            }
        }

        internal void Finish()
        {
            isComplete = true;
            isPlaying = false;
            if (onComplete != null) onComplete();
            if (autoKill && !isSequenced) DOTween.KillTween(this, false);
        }

        /// <summary>Jumps to the end, as Complete does.</summary>
        internal void GotoEnd()
        {
            if (!active || isComplete || loops < 0) return;
            if (!startedUp)
            {
                startedUp = true;
                delayElapsed = delay;
                Startup();
                if (onStart != null) onStart();
            }
            completedLoops = Math.Max(1, loops) - 1;
            position = 0f;
            Advance(Duration + 0.0001f);
        }

        internal void Rewind(bool includeDelay)
        {
            if (startedUp && !(this is Sequence)) Apply(0f, 0);
            OnRestart();
            position = 0f;
            completedLoops = 0;
            isComplete = false;
            if (includeDelay) delayElapsed = 0f;
        }
    }

    /// <summary>A tween of one value from its start (read when it starts) to its end.</summary>
    public abstract partial class Tweener : Tween
    {
        internal float duration;
        internal override float Duration { get { return duration; } }

        internal float Eased(float loopTime, int loopIndex)
        {
            float t = duration <= 0f ? 1f : Math.Min(1f, loopTime / duration);
            if (loopType == LoopType.Yoyo && (loopIndex % 2) == 1) t = 1f - t;
            return EaseManager.Evaluate(easeType, t);
        }
    }

    internal sealed partial class ValueTweener<T> : Tweener
    {
        private readonly DOGetter<T> getter;
        private readonly DOSetter<T> setter;
        private readonly Func<T, T, float, T> lerpUnclamped;
        private readonly T endValue;
        private T startValue;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerpUnclamped)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerpUnclamped = lerpUnclamped;
        }

        internal override void Startup() { startValue = getter(); }

        internal override void Apply(float loopTime, int loopIndex)
        {
            float e = Eased(loopTime, loopIndex);
            // Incremental loops carry on from where the last loop ended.
            if (loopType == LoopType.Incremental) e += loopIndex;
            setter(lerpUnclamped(startValue, endValue, e));
        }
    }

    /// <summary>A tween driven by a function of its eased progress (shakes, punches, jumps, text).</summary>
    internal sealed partial class FuncTweener : Tweener
    {
        private readonly Action startup;
        private readonly Action<float, int> apply;

        internal FuncTweener(float duration, Action startup, Action<float, int> apply)
        {
            this.duration = duration;
            this.startup = startup;
            this.apply = apply;
        }

        internal override void Startup() { if (startup != null) startup(); }
        internal override void Apply(float loopTime, int loopIndex)
        {
            apply(Eased(loopTime, loopIndex) + (loopType == LoopType.Incremental ? loopIndex : 0), loopIndex);
        }
    }

    public sealed partial class Sequence : Tween
    {
        private sealed class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool done;
        }

        private readonly List<Item> items = new List<Item>();
        private float length;
        private float lastStart;
        private int lastLoop;

        internal override float Duration { get { return length; } }

        internal Sequence() { easeType = Ease.Linear; }

        internal float Length { get { return length; } }
        internal float LastStart { get { return lastStart; } }

        internal void AddTween(float at, Tween t)
        {
            if (t == null) return;
            DOTween.Adopt(t);
            float len = t.FullLength < 0 ? t.delay + t.Duration : t.FullLength;
            items.Add(new Item { at = at, tween = t });
            lastStart = at;
            length = Math.Max(length, at + len);
        }

        internal void AddCallback(float at, TweenCallback cb)
        {
            items.Add(new Item { at = at, callback = cb });
            length = Math.Max(length, at);
        }

        internal void AddInterval(float interval) { length += interval; }

        internal override void OnRestart()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var it = items[i];
                it.done = false;
                if (it.tween != null) it.tween.Rewind(true);
            }
            lastLoop = 0;
        }

        /// <summary>
        /// This stub's Sequence neither eases nor reverses its own time: each loop replays the
        /// items forward from the start, and the easeType and loopType set on the sequence are
        /// ignored. DOTween, by contrast, applies a sequence's ease over its whole length and plays
        /// a Yoyo sequence backwards on every other loop.
        /// </summary>
        internal override void Apply(float loopTime, int loopIndex)
        {
            if (loopIndex != lastLoop)
            {
                lastLoop = loopIndex;
                foreach (var it in items)
                {
                    it.done = false;
                    if (it.tween == null) continue;
                    it.tween.position = 0f;
                    it.tween.completedLoops = 0;
                    it.tween.isComplete = false;
                    it.tween.delayElapsed = 0f;
                }
            }
            foreach (var it in items.ToArray())
            {
                if (!active) return;
                if (it.done || loopTime < it.at) continue;
                if (it.callback != null)
                {
                    it.done = true;
                    it.callback();
                    continue;
                }
                var tw = it.tween;
                if (!tw.active) { it.done = true; continue; }
                float already = tw.delayElapsed + tw.completedLoops * tw.Duration + tw.position;
                float step = (loopTime - it.at) - already;
                if (step > 0f || !tw.startedUp) tw.Advance(Math.Max(0f, step));
                if (tw.isComplete) it.done = true;
            }
        }

        internal void KillChildren()
        {
            foreach (var it in items) if (it.tween != null) it.tween.active = false;
        }
    }
}
