/*
 * Holds the drawing-editor state as a Flux store. It reacts to dispatched actions by changing the
 * current color, the mixer colors, part fills, navigation mode, view state and the loaded drawing,
 * then calls EmitRefresh so listeners update. Drawing switches unload the current drawing and then
 * start a coroutine that loads the new prefab. While that coroutine runs, CanSwitchDrawings is
 * false, so further load and navigation actions are ignored until DrawingLoaded is emitted.
 * Free-hand drawings are created fresh rather than taken from the Gallery, and they keep the
 * gallery index they were opened from as their position for next/previous navigation.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using AdvancedInspector;

namespace PeldaNor.Creator
{
  public class CreatorStore : Flux.FluxBaseMonoBehaviourStore<CreatorStore>
  {
    public List<Color> AvailableColors = new List<Color>();
    public Gallery Gallery;

    /// <summary>
    /// Gallery position of the loaded drawing. LoadDrawingRoutine holds it at -1 while the prefab
    /// loads and sets the target index only after loading completes.
    /// </summary>
    public int  CurrentDrawingIndex;
    [System.NonSerialized]
    public Drawing CurrentDrawing;
    /// <summary>
    /// Drawing shown before the latest next/previous step. CleanCachedRenderTextures uses it to
    /// decide whose cached render texture to drop.
    /// </summary>
    [System.NonSerialized]
    public Drawing LastDrawing;

    public Color CurrentColor = Color.white;

    /// <summary>
    /// Mixer slots: picking a palette color moves the old left color to the right slot and puts the
    /// new color on the left. The mixer therefore holds the last two picks until MixColors sets
    /// both slots to the blend.
    /// </summary>
    public Color ColorMixerLeftColor = Color.white;
    public Color ColorMixerRightColor = Color.white;

    public bool IsDrawing = false;

    public DrawingPageRenderer DrawingPageRenderer;

    public NavigationState CurrentNavState;
    public CreatorState CreatorState {get; private set;}
    /// <summary>
    /// State before the latest view change. CREATOR_CLOSE_MODEL sets it to MODEL_VIEW.
    /// </summary>
    public CreatorState PreviousState {get; private set;}

    /// <summary>
    /// Gates load, next, previous and free-hand actions. Load coroutines clear it and set it again
    /// when they finish, and the ALLOW/PREVENT_SWITCH_DRAWINGS actions set it directly.
    /// </summary>
    public bool CanSwitchDrawings = true;

    public bool CanGoToNextDrawing { get { return CanSwitchDrawings; }}
    public bool CanGoToPreviousDrawing { get { return CanSwitchDrawings; }}

    public enum NavigationState {
      Drawing,
      Gallery
    }

    public override Flux.StoreType StoreType
    {
      get { return Flux.StoreType.CREATOR_STORE; }
    }

    /// <summary>
    /// Keeps the first drawing for each PrefabName and removes later ones in place from
    /// Gallery.Drawings. j is decremented after RemoveAt so the element that shifts into slot j is
    /// still checked. Example: names A,B,A,A leave A,B.
    /// </summary>
    [Inspect]
    public void RemoveDuplicateDrawings() {
      List<Drawing> listOfDrawings = Gallery.Drawings;

      for (int i = 0; i < listOfDrawings.Count; i++) { 
        string prefabNameofCurrentDrawing = listOfDrawings[i].PrefabName;

        for (int j = i + 1; j < listOfDrawings.Count; j++) { 
          
          if (listOfDrawings[j].PrefabName == prefabNameofCurrentDrawing) { 
            listOfDrawings.RemoveAt(j); 
            j--; 
          } 
        } 
      }
    }

    /// <summary>
    /// Returns CurrentDrawing for -1 only when its own Index is also -1; otherwise -1 gives null.
    /// Any other index is read straight from Gallery.Drawings.
    /// </summary>
    public Drawing GetDrawingWithIndex(int index) {
      if (index == -1 && CurrentDrawing.Index == -1) {
        return CurrentDrawing;
      }

      if (index == -1) {
        return null;
      }

      return Gallery.Drawings[index];
    }

    public override void OnDispatch (Flux.FluxAction action)
    {
      switch (action.ActionType) {
      case Flux.FluxActionType.CREATOR_FILL_WITH_COLOR: 
        // The payload's part index addresses CurrentDrawing.Parts, so a drawing must already be
        // loaded.
        FillPartWithColorPayload payload = (FillPartWithColorPayload)action.Payload;
        this.Fill(CurrentDrawing.Parts[payload.DrawingPartIndex], payload.Color);
        break;

      case Flux.FluxActionType.CREATOR_SELECT_COLOR: 
        SelectColor((Color)action.Payload);
        break;

      case Flux.FluxActionType.CREATOR_SELECT_ERASER: 
        // The eraser paints white and skips the mixer, so erasing leaves both mixer colors
        // unchanged.
        SelectColor(Color.white, false);
        break;

      case Flux.FluxActionType.CREATOR_MIX_COLORS: 
        MixColors();
        break;

      case Flux.FluxActionType.CREATOR_LOAD_DRAWING:
        if (!CanSwitchDrawings) {
          return;
        }

        UnloadCurrentDrawing();
        LoadDrawing((int)action.Payload);

        break;

      case Flux.FluxActionType.CREATOR_GO_TO_NEXT_DRAWING:
        if (!CanSwitchDrawings) {
          return;
        }

        // Forward wraps around: with 5 drawings and current index 4, the index 5 becomes 0. A
        // free-hand drawing advances from the gallery index it was opened at.
        int nextDrawingIndex = CurrentDrawingIndex + 1;

        if (CurrentDrawing.IsUserFreeDrawing) {
          nextDrawingIndex = CurrentDrawing.Index + 1;
        }

        if (nextDrawingIndex >= this.Gallery.Drawings.Count) {
          nextDrawingIndex = 0;
        }

        // This must run before UnloadCurrentDrawing, because it copies CurrentDrawing into
        // LastDrawing before that reference is cleared.
        CleanCachedRenderTextures(nextDrawingIndex);
        UnloadCurrentDrawing();
        LoadDrawing(nextDrawingIndex, DrawingLoaded.NavigationType.Forward);

        break;
      case Flux.FluxActionType.CREATOR_GO_TO_PREV_DRAWING:
        if (!CanSwitchDrawings) {
          return;
        }

        int nextDrawingIndexb = CurrentDrawingIndex - 1;

        if (CurrentDrawing.IsUserFreeDrawing) {
          // From a free-hand drawing, previous goes back to the gallery drawing it was opened
          // from, not the one before it.
          nextDrawingIndexb = CurrentDrawing.Index;
        }

        // Wraps to the last drawing: -1 becomes Count - 1.
        if (nextDrawingIndexb < 0) {
          nextDrawingIndexb = this.Gallery.Drawings.Count - 1;
        }

        CleanCachedRenderTextures(nextDrawingIndexb);
        UnloadCurrentDrawing();
        LoadDrawing(nextDrawingIndexb, DrawingLoaded.NavigationType.Backward);
        break;
      case Flux.FluxActionType.CREATOR_OPEN_GALLERY:
        // Already in the gallery: return without emitting a refresh.
        if (CurrentNavState == NavigationState.Gallery) {
          return;
        }

        NavigationState oldStateOfNavigation = CurrentNavState;

        CurrentNavState = NavigationState.Gallery;
        EmitRefresh(new NavigationStateChanged
          {
            currentState = CurrentNavState,
            previousState = oldStateOfNavigation
          });
        break;

      case Flux.FluxActionType.CREATOR_CLOSE_GALLERY:
        if (CurrentNavState == NavigationState.Drawing) {
          return;
        }

        NavigationState oldStateOfNavigationb = CurrentNavState;

        CurrentNavState = NavigationState.Drawing;

        EmitRefresh(new NavigationStateChanged {
          currentState = CurrentNavState,
          previousState = oldStateOfNavigationb
        });
        break;
      case Flux.FluxActionType.CREATOR_LOAD_FREE_HAND_DRAWING:
        if (!CanSwitchDrawings) {
          return;
        }

        UnloadCurrentDrawing();
        LoadFreeDrawing(DrawingLoaded.NavigationType.Forward);

        break;
      case Flux.FluxActionType.CREATOR_PROCESS_START_FREE_HAND_DRAWING:
        IsDrawing = true;
        EmitRefresh(new DrawingStarted());
        break;
      case Flux.FluxActionType.CREATOR_PROCESS_STOP_FREE_HAND_DRAWING:
        IsDrawing = false;
        EmitRefresh(new DrawingEnded());
        break;

      case Flux.FluxActionType.CREATOR_ALLOW_SWITCH_DRAWINGS:
        CanSwitchDrawings = true;
        EmitRefresh();
        break;

      case Flux.FluxActionType.CREATOR_PREVENT_SWITCH_DRAWINGS:
        CanSwitchDrawings = false;
        EmitRefresh();
        break;

      case Flux.FluxActionType.CREATOR_OPEN_MODEL:
        // Model view opens only when a drawing is loaded, its model is valid and model view is not
        // already showing.
        if (CurrentDrawing != null 
          && CurrentDrawing.Model.IsValid 
          && CreatorState != CreatorState.MODEL_VIEW) {
          PreviousState = CreatorState;

          CreatorState = CreatorState.MODEL_VIEW;
          EmitRefresh(new CreatorStateChangelEvent());
        }
        break;
      case Flux.FluxActionType.CREATOR_CLOSE_MODEL:
        if (CreatorState == CreatorState.MODEL_VIEW) {
          PreviousState = CreatorState;
          CreatorState = CreatorState.DRAWING_VIEW;
          EmitRefresh(new CreatorStateChangelEvent());
        }
        break;
      case Flux.FluxActionType.CREATOR_OPEN_DRAWING:
        if (CreatorState != CreatorState.DRAWING_VIEW) {
          PreviousState = CreatorState;
          CreatorState = CreatorState.DRAWING_VIEW;
          EmitRefresh(new CreatorStateChangelEvent());
        }
        break;

      case Flux.FluxActionType.CREATOR_SHOW_SCREENSHOT_OPTIONS:
        if (CreatorState != CreatorState.SCREENSHOT_OPTIONS_VIEW) {
          PreviousState = CreatorState;
          CreatorState = CreatorState.SCREENSHOT_OPTIONS_VIEW;
          EmitRefresh(new CreatorStateChangelEvent());
        }
        break;


      }
    }

    /// <summary>
    /// Drops the cached render texture of the previous drawing unless that drawing is the
    /// destination, then remembers the current drawing. Example: going 2→3 with LastDrawing at 1
    /// clears drawing 1's cache, while going back 3→2 keeps drawing 2's cache because 2 is the
    /// target.
    /// </summary>
    private void CleanCachedRenderTextures(int nextDrawingIndex) {
      if (LastDrawing != null && LastDrawing.Index != nextDrawingIndex) {
        LastDrawing.CachedRenderTexture = null;
      }
      LastDrawing = CurrentDrawing;
    }

    public Color GetPartColor(int DrawingPartIndex) {
      return CurrentDrawing.Parts[DrawingPartIndex].Color;
    }

    void Fill(DrawingPart part, Color color) {
      part.Color = color;
      EmitRefresh();
    }

    /// <summary>
    /// Reselecting the current color does nothing, so the mixer slots do not shift and no refresh
    /// is emitted.
    /// </summary>
    void SelectColor(Color color, bool applyToMixer = true) {
      if (!color.Equals(CurrentColor)) {
        CurrentColor = color;

        if (applyToMixer) {
          ColorMixerRightColor = ColorMixerLeftColor;
          ColorMixerLeftColor = CurrentColor;
        }

        EmitRefresh();
      }
    }

    void MixColors() {
      var mixedColor = MixedColor(ColorMixerLeftColor, ColorMixerRightColor);

      CurrentColor = mixedColor;
      ColorMixerLeftColor = mixedColor;
      ColorMixerRightColor = mixedColor;

      EmitRefresh();
    }

    /// <summary>
    /// Takes an equal-weight average of each channel, including alpha. For example, red (1,0,0,1)
    /// and white (1,1,1,1) give (1,0.5,0.5,1).
    /// </summary>
    Color MixedColor(Color colorA, Color colorB) {

      return Color.Lerp(colorA, colorB, .5f); 
    }

    /// <summary>
    /// Does nothing when no drawing is loaded.
    /// </summary>
    void UnloadCurrentDrawing() {
      if (CurrentDrawing != null) {
        CurrentDrawing.UnloadPrefab ();
        CurrentDrawing = null;
      }
    }

    /// <summary>
    /// With no direction given, a higher index than the current one counts as Forward; anything
    /// else, including the same index, counts as Backward.
    /// </summary>
    void LoadDrawing(int DrawingIndex, DrawingLoaded.NavigationType navigation = DrawingLoaded.NavigationType.None) {
      if (navigation == DrawingLoaded.NavigationType.None) {
        if (DrawingIndex > CurrentDrawingIndex) {
          navigation = DrawingLoaded.NavigationType.Forward;
        } else {
          navigation = DrawingLoaded.NavigationType.Backward;
        }
      }

      StartCoroutine(LoadDrawingRoutine(DrawingIndex, navigation));
    }

    void LoadFreeDrawing(DrawingLoaded.NavigationType navigation) {
      StartCoroutine(LoadFreeDrawingRoutine(navigation));
    }

    /// <summary>
    /// CurrentDrawing points at the new drawing before its prefab finishes loading, while
    /// CurrentDrawingIndex stays -1 until yield returns.
    /// </summary>
    IEnumerator LoadDrawingRoutine(int DrawingIndex, DrawingLoaded.NavigationType navigation) {
      CanSwitchDrawings = false;

      CurrentDrawingIndex = -1;
      CurrentDrawing = Gallery.Drawings[DrawingIndex];

      yield return CurrentDrawing.LoadPrefab();

      CurrentDrawingIndex = DrawingIndex;

      CanSwitchDrawings = true;
      EmitRefresh(new DrawingLoaded
        {
          LoadedDrawingIndex = DrawingIndex,
          Navigation = navigation
        });
    }

    IEnumerator LoadFreeDrawingRoutine(DrawingLoaded.NavigationType navigation) {
      CanSwitchDrawings = false;

      // The free drawing takes the current gallery index as its own Index, so navigation can
      // continue from there.
      CurrentDrawing = Drawing.FreeDrawing();
      CurrentDrawing.Index = CurrentDrawingIndex;

      yield return CurrentDrawing.LoadPrefab();

      CurrentDrawingIndex = CurrentDrawing.Index;

      CanSwitchDrawings = true;
      EmitRefresh(new DrawingLoaded
        {
          LoadedDrawingIndex = CurrentDrawing.Index,
          Navigation = navigation 
        });
    }
  }
}
