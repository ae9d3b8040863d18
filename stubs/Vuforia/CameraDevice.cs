// Stand-in for Vuforia (AR tracking SDK), the camera the QR scanners read: it starts on the frame after a scanner asks, and each frame's image is the device camera's (the host's image, as WebCamTexture shows it).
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

        /// <summary>The camera's frame as its luminance, one byte a pixel, top row first; null while the camera shows nothing.</summary>
        public Image GetCameraImage(Image.PIXEL_FORMAT format)
        {
            var shown = UnityEngine.WebCamTexture.ShownImage;
            if (shown == null) return null;
            int w = shown.width, h = shown.height;
            var pixels = shown.GetPixels32();
            var luma = new byte[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var c = pixels[(h - 1 - y) * w + x];
                    luma[y * w + x] = (byte)((c.r * 299 + c.g * 587 + c.b * 114) / 1000);
                }
            return new Image { Pixels = luma, Width = w, Height = h, BufferWidth = w, BufferHeight = h };
        }
    }

    /// <summary>The AR controller: the camera starts on the next frame (the started callbacks), then reports each frame (the trackables-updated callbacks).</summary>
    public partial class VuforiaARController
    {
        static VuforiaARController s_Instance;
        readonly List<Action> m_Started = new List<Action>();
        readonly List<Action> m_TrackablesUpdated = new List<Action>();

        public static VuforiaARController Instance { get { return s_Instance ?? (s_Instance = new VuforiaARController()); } }

        public bool HasStarted { get; private set; }

        public void RegisterVuforiaStartedCallback(Action callback) { m_Started.Add(callback); Run(); }
        public void RegisterTrackablesUpdatedCallback(Action callback) { m_TrackablesUpdated.Add(callback); Run(); }

        void Run()
        {
            UnityEngine.EngineHost.BeforeUpdate -= Frame;
            UnityEngine.EngineHost.BeforeUpdate += Frame;
        }

        void Frame()
        {
            HasStarted = true;
            var started = m_Started.ToArray();
            m_Started.Clear();
            foreach (var callback in started) callback();
            foreach (var callback in m_TrackablesUpdated.ToArray()) callback();
        }
    }
}
