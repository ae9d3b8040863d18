// Stand-in for the Visage|SDK face tracker's native libraries (VisageTrackerUnityPlugin, VisageVision: tracker, camera and licence): no native call, no face found.
using System;
using System.Runtime.InteropServices;

namespace VisageTrackerUnityPlugin
{
    /// <summary>
    /// The native tracker with the calls the app's tracker binding makes. Its licence check nothing
    /// passes (no key exists), so it never finds a face: no camera frame, status 0, every action unit at 0.
    /// </summary>
    public class NoFaceTracker
    {
        /// <summary>The action units the device lists, named as Emoji's Globals names them; index 4 is the mouth.</summary>
        public static readonly string[] ActionUnitNames =
        {
            "au_leye_closed", "au_reye_closed", "au_left_outer_brow_raiser", "au_right_outer_brow_raiser",
            "au_lower_lip_drop", "au_lip_stretcher_left", "au_lip_stretcher_right"
        };
        static readonly IntPtr[] NamePointers = Array.ConvertAll(ActionUnitNames, Marshal.StringToHGlobalAnsi);

        public void LoadVisageVision() { }

        /// <summary>No licence key exists here, so the check fails and tracking never starts.</summary>
        public void InitTracker(String config, String license) { }

        public void BindTexture(int texId) { }
        public void BindTextureMetal(IntPtr texId) { }

        public void Get3DData(out float tx, out float ty, out float tz, out float rx, out float ry, out float rz)
        {
            tx = ty = tz = rx = ry = rz = 0f;
        }

        public bool GetCameraInfo(out float focus, out int width, out int height)
        {
            focus = 2f;
            width = 360;
            height = 480;
            return true;
        }

        public int GetActionUnitCount() { return ActionUnitNames.Length; }
        public IntPtr GetActionUnitName(int index) { return NamePointers[index]; }
        public bool GetActionUnitUsed(int index) { return true; }
        public void GetActionUnitValues(float[] values) { Array.Clear(values, 0, values.Length); }

        public int Track() { return 0; }
        /// <summary>No camera frame arrives.</summary>
        public bool GrabFrame() { return false; }

        public void OpenCamera(int orientation, int device, int width, int height, int mirrored) { }
        public void CloseCamera() { }

        public bool GetFaceModel(out int vertexNumber, float[] vertices, out int triangleNumber, int[] triangles, float[] texCoords)
        {
            vertexNumber = 0;
            triangleNumber = 0;
            return false;
        }
    }
}
