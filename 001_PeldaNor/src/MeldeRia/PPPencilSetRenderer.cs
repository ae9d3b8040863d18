/*
 * Shows and hides a scrollable panel of coloured pencils in response to store events. Start
 * registers with PPStore, builds one pencil per colour in _ColorSet and wires the next, previous
 * and close buttons; OnDestroy unregisters once. Refresh opens the panel when the UI state becomes
 * ColorPencilSet, and closes it when the state changes away or a colour is picked. Closing plays
 * the open clip backwards alongside the animator's hide and deactivates the container one second
 * later. The close button only dispatches PPClosePencilSet; hiding waits for a later event.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace MeldeRia
{
    public class PPPencilSetRenderer : FluxBaseRenderer
    {
        private static readonly int s_ColorSelection = Animator.StringToHash("Color_selection");
        [SerializeField] private GameObject _Container;
        [SerializeField] private PPPencil _PencilPrefab;
        [SerializeField] private List<Color> _ColorSet;
        [SerializeField] private RectTransform _PencilContainer;

        [SerializeField] private Animator _Animator;
        [SerializeField] private Button _NextButton;
        [SerializeField] private Button _PrevButton;
        [SerializeField] private Button _CloseButton;

        [SerializeField] private ScrollRect _ScrollRect;

        [SerializeField] private AudioClip _OpenBoxClip;

        private Tweener _CurrentMoveTween;
        private AudioSource _AudioSource;

        /// <summary>
        /// A quarter of the normalized scroll range per button press. From 0.5, next goes to 0.75,
        /// and results are clamped to 0 to 1.
        /// </summary>
        private const float MoveFactor = 0.25f;

        /// <summary>
        /// Stops a second unregister if OnDestroy runs again.
        /// </summary>
        private bool _Unregistered = false;

        private PPStore _Store;

        private void Start()
        {
            _Store = PPStore.Instance;
            // Registering here lets Refresh receive store events from the first frame.
            _Store.RegisterObserver(this);
                
            _AudioSource = GetComponent<AudioSource>(); 
            if (_AudioSource == null)
            {
                _AudioSource = gameObject.AddComponent<AudioSource>();
            }

            _AudioSource.volume = 0.6f;
            
            GeneratePencils();
            
            _NextButton.onClick.AddListener(()=>
            {
                MoveScrollerToPosition(MoveFactor);
            });
            
            _PrevButton.onClick.AddListener(()=>
            {
                MoveScrollerToPosition(-MoveFactor);
            });

            _CloseButton.onClick.AddListener(OnCloseClicked);
        }

        private void OnDestroy()
        {
            if (!_Unregistered)
            {
                // Skips unregistering when the store no longer exists during teardown.
                if(PPStore.InstanceExists)
                {
                    PPStore.Instance.UnregisterObserver(this);
                }

                _Unregistered = true;
            }
        }

        private void GeneratePencils()
        {
            foreach (var color in _ColorSet)
            {
                // Passing false keeps the prefab's local layout under the container.
                var pencil = Instantiate(_PencilPrefab, _PencilContainer, false);
                pencil.SetColor(color);
            }
        }

        public override void Refresh(IFluxEvent transition)
        {
            if (transition is PPUIStateChanged)
            {
                if (_Store.CurrentUIState == PPUIState.ColorPencilSet)
                {
                    // The activeSelf checks stop repeated events from replaying the open or hide
                    // animation.
                    if (!_Container.activeSelf)
                    {
                        Show();    
                    }
                    
                }
                else
                {
                    if (_Container.activeSelf)
                    {
                        StartCoroutine(DoHide()); 
                    }
                    
                }
            }else if (transition is PPColorPicked)
            {
                if (_Container.activeSelf)
                {
                    StartCoroutine(DoHide());
                }
            }
        }

        private void Show()
        {
            if (!_Container.activeSelf)
            {
                _Container.SetActive(true);
                _Animator.SetBool(s_ColorSelection, true);
                // Each opening starts with the scroller centred.
                _ScrollRect.horizontalNormalizedPosition = 0.5f;

                _AudioSource.clip = _OpenBoxClip;
                // Resets position and pitch, because DoHide leaves the clip at its end with pitch
                // -1.
                _AudioSource.timeSamples = 0;
                _AudioSource.pitch = 1;
                _AudioSource.Play();
            }
        }

        private void MoveScrollerToPosition(float delta)
        {
            // The target is computed from the current position, which may be partway through a
            // running tween, before that tween is killed.
            var horizontalPos = Mathf.Clamp01(_ScrollRect.horizontalNormalizedPosition + delta);
            if (_CurrentMoveTween != null && _CurrentMoveTween.IsActive())
            {
                _CurrentMoveTween.Kill();
            }

            _CurrentMoveTween = _ScrollRect.DOHorizontalNormalizedPos(horizontalPos, 0.5f);
        }

        private IEnumerator DoHide()
        {
            _Animator.SetBool(s_ColorSelection, false);
            _AudioSource.clip = _OpenBoxClip;
            // Starting at the last sample with pitch -1 plays the opening sound in reverse.
            _AudioSource.timeSamples = _AudioSource.clip.samples - 1;
            _AudioSource.pitch = -1;
            _AudioSource.Play();
            
            // Gives the hide animation one second before the container is deactivated.
            yield return new WaitForSeconds(1);
            _Container.SetActive(false);
        }

        private void OnCloseClicked()
        {
            PPDispatcher.Instance.Dispatch(new PPClosePencilSet());
        }
    }
}
