/*
 * Switches between a fixed array of sheets and keeps the shared UI in step with whichever sheet is
 * current. The drawing manager's active state, line width and prefab, the done button, the left
 * cover and the helper images all follow the current sheet's fields and virtual answers. Start
 * registers the single static Instance, force-loads sheet 0 and resets it. Draw, reset and done
 * events go to the current sheet, and the UI is refreshed after each one. Low-memory events unload
 * unused assets and run a garbage collection.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuariRio
{
    public class PDSheetHolder : MonoBehaviour
    {
        [SerializeField] private PDSheet[] _PdSheets;
        [SerializeField] private PDDrawingManager _PdDrawingManager;

        /// <summary>
        /// Every member reads the current sheet through this index, so it must stay within 0 to
        /// Length-1.
        /// </summary>
        private int _CurrentSheetIndex = 0;

        public PDSheet CurrentPdSheet => _PdSheets[_CurrentSheetIndex];

        public Button DoneButton;
        public Image CenterStepImage;
        public Image CenterGhostImage;
        public GameObject LeftSheetCover;
        public PDStepImageController ImageController;

        public static PDSheetHolder Instance { get; private set; }

        /// <summary>
        /// The sheet is allowed to alter the finished line first. The drawing manager, cover and
        /// helpers are then re-read from the sheet's answers.
        /// </summary>
        public void ProcessDraw(ref LineRenderer lineRenderer)
        {
            _PdSheets[_CurrentSheetIndex].ProcessDraw(ref lineRenderer);
            _PdDrawingManager.gameObject.SetActive(_PdSheets[_CurrentSheetIndex].EnableDrawingManager());
            LeftSheetCover.SetActive(_PdSheets[_CurrentSheetIndex].SheetDrawLocation == SheetDrawLocations.Right);
            UpdateHelpers();
        }

        public void Reset()
        {
            _PdSheets[_CurrentSheetIndex].ResetSheet();
            _PdDrawingManager.gameObject.SetActive(_PdSheets[_CurrentSheetIndex].EnableDrawingManager());
            DoneButton.gameObject.SetActive(_PdSheets[_CurrentSheetIndex].ShowDoneButton());
            UpdateHelpers();
        }

        public void LoadSheet(int sheetIndex, bool start = false)
        {
            Debug.Log("LoadSheet: " + sheetIndex);
            // Out-of-range indices throw here instead of wrapping; wrapping is handled only by
            // Previous and Next.
            if (sheetIndex < 0 || sheetIndex >= _PdSheets.Length)
                throw new ArgumentOutOfRangeException();

            // Reloading the current sheet is skipped unless start forces it. Start needs that
            // override because the index already equals 0.
            if (!start && _CurrentSheetIndex == sheetIndex)
                return;

            // Hide current
            _PdSheets[_CurrentSheetIndex].Show(false);
            // The old sheet's objects are hidden before the index moves, and then the new sheet's
            // objects are shown. On the forced start, both calls reach sheet 0.
            _CurrentSheetIndex = sheetIndex;
            _PdSheets[_CurrentSheetIndex].Show(true);

            // Load new
            _PdDrawingManager.gameObject.SetActive(_PdSheets[_CurrentSheetIndex].EnableDrawingManager());
            _PdDrawingManager.WidthStart = _PdSheets[_CurrentSheetIndex].LineWidth;
            _PdDrawingManager.WidthEnd = _PdSheets[_CurrentSheetIndex].LineWidth;
            _PdDrawingManager.Path = _PdSheets[_CurrentSheetIndex].DrawObjectPrefab;
            Debug.Log("Path: " + _PdDrawingManager.Path.name);
            DoneButton.gameObject.SetActive(_PdSheets[_CurrentSheetIndex].ShowDoneButton());
            LeftSheetCover.SetActive(_PdSheets[_CurrentSheetIndex].SheetDrawLocation == SheetDrawLocations.Right);
            UpdateHelpers(true);
            // Preprocessing runs as a coroutine owned by this holder, so it can span frames and
            // stops if the holder's object is disabled or destroyed.
            if (!_PdSheets[_CurrentSheetIndex].HasBeenProcessed())
                StartCoroutine(_PdSheets[_CurrentSheetIndex].PreProcessSheet());
        }

        public void Previous()
        {
            // Adding Length before the second modulo keeps the result non-negative. For example,
            // from index 0 with 4 sheets, (-1 % 4 + 4) % 4 = 3.
            var n = ((_CurrentSheetIndex - 1) % _PdSheets.Length + _PdSheets.Length) % _PdSheets.Length;
            LoadSheet(n);
        }

        public void Next()
        {
            // From the last index, for example 3 of 4 sheets, (3 + 1) % 4 wraps back to 0.
            var n = (_CurrentSheetIndex + 1) % _PdSheets.Length;
            LoadSheet(n);
        }

        public void Done()
        {
            // After the sheet handles the press, the drawing manager and the done button are
            // re-synced with the sheet's answers.
            _PdSheets[_CurrentSheetIndex].ProcessDoneButton();
            _PdDrawingManager.gameObject.SetActive(_PdSheets[_CurrentSheetIndex].EnableDrawingManager());
            DoneButton.gameObject.SetActive(_PdSheets[_CurrentSheetIndex].ShowDoneButton());
        }

        // Start is called before the first frame update
        void Start()
        {
            // A second holder throws here before it can overwrite Instance, so the first
            // registered holder stays in place.
            if (Instance != null)
            {
                throw new Exception("Duplicated Sheet Holder!");
            }
            Instance = this;
            _CurrentSheetIndex = 0;
            // Loading runs before Reset. The forced load sets up the drawing manager, and Reset
            // then clears sheet 0 and refreshes the button and helpers.
            LoadSheet(_CurrentSheetIndex, true);
            Reset();
            Application.lowMemory += OnLowMemory;
        }

        /// <summary>
        /// Only LoadSheet passes animate as true, and the flag only affects the side image
        /// controller.
        /// </summary>
        private void UpdateHelpers(bool animate = false)
        {
            // None hides every helper. Side shows the final sprite through the image controller.
            // Center shows the final sprite as a ghost image and the current-step sprite. Each
            // branch hides the helpers that belong to the other modes.
            switch (_PdSheets[_CurrentSheetIndex].HelperPosition)
            {
                case HelperPositions.None:
                    ImageController.Hide();
                    CenterGhostImage.gameObject.SetActive(false);
                    CenterStepImage.gameObject.SetActive(false);
                    break;
                case HelperPositions.Side:
                    CenterGhostImage.gameObject.SetActive(false);
                    CenterStepImage.gameObject.SetActive(false);
                    if (_PdSheets[_CurrentSheetIndex].ShowHelperImage())
                    {
                        StartCoroutine(ImageController.SetImage(_PdSheets[_CurrentSheetIndex].FinalSprite, animate));
                    }
                    else
                    {
                        ImageController.Hide();
                    }
                    break;
                case HelperPositions.Center:

                    ImageController.Hide();
                    if (_PdSheets[_CurrentSheetIndex].ShowHelperImage())
                    {
                        CenterGhostImage.sprite = _PdSheets[_CurrentSheetIndex].FinalSprite;
                        CenterStepImage.sprite = _PdSheets[_CurrentSheetIndex].CurrentStep;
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
                    // A HelperPositions value without a case here throws, so any new value needs
                    // its own branch.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnDestroy()
        {
            // This matches the += in Start, so a destroyed holder's handler does not stay
            // subscribed to the application event.
            Application.lowMemory -= OnLowMemory;
        }

        private static void OnLowMemory()
        {
            Debug.Log($"[SheetHolder] OnLowMemory LOW MEMORY!");
            // Unreferenced assets are unloaded first, and then the managed heap is collected.
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }
    }
}
