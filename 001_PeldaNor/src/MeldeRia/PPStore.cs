/*
 * Holds the painting app's shared state and changes it in response to flux actions, calling
 * EmitChanges with the action or a follow-up event. Initialize reads the host app context and
 * payload, and Start then either reopens a saved drawing named by the payload path or starts
 * fresh, and emits PPStoreReady. The recording keeps every pointer step in Steps and the index
 * where each stroke begins in StartingSteps, while _CurrentStartingStepIdx marks the last visible
 * stroke (-1 for none). That index drives undo, redo, replay stepping and the truncation that a
 * new stroke after an undo causes. SaveDrawing writes the image files and recording for the host
 * to pick up.
 */
using System;
using System.Collections;
using System.IO;
using MKExternal;
using MeldeRia;
using UnityEngine;
using UnityEngine.UI;
using MKInterfaceTester = PeldaNor.MKInterfaceTester;

namespace MeldeRia
{
    /// <summary>
    /// Execution order -1000 makes Unity run this store's callbacks ahead of scripts with higher
    /// order values.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public class PPStore : FluxUnity.FluxBaseMonoBehaviourStore<PPStore>
    {
        #region PROPERTIES

        public PPSettings  Settings;
        
        public override int                   FluxStoreID => 0;
        public override FluxUnity.IFluxDispatcher Dispatcher  => FluxUnity.FluxDispatcher<PPDispatcher>.Instance;

        public MKAppContextData AppContextData { get; private set; }
        public string           ChildID        { get; private set; }

        public Color CurrentColor     { get; private set; }
        public bool IsRubberSelected { get; private set; }

        public PPUIState CurrentUIState { get; private set; }

        public string AnalyticsCategory => "Photography Paint";

        public string CurrentDrawingName { get; private set; }
        /// <summary>
        /// Built from seconds since the Unix epoch as a double, so the name can carry a fractional
        /// part; DoTakePicture may append flip suffixes.
        /// </summary>
        public string NewDrawingName => string.Format("PP_{0}", ToUnixTime(DateTime.Now));

        public Texture2D PayloadTexture { get; private set; }

        public bool CameraVFlip { get; private set; }
        public bool CameraHFlip { get; private set; }
        
        public const string HFLIP = "HFLIP";
        public const string VFLIP = "VFLIP";
        
        /// <summary>
        /// Start index in Steps of the current stroke; with no visible stroke (-1) it falls back to
        /// the first stroke's start, so at least one stroke must exist.
        /// </summary>
        public int TargetStepIdx
        {
            get
            {
                if (_CurrentStartingStepIdx == -1)
                {
                    return _PaintRecorder.StartingSteps[0];
                }

                return _PaintRecorder.StartingSteps[_CurrentStartingStepIdx];
            }
        }

        public bool CanShowSwap => WebCamTexture.devices != null && WebCamTexture.devices.Length > 1;
        public bool CanUndoStep => _CurrentStartingStepIdx > -1;
        
        /// <summary>
        /// Redo is possible while strokes exist past the current one; with no recorder the
        /// null-lifted comparison is false, as it is for CanPlay.
        /// </summary>
        public bool CanRedoStep => _CurrentStartingStepIdx < _PaintRecorder?.StartingSteps.Count - 1;

        public bool CanPlay => _PaintRecorder?.StartingSteps.Count > 0;
        
        public bool IsReplaying { get; private set; }

        public PPRecordingData PaintRecorder => _PaintRecorder;

        private PPRecordingData _PaintRecorder;

        /// <summary>
        /// Index into StartingSteps of the last visible stroke; -1 means none is shown, as after a
        /// new photo or after undoing every stroke.
        /// </summary>
        private int _CurrentStartingStepIdx = -1;
        private object _Payload;
        
        /// <summary>
        /// Set when the payload drawing loaded, so the end of the intro animation reopens it
        /// instead of showing the camera feed.
        /// </summary>
        private bool _OpenedByPayload;
        private bool _Initialized;
        
        #endregion

        #region UNITY_METHODS

        protected override void Initialize()
        {
            Debug.LogError("Initializing MK Photography Paint");
            // MKInterfaceTester is initialized first when no app context getter is set; the
            // context is read afterwards either way.
            if (MKExternalInterface.Instance.GetAppContext == null)
            {
                Debug.LogError("Interface is null. Setting up debug bridge!");
                MKInterfaceTester.Instance.Initialize();
                MKInterfaceTester.Instance.SaveFolder = "PhotographyPaint";
            }

            AppContextData = MKExternalInterface.Instance.GetAppContext();

            ChildID = AppContextData.ChildID.ToString();

            _Payload = AppContextData.Payload;
        }

        /// <summary>
        /// Waits one frame, then tries to reopen the drawing whose .jpg path the payload holds; it
        /// needs both that file and the .json beside it, otherwise it falls through to a fresh
        /// start with no recorder.
        /// </summary>
        IEnumerator Start()
        {
            yield return null;
            
            if (_Payload is string path)
            {
                var drawPath = path;
                // Every "jpg" in the path becomes "json", so a/PP_5.jpg maps to a/PP_5.json.
                var dataPath = path.Replace("jpg", "json");
                _PaintRecorder = File.Exists(drawPath) && File.Exists(dataPath) ? PPRecordingData.Load(dataPath) : null;
                if (_PaintRecorder != null)
                {
                    CurrentDrawingName = _PaintRecorder.DrawingName;
                
                    CurrentUIState = PPUIState.Main;
                    CurrentColor = Settings.StartColor;

                    // Flip flags come back from the name because DoTakePicture appended _HFLIP or
                    // _VFLIP to it.
                    CameraHFlip = CurrentDrawingName.Contains(HFLIP);
                    CameraVFlip = CurrentDrawingName.Contains(VFLIP);
                    
                    Debug.LogError("Loaded drawing at " + dataPath);
                    
                    _OpenedByPayload = true;
                    
                    EmitChanges(new PPStoreReady());
                    yield break;
                }
            }
            
            CurrentUIState = PPUIState.Main;
            CurrentColor = Settings.StartColor;
            
            EmitChanges(new PPStoreReady());
        }
        
        /// <summary>
        /// Handles each action type in turn; some act only in a given UI state, and the paint and
        /// replay branches need a recorder to exist.
        /// </summary>
        public override void OnDispatch(FluxUnity.IFluxAction action)
        {
            if (action is PPColorPicked)
            {
                var pickedAction = action as PPColorPicked;
                
                CurrentColor = ((PPColorPicked)action).Color;
                CurrentUIState = PPUIState.Main;
                
                EmitChanges(pickedAction);
            }
            else if (action is PPShowPencilSet)
            {
                // Showing the pencil set while it is already shown is ignored, so no duplicate
                // state change is emitted.
                if (CurrentUIState == PPUIState.ColorPencilSet)
                {
                    return;
                }
                
                CurrentUIState = PPUIState.ColorPencilSet;
                
                EmitChanges(new PPUIStateChanged());
            }
            else if (action is PPClosePencilSet)
            {
                if (CurrentUIState != PPUIState.ColorPencilSet)
                {
                    return;
                }
                
                CurrentUIState = PPUIState.Main;
                
                EmitChanges(new PPUIStateChanged());
            }
            else if (action is PPCameraIconClicked)
            {
                StartCoroutine(DoTakePicture());
            }
            else if (action is PPResetDrawing)
            {
                // Reset returns to the camera feed and is ignored when already there; the camera
                // swap below applies only while the feed is shown.
                if (CurrentUIState != PPUIState.CameraFeed)
                {
                    CurrentUIState = PPUIState.CameraFeed;

                    EmitChanges((PPResetDrawing) action);
                }
            }
            else if (action is PPSwapCamera)
            {
                if (CurrentUIState == PPUIState.CameraFeed)
                {
                    EmitChanges((PPSwapCamera) action);
                }
            }
            else if (action is PPCameraAnimFinished)
            {
                // A reopened drawing skips the camera feed and is restored a frame later by
                // InitializePayloadDrawing.
                if (_OpenedByPayload)
                {
                    StartCoroutine(InitializePayloadDrawing());
                    return;
                }
                
                CurrentUIState = PPUIState.CameraFeed;
                
                EmitChanges(action as PPCameraAnimFinished);
                EmitChanges(new PPUIStateChanged());

                _Initialized = true;
            }
            else if (action is PPRuberSelected)
            {
                IsRubberSelected = true;
            }
            else if (action is PPPencilSelected)
            {
                IsRubberSelected = false;
            }
            else if (action is PPSavePaint)
            {
                EmitChanges((PPSavePaint)action);
            }
            else if (action is PPTexturePaint texturePaintEvent)
            {
                // A PointerDown starts a new stroke. If strokes were undone, the redo history goes
                // first: Steps after the current stroke's end and StartingSteps after the current
                // index. Example: Steps 0–9, StartingSteps [0,4,7], index 1 with a PointerUp at 6:
                // Steps 7–9 and entry 7 are removed, the new step lands at 7, StartingSteps
                // becomes [0,4,7] and the index becomes 2.
                if (texturePaintEvent.RecordedStep.Event == PaintEvent.PointerDown)
                {
                    if (_CurrentStartingStepIdx < _PaintRecorder.StartingSteps.Count - 1)
                    {
                        if (_CurrentStartingStepIdx == -1)
                        {
                            // With every stroke undone, all steps go.
                            _PaintRecorder.Steps.Clear();
                        }
                        else
                        {
                            for (int i = _PaintRecorder.Steps.Count - 1; i > CurrentStepLastIdx(); i--)
                            {
                                _PaintRecorder.Steps.RemoveAt(i);
                            }
                        }

                        for (int i = _PaintRecorder.StartingSteps.Count - 1; i > _CurrentStartingStepIdx; i--)
                        {
                            _PaintRecorder.StartingSteps.RemoveAt(i);
                        }
                    }
                    
                    _PaintRecorder.AddRecordedStep(texturePaintEvent.RecordedStep);
                    // The new stroke starts at the step just added and becomes the current one.
                    _PaintRecorder.AddStartingStep(_PaintRecorder.Steps.Count - 1);
                    _CurrentStartingStepIdx = _PaintRecorder.StartingSteps.Count - 1;
                }
                else
                {
                    // Moves and releases extend the current stroke.
                    _PaintRecorder.AddRecordedStep(texturePaintEvent.RecordedStep);
                }
                
                EmitChanges();
            }
            else if (action is PPReplayDrawing)
            {
                // Replay covers the whole recording by moving to the last stroke.
                _CurrentStartingStepIdx = _PaintRecorder.StartingSteps.Count - 1;
                
                EmitChanges(new PPReplayDrawing());
            }
            else if (action is PPNextReplayStep)
            {
                if (_CurrentStartingStepIdx == _PaintRecorder.StartingSteps.Count - 1)
                {
                    return;
                }
                _CurrentStartingStepIdx++;
                EmitChanges(new PPReplayDrawing(){Instant = true});
            }
            else if (action is PPPreviousReplayStep)
            {
                if (_CurrentStartingStepIdx == -1)
                {
                    return;
                }

                // Stepping back from the first stroke leaves nothing visible, so a clear is
                // emitted instead of an instant redraw.
                if (_CurrentStartingStepIdx == 0)
                {
                    _CurrentStartingStepIdx = -1;
                    EmitChanges(new PPReplayDrawing() { Clear = true });
                    return;
                }
                _CurrentStartingStepIdx--;
                EmitChanges(new PPReplayDrawing(){Instant = true});
            }
            else if (action is PPStartedReplay)
            {
                IsReplaying = true;
                
                EmitChanges((PPStartedReplay)action);
            }
            else if (action is PPEndedReplay)
            {
                IsReplaying = false;
                
                EmitChanges((PPEndedReplay)action);
            }
            else if (action is PPSaveCameraSettings pPSaveCameraSettings)
            {
                CameraHFlip = pPSaveCameraSettings.HorizontalFlip;
                CameraVFlip = pPSaveCameraSettings.VerticalFlip;
            }
        }
        
        /// <summary>
        /// Restores a reopened drawing: shows all strokes, loads the .data image saved beside the
        /// .jpg into PayloadTexture, then emits the events the camera path would emit plus an
        /// instant replay.
        /// </summary>
        private IEnumerator InitializePayloadDrawing()
        {
            yield return null;
            
            _CurrentStartingStepIdx = _PaintRecorder.StartingSteps.Count - 1;
            if (_Payload is string path)
            {
                path = path.Replace("jpg", "data");
                if (File.Exists(path))
                {
                    var bytes = File.ReadAllBytes(path);
                    // LoadImage replaces the 1x1 size with the decoded image's size.
                    var tex = new Texture2D(1,1);
                    tex.LoadImage(bytes);
                    tex.Apply(); 
                    PayloadTexture = tex;
                }
            }

            CurrentUIState = PPUIState.Main;
            
            EmitChanges(new PPCameraAnimFinished());
            EmitChanges(new PPUIStateChanged());
            EmitChanges(new PPReplayDrawing() { Instant = true });
            _Initialized = true;
        }
        
        private IEnumerator DoTakePicture()
        {
            // Waits 1.25 s; if the UI left the camera feed meanwhile, no photo is taken but the
            // state change is still emitted.
            yield return new WaitForSeconds(1.25f);

            if (CurrentUIState == PPUIState.CameraFeed)
            {
                CurrentUIState = PPUIState.Main;

                CurrentDrawingName = NewDrawingName;

                // Start reads these suffixes back with Contains when the drawing is reopened.
                if (CameraHFlip) CurrentDrawingName += "_HFLIP";
                if (CameraVFlip) CurrentDrawingName += "_VFLIP";
                
                _PaintRecorder = PPRecordingData.Create(ChildID, AppContextData.ContentSavePath, CurrentDrawingName);
                // A fresh recording starts with no visible stroke.
                _CurrentStartingStepIdx = -1;

                EmitChanges(new PPPhotographyTaken());
            }
            
            EmitChanges(new PPUIStateChanged());
        }
        
        /// <summary>
        /// Returns the last step of the current stroke: the end of Steps for the last stroke, else
        /// the first PointerUp at or after its start, else its start. With StartingSteps [0,4,7],
        /// index 1 and a PointerUp at 6, it returns 6.
        /// </summary>
        public int CurrentStepLastIdx()
        {
            if (_CurrentStartingStepIdx == _PaintRecorder.StartingSteps.Count - 1)
            {
                return _PaintRecorder.Steps.Count - 1;
            }

            for (int i = TargetStepIdx; i < _PaintRecorder.Steps.Count; i++)
            {
                if (_PaintRecorder.Steps[i].Event == PaintEvent.PointerUp)
                {
                    return i;
                }
            }
            return TargetStepIdx;
        }

        public void SaveDrawing(byte[] finalData, byte[] backData)
        {
            // ContentSavePath is joined to ChildID without a separator, so it must end with one;
            // the .jpg and .data names here are the ones Start and InitializePayloadDrawing derive
            // from a payload path.
            var saveDir = $"{AppContextData.ContentSavePath}{AppContextData.ChildID}";
            var savePath = $"{saveDir}/{CurrentDrawingName}.jpg";
            var dataPath = $"{saveDir}/{CurrentDrawingName}.data";
            
            if (!Directory.Exists(saveDir))
            {
                Directory.CreateDirectory(saveDir);
            }
            
            if (File.Exists(savePath))
            {
                File.Delete(savePath);
            }
            
            File.WriteAllBytes(savePath, finalData);
            File.WriteAllBytes(dataPath, backData);
            
            // The recording is saved too, then the host is given the image path and an analytics
            // event is tracked.
            _PaintRecorder.Save();
            
            MKExternalInterface.Instance.SaveDrawing(DrawingCategory.PhotoPaint, savePath, "#312!$%tk_");
            MKExternalInterface.Instance.TrackAnalyticsEvent(AnalyticsCategory, "Saved Drawing");
        }

        public static double ToUnixTime(DateTime input)
        {
            // The input is used as is, so DateTime.Now gives seconds counted from local time,
            // fractions included.
            return input.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
        }

        public override void Dispose()
        {
            // A drawing on screen is emitted for saving on teardown; nothing is emitted before
            // initialization or while the camera feed shows.
            if (_Initialized && CurrentUIState != PPUIState.CameraFeed)
            {
                EmitChanges(new PPSavePaint());
            }

            base.Dispose();
        }

        #endregion
    }
}
