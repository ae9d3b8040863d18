using System;
using UnityEngine;

namespace PriteVik
{
    /// <summary>
    /// The talking loop of the 3D animal: it listens to the child, then repeats. Without a
    /// microphone (no device here) the loop stays in the listening step until it is stopped.
    /// </summary>
    public class MPTalkingModel : MonoBehaviour
    {
        public Action OnAnimalStartedListening;
        public Action OnAnimalStartedSpeaking;
        public Action OnUserStartedSpeaking;
        public Action OnAnimalFinishedSpeaking;
        public Action OnTalkingLoopPaused;
        public Action OnTalkingLoopResumed;

        public bool IsTalking { get; private set; }

        public void StartTalkingLoop()
        {
            if (IsTalking)
                return;
            IsTalking = true;
            OnAnimalStartedListening?.Invoke();
        }

        public void StopTalkingLoop()
        {
            if (!IsTalking)
                return;
            IsTalking = false;
            OnTalkingLoopPaused?.Invoke();
        }

        private void OnDisable()
        {
            StopTalkingLoop();
        }
    }
}
