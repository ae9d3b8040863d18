/*
 * Puts the whole native face-tracking surface behind one interface so each platform binding can
 * stand in its place. Several calls hand back results through out parameters or arrays the caller
 * supplies, not through return values.
 */
using System;

namespace PeldaNor
{
    /// <summary>
    /// The calls a VisageTracker makes on its platform's native tracker binding (Android, iOS,
    /// editor).
    /// </summary>
    public interface IVisageTrackerNative
    {
        void LoadVisageVision();
        void InitTracker(String config, String license);
        void BindTexture(int texId);
        /// <summary>
        /// Takes the texture as a native pointer, where BindTexture takes an int id.
        /// </summary>
        void BindTextureMetal(IntPtr texId);
        void Get3DData(out float tx, out float ty, out float tz, out float rx, out float ry, out float rz);
        bool GetCameraInfo(out float focus, out int width, out int height);
        int GetActionUnitCount();
        /// <summary>
        /// Returns the name as a native pointer, not as a managed string.
        /// </summary>
        IntPtr GetActionUnitName(int index);
        bool GetActionUnitUsed(int index);
        void GetActionUnitValues(float[] values);
        int Track();
        bool GrabFrame();
        void OpenCamera(int orientation, int device, int width, int height, int mirrored);
        void CloseCamera();
        /// <summary>
        /// Fills the caller's arrays and reports the vertex and triangle counts through out
        /// parameters.
        /// </summary>
        bool GetFaceModel(out int vertexNumber, float[] vertices, out int triangleNumber, int[] triangles, float[] texCoords);
    }
}
