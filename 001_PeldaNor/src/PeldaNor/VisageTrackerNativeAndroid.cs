/*
 * Binds the tracker interface to native code on Android: static extern declarations map to
 * exported entry points in the VisageTrackerUnityPlugin and VisageVision libraries, and each
 * instance method forwards its arguments and results to the matching extern unchanged. Unlike the
 * editor and iOS bindings, LoadVisageVision here calls into a separate library, GrabFrame passes
 * on the native result, and OpenCamera and CloseCamera make no native call. Output arrays are
 * allocated by the caller and passed as pointers, so their lengths must fit what the native side
 * writes.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;


namespace PeldaNor
{
	public class VisageTrackerNativeAndroid : IVisageTrackerNative
	{
		/// <summary>
		/// Only the Android binding declares this entry point, and it resolves from the
		/// VisageVision library rather than from the plugin that every other extern here uses.
		/// </summary>
		[DllImport ("VisageVision", EntryPoint = "_loadVisageVision")]
		public static extern void _loadVisageVision();
		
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
		/// bool results use the default P/Invoke marshaling, a 4-byte value where any nonzero
		/// result reads as true.
		/// </summary>
		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_getCameraInfo")]
		public static extern bool _getCameraInfo(out float focus, out int ImageWidth, out int ImageHeight);
		
		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_getActionUnitCount")]
		public static extern int _getActionUnitCount();

		/// <summary>
		/// Returns a raw native pointer, not a string; callers convert it themselves, for example
		/// with Marshal.PtrToStringAnsi, and nothing in this class frees it.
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
		/// Unlike the editor and iOS declarations, this one returns bool, so GrabFrame can report
		/// the native result.
		/// </summary>
		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_grabFrame")]
		public static extern bool _grabFrame();
		
		/// <summary>
		/// The marshaling attributes fix the array lengths at 3072, 6144 and 2048 elements, while
		/// vertexNumber and triangleNumber come back as out ints.
		/// </summary>
		[DllImport ("VisageTrackerUnityPlugin", EntryPoint = "_getFaceModel")]
        public static extern bool _getFaceModel(out int vertexNumber, [MarshalAs(UnmanagedType.LPArray, SizeConst = 3072)] float[] vertices, out int triangleNumber, [MarshalAs(UnmanagedType.LPArray, SizeConst = 6144)]int[] triangles, [MarshalAs(UnmanagedType.LPArray, SizeConst = 2048)]float[] texCoords);
        
		 /// <summary>
		 /// Triggers the VisageVision entry point, which the editor and iOS bindings leave empty.
		 /// </summary>
		 public void LoadVisageVision() 
		 {
	  		_loadVisageVision();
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
		 /// number is passed separately from the three arrays, so it should not exceed what those
		 /// arrays can hold.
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
		 
		 public bool GrabFrame()
		 {
		 	return _grabFrame();
		 }
		 
		 /// <summary>
		 /// Ignores all five arguments and calls nothing native, unlike the editor and iOS
		 /// bindings.
		 /// </summary>
		 public void OpenCamera(int orientation, int device, int width, int height, int mirrored)
		 {
		 	 ;
		 }
		 
		 /// <summary>
		 /// Likewise makes no native call on Android.
		 /// </summary>
		 public void CloseCamera()
		 {
		 	 ;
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
