using FluxUnity;
using UnityEngine;

namespace RenleRo
{
    /// <summary>
    /// Classes marked IFluxAction are dispatched; those also marked IFluxEvent are passed to
    /// renderers in Refresh. The same set as MeldeRia's PP actions, without the camera.
    /// </summary>
    public class FPStoreReady : IFluxEvent {}
    public class FPShowPencilSet : IFluxAction {}
    public class FPClosePencilSet : IFluxAction {}
    public class FPNewSheet : IFluxAction, IFluxEvent {}
    public class FPRubberSelected : IFluxAction {}
    public class FPPencilSelected : IFluxAction {}
    public class FPCameraAnimFinished : IFluxAction, IFluxEvent {}
    public class FPColorPicked : IFluxAction, IFluxEvent {public Color Color;}
    public class FPUIStateChanged : IFluxEvent {}
    public class FPSavePaint : IFluxAction, IFluxEvent {}
    public class FPReplayDrawing : IFluxAction, IFluxEvent {public bool Instant; public bool Clear;}
    public class FPTexturePaint : IFluxAction, IFluxEvent {public FPRecordedStep RecordedStep;}
    public class FPStartedReplay : IFluxAction, IFluxEvent {}
    public class FPEndedReplay : IFluxAction, IFluxEvent {}
    public class FPNextReplayStep : IFluxAction {}
    public class FPPreviousReplayStep : IFluxAction {}
}
