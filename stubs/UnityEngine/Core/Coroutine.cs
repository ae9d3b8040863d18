// Stand-in for UnityEngine (engine core): coroutines and the yield instructions the code waits on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal string methodName;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float waitUntil;
        internal bool finished;
        internal int yieldedFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; stack.Push(routine); }

        internal void Stop()
        {
            finished = true;
            owner.coroutines.Remove(this);
        }

        // a coroutine that yielded this one goes on as soon as it ends, in the same frame, as Unity resumes it
        void ResumeWaiting()
        {
            foreach (var waiting in EngineHost.coroutines.ToArray())
                if (waiting.waitingOn == this && !waiting.finished)
                {
                    waiting.waitingOn = null;
                    waiting.Advance();
                }
        }

        internal bool WaitsForEndOfFrame { get { return !finished && waitingOn is WaitForEndOfFrame; } }

        internal bool Ready()
        {
            if (finished) return false;
            // a yield resumes on a later frame, never within the frame (or the call) that yielded
            if (yieldedFrame == Time.frameCount && !(waitingOn is WaitForEndOfFrame)) return false;
            switch (waitingOn)
            {
                case null: return true;
                case WaitForEndOfFrame _: return false;
                case WaitForSecondsRealtime _: return Time.unscaledTime >= waitUntil;
                case WaitForSeconds _: return Time.time >= waitUntil;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case AsyncOperation a: return a.isDone;
                case Coroutine co: return co.finished;
                // WaitForFixedUpdate lands here and resumes like a null yield on a later frame.
                // Unity resumes it after the next physics step.
                default: return true;
            }
        }

        // runs the routine up to its next yield
        internal void Advance()
        {
            while (!finished)
            {
                if (owner == null || owner.gameObject == null || !owner.gameObject.activeInHierarchy) { Stop(); return; }
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); ResumeWaiting(); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waitingOn = y;
                if (y is WaitForSecondsRealtime r) waitUntil = Time.unscaledTime + r.waitTime;
                else if (y is WaitForSeconds w) waitUntil = Time.time + w.seconds;
                yieldedFrame = Time.frameCount;
                return;
            }
        }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public partial class WaitForEndOfFrame : YieldInstruction { }
    public sealed partial class WaitForFixedUpdate : YieldInstruction { }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float start;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; start = Time.unscaledTime; }
        public override bool keepWaiting { get { return Time.unscaledTime < start + waitTime; } }
    }

    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed partial class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        bool done;
        public bool isDone { get { return done; } }
        public float progress { get; protected set; }
        public int priority { get; set; }
        /// <summary>
        /// This value is only stored: setting it to false does not hold the operation back here. In
        /// Unity, a scene load stops at progress 0.9 with isDone false until the value is set back
        /// to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// A handler added after Complete has run is never called here, whereas Unity calls it at
        /// once when it is added to an operation that is already done.
        /// </summary>
        public event Action<AsyncOperation> completed;

        // the stand-in and the hand-on libraries finish an operation through this
        public void Complete()
        {
            if (done) return;
            done = true;
            progress = 1f;
            completed?.Invoke(this);
        }
        internal void SetProgress(float p) { progress = p; }
    }
}
