/*
 * Message classes sent through PPDispatcher. Types implementing IFluxAction are dispatched, and
 * types implementing IFluxEvent are what observers receive in Refresh; PPPencilSetRenderer reacts
 * there to PPUIStateChanged and PPColorPicked. Most carry no data. A few carry a flag, a colour or
 * a recorded paint step.
 */
using FluxUnity;
using UnityEngine;

namespace MeldeRia
{
    public class PPStartDrawing : IFluxAction, IFluxEvent {}
    public class PPStopDrawing : IFluxAction, IFluxEvent {}
    public class PPStoreReady : IFluxEvent {}
    public class PPShowPencilSet : IFluxAction {}
    
    public class PPClosePencilSet : IFluxAction {}

    /// <summary>
    /// FrontFace is the only data this click carries.
    /// </summary>
    public class PPCameraIconClicked : IFluxAction {public bool FrontFace;}

    public class PPRuberSelected : IFluxAction {}
    
    public class PPPencilSelected : IFluxAction {}

    public class PPCameraAnimFinished : IFluxAction, IFluxEvent {}
    
    public class PPPhotographyTaken : IFluxAction, IFluxEvent {}
    
    public class PPSaveCameraSettings : IFluxAction {public bool VerticalFlip; public bool HorizontalFlip;}
    
    public class PPColorPicked : IFluxAction, IFluxEvent {public Color Color;}

    public class PPUIStateChanged : IFluxEvent {}

    public class PPSavePaint : IFluxAction, IFluxEvent {}
    
    public class PPReplayDrawing : IFluxAction, IFluxEvent {public bool Instant; public bool Clear;}
    
    /// <summary>
    /// PPPaintingRenderer dispatches one of these for each pointer down, drag and pointer up it
    /// handles. The step holds positions, colour, rubber flag and whether the pointer was outside
    /// the canvas.
    /// </summary>
    public class PPTexturePaint : IFluxAction, IFluxEvent {public PPRecordedStep RecordedStep;}

    public class PPStartedReplay : IFluxAction, IFluxEvent {}
    
    public class PPEndedReplay : IFluxAction, IFluxEvent {}
    
    public class PPNextReplayStep : IFluxAction{}
    
    public class PPPreviousReplayStep : IFluxAction {}
    
    public class PPSwapCamera : IFluxAction, IFluxEvent {}

    public class PPResetDrawing : IFluxAction, IFluxEvent
    {
    }
}
