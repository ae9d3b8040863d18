/*
 * One profession card on the selection screen. It looks up its entry in the store database and
 * shows the locked state through the animator. On click it waits 0.25 s and then dispatches a
 * switch to the main view carrying its profession.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Cynero.MK.Ralvovik
{
    public class RalvovikProfessionBtnRenderer : MonoBehaviour
    {
        [SerializeField] private RalvovikProfession _Profession;
        [SerializeField] private Button _CardButton;
        [SerializeField] private Animator _Animator;
        public RalvovikScriptable Edata { get; private set; }

        void Start()
        {
            // Edata is set only here and cleared only by Clear.
            Edata = FluxUnity.FluxBaseMonoBehaviourStore<RalvovikStore>.Instance.RalvovikDatabase.Database[_Profession];

            _CardButton.onClick.RemoveAllListeners();
            _CardButton.onClick.AddListener(() => { StartCoroutine(OnButtonClickWithDelay()); });
            RefreshLockedState();
        }
        void OnEnable()
        {
            // In Unity the first OnEnable runs before Start, while Edata is still null, so that
            // call returns without touching the animator; later enables refresh the lock state.
            RefreshLockedState();
        }

        IEnumerator OnButtonClickWithDelay()
        {
            yield return new WaitForSeconds(0.25f);
            FluxUnity.FluxDispatcher<LanririxDispatcher>.Instance.Dispatch(new RalvovikChangeMenuStateAct
            {
                Ralvovik = _Profession,
                NewState = RalvovikMenuState.MainView,
            });
        }

        public void RefreshLockedState()
        {
            if (Edata == null)
            {
                return;
            }
            // The "Locked" flag follows the database entry, and the "Normal" trigger is fired on
            // each refresh.
            _Animator.SetBool("Locked", Edata.IsLocked);
            _Animator.SetTrigger("Normal");
        }
        public void Clear()
        {
            // After Clear, RefreshLockedState returns early and the button has no listeners.
            Edata = null;
            _CardButton.onClick.RemoveAllListeners();
        }
    }
}
