/*
 * Loads drawing sheets by name, one at a time, and keeps the drawing manager, done button, left
 * cover and center helper images in step with the current sheet. Start waits one frame, loads
 * sheet 0 and resets it. Next and Previous dispatch ADChangeDrawing and wrap around the name list,
 * and LoadSheet replaces the instantiated sheet and dispatches ADDrawingLoaded. ProcessDraw, Reset
 * and Done forward to the current sheet and then re-read its flags. After each load and on low
 * memory, unused assets are unloaded and a garbage collection runs.
 */
using System;
using System.Collections;
using FluxUnity;
using MKExternal;
using UnityEngine;
using UnityEngine.UI;

namespace DorraFen
{
    public class ADSheetHolder : MonoBehaviour
    {
        public Button DoneButton;
        public Image CenterStepImage;
        public Image CenterGhostImage;
        public GameObject LeftSheetCover;

        /// <summary>
        /// Index into sheetsNames of the loaded sheet; LoadSheet skips reloading when it already
        /// matches, unless start is set.
        /// </summary>
        private int _currentSheetIndex;

        [SerializeField] private string[] sheetsNames;

        private GameObject _CurrentSheetGO;
        private ADSheet _CurrentSheet;

        public ADSheet CurrentSheet
        {
            get { return _CurrentSheet; }
        }

        private ADDrawingManager drawingManager;

        public void ProcessDraw(ref LineRenderer lineRenderer)
        {
            // After the sheet handles the stroke, the manager, left cover and helpers are
            // refreshed from its possibly changed answers.
            CurrentSheet.ProcessDraw(ref lineRenderer);
            drawingManager.gameObject.SetActive(CurrentSheet.EnableDrawingManager());
            LeftSheetCover.SetActive(CurrentSheet.SheetDrawLocation == SheetDrawLocations.Right);
            UpdateHelpers();
        }

        public void Reset()
        {
            CurrentSheet.ResetSheet();
            drawingManager.gameObject.SetActive(CurrentSheet.EnableDrawingManager());
            DoneButton.gameObject.SetActive(CurrentSheet.ShowDoneButton());
            UpdateHelpers();
        }

        public void Previous()
        {
            int sheetLenght = 0;
            sheetLenght = sheetsNames.Length;

            FluxDispatcher<ADDispatcher>.Instance.Dispatch(new ADChangeDrawing());
            // C# % keeps the sign of the left operand, so going back from 0 gives -1 and adding
            // the length wraps it. Example: with 4 names, 0 goes to 3.
            int index = (_currentSheetIndex - 1) % sheetLenght;
            if (index < 0) index += sheetLenght;
            LoadSheet(index);
        }

        public void Next()
        {
            int sheetLenght = 0;
            sheetLenght = sheetsNames.Length;

            FluxDispatcher<ADDispatcher>.Instance.Dispatch(new ADChangeDrawing());
            // Example: with 4 names, index 3 wraps to 0.
            LoadSheet((_currentSheetIndex + 1) % sheetLenght);
        }

        public void LoadSheet(int sheetIndex, bool start = false)
        {

            if (sheetIndex < 0 || sheetIndex >= sheetsNames.Length)
                throw new ArgumentOutOfRangeException();

            // Start passes true so the first load runs even though the index already equals 0.
            if (!start && _currentSheetIndex == sheetIndex)
                return;

            // Mark it just hidden
            CurrentSheet?.Show(false);

            // Destroy current sheet
            Destroy(_CurrentSheetGO);

            // Load and instantiate new sheet
            _currentSheetIndex = sheetIndex;
            String sheetName = sheetsNames[_currentSheetIndex];
            GameObject resource = null;

            // The loaded resource must be a GameObject holding an ADSheet; the clone is parented
            // under this holder at its local origin.
            resource = MKExternalInterface.Instance.LoadResource(sheetName) as GameObject;
            _CurrentSheetGO = Instantiate(resource, transform);
            _CurrentSheetGO.transform.localPosition = Vector3.zero;
            _CurrentSheetGO.transform.rotation = Quaternion.identity;
            _CurrentSheet = _CurrentSheetGO.GetComponent<ADSheet>();

            // Set the sheet visible
            CurrentSheet.Show(true);
            drawingManager.gameObject.SetActive(CurrentSheet.EnableDrawingManager());
            drawingManager.WidthStart = CurrentSheet.LineWidth;
            drawingManager.WidthEnd = CurrentSheet.LineWidth;
            drawingManager.Path = CurrentSheet.DrawObjectPrefab;
            DoneButton.gameObject.SetActive(CurrentSheet.ShowDoneButton());
            LeftSheetCover.SetActive(CurrentSheet.SheetDrawLocation == SheetDrawLocations.Right);

            // Runs before the animation step, so the ghost image's active state read below shows
            // whether this sheet uses center helpers.
            UpdateHelpers(true);

            // Pre-Process Sheet
            if (FluxBaseMonoBehaviourStore<ADStore>.Instance.UseStepEvaluation && !CurrentSheet.HasBeenProcessed())
            {
                // Preprocessing runs as a coroutine on this holder only when the store enables
                // step evaluation and the sheet says it has not been processed yet.
                StartCoroutine(CurrentSheet.PreProcessSheet());
            }

            bool showHelpers = CenterGhostImage.gameObject.activeSelf;
            // Hide images so they are animated
            CenterGhostImage.gameObject.SetActive(false);
            CenterStepImage.gameObject.SetActive(false);
            // Helpers that should be visible are hidden now and switched on again after half a
            // second.
            if (showHelpers)
            {
                StartCoroutine(ShowInSeconds(CenterGhostImage.gameObject, 0.5f));
                StartCoroutine(ShowInSeconds(CenterStepImage.gameObject, 0.5f));
            }

            FluxDispatcher<ADDispatcher>.Instance.Dispatch(new ADDrawingLoaded {Template = CurrentSheet.FinalSprite});

            // Frees assets no longer referenced and forces a managed collection after each load.
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        private IEnumerator ShowInSeconds(GameObject go, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            go.SetActive(true);
        }

        public void Done()
        {
            CurrentSheet.ProcessDoneButton();
            drawingManager.gameObject.SetActive(CurrentSheet.EnableDrawingManager());
            DoneButton.gameObject.SetActive(CurrentSheet.ShowDoneButton());
        }

        /// <summary>
        /// Runs as a coroutine: after caching the drawing manager and attaching the low-memory
        /// handler, the yield delays the first load by one frame.
        /// </summary>
        private IEnumerator Start()
        {
            drawingManager = FluxBaseMonoBehaviourStore<ADStore>.Instance.DrawingManager;
            _currentSheetIndex = 0;

            Application.lowMemory += OnLowMemory;
            yield return null;
            LoadSheet(_currentSheetIndex, true);
            Reset();
        }

        private void UpdateHelpers(bool animate = false)
        {
            // Only Center with ShowHelperImage true shows both images, using the sheet's final and
            // step sprites; None and Side both hide them, and any other value throws.
            switch (CurrentSheet.HelperPosition)
            {
                case HelperPositions.None:
                    CenterGhostImage.gameObject.SetActive(false);
                    CenterStepImage.gameObject.SetActive(false);
                    break;
                case HelperPositions.Side:
                    CenterGhostImage.gameObject.SetActive(false);
                    CenterStepImage.gameObject.SetActive(false);
                    break;
                case HelperPositions.Center:
                    if (CurrentSheet.ShowHelperImage())
                    {
                        CenterGhostImage.sprite = CurrentSheet.FinalSprite;
                        CenterStepImage.sprite = CurrentSheet.CurrentStepImg;
                        CenterGhostImage.gameObject.SetActive(true);
                        CenterStepImage.gameObject.SetActive(true);
                    }
                    else
                    {
                        CenterGhostImage.gameObject.SetActive(false);
                        CenterStepImage.gameObject.SetActive(false);
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnDestroy()
        {
            // Detaches the static handler added in Start.
            Application.lowMemory -= OnLowMemory;
        }

        private static void OnLowMemory()
        {
            Debug.Log("[SheetHolder] OnLowMemory LOW MEMORY!");
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }
    }
}
