/*
 * Holds two tap handlers. TapEventDisptacher logs the tap and raises its inspector event.
 * HubUIBlockPanelRenderer acts as a tap-catching panel: a tap on the avatar edit button target is
 * forwarded to the back layer, and any other tap dispatches HubScreenState.None to close the open
 * hub panel.
 */
using FluxUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaNor
{
    public class TapEventDisptacher : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        UnityEngine.Events.UnityEvent _OnTapEvent;

        public void OnPointerClick(PointerEventData eventData)
        {
            Debug.Log("Mascot tapped");

            // The event is invoked only if assigned.
            _OnTapEvent?.Invoke();
        }
    }

    public class HubUIBlockPanelRenderer : MonoBehaviour, IPointerClickHandler
    {
        [Header("Gameobjects to Raycast")]
        [SerializeField]
        private GameObject _AvatarEditButtonTarget;
        [SerializeField]
        private GraphicsRaycastHelper _RaycastHelper;
        [SerializeField]
        private HubUILevel1_BackLayerRenderer _BackLayerRenderer;

        public void OnPointerClick(PointerEventData eventData)
        {
            RaycastResult r = new RaycastResult();

            // The raycast result is not used afterwards; only the hit test decides the branch.
            if (_RaycastHelper.CheckIfTargetWasClicked(_AvatarEditButtonTarget, out r))
            {
                _BackLayerRenderer.TriggerAvatarEditClick();
            }
            else
            {
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubOpenPanel() { NewState = HubScreenState.None });
            }
        }
    }
}
