namespace PeldaNor
{
    /// <summary>
    /// Callbacks a VisageTracker raises as its camera and tracking steps happen.
    /// </summary>
    public delegate void VisageTrackerOpenCamera();
    public delegate void VisageTrackerCloseCamera();
    public delegate void VisageTrackerResume();
    public delegate void VisageTrackerFinishedInitialization();
    public delegate void VisageTrackerGet3DData(float tx, float ty, float tz, float rx, float ry, float rz);
    public delegate void VisageTrackerGetFaceModel(int vertexNumber, float[] vertices, int triangleNumber, int[] triangles, float[] texCoords);
    public delegate void VisageTrackerRefreshImage();
}
