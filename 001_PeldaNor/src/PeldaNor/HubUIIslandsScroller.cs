/*
 * Drives a horizontal island carousel on a ScrollRect. During a drag or fast free scrolling, each
 * move of the normalized position by at least the store's island spacing dispatches a passive
 * refresh with the new position. When a drag ends, a coroutine watches velocity. Once velocity
 * falls below the snap threshold, it stops the scroll, tweens to the island with the nearest
 * ScrollPos and dispatches a focus event when the tween finishes. A left-button press cancels any
 * pending check or tween. A click with little horizontal velocity raycasts for an island and
 * forwards the click to it.
 */
using DG.Tweening;
using FluxUnity;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaNor
{
    [RequireComponent(typeof(ScrollRect))]
    public class HubUIIslandsScroller :  MonoBehaviour
                                        ,IInitializePotentialDragHandler
                                        ,IBeginDragHandler
                                        ,IEndDragHandler
                                        ,IDragHandler
                                        ,IPointerClickHandler
    {
        [SerializeField] float _SnapSpeedThreshold = 20f;
        [SerializeField] float _SnapDuration = 0.5f;

        [SerializeField] ScrollRect _ScrollRect;

        [SerializeField] GraphicsRaycastHelper _RaycastHelper;

        [SerializeField] float _ClickVelocityThreshold = 0.05f;

        /// <summary>
        /// True from the start of Snap until StopSnap clears it on the next left-button press,
        /// keeping ShouldSnap false in between.
        /// </summary>
        bool _Snapping;
        Tween _SnapTween;
        IEnumerator _SnapCheckRoutine;

        /// <summary>
        /// Position at drag start, drag end or the last refresh dispatch; it is the reference for
        /// the spacing check.
        /// </summary>
        float _BeginDragValue;
        bool _IsDragging;

        void Update()
        {
            // !ShouldSnap means snapping or velocity at or above the threshold, so deltas are
            // processed here during fast inertial scrolling and during a snap tween.
            if (!ShouldSnap && !_IsDragging)
            {
                ProcessDeltaMovement();
            }
        }

        bool ShouldSnap
        {
            get
            {
                float velocity = _ScrollRect.velocity.magnitude;
                // With the default threshold of 20, a velocity of 25 means keep waiting, while 15
                // means snap if no snap is running.
                bool shouldSnap = !_Snapping && velocity < _SnapSpeedThreshold;

                return shouldSnap;
            }
        }

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            // Only the left button cancels; other buttons leave a running snap alone.
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            StopSnap();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _BeginDragValue = _ScrollRect.horizontalNormalizedPosition;
            _IsDragging = true;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_IsDragging)
                ProcessDeltaMovement();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            _IsDragging = false;
            _BeginDragValue = _ScrollRect.horizontalNormalizedPosition;

            _SnapCheckRoutine = SnapCheckLoop();
            StartCoroutine(_SnapCheckRoutine);

            if (!FluxBaseStore<OnBoardingStore>.Instance.HasSwipedIslands)
            {
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_ONB_SWIPED_ISLANDS());
            }
        }     

        void ProcessDeltaMovement()
        {            
            // With a spacing of 0.25 and a reference of 0.5, a position of 0.76 dispatches and
            // becomes the new reference; 0.7 does nothing.
            if (Mathf.Abs(_ScrollRect.horizontalNormalizedPosition - _BeginDragValue) >= FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.IslandsNormalizedSpacing)
            {
                _BeginDragValue = _ScrollRect.horizontalNormalizedPosition;
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MkHubPassiveRefreshIslands { ScrollPos = _BeginDragValue });
            }
        }

        IEnumerator SnapCheckLoop()
        {
            while (_ScrollRect.velocity.magnitude > 0)
            {
                if (ShouldSnap)
                {
                    Snap();
                    yield break;
                }

                yield return null;
            }
        }

        void Snap()
        {
            _Snapping = true;

            _ScrollRect.StopMovement();

            // Movement is already stopped by this point, so returning early leaves the rect still
            // and starts no tween.
            if (!FluxBaseMonoBehaviourStore<HubNavigatorStore>.InstanceExists)
                return;

            var islands = FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.Islands;

            var selected = FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.FocusedIsland;

            if (islands == null || selected == null)
                return;

            float minDistance = float.MaxValue;

            //Get the closest one
            foreach (var item in islands)
            {
                // Plain linear search on the current position; on a tie the first island found is
                // kept.
                float distance = Mathf.Abs(item.ScrollPos - _ScrollRect.horizontalNormalizedPosition);
                if (distance < minDistance)
                {
                    selected = item;
                    minDistance = distance;
                }
            }

            // Tweens the normalized position through getter and setter. Update keeps sending
            // refreshes while it moves, because _Snapping makes ShouldSnap false.
            _SnapTween = DOTween.To(() =>
            {
                return _ScrollRect.horizontalNormalizedPosition;
            },
            (val) =>
            {
                _ScrollRect.horizontalNormalizedPosition =  val;
            },
            selected.ScrollPos, _SnapDuration)
                                .OnComplete(() =>
                                {
                                    _Snapping = true;
                                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubFocusInIsland { FocusedIsland = selected });
                                });
        }

        void StopSnap()
        {
            if (_SnapCheckRoutine != null)
            {
                StopCoroutine(_SnapCheckRoutine);
                _SnapCheckRoutine = null;
            }

            if (_SnapTween != null)
            {
                _SnapTween.Kill();
                _SnapTween = null;
            }

            _Snapping = false;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Fast horizontal motion or an active drag means the pointer-up ended a scroll, not a
            // tap.
            if (Mathf.Abs(_ScrollRect.velocity.x) > _ClickVelocityThreshold ||
            _IsDragging)
                return;

            RaycastHit hit;
            var island = _RaycastHelper.CheckIfIslandWasClicked(out hit);            
            if (island != null)
                island.OnIslandClicked();
        }

    }
}
