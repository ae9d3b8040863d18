/*
 * Sets up a close button that, on click, disposes the shared store instance and then asks the
 * external interface to close the external app.
 */
using UnityEngine;
using UnityEngine.UI;

using MKExternal;
using FluxUnity;

namespace Cynero.MK.Ralvovik
{
    public class RalvovikCloseButtonRenderer : MonoBehaviour
    {
        [SerializeField] Button _CloseButton = default;
        void Start()
        {
            _CloseButton.onClick.AddListener(() =>
            {
                FluxBaseMonoBehaviourStore<RalvovikStore>.Instance.Dispose();
                MKExternalInterface.Instance.CloseExternalApp();
            });
        }
    }
}
