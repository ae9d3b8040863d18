/*
 * Message types that are both actions and events for the Flux dispatcher and store. Four carry no
 * data; audio shots name an ADAudioType, with an optional loop on play, drawing completion carries
 * a name, and drawing loaded carries a template sprite.
 */
using FluxUnity;
using UnityEngine;

namespace DorraFen
{
    public class ADPlayAudioShot : IFluxAction, IFluxEvent
    {
        public ADAudioType Type;
        public bool Loop;
    }

    public class ADStopAudioShot : IFluxAction, IFluxEvent
    {
        public ADAudioType Type;
    }

    public class ADBackgroundAnimFinished : IFluxAction, IFluxEvent
    {
    }

    public class ADReset : IFluxAction, IFluxEvent
    {
    }

    public class ADShapeCreated : IFluxAction, IFluxEvent
    {
    }

    public class ADDrawingComplete : IFluxAction, IFluxEvent
    {
        public string DrawingName;
    }

    public class ADChangeDrawing : IFluxAction, IFluxEvent
    {
    }

    public class ADDrawingLoaded : IFluxAction, IFluxEvent
    {
        public Sprite Template;
    }
}
