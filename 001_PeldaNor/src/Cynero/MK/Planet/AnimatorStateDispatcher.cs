/*
 * Relays an animator state's finish notice to each serialized component that implements the
 * finished-state receiver interface, silently skipping entries of any other type.
 */
using UnityEngine;

namespace Cynero.MK.Planet
{
    [RequireComponent(typeof(Animator))]
    public class AnimatorStateDispatcher : MonoBehaviour
    {
        [SerializeField]
        MonoBehaviour[] _FinishReceivers;

        public void DispatchStateFinished(AnimatorStateInfo stateInfo)
        {
            foreach (var monoBehavior in _FinishReceivers)
                if (monoBehavior is IAnimatorStateFinishedReceiver)
                    (monoBehavior as IAnimatorStateFinishedReceiver).OnAnimatorStateFinished(stateInfo);
        }
    }
}
