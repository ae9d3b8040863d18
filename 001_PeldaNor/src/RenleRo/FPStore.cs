/*
 * Central Flux store for the paint screen. It reads the host app context, handles dispatched
 * actions, and holds the colour, UI state, eraser flag and stroke recording, emitting change
 * events to registered observers. Start runs one frame in and either loads the drawing named by a
 * payload path or creates a new recording. Strokes are appended as steps, and StartingSteps holds
 * the index of each stroke's first step. _CurrentStartingStepIdx is a cursor into that list, with
 * -1 meaning no strokes shown. Undo, redo and replay move only the cursor, while drawing after an
 * undo discards the undone strokes.
 */
using UnityEngine;
using FluxUnity;
using System;
using System.IO;
using MKExternal;
using System.Collections;
using System.Security.Cryptography;
using System.Linq;
using System.Collections.Generic;
using MKInterfaceTester = PeldaNor.MKInterfaceTester;

namespace RenleRo
{
    /// <summary>
    /// The negative order makes Unity run this component's lifecycle callbacks ahead of scripts at
    /// the default order of 0.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public class FPStore : FluxBaseMonoBehaviourStore<FPStore>
    {
        #region Public Properties

        public override int FluxStoreID { get { return 0; } }
        public override IFluxDispatcher Dispatcher { get { return FPDispatcher.Instance; } }
        public MKAppContextData AppContextData { get; private set; }
        public string ChildID { get; private set; }
        public Color CurrentColor { get; private set; }
        public bool IsRubberSelected { get; private set; }
        public FPUIState CurrentUIState { get; private set; }
        public FPSettings Settings;
        /// <summary>
        /// Index in Steps where the stroke under the cursor begins. A cursor of -1 falls back to
        /// the first stroke, so at least one stroke must exist.
        /// </summary>
        public int TargetStepIdx
        {
            get
            {
                if (_CurrentStartingStepIdx == -1)
                    return _PaintRecorder.StartingSteps[0];

                return _PaintRecorder.StartingSteps[_CurrentStartingStepIdx];
            }
        }
        public bool CanUndoStep
        {
            get
            {
                return _CurrentStartingStepIdx > -1;
            }
        }
        /// <summary>
        /// With no recorder the lifted comparison is false. Example: 3 strokes with cursor 1 gives
        /// 1 &lt; 2, so redo is allowed; with cursor 2 it is not.
        /// </summary>
        public bool CanRedoStep
        {
            get
            {
                return _CurrentStartingStepIdx < (_PaintRecorder?.StartingSteps.Count - 1);
            }
        }
        public bool CanPlay
        {
            get
            {
                // A null recorder makes the lifted comparison false, so play is disabled.
                return _PaintRecorder?.StartingSteps.Count > 0;
            }
        }
        public FPRecordingData PaintRecorder { get { return _PaintRecorder; } }
        public string CurrentDrawingName { get; private set; }
        public string AnalyticsCategory { get { return "Free Paint"; } }

        /// <summary>
        /// Built from the seconds returned by ToUnixTime, formatted as a double, so the name can
        /// carry a fractional part.
        /// </summary>
        public string NewDrawingName
        {
            get
            {
                return string.Format("FP_{0}", ToUnixTime(DateTime.Now));
            }
        }
        public bool IsReplaying { get; private set; }
        #endregion

        #region Protected Methods

        /// <summary>
        /// When the host has set no app context delegate, a test bridge is set up first, so the
        /// call below always has a source. The child ID and payload are copied for Start.
        /// </summary>
        protected override void Initialize()
        {
            Debug.LogError ("Initializing Studio Photography Paint");
            if(MKExternalInterface.Instance.GetAppContext == null)
            {
                Debug.LogError ("Interface is null. Setting up debug bridge!");
                MKInterfaceTester.Instance.Initialize();
                MKInterfaceTester.Instance.SaveFolder = "FreePaint";
            }
            
            AppContextData = MKExternalInterface.Instance.GetAppContext();
            ChildID = AppContextData.ChildID.ToString();
            _Payload = AppContextData.Payload;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// FPStoreReady is emitted in both branches, and the early yield break ensures only one of
        /// them runs.
        /// </summary>
        private IEnumerator Start()
        {
            yield return null;

            //check if there is a drawing to open
            if(_Payload is string)
            {
                string imagePath = (string)_Payload;
                // Every "jpg" in the path is replaced, e.g. ".../FP_1.jpg" becomes
                // ".../FP_1.json".
                string recordPath = imagePath.Replace("jpg", "json");

                // Both the image and its recording must exist. Otherwise the recorder stays null
                // and execution falls through to a fresh drawing.
                _PaintRecorder = File.Exists(imagePath) && File.Exists(recordPath) ? FPRecordingData.Load(recordPath) : null;
                if(_PaintRecorder != null)
                {
                    CurrentDrawingName = _PaintRecorder.DrawingName;
                    CurrentUIState = FPUIState.Main;
                    CurrentColor = Settings.StartColor;

                    Debug.LogError("Loaded drawing at " + recordPath);

                    _OpenedByPayload = true;

                    EmitChanges(new FPStoreReady());
                    yield break;
                }
            }
            

            CurrentUIState = FPUIState.Main; 
            CurrentColor = Settings.StartColor;
            CurrentDrawingName = NewDrawingName;
            _PaintRecorder = FPRecordingData.Create(ChildID, AppContextData.ContentSavePath, CurrentDrawingName);
            
            EmitChanges(new FPStoreReady());
        }
        /// <summary>
        /// Actions are matched by type in turn. Rubber and pencil selection change state without
        /// emitting, so observers only see them on the next emitted event.
        /// </summary>
        public override void OnDispatch(IFluxAction action)
        {
            if (action is FPColorPicked)
            {
                FPColorPicked fpColorPicked = action as FPColorPicked;

                CurrentColor = ((FPColorPicked)action).Color;
                CurrentUIState = FPUIState.Main;

                EmitChanges(fpColorPicked);
            }
            else if (action is FPShowPencilSet)
            {
                // Already showing the pencil set, so no duplicate state event is emitted.
                if (CurrentUIState == FPUIState.ColorPencilSet)
                    return;

                CurrentUIState = FPUIState.ColorPencilSet;
                EmitChanges(new FPUIStateChanged());
            }
            else if (action is FPClosePencilSet)
            {
                if (CurrentUIState != FPUIState.ColorPencilSet)
                    return;

                CurrentUIState = FPUIState.Main;
                EmitChanges(new FPUIStateChanged());
            }
            else if (action is FPNewSheet)
            {
                // Starts a new recording under a fresh name and resets the cursor so nothing is
                // shown. Create reuses a same-named file if one exists.
                CurrentDrawingName = NewDrawingName;
                _PaintRecorder = FPRecordingData.Create(ChildID, AppContextData.ContentSavePath, CurrentDrawingName);
                _CurrentStartingStepIdx = -1;
                IsRubberSelected = false;

                EmitChanges((FPNewSheet)action);
            }
            else if (action is FPSavePaint)
            {
                EmitChanges((FPSavePaint)action);
            }
            else if (action is FPCameraAnimFinished)
            {
                CurrentUIState = FPUIState.Main;

                // A payload drawing is redrawn on the next frame and only then marks the store
                // initialized. _Initialized gates the save in Dispose.
                if(_Payload != null)
                    StartCoroutine(InitializePayloadDrawing());
                else
                    _Initialized = true;

                EmitChanges((FPCameraAnimFinished)action);
            }
            else if(action is FPRubberSelected)
            {
                IsRubberSelected = true;
            }
            else if(action is FPPencilSelected)
            {
                IsRubberSelected = false;
            }
            else if(action is FPTexturePaint)
            {
                FPTexturePaint fpBrushPaint = action as FPTexturePaint;

                //if its first point, we clear from prev starting step idx
                if(fpBrushPaint.RecordedStep.Event == PaintEvent.PointerDown)
                {
                    // True when strokes have been undone. Those undone strokes are dropped before
                    // the new one is recorded.
                    if (_CurrentStartingStepIdx < _PaintRecorder.StartingSteps.Count - 1)
                    {
                        //clear existing record
                        if (_CurrentStartingStepIdx == -1)
                            _PaintRecorder.Steps.Clear();
                        else
                        {
                            // Keeps steps through the end of the current stroke. Example:
                            // StartingSteps [0,4,7] over steps 0–9, cursor 1, first PointerUp from
                            // 4 at 6: steps 7–9 are removed, then StartingSteps becomes [0,4].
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

                    _PaintRecorder.AddRecordedStep(fpBrushPaint.RecordedStep);
                    // The new stroke starts at the step just appended.
                    _PaintRecorder.AddStartingStep(_PaintRecorder.Steps.Count - 1);
                    // The cursor moves to the new stroke, which is now the last.
                    _CurrentStartingStepIdx = _PaintRecorder.StartingSteps.Count - 1;
                }
                else
                {
                    _PaintRecorder.AddRecordedStep(fpBrushPaint.RecordedStep);
                }

                EmitChanges();
            }
            else if (action is FPReplayDrawing)
            {
                // Points the cursor at the last stroke so the whole drawing is replayed.
                _CurrentStartingStepIdx = _PaintRecorder.StartingSteps.Count - 1;
                EmitChanges(new FPReplayDrawing());
            }
            else if (action is FPNextReplayStep)
            {
                if (_CurrentStartingStepIdx == _PaintRecorder.StartingSteps.Count - 1)
                    return;

                _CurrentStartingStepIdx++;

                // Instant redraws up to the new cursor without animation.
                EmitChanges(new FPReplayDrawing { Instant = true });
            }
            else if (action is FPPreviousReplayStep)
            {
                if (_CurrentStartingStepIdx == -1)
                    return;

                // Stepping back from the first stroke leaves nothing to draw, so the canvas is
                // cleared instead.
                if(_CurrentStartingStepIdx == 0)
                {
                    _CurrentStartingStepIdx = -1;
                    EmitChanges(new FPReplayDrawing { Clear = true });
                }
                else
                {
                    _CurrentStartingStepIdx--;
                    EmitChanges(new FPReplayDrawing { Instant = true });
                }
            }
            else if(action is FPStartedReplay)
            {
                // IsReplaying is read by the toolbar to disable buttons for the duration.
                IsReplaying = true;
                EmitChanges();
            }
            else if(action is FPEndedReplay)
            {
                IsReplaying = false;
                EmitChanges();
            }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Waits one frame, then shows the whole loaded drawing instantly. Only after that does it
        /// allow Dispose to save.
        /// </summary>
        private IEnumerator InitializePayloadDrawing()
        {
            yield return null;

            _CurrentStartingStepIdx = _PaintRecorder.StartingSteps.Count - 1;

            EmitChanges(new FPReplayDrawing { Instant = true });

            _Initialized = true;
        }

        /// <summary>
        /// Writes the JPEG into ContentSavePath joined directly with the child ID, so that path is
        /// expected to end in a separator. Any existing file is replaced. The step recording is
        /// saved to its own FilePath, then the host is told of the drawing and an analytics event
        /// is sent.
        /// </summary>
        public void SaveDrawing(byte[] data)
        {
            string path = string.Format("{0}{1}", AppContextData.ContentSavePath, AppContextData.ChildID);
            string filePath = path + "/" + CurrentDrawingName + ".jpg";

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            if (File.Exists(filePath))
                File.Delete(filePath);

            File.WriteAllBytes(filePath, data);

            _PaintRecorder.Save();

            MKExternalInterface.Instance.SaveDrawing(DrawingCategory.FreePaint, filePath, "#312!$%tk_");
            MKExternalInterface.Instance.TrackAnalyticsEvent(AnalyticsCategory, "Saved Drawing", "", null);
        }
        /// <summary>
        /// Undo/redo cursor into StartingSteps. -1 means no strokes are visible.
        /// </summary>
        private int _CurrentStartingStepIdx = -1;
        /// <summary>
        /// Host-supplied payload. Only a string is used, and it is read as the path of a saved
        /// image.
        /// </summary>
        private object _Payload;
        private bool _OpenedByPayload;
        private bool _Initialized;
        [SerializeField] FPRecordingData _PaintRecorder;
        /// <summary>
        /// Last step index of the stroke under the cursor. At the final stroke this is the last
        /// step overall. Otherwise it is the first PointerUp at or after the stroke's start, or the
        /// start itself if none is found. Example: start 4 with PointerUp at 6 returns 6.
        /// </summary>
        public int CurrentStepLastIdx()
        {
            if (_CurrentStartingStepIdx == _PaintRecorder.StartingSteps.Count - 1)
                return _PaintRecorder.Steps.Count - 1;
            else
            {
                //find the pointer up last idx

                for (int i = TargetStepIdx; i < _PaintRecorder.Steps.Count; i++)
                {
                    if (_PaintRecorder.Steps[i].Event == PaintEvent.PointerUp)
                        return i;
                }


                return TargetStepIdx;
            }
        }
        /// <summary>
        /// No time zone conversion is made, so DateTime.Now yields seconds counted in local time.
        /// </summary>
        public static double ToUnixTime(DateTime input)
        {
            return (input - new DateTime(1970, 1, 1)).TotalSeconds;
        }


        #endregion

        /// <summary>
        /// Emits FPSavePaint to observers before the base teardown, but only once the drawing
        /// finished initializing.
        /// </summary>
        public override void Dispose()
        {
            //save the drawing if initialized
            if(_Initialized == true)
                EmitChanges(new FPSavePaint());

            base.Dispose();
        }
    }
}
