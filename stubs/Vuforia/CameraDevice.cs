// Stand-in for Vuforia (AR tracking SDK), the camera the QR scanners read: no camera starts, so no frame and no started callback.
using System;
using System.Collections.Generic;

namespace Vuforia
{
    /// <summary>A camera frame in a pixel format; the stand-in camera gives none.</summary>
    public partial class Image
    {
        public enum PIXEL_FORMAT { UNKNOWN_FORMAT, RGB565, RGB888, GRAYSCALE, YUV, RGBA8888 }

        public byte[] Pixels { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int BufferWidth { get; set; }
        public int BufferHeight { get; set; }
    }

    /// <summary>The device camera: keeps the frame format and focus mode asked for.</summary>
    public partial class CameraDevice
    {
        public enum FocusMode { FOCUS_MODE_NORMAL, FOCUS_MODE_TRIGGERAUTO, FOCUS_MODE_CONTINUOUSAUTO, FOCUS_MODE_INFINITY, FOCUS_MODE_MACRO }

        static CameraDevice s_Instance;
        readonly HashSet<Image.PIXEL_FORMAT> m_Formats = new HashSet<Image.PIXEL_FORMAT>();

        public static CameraDevice Instance { get { return s_Instance ?? (s_Instance = new CameraDevice()); } }

        public FocusMode CurrentFocusMode { get; private set; }

        public bool SetFrameFormat(Image.PIXEL_FORMAT format, bool enabled)
        {
            if (enabled) m_Formats.Add(format); else m_Formats.Remove(format);
            return true;
        }

        public bool SetFocusMode(FocusMode mode)
        {
            CurrentFocusMode = mode;
            return true;
        }

        /// <summary>No camera runs, so starting fails and stopping has nothing to stop.</summary>
        public bool Start() { return false; }
        public bool Stop() { return true; }

        /// <summary>No camera runs, so there is no frame in any format.</summary>
        public Image GetCameraImage(Image.PIXEL_FORMAT format) { return null; }
    }

    /// <summary>The AR controller: keeps the callbacks; the camera never starts, so they are not called.</summary>
    public partial class VuforiaARController
    {
        static VuforiaARController s_Instance;
        readonly List<Action> m_Started = new List<Action>();
        readonly List<Action> m_TrackablesUpdated = new List<Action>();

        public static VuforiaARController Instance { get { return s_Instance ?? (s_Instance = new VuforiaARController()); } }

        public bool HasStarted { get; private set; }

        public void RegisterVuforiaStartedCallback(Action callback) { m_Started.Add(callback); }
        public void RegisterTrackablesUpdatedCallback(Action callback) { m_TrackablesUpdated.Add(callback); }
    }
}
