/*
 * Central Flux store for the painting content. OnDispatch receives actions from the MPDispatcher,
 * updates the state exposed through read-only properties and calls EmitChanges so listeners can
 * react. It owns the current drawing, color, tool and UI state, and a cache of render textures for
 * nearby gallery drawings. It also owns an MPRecordingData whose steps drive undo, redo and
 * replay. Initialize reads the app context and persistent data, and the Start coroutine applies
 * the defaults; loading a drawing or sheet, or changing tool, replaces the recorder and resets the
 * undo position to -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FluxUnity;
using MKExternal;
using UnityEngine;
using MKInterfaceTester = PeldaNor.MKInterfaceTester;

namespace PriteVik
{
    /// <summary>
    /// Unity runs this component's event functions before those of scripts with default order.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public class MPStore : FluxBaseMonoBehaviourStore<MPStore>
    {
        public MPSettings Settings;

        /// <summary>
        /// Render textures keyed by gallery drawing index; SaveDrawingCache prunes them to the
        /// current drawing and its neighbours, and closing releases them all.
        /// </summary>
        [SerializeField]
        private MPCachedTexturesDict _CachedTextures = new MPCachedTexturesDict();
        [SerializeField]
        private MPRecordingData _PaintRecorder;

        /// <summary>
        /// Index into StartingSteps of the last stroke or fill currently shown. -1 means none is
        /// shown, and any value below the last index means later strokes are undone and can be
        /// redone.
        /// </summary>
        private int _CurrentStartingStepIdx = -1;

        public override int FluxStoreID
        {
            get { return 0; }
        }

        public override IFluxDispatcher Dispatcher
        {
            get { return FluxDispatcher<MPDispatcher>.Instance; }
        }

        public MKAppContextData AppContextData { get; private set; }
        public MPPersistentData PersistentData { get; private set; }
        
        public string ChildID { get; private set; }
        public MPDrawing CurrentDrawing { get; private set; }
        public Color CurrentColor { get; private set; }
        public MPTool SelectedPaintTool { get; private set; }
        public MPUIState CurrentUIState { get; private set; }
        public bool IsRubberSelected { get; private set; }
        public bool CanExecuteActions { get; private set; }

        public Texture CurrentModel3DTexture { get; private set; }
        
        public bool CanUndoStep { get { return _CurrentStartingStepIdx > -1; } }
        /// <summary>
        /// With no recorder yet, comparing against a null count yields false, so redo and play are
        /// unavailable.
        /// </summary>
        public bool CanRedoStep { get { return _CurrentStartingStepIdx < (_PaintRecorder?.StartingSteps.Count - 1); } }
        public bool CanPlay { get { return _PaintRecorder?.StartingSteps.Count > 0; } }
        /// <summary>
        /// Step index where the current stroke starts. At -1 it falls back to the first stroke, so
        /// at least one starting step must exist.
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
        public MPRecordingData PaintRecorder            { get { return _PaintRecorder; } }
        public bool IsReplaying { get; private set; }

        /// <summary>
        /// Needs CurrentDrawing to be set; returns null when nothing is cached for its index.
        /// </summary>
        public RenderTexture CurrentCachedTexture
        {
            get
            {
                if (_CachedTextures.ContainsKey(CurrentDrawing.Index))
                    return _CachedTextures[CurrentDrawing.Index];
                return null;
            }
        }

        public string AnalyticsCategory
        {
            get { return "MagicPaintings"; }
        }

        public string CurrentDrawingName { get; private set; }

        /// <summary>
        /// Each read builds a new name from the current local time in seconds, so two reads can
        /// differ.
        /// </summary>
        public string NewDrawingName
        {
            get
            {
                return string.Format("FP_{0}", ToUnixTime(DateTime.Now));
            }
        }

        /// <summary>
        /// Uses MKInterfaceTester when the external interface has no app context provider. It then
        /// derives the child ID and persistent data from the context and allows actions.
        /// </summary>
        protected override void Initialize()
        {
            Debug.LogError("Initializing MK Magic Paintings");
            
            if (MKExternalInterface.Instance.GetAppContext == null)
            {
                Debug.LogError("Interface is null. Setting up debug bridge!");
                MKInterfaceTester.Instance.Initialize();
                MKInterfaceTester.Instance.SaveFolder = "MagicPaintings";
            }
            
            AppContextData = MKExternalInterface.Instance.GetAppContext();
            ChildID = AppContextData.ChildID.ToString();
            PersistentData = MPPersistentData.Create(ChildID, AppContextData.ContentSavePath);
            CanExecuteActions = true;
        }

        /// <summary>
        /// Waits one frame before applying the settings defaults and emitting MPStoreReady.
        /// </summary>
        private IEnumerator Start()
        {
            yield return null;
            SelectedPaintTool = Settings.DefaultPaintTool;
            CurrentUIState = MPUIState.Main;
            CurrentColor = Settings.StartColor;
            EmitChanges(new MPStoreReady());
        }

        public override void OnDispatch(IFluxAction action)
        {
            if (action is MPLoadDrawing)
            {
                int drawingIndex = (action as MPLoadDrawing).DrawingIndex;

                // Invalid indexes are logged and ignored, leaving the current drawing unchanged.
                if (drawingIndex < 0 || drawingIndex >= Settings.Gallery.Drawings.Count)
                {
                    Debug.LogError("Drawing index is out of bounds");
                    return;
                }

                LoadDrawing(drawingIndex, MPSheetNavigation.None);
            }
            else if (action is MPLoadNewSheet)
            {
                LoadNewSheet(Settings.EmptyDrawing);
            }
            else if (action is MPColorPicked)
            {
                MPColorPicked action2 = action as MPColorPicked;
                CurrentColor = (action as MPColorPicked).Color;
                CurrentUIState = MPUIState.Main;
                IsRubberSelected = false;

                EmitChanges(action2);
            }
            else if (action is MPGallerySelectPrevDrawing)
            {
                // Gallery navigation is ignored between MPPreventChangeDrawing and
                // MPAllowChangeDrawing.
                if (!CanExecuteActions)
                    return;
                // Adding Count - 1 instead of subtracting 1 keeps the operand non-negative: index
                // 0 of 5 drawings gives (0 + 4) % 5 = 4, wrapping to the last.
                var prevDrawing = (CurrentDrawing.Index + (Settings.Gallery.Drawings.Count - 1)) % Settings.Gallery.Drawings.Count;

                LoadDrawing(prevDrawing, MPSheetNavigation.Backward);
            }
            else if (action is MPGallerySelectNextDrawing)
            {
                if (!CanExecuteActions)
                    return;
                var nextDrawing = (CurrentDrawing.Index + 1) % Settings.Gallery.Drawings.Count;

                LoadDrawing(nextDrawing, MPSheetNavigation.Forward);
            }
            else if (action is MPSaveDrawingCacheTexture)
            {
                MPSaveDrawingCacheTexture action2 = action as MPSaveDrawingCacheTexture;
                SaveDrawingCache(action2.Tex, action2.DrawingIndex);
            }
            else if (action is MPSelectTool)
            {
                MPTool selectedTool = (action as MPSelectTool).Tool;
                IsRubberSelected = false;

                // Only a real tool change rebuilds the recorder from CurrentDrawingName's file, or
                // with empty lists. It also resets the undo position, so in-memory steps not yet
                // saved are dropped.
                if (SelectedPaintTool != selectedTool)
                {
                    SelectedPaintTool = selectedTool;
                    _PaintRecorder = MPRecordingData.Create(ChildID, AppContextData.ContentSavePath, CurrentDrawingName);
                    _CurrentStartingStepIdx = -1;

                    EmitChanges(new MPToolChanged());
                }
            }
            else if (action is MPSelectRubber)
            {
                IsRubberSelected = true;
            }
            else if (action is MPShowPencilSet)
            {
                if (CurrentUIState == MPUIState.ColorPencilSet)
                    return;
                CurrentUIState = MPUIState.ColorPencilSet;
                EmitChanges(new MPUIStateChanged());
            }
            else if (action is MPClosePencilSet)
            {
                if (CurrentUIState != MPUIState.ColorPencilSet)
                    return;
                CurrentUIState = MPUIState.Main;
                EmitChanges(new MPUIStateChanged());
            }
            else if (action is MPPreventChangeDrawing)
            {
                CanExecuteActions = false;
            }
            else if (action is MPAllowChangeDrawing)
            {
                CanExecuteActions = true;
            }
            else if (action is MPUnlockDrawing)
            {
                MPDrawing drawing = (action as MPUnlockDrawing).Drawing;
                
                // Unlocking an already unlocked drawing emits nothing.
                if (!PersistentData.IsDrawingUnlocked(drawing.Name))
                {
                    PersistentData.UnlockDrawing(drawing.Name);
                    EmitChanges(action as MPUnlockDrawing);    
                }
            }
            else if (action is MPLoad3DModel)
            {
                // The 3D view opens only from Main or Template, and closing it always returns to
                // Template.
                if (CurrentUIState == MPUIState.Main || CurrentUIState == MPUIState.Template)
                {
                    CurrentUIState = MPUIState.Model3D;
                    EmitChanges(new MPUIStateChanged());
                }
            }
            else if (action is MPClose3DModel)
            {
                if (CurrentUIState == MPUIState.Model3D)
                {
                    CurrentUIState = MPUIState.Template;
                    EmitChanges(new MPUIStateChanged());
                }
            }
            else if (action is MPSaveModel3DTexture)
            {
                CurrentModel3DTexture = (action as MPSaveModel3DTexture).Texture;
            }
            else if (action is MPSavePaint)
            {
                EmitChanges(action as MPSavePaint);
            }
            else if (action is MPTexturePaint)
            {
                MPTexturePaint action2 = action as MPTexturePaint;
                MPRecordedStep step = action2.RecordedStep;

                // Down, drag and up events go to the line recorder and a click is recorded as a
                // fill. Other events are not recorded, but changes are still emitted.
                switch (step.Event)
                {
                    case PaintEvent.PointerDown:
                    case PaintEvent.PointerDragged:
                    case PaintEvent.PointerUp:
                        AddRecordedStepLine(step);
                        break;
                    case PaintEvent.PointerClick:
                        AddRecordedStepFill(step);
                        break;
                }

                EmitChanges();
            }
            else if (action is MPReplayDrawing)
            {
                // Replay starts from the full recording, with the position at the last stroke.
                _CurrentStartingStepIdx = _PaintRecorder.StartingSteps.Count - 1;
                EmitChanges(new MPReplayDrawing());
            }
            else if (action is MPNextReplayStep)
            {
                // Stepping forward stops at the last stroke, and each step asks for an instant
                // redraw.
                if (_CurrentStartingStepIdx == _PaintRecorder.StartingSteps.Count - 1)
                    return;
                _CurrentStartingStepIdx++;
                EmitChanges(new MPReplayDrawing() { Instant = true });
            }
            else if (action is MPPreviousReplayStep)
            {
                if (_CurrentStartingStepIdx == -1)
                    return;

                // Stepping back from the first stroke clears the canvas instead of redrawing.
                if (_CurrentStartingStepIdx == 0)
                {
                    _CurrentStartingStepIdx = -1;
                    EmitChanges(new MPReplayDrawing() { Clear = true });
                }
                else
                {
                    _CurrentStartingStepIdx--;
                    EmitChanges(new MPReplayDrawing() { Instant = true });
                }
            }
            else if (action is MPStartedReplay)
            {
                IsReplaying = true;
                EmitChanges();
            }
            else if (action is MPEndedReplay)
            {
                IsReplaying = false;
                EmitChanges();
            }
            else if (action is MPCloseContent)
            {
                // The save request is emitted first, then the close notice. Only after both are
                // cached textures released, the store disposed and the app closed.
                EmitChanges(new MPSavePaint());
                EmitChanges(action as MPCloseContent);

                foreach (KeyValuePair<int, RenderTexture> cachedTexture in _CachedTextures)
                {
                    if (cachedTexture.Value != null)
                    {
                        RenderTexture.ReleaseTemporary(cachedTexture.Value);
                    }
                }
                _CachedTextures.Clear();

                Dispose();

                MKExternalInterface.Instance.CloseExternalApp();
            }
        }

        /// <summary>
        /// Only PointerDown starts a new undo point; drag and up steps are appended to the stroke
        /// in progress. Example: Steps 0–9, StartingSteps [0, 4, 7], position 0, with the first
        /// stroke ending in PointerUp at 3. Steps 9 down to 4 and the starts 7 and 4 are removed,
        /// and the new step lands at 4. StartingSteps becomes [0, 4] and the position becomes 1.
        /// </summary>
        private void AddRecordedStepLine(MPRecordedStep step)
        {
            if (step.Event == PaintEvent.PointerDown) // If is in the middle or at the start of a undone stroke and user paints some new graphic, overwrite the undone strokes
            {
                if (_CurrentStartingStepIdx < _PaintRecorder.StartingSteps.Count - 1)
                {
                    
                    if (_CurrentStartingStepIdx == -1)
                    {
                        // Nothing is shown, so every step is discarded; the loop below then
                        // empties StartingSteps too.
                        _PaintRecorder.Steps.Clear();
                    }
                    else
                    {
                        // Keeps steps up to the end of the last visible stroke.
                        // CurrentStepLastIdxLine reads StartingSteps, so it must run before that
                        // list is trimmed.
                        for (int i = _PaintRecorder.Steps.Count - 1; i > CurrentStepLastIdxLine(); i--)
                        {
                            _PaintRecorder.Steps.RemoveAt(i);
                        }
                    }
                    
                    // Drops the start indexes of undone strokes so StartingSteps matches the
                    // trimmed Steps.
                    for (int i = _PaintRecorder.StartingSteps.Count - 1; i > _CurrentStartingStepIdx; i--)
                    {
                        _PaintRecorder.StartingSteps.RemoveAt(i);
                    }
                }

                _PaintRecorder.AddRecordedStep(step);
                _PaintRecorder.AddStartingStep(_PaintRecorder.Steps.Count - 1);
                // The new stroke becomes the last and current one, leaving nothing to redo.
                _CurrentStartingStepIdx = _PaintRecorder.StartingSteps.Count - 1;
            }
            else
            {
                _PaintRecorder.AddRecordedStep(step);
            }
        }

        /// <summary>
        /// Records a fill as a one-step undo point and cuts away undone strokes first, as the line
        /// recorder does.
        /// </summary>
        private void AddRecordedStepFill(MPRecordedStep step)
        {
            // Check if this exact paint has already been recorded(multitouch), if so ignore it
            foreach (MPRecordedStep stepRecorded in _PaintRecorder.Steps)
            {
                // Every recorded step is checked, line steps included, with a 0.0001 tolerance on
                // the start point.
                if (step.Color == stepRecorded.Color && Vector3.Distance(step.StartPoint, stepRecorded.StartPoint) <= 0.0001f)
                    return;
            }
            
            if (_CurrentStartingStepIdx < _PaintRecorder.StartingSteps.Count - 1)
            {
                if (_CurrentStartingStepIdx == -1)
                {
                    _PaintRecorder.Steps.Clear();
                }
                else
                {
                    // Cuts from where the first undone stroke starts: with StartingSteps [0, 4, 7]
                    // and position 0, steps from index 4 on are removed.
                    for (int i = _PaintRecorder.Steps.Count - 1; i >= _PaintRecorder.StartingSteps[_CurrentStartingStepIdx + 1]; i--)
                    {
                        _PaintRecorder.Steps.RemoveAt(i);
                    }
                }
                
                for (int i = _PaintRecorder.StartingSteps.Count - 1; i > _CurrentStartingStepIdx; i--)
                {
                    _PaintRecorder.StartingSteps.RemoveAt(i);
                }
            }

            _PaintRecorder.AddRecordedStep(step);
            _PaintRecorder.AddStartingStep(_PaintRecorder.Steps.Count - 1);
            _CurrentStartingStepIdx = _PaintRecorder.StartingSteps.Count - 1;
        }

        /// <summary>
        /// Gives the session a fresh time-based name and unloads the previous drawing before
        /// loading the new one. It then starts a recorder under that name with the undo position
        /// reset.
        /// </summary>
        private void LoadDrawing(int index, MPSheetNavigation navigation)
        {
            CurrentDrawingName = NewDrawingName;
            if (CurrentDrawing != null)
                CurrentDrawing.Unload();
            CurrentDrawing = Settings.Gallery.Drawings[index];
            CurrentDrawing.Load();
            _PaintRecorder = MPRecordingData.Create(ChildID, AppContextData.ContentSavePath, CurrentDrawingName);
            _CurrentStartingStepIdx = -1;

            EmitChanges(new MPDrawingLoaded() { Navigation = navigation });
        }

        /// <summary>
        /// Same sequence as LoadDrawing, but for the drawing passed in (Settings.EmptyDrawing from
        /// OnDispatch) and with its own change notice.
        /// </summary>
        private void LoadNewSheet(MPDrawing drawing)
        {
            CurrentDrawingName = NewDrawingName;
            if (CurrentDrawing != null)
                CurrentDrawing.Unload();
            CurrentDrawing = drawing;
            CurrentDrawing.Load();
            _PaintRecorder = MPRecordingData.Create(ChildID, AppContextData.ContentSavePath, CurrentDrawingName);
            _CurrentStartingStepIdx = -1;

            EmitChanges(new MPLoadedEmptySheet());
        }

        /// <summary>
        /// Stores tex for drawingIndex, then releases the cached textures of every gallery drawing
        /// except that one and its two neighbours. Example: with 5 drawings and index 0, the kept
        /// set is 4, 0 and 1, and textures for 2 and 3 are released.
        /// </summary>
        private void SaveDrawingCache(RenderTexture tex, int drawingIndex)
        {
            var prevDrawingIdx = (drawingIndex + (Settings.Gallery.Drawings.Count - 1)) % Settings.Gallery.Drawings.Count;
            var nextDrawingIdx = (drawingIndex + 1) % Settings.Gallery.Drawings.Count;
            List<int> drawingsToStore = new List<int>() { prevDrawingIdx, drawingIndex, nextDrawingIdx };

            if (_CachedTextures.ContainsKey(drawingIndex))
            {
                _CachedTextures[drawingIndex] = tex;
            }
            else
            {
                _CachedTextures.Add(drawingIndex, tex);
            }

            foreach (MPDrawing drawing in Settings.Gallery.Drawings)
            {
                if (_CachedTextures.ContainsKey(drawing.Index) && !drawingsToStore.Contains(drawing.Index))
                {
                    ReleaseRenderTexture(drawing.Index);
                }
            }
        }

        /// <summary>
        /// Returns fractional seconds since the epoch built here, without time-zone conversion, so
        /// a local input gives local-clock seconds.
        /// </summary>
        public static double ToUnixTime(DateTime input)
        {
            TimeSpan span = (input.Subtract(new DateTime(1970, 1, 1)));
            
            return span.TotalSeconds;
        }

        /// <summary>
        /// Returns the texture to Unity's temporary pool and removes it from the cache; unknown
        /// indexes are ignored.
        /// </summary>
        public void ReleaseRenderTexture(int drawingIndex)
        {
            if (_CachedTextures.ContainsKey(drawingIndex))
            {
                RenderTexture.ReleaseTemporary(_CachedTextures[drawingIndex]);
                _CachedTextures.Remove(drawingIndex);
            }
        }

        /// <summary>
        /// Finds the last step of the stroke at the current position. That is the final step when
        /// this stroke is the last one, or the start itself for a fill. Otherwise it is the first
        /// PointerUp at or after the start, falling back to the start. Example: StartingSteps [0,
        /// 4, 7], position 0, PointerUp at 3 gives 3.
        /// </summary>
        public int CurrentStepLastIdxLine()
        {
            if (_CurrentStartingStepIdx == _PaintRecorder.StartingSteps.Count - 1)
                return _PaintRecorder.Steps.Count - 1;

            if (_PaintRecorder.Steps[TargetStepIdx].Event == PaintEvent.PointerClick)
                return TargetStepIdx;

            for (int i = TargetStepIdx; i < _PaintRecorder.Steps.Count; i++)
            {
                if (_PaintRecorder.Steps[i].Event == PaintEvent.PointerUp)
                {
                    return i;
                }
            }
            return TargetStepIdx;
        }

        /// <summary>
        /// Writes the image to CurrentDrawingName.jpg in a folder named by appending the child ID
        /// directly to ContentSavePath, replacing any existing file. It then saves the recording
        /// JSON and passes the image to the external interface and analytics.
        /// </summary>
        public void SaveDrawing(byte[] data)
        {
            var folderPath = string.Format("{0}{1}", AppContextData.ContentSavePath, AppContextData.ChildID);
            var filePath = folderPath + "/" + CurrentDrawingName + ".jpg";

            if (!System.IO.Directory.Exists(folderPath))
            {
                System.IO.Directory.CreateDirectory(folderPath);
            }

            if (System.IO.File.Exists(filePath))
            {
                System.IO.File.Delete(filePath);
            }
            System.IO.File.WriteAllBytes(filePath, data);
            _PaintRecorder.Save();
            
            MKExternalInterface.Instance.SaveDrawing(DrawingCategory.Library, filePath, "#312!$%tk_");
            MKExternalInterface.Instance.TrackAnalyticsEvent(AnalyticsCategory, "Saved Drawing", CurrentDrawing.Name, null);
        }

    }
}
