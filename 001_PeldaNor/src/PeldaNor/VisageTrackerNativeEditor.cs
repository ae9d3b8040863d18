/*
 * Binds the tracker interface to the VisageTrackerUnityPlugin library when running in the editor:
 * each instance method forwards to a static extern of the same name and hands back its result.
 * LoadVisageVision does nothing here, OpenCamera and CloseCamera do reach native entry points, and
 * the native grab function returns void, so GrabFrame reports true whatever happens. Unlike the
 * Android and iOS bindings, _getFaceModel carries no fixed-length marshaling attributes, so
 * nothing in the declaration states the buffer sizes.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;


namespace PeldaNor
{
	public class VisageTrackerNativeEditor : IVisageTrackerNative
	{
		/// <summary>
		/// Both strings go through default P/Invoke string marshaling; a null string reaches native
		/// code as a null pointer.
		/// </summary>
		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_initTracker")]
		public static extern void _initTracker(string config, string license);
		
		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_bindTexture")]
		public static extern void _bindTexture(int texID);
		
		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_bindTextureMetal")]
		public static extern void _bindTextureMetal(IntPtr texID);
	
		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_get3DData")]
		public static extern void _get3DData(out float tx, out float ty, out float tz, out float rx, out float ry, out float rz);
	
		/// <summary>
		/// bool results use the default 4-byte marshaling, so any nonzero native value reads as
		/// true.
		/// </summary>
		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_getCameraInfo")]
		public static extern bool _getCameraInfo(out float focus, out int width, out int height);
	
		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_getActionUnitCount")]
		public static extern int _getActionUnitCount();

		/// <summary>
		/// Yields a native pointer that callers must turn into a string themselves; this class
		/// neither reads nor frees it.
		/// </summary>
		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_getActionUnitName")]
		public static extern IntPtr _getActionUnitName(int index);

		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_getActionUnitUsed")]
		public static extern bool _getActionUnitUsed(int index);

		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_getActionUnitValues")]
		public static extern void _getActionUnitValues(float[] values);

		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_getGazeDirection")]
		public static extern bool _getGazeDirection(float[] direction);

		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_getFeaturePoints2D")]
		public static extern bool _getFeaturePoints2D(int number, int[] groups, int[] indices, float[] positions);

		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_getFeaturePoints3D")]
		public static extern bool _getFeaturePoints3D(int number, int[] groups, int[] indices, float[] positions);

		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_getFeaturePoints3DRel")]
		public static extern bool _getFeaturePoints3DRel(int number, int[] groups, int[] indices, float[] positions);

		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_track")]
		public static extern int _track();

		/// <summary>
		/// Declared void here, so the wrapper below has no native result to pass on.
		/// </summary>
		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_grabFrame")]
		public static extern void _grabFrame();
		
		/// <summary>
		/// All five ints are passed by value in declaration order, with no range checks on the
		/// managed side.
		/// </summary>
		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_openCamera")]
		public static extern void _openCamera(int orientation, int device, int width, int height, int mirrored);
		
		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_closeCamera")]
		public static extern void _closeCamera();
		
		/// <summary>
		/// No SizeConst is given, so the arrays go out as plain pointers to the caller's buffers,
		/// which must be big enough for whatever the native side writes.
		/// </summary>
		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_getFaceModel")]
		public static extern bool _getFaceModel(out int vertexNumber, float[] vertices, out int triangleNumber, int[] triangles, float[] texCoords);
		 
		 /// <summary>
		 /// Empty because this binding declares no VisageVision entry point, so calling it here has
		 /// no effect.
		 /// </summary>
		 public void LoadVisageVision() 
		 {
		 }
		 
		 public void InitTracker(String config, String license)
		 {
		 	_initTracker(config, license);
		 }
		 public void BindTexture(int texId)
		 {
		 	_bindTexture(texId);
		 }
		 public void BindTextureMetal(IntPtr texId)
		 {
		 	_bindTextureMetal(texId);
		 }
		 public void Get3DData(out float tx, out float ty, out float tz, out float rx, out float ry, out float rz)
		 {
		 	_get3DData(out tx, out ty, out tz, out rx, out ry, out rz);
		 }

		 public bool GetCameraInfo(out float focus, out int width, out int height)
		 {
		 	return _getCameraInfo(out focus, out width, out height);
		 }
		 
		 public int GetActionUnitCount()
		 {
		 	return _getActionUnitCount();
		 }
		 
		 public IntPtr GetActionUnitName(int index)
		 {
		 	 return _getActionUnitName(index);
		 }
		 
		 public bool GetActionUnitUsed(int index)
		 {
		 	return _getActionUnitUsed(index);
		 }
		 
		 public void GetActionUnitValues(float[] values)
		 {
		 	_getActionUnitValues(values);
		 }
		 
		 public bool GetGazeDirection(float[] direction)
		 {
		 	return _getGazeDirection(direction);
		 }
		 
		 /// <summary>
		 /// number is passed separately from the arrays, so it should not exceed what those arrays
		 /// can hold.
		 /// </summary>
		 public bool GetFeaturePoints2D(int number, int[] groups, int[] indices, float[] positions)
		 {
		 	return _getFeaturePoints2D(number, groups, indices, positions);
		 }
		 
		 public bool GetFeaturePoints3D(int number, int[] groups, int[] indices, float[] positions)
		 {
		 	return _getFeaturePoints3D(number, groups, indices, positions);
		 }
		 
		 public bool GetFeaturePoints3DRel(int number, int[] groups, int[] indices, float[] positions)
		 {
		 	return _getFeaturePoints3DRel(number, groups, indices, positions);
		 }
		 
		 public int Track()
		 {
		 	return _track();
		 }
		 
		 /// <summary>
		 /// Always returns true because the native call reports nothing; for example, a loop that
		 /// tests GrabFrame before Track will call Track every time.
		 /// </summary>
		 public bool GrabFrame()
		 {
		 	_grabFrame();
		 	return true;
		 }
		 
		 public void OpenCamera(int orientation, int device, int width, int height, int mirrored)
		 {
		 	_openCamera(orientation, device, width, height, mirrored);
		 }
		 
		 /// <summary>
		 /// Counterpart of OpenCamera; both are real native calls in this binding, unlike on
		 /// Android.
		 /// </summary>
		 public void CloseCamera()
		 {
		 	_closeCamera();
		 }
		 
		 /// <summary>
		 /// Passes the caller's arrays and the two out counts straight through without checking
		 /// lengths.
		 /// </summary>
		 public bool GetFaceModel(out int vertexNumber, float[] vertices, out int triangleNumber, int[] triangles, float[] texCoords)
		 {
		 	return _getFaceModel(out vertexNumber, vertices, out triangleNumber, triangles, texCoords);
		 }
	}
}
