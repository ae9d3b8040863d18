// Stand-in for UnityEngine.AsyncOperation (networking part): finishes an operation on the main thread once a background transfer is done.
using System;

namespace UnityEngine
{
    public partial class AsyncOperation
    {
        /// <summary>Polls at the start of each frame; completes the operation (firing `completed` on the main thread) once isDone answers true.</summary>
        internal void CompleteWhen(Func<bool> finished, Func<float> progressNow)
        {
            Action poll = null;
            poll = () =>
            {
                if (isDone) { EngineHost.BeforeUpdate -= poll; return; }
                if (finished()) { EngineHost.BeforeUpdate -= poll; Complete(); }
                else SetProgress(Mathf.Clamp01(progressNow()));
            };
            EngineHost.BeforeUpdate += poll;
        }
    }
}
