/*
 * Binds the tracker interface on iOS, where the "__Internal" library name makes each extern
 * resolve against code linked into the app itself. Each instance method forwards to the extern of
 * the same name and returns its result. LoadVisageVision is empty, OpenCamera and CloseCamera
 * reach native code, and GrabFrame always reports true because the native grab returns void. As on
 * Android, _getFaceModel declares fixed array lengths for its three buffers.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using UnityEngine.UI;


namespace PeldaNor
{
	public class VisageTrackerNativeiOS : IVisageTrackerNative
	{
		 /// <summary>
		 /// Every entry point here must be present in the linked app binary, since no separate
		 /// library is loaded at run time.
		 /// </summary>
		 [DllImport ("__Internal", EntryPoint = "_initTracker")]
		 public static extern void _initTracker(string config, string license);
		 
		 [DllImport ("__Internal", EntryPoint = "_bindTexture")]
		 public static extern void _bindTexture(int texID);
		 
		 /// <summary>
		 /// Takes a native texture pointer, unlike _bindTexture's int id; which one a caller uses
		 /// is decided outside this class.
		 /// </summary>
		 [DllImport ("__Internal", EntryPoint = "_bindTextureMetal")]
		 public static extern void _bindTextureMetal(IntPtr texID);
		 
		 [DllImport ("__Internal", EntryPoint = "_get3DData")]
         public static extern void _get3DData(out float tx, out float ty, out float tz, out float rx, out float ry, out float rz);

		 /// <summary>
		 /// bool results use the default 4-byte marshaling, so any nonzero native value reads as
		 /// true.
		 /// </summary>
		 [DllImport ("__Internal", EntryPoint = "_getCameraInfo")]
	     public static extern bool _getCameraInfo(out float focus, out int width, out int height);

		 [DllImport ("__Internal", EntryPoint = "_getActionUnitCount")]
		 public static extern int _getActionUnitCount();

		 /// <summary>
		 /// Returns a raw native pointer that callers convert to a string themselves; nothing in
		 /// this class frees it.
		 /// </summary>
		 [DllImport ("__Internal", EntryPoint = "_getActionUnitName")]
		 public static extern IntPtr _getActionUnitName(int index);

		 [DllImport ("__Internal", EntryPoint = "_getActionUnitUsed")]
		 public static extern bool _getActionUnitUsed(int index);

		 [DllImport ("__Internal", EntryPoint = "_getActionUnitValues")]
		 public static extern void _getActionUnitValues(float[] values);

		 [DllImport ("__Internal", EntryPoint = "_getGazeDirection")]
		 public static extern bool _getGazeDirection(float[] direction);

		 /// <summary>
		 /// number is passed separately from the three arrays, so it should not exceed what they
		 /// can hold.
		 /// </summary>
		 [DllImport ("__Internal", EntryPoint = "_getFeaturePoints2D")]
		 public static extern bool _getFeaturePoints2D(int number, int[] groups, int[] indices, float[] positions);

		 [DllImport ("__Internal", EntryPoint = "_getFeaturePoints3D")]
		 public static extern bool _getFeaturePoints3D(int number, int[] groups, int[] indices, float[] positions);

		 [DllImport ("__Internal", EntryPoint = "_getFeaturePoints3DRel")]
		 public static extern bool _getFeaturePoints3DRel(int number, int[] groups, int[] indices, float[] positions);

		 [DllImport ("__Internal", EntryPoint = "_track")]
		 public static extern int _track();

		 /// <summary>
		 /// Declared void, so GrabFrame has no native success flag to forward.
		 /// </summary>
		 [DllImport ("__Internal", EntryPoint = "_grabFrame")]
		 public static extern void _grabFrame();

		 [DllImport ("__Internal", EntryPoint = "_openCamera")]
		 public static extern void _openCamera(int orientation, int device, int width, int height, int mirrored);
	
		 [DllImport ("__Internal", EntryPoint = "_closeCamera")]
		 public static extern void _closeCamera();
		 
		 /// <summary>
		 /// The marshaling attributes fix the array lengths at 3072, 6144 and 2048 elements,
		 /// matching the Android declaration.
		 /// </summary>
		 [DllImport ("__Internal", EntryPoint="_getFaceModel")]
		 public static extern bool _getFaceModel(out int vertexNumber, [MarshalAs(UnmanagedType.LPArray, SizeConst=3072)] float[] vertices, out int triangleNumber, [MarshalAs(UnmanagedType.LPArray, SizeConst=6144)] int[] triangles, [MarshalAs(UnmanagedType.LPArray, SizeConst=2048)] float[] texCoords);
		 
		 /// <summary>
		 /// Empty on iOS; this binding declares no VisageVision entry point.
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
		 /// Always returns true because the native call reports nothing; a caller that checks this
		 /// result before Track will call Track on every frame.
		 /// </summary>
		 public bool GrabFrame()
		 {
		 	_grabFrame();
		 	return true;
		 }
		 
		 /// <summary>
		 /// Passes all five ints unchanged, with no range checks on the managed side.
		 /// </summary>
		 public void OpenCamera(int orientation, int device, int width, int height, int mirrored)
		 {
		 	_openCamera(orientation, device, width, height, mirrored);
		 }
		 
		 public void CloseCamera()
		 {
		 	_closeCamera();
		 }
		 
		 /// <summary>
		 /// Passes the caller's arrays straight through, so they should be allocated with the
		 /// lengths declared on the extern.
		 /// </summary>
		 public bool GetFaceModel(out int vertexNumber, float[] vertices, out int triangleNumber, int[] triangles, float[] texCoords)
		 {
		 	return _getFaceModel(out vertexNumber, vertices, out triangleNumber, triangles, texCoords);
		 }
	}
}
