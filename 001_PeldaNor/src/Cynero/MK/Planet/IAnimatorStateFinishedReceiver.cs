/*
 * An interface for components that receive a finished animator state's AnimatorStateInfo.
 */
using UnityEngine;

namespace Cynero.MK.Planet
{
    public interface IAnimatorStateFinishedReceiver
    {
        void OnAnimatorStateFinished(AnimatorStateInfo stateInfo);
    }
}
