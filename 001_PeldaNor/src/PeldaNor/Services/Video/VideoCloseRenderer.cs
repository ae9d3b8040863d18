/*
 * Connects the video screen's exit and close controls once VideoStore reports it is initialised.
 * In CHANNEL context, the exit button runs the context's OnExit. In SERVICE context, the exit
 * button is hidden, and the close button and the Escape key close the video before running OnExit.
 * Update does nothing until that initialisation event has been handled.
 */
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor.Services.Video
{
    public class VideoCloseRenderer : FluxBaseRenderer
    {
        [SerializeField] private Button m_ExitButton;
        [SerializeField] private Button m_CloseButton;

        [SerializeField] private VideoRenderer _VideoRenderer;

        /// <summary>
        /// These flags make each button's handler act only on its first press; later presses are
        /// ignored for the life of this object.
        /// </summary>
        private bool m_WasExitAlreadyPressed;
        private bool m_WasCloseAlreadyPressed;

        private bool m_Initialized = false;
        private bool _Unregistered;

        private void Start()
        {
            VideoStore.Instance.RegisterObserver(this);
        }

        private void OnDestroy()
        {
            if (!_Unregistered && VideoStore.InstanceExists)
            {
                VideoStore.Instance.UnregisterObserver(this);
            }

            _Unregistered = true;
        }
        
        private void Update()
        {
            if (!m_Initialized)
                return;

            // Escape is handled only in SERVICE context and only while a context exists.
            if (Input.GetKeyUp(KeyCode.Escape) &&
                VideoStore.Instance.CurrentContext == VideoOpeningContext.SERVICE &&
                VideoStore.Instance.Context != null)
            {
                _VideoRenderer.CloseVideo();
                VideoStore.Instance.Context.OnExit.Invoke();
            }
        }

        public override void Refresh(IFluxEvent transition)
        {
            if (transition is VideoStoreInitializedEvent)
            {
                // The handlers capture this context object, so later presses call OnExit on the
                // context present at initialisation.
                VideoServiceContext context = VideoStore.Instance.Context;

                if (context != null)
                {
                    if (VideoStore.Instance.CurrentContext == VideoOpeningContext.CHANNEL)
                    {
                        m_ExitButton.onClick.RemoveAllListeners();
                        m_ExitButton.onClick.AddListener(delegate
                        {
                            if (!m_WasExitAlreadyPressed)
                            {
                                m_WasExitAlreadyPressed = true;
                                context.OnExit.Invoke();
                            }
                        });
                    }
                    else if (VideoStore.Instance.CurrentContext == VideoOpeningContext.SERVICE)
                    {
                        m_ExitButton.gameObject.SetActive(false);
                        m_CloseButton.onClick.RemoveAllListeners();
                        m_CloseButton.onClick.AddListener(delegate
                        {
                            if (!m_WasCloseAlreadyPressed)
                            {
                                m_WasCloseAlreadyPressed = true;
                                _VideoRenderer.CloseVideo();
                                context.OnExit.Invoke();
                            }
                        });
                    }
                }

                // This is set even when the context is null, which lets Update check for Escape;
                // Update re-checks the context itself.
                m_Initialized = true;
            }
        }
    }
}
