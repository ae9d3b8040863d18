/*
 * Observes the store and shows the current drawing's prefab as a painting inside the drawing
 * container. It also plays the paper-sheet animations that swap that painting out or move it
 * vertically. Refresh routes each event type and returns early. MPStoreReady dispatches
 * MPLoadDrawing. The first MPDrawingLoaded instantiates the painting at once; later ones, and
 * MPLoadedEmptySheet, run DoPaperSheetAnimations instead. That coroutine copies the old painting's
 * texture onto one sheet, destroys the old instance, instantiates the new drawing and shows it on
 * the other sheet. Each animation coroutine starts by dispatching MPPreventChangeDrawing and ends
 * by dispatching MPAllowChangeDrawing. The events that touch _CurrentPaintRenderer find it null
 * between the old painting's unload and the new one's instantiation.
 */
using DG.Tweening;
using FluxUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PriteVik
{
    public class MPDrawingPageRenderer : FluxBaseRenderer
    {
        #region Animator Hashes
        /// <summary>
        /// Hashed once so the triggers are set by int; both camera animators receive the same left
        /// or right trigger.
        /// </summary>
        private static readonly int s_MoveLeft = Animator.StringToHash("move_left");
        private static readonly int s_MoveRight = Animator.StringToHash("move_right");
        #endregion

        #region Inspector Variables

        [SerializeField]
        private AudioSource _BrushPaintAudio;

        [SerializeField]
        private AudioSource _BucketPaintAudio;

        [SerializeField]
        private Canvas _Canvas;

        [SerializeField]
        private MPPaperSheetRenderer _SheetRendererA;

        [SerializeField]
        private MPPaperSheetRenderer _SheetRendererB;

        [SerializeField]
        private AudioSource _AudioSource;

        [SerializeField]
        private AudioClip _PageMoveClip;

        /// <summary>
        /// Deactivated while the sheets slide and reactivated at the end of DoPaperSheetAnimations;
        /// the vertical animations leave them alone.
        /// </summary>
        [SerializeField]
        private GameObject[] _ObjectsToHideDuringTransition;

        [SerializeField]
        private GameObject _Environment;

        /// <summary>
        /// Parent of the instantiated drawing prefab; the animations reach the painting through
        /// GetChild(0), so the painting must be its first child.
        /// </summary>
        [SerializeField]
        private GameObject _DrawingContainer;

        [SerializeField]
        private Animator _CameraParentAnimator;

        [SerializeField]
        private Animator _CameraAnimator;

        [SerializeField]
        private Text _SavedMessage;
        #endregion

        #region Private Variables

        /// <summary>
        /// Painting currently on the page; it is replaced on each sheet turn, and event handlers
        /// call into it directly.
        /// </summary>
        private MPPaintingRenderer _CurrentPaintRenderer;
        /// <summary>
        /// Set once unregistering has happened, so OnDestroy unregisters at most once.
        /// </summary>
        private bool _Unregistered;

        private MPStore _Store;
        /// <summary>
        /// Initialize sets this true so the first MPDrawingLoaded instantiates without animation;
        /// that branch then clears it so later loads animate.
        /// </summary>
        private bool _FirstDrawing;
        #endregion Private Variables

        #region Mono Behaviours (Listening)

        private void Start()
        {
            _Store = MPStore.Instance;
            _Store.RegisterObserver(this);
        }

        private void OnDestroy()
        {
            // Reactivates the painting's parent, which the animations may have left inactive.
            if (_CurrentPaintRenderer != null && _CurrentPaintRenderer.gameObject != null)
            {
                _CurrentPaintRenderer.transform.parent.gameObject.SetActive(true);
            }

            // Skips unregistering when no store instance exists.
            if (!_Unregistered && MPStore.InstanceExists)
            {
                _Store.UnregisterObserver(this);

                _Unregistered = true;
                _Store = null;
            }
        }

        #endregion

        #region Public Behaviours (Dispatching Events)

        #endregion

        #region Private Behaviours (Reacting to Events)

        private void Initialize()
        {
            _FirstDrawing = true;
            // Sent with the default DrawingIndex of 0.
            MPDispatcher.Instance.Dispatch(new MPLoadDrawing());
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is MPStoreReady)
            {
                Initialize();
                return;
            }

            if (refreshEvent is MPDrawingLoaded)
            {
                var drawingLoaded = refreshEvent as MPDrawingLoaded;

                // After the first drawing, DoPaperSheetAnimations instantiates the store's
                // CurrentDrawing itself, using Navigation only to choose the direction.
                if (_FirstDrawing == false)
                {
                    StartCoroutine(DoPaperSheetAnimations(drawingLoaded.Navigation));
                    return;
                }

                _FirstDrawing = false;

                var current = _Store.CurrentDrawing;
                // worldPositionStays is false, so the prefab keeps its local layout under the
                // container.
                var paintGO = Instantiate(current.Prefab, _DrawingContainer.transform, false);
                _CurrentPaintRenderer = paintGO.GetComponentInChildren<MPPaintingRenderer>();
                _CurrentPaintRenderer.LoadDrawing(current, _Store.Settings);
                _CurrentPaintRenderer.SetAudioSources(_BrushPaintAudio, _BucketPaintAudio);
                // Unsubscribed in DoPaperSheetAnimations before this painting is dropped.
                _CurrentPaintRenderer.OnUserStartedDrawing += OnUserStartedDrawing;
                OnDrawingOpened(current.Index);

                return;
            }

            if (refreshEvent is MPLoadedEmptySheet)
            {
                // An empty sheet always turns Forward; freeDrawing stays false, so the store's
                // CurrentDrawing is loaded rather than Settings.EmptyDrawing.
                StartCoroutine(DoPaperSheetAnimations(MPSheetNavigation.Forward));
                return;
            }

            if (refreshEvent is MPToolChanged)
            {
                _CurrentPaintRenderer.ResetDrawing();
                return;
            }

            if (refreshEvent is MPUIStateChanged)
            {
                // On Model3D the painting's texture is dispatched for the 3D model and the sheet
                // moves up; on Template it moves back down; any other state does nothing.
                if (_Store.CurrentUIState == MPUIState.Model3D)
                {
                    MPDispatcher.Instance.Dispatch(new MPSaveModel3DTexture() { Texture = _CurrentPaintRenderer.DrawingTexture });
                    StartCoroutine(DoVerticalMovementUpAnimation());
                }

                if (_Store.CurrentUIState == MPUIState.Template)
                {
                    StartCoroutine(DoVerticalMovementDownAnimation());
                }
                return;
            }

            if (refreshEvent is MPSavePaint)
            {
                _CurrentPaintRenderer.SavePaint();
                StartCoroutine(FadeTextColor());
                return;
            }

            if (refreshEvent is MPReplayDrawing)
            {
                var replurEvt = refreshEvent as MPReplayDrawing;
                _CurrentPaintRenderer.ReplayDrawing(replurEvt.Instant, replurEvt.Clear);
                return;
            }

            if (refreshEvent is MPCloseContent)
            {
                _CurrentPaintRenderer.gameObject.SetActive(false);
                return;
            }
        }


        /// <summary>
        /// DOFade returns without waiting, so the message is fully shown at 0.2 s, fading out
        /// starts at 1.5 s and it is gone at 3 s.
        /// </summary>
        private IEnumerator FadeTextColor()
        {
            _SavedMessage.DOFade(1, 0.2f);
            yield return new WaitForSeconds(1.5f);
            _SavedMessage.DOFade(0, 1.5f);
        }

        /// <summary>
        /// Forward: sheet A takes the old painting and moves left, sheet B brings the new one in
        /// from the right and the camera moves left. Any other navigation mirrors this, with the
        /// sheets swapped and the camera moving right.
        /// </summary>
        private IEnumerator DoPaperSheetAnimations(MPSheetNavigation navigation, bool freeDrawing = false)
        {
            MPDispatcher.Instance.Dispatch(new MPPreventChangeDrawing());
            MPPaperSheetRenderer firstSheet;
            MPPaperSheetRenderer secondSheet;

            if (navigation == MPSheetNavigation.Forward)
            {
                firstSheet = _SheetRendererA;
                secondSheet = _SheetRendererB;
                _CameraParentAnimator.SetTrigger(s_MoveLeft);
                _CameraAnimator.SetTrigger(s_MoveLeft);
            }
            else
            {
                firstSheet = _SheetRendererB;
                secondSheet = _SheetRendererA;
                _CameraParentAnimator.SetTrigger(s_MoveRight);
                _CameraAnimator.SetTrigger(s_MoveRight);
            }

            firstSheet.gameObject.SetActive(true);
            // Kept at zero scale while centering so the sheet stays invisible until it holds the
            // old painting's texture.
            firstSheet.transform.localScale = Vector3.zero;
            yield return StartCoroutine(firstSheet.Center());
            // Must come before the unload and Destroy below, because it reads the old painting's
            // texture.
            firstSheet.CaptureDrawingTexture(_CurrentPaintRenderer.DrawingTexture);
            firstSheet.transform.localScale = Vector3.one;
            _CurrentPaintRenderer.UnloadDrawing();
            _CurrentPaintRenderer.OnUserStartedDrawing -= OnUserStartedDrawing;
            _CurrentPaintRenderer = null;
            // Destroy is deferred to the end of the frame, so the old instance still counts as
            // child 0 until then.
            Destroy(_DrawingContainer.transform.GetChild(0).gameObject);


            for (int i = 0; i < _ObjectsToHideDuringTransition.Length; i++)
            {
                _ObjectsToHideDuringTransition[i].SetActive(false);
            }

            if (navigation == MPSheetNavigation.Forward)
            {
                firstSheet.MoveLeft();
            }
            else
            {
                firstSheet.MoveRight();
            }

            // Waiting one frame lets the deferred Destroy finish, so the later GetChild(0) calls
            // reach the new painting.
            yield return null;

            _AudioSource.PlayOneShot(_PageMoveClip);

            yield return StartCoroutine(secondSheet.Center());
            var drawing = freeDrawing == false ? _Store.CurrentDrawing : _Store.Settings.EmptyDrawing;
            var paintGO = Instantiate(drawing.Prefab, _DrawingContainer.transform, false);
            _CurrentPaintRenderer = paintGO.GetComponentInChildren<MPPaintingRenderer>();
            _CurrentPaintRenderer.LoadDrawing(drawing, _Store.Settings);
            _CurrentPaintRenderer.SetAudioSources(_BrushPaintAudio, _BucketPaintAudio);
            _CurrentPaintRenderer.OnUserStartedDrawing += OnUserStartedDrawing;
            OnDrawingOpened(drawing.Index);

            // The second sheet shows the new painting's texture while the real painting stays
            // hidden during the slide.
            secondSheet.gameObject.SetActive(true);
            secondSheet.CaptureDrawingTexture(_CurrentPaintRenderer.DrawingTexture);
            _DrawingContainer.transform.GetChild(0).gameObject.SetActive(false);

            if (navigation == MPSheetNavigation.Forward)
            {
                yield return StartCoroutine(secondSheet.GoToRight());
                secondSheet.MoveLeft();
            }
            else
            {
                yield return StartCoroutine(secondSheet.GoToLeft());
                secondSheet.MoveRight();
            }

            // After 1.2 s the sheets are hidden and the real painting replaces them.
            yield return new WaitForSeconds(1.2f);
            _DrawingContainer.transform.GetChild(0).gameObject.SetActive(true);
            firstSheet.gameObject.SetActive(false);
            secondSheet.gameObject.SetActive(false);
            for (int i = 0; i < _ObjectsToHideDuringTransition.Length; i++)
            {
                _ObjectsToHideDuringTransition[i].SetActive(true);
            }

            MPDispatcher.Instance.Dispatch(new MPAllowChangeDrawing());
            // Frees assets no longer referenced now that the old prefab instance is gone.
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Sheet A takes the painting's texture and moves up, with the environment and painting
        /// hidden. The painting stays hidden until DoVerticalMovementDownAnimation shows it again.
        /// </summary>
        private IEnumerator DoVerticalMovementUpAnimation()
        {
            MPDispatcher.Instance.Dispatch(new MPPreventChangeDrawing());
            var firstMover = _SheetRendererA;

            firstMover.gameObject.SetActive(true);
            firstMover.transform.localScale = Vector3.zero;
            yield return StartCoroutine(firstMover.Center());
            _Environment.gameObject.SetActive(false);
            firstMover.CaptureDrawingTexture(_CurrentPaintRenderer.DrawingTexture);
            firstMover.transform.localScale = Vector3.one;
            _DrawingContainer.transform.GetChild(0).gameObject.SetActive(false);

            yield return null;

            firstMover.MoveVertical(true);


            // Drawing changes are allowed again 1.7 s after the move starts.
            yield return new WaitForSeconds(1.7f);
            MPDispatcher.Instance.Dispatch(new MPAllowChangeDrawing());
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Unlike the up animation there is no Center step. The texture is captured at once, the
        /// sheet moves down after 0.2 s, and the painting reappears 3.7 s later, about 3.9 s in
        /// total.
        /// </summary>
        private IEnumerator DoVerticalMovementDownAnimation()
        {
            MPDispatcher.Instance.Dispatch(new MPPreventChangeDrawing());
            var firstMover = _SheetRendererA;
            firstMover.gameObject.SetActive(true);
            firstMover.transform.localScale = Vector3.zero;
            firstMover.CaptureDrawingTexture(_CurrentPaintRenderer.DrawingTexture);
            firstMover.transform.localScale = Vector3.one;
            yield return new WaitForSeconds(0.2f);

            firstMover.MoveVertical(false);

            yield return new WaitForSeconds(3.7f);

            _DrawingContainer.transform.GetChild(0).gameObject.SetActive(true);
            firstMover.gameObject.SetActive(false);
            MPDispatcher.Instance.Dispatch(new MPAllowChangeDrawing());
            Resources.UnloadUnusedAssets();
        }

        private void OnUserStartedDrawing(MPDrawing obj)
        {
        }

        private void OnDrawingOpened(int drawingIndex)
        {

        }
        #endregion Private Behaviours (Reacting to Events)
    }
}
