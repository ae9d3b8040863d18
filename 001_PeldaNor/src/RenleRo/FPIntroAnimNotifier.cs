/*
 * Dispatches FPCameraAnimFinished the first time its animator state reaches 98% of normalized
 * time. The flag is never reset, so each behaviour instance notifies at most once.
 */
using UnityEngine;
using FluxUnity;

namespace RenleRo
{
    public class FPIntroAnimNotifier : StateMachineBehaviour
    {
        private bool _Notified;

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (stateInfo.normalizedTime >= 0.98f)
            {
                if (_Notified)
                    return;

                _Notified = true;
                FPDispatcher.Instance.Dispatch(new FPCameraAnimFinished());
            }
        }
    }
}
