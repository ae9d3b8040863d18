/*
 * Drives the paper sheet animator from store events: once registered as an observer in Start,
 * Refresh lowers the sheet on ADDrawingComplete and, on ADChangeDrawing or ADReset, raises it and
 * fires the change trigger.
 */
using FluxUnity;
using UnityEngine;
using static UnityEngine.Animator;

namespace DorraFen
{
    public class ADPaperSheetRenderer : FluxBaseRenderer
    {
        [SerializeField] private Animator _Animator;

        private bool _Unregistered;

        private ADStore _Store;

        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<ADStore>.Instance;
            _Store.RegisterObserver(this);

            _Animator.SetBool(s_SheetDown, false);
        }

        private void OnDestroy()
        {
            // The flag makes unregistering happen once, and the store is only touched while an
            // instance of it still exists.
            if (!_Unregistered)
            {
                if (FluxBaseMonoBehaviourStore<ADStore>.InstanceExists)
                    FluxBaseMonoBehaviourStore<ADStore>.Instance.UnregisterObserver(this);

                _Unregistered = true;
            }
        }

        public override void Refresh(IFluxEvent transition)
        {
            if (transition is ADDrawingComplete)
            {
                _Animator.SetBool(s_SheetDown, true);
            }
            else if (transition is ADChangeDrawing || transition is ADReset)
            {
                // Clears Sheet_down only when it is set, then fires the change trigger in either
                // case.
                if (_Animator.GetBool(s_SheetDown)) _Animator.SetBool(s_SheetDown, false);
                _Animator.SetTrigger(s_ChangeDrawing);
            }
        }

        /// <summary>
        /// Parameter hashes are computed once and shared by all instances.
        /// </summary>
        private static readonly int s_SheetDown = StringToHash("Sheet_down");
        private static readonly int s_ChangeDrawing = StringToHash("Change_Drawing");
    }
}
