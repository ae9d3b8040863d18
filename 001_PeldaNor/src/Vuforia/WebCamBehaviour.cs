using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// This is the universal WebCam implementation, which handles WebCam
    /// device initialization and teardown.
    /// </summary>
    public class WebCamBehaviour : WebCamAbstractBehaviour
    {
    }
}
