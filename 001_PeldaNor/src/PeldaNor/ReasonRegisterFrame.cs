using System.Collections;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// A frame telling a guest why registering helps; Show keeps it up for the given seconds.
    /// </summary>
    [PrefabSettings("reasonregisterframe", false)]
    public class ReasonRegisterFrame : AssetSingleton<ReasonRegisterFrame>
    {
        public GameObject Root;

        public bool Active { get; private set; }

        private Coroutine _Hide;

        public void Show(float seconds = 5f)
        {
            Active = true;
            if (Root != null)
                Root.SetActive(true);
            if (_Hide != null)
                StopCoroutine(_Hide);
            _Hide = StartCoroutine(HideAfter(seconds));
        }

        /// <summary>
        /// The frame's register button: the guest goes to register, through the parental gate.
        /// </summary>
        public void Register()
        {
            Close(new MKReasonDoRegister());
            FluxUnity.FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubOpenPanel { NewState = HubScreenState.ParentalGate });
        }

        /// <summary>
        /// The frame's close button; the frame also closes this way when its time is up.
        /// </summary>
        public void Cancel()
        {
            Close(new MKCancelReasonToRegister());
        }

        private void Close(FluxUnity.IFluxAction answer)
        {
            if (_Hide != null)
                StopCoroutine(_Hide);
            _Hide = null;
            Active = false;
            if (Root != null)
                Root.SetActive(false);
            FluxUnity.FluxDispatcher<MKDispatcher>.Instance.Dispatch(answer);
        }

        private IEnumerator HideAfter(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            _Hide = null;
            Cancel();
        }
    }
}
