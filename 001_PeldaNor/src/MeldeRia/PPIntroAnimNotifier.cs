/*
 * Notifies the flux dispatcher once the animator state it sits on nears its end: from normalized
 * time 0.98 it dispatches PPCameraAnimFinished, and _Notified stops later updates, including later
 * loops, from sending it again.
 */
using FluxUnity;
using UnityEngine;

namespace MeldeRia
{
    public class PPIntroAnimNotifier : StateMachineBehaviour
    {
        #region PROPERTIES

        private bool _Notified;
        
        #endregion
        
        #region METHODS
        
        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            //check the state progress value and notify when done
            if (stateInfo.normalizedTime >= 0.98f)
            {
                if (_Notified) return;
                
                _Notified = true;
                
                FluxDispatcher<PPDispatcher>.Instance.Dispatch(new PPCameraAnimFinished());
            }
        }
        
        #endregion
    }
}
