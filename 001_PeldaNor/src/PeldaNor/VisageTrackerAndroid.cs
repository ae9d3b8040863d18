/*
 * Runs the face tracker on Android. Awake creates the native tracker object. InitializeTracker
 * copies the tracker's asset files from the APK into persistentDataPath, sets up the Java camera
 * plugin and initializes the tracker. The TrackerUpdate coroutine then polls about twenty times a
 * second. For each grabbed frame it reads the head pose, camera info and face mesh, fits the main
 * camera's field of view, and refreshes the camera texture, action units and optional face mesh.
 * Camera calls go through the Java plugin, with opening and resuming posted to the Android UI
 * thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class VisageTrackerAndroid : VisageTracker
    {
        /// <summary>
        /// Java camera plugin object, created in InitializeTracker; every camera call uses it, so
        /// they all need initialization to have run.
        /// </summary>
        private AndroidJavaObject _CamPlugin;
        /// <summary>
        /// The current Unity activity, used to post work onto the Android UI thread.
        /// </summary>
        private AndroidJavaObject _UnityActivity;

        void Awake()
        {
            // Created in Awake so the tracker exists before OnEnable calls Initialize.
            _Tracker = new DeviceTracker();
        }

        /// <summary>The native tracker libraries as this build has them: the device stand-in (stubs/VisageTrackerUnityPlugin).</summary>
        class DeviceTracker : VisageTrackerUnityPlugin.NoFaceTracker, IVisageTrackerNative { }

        protected override IEnumerator TrackerUpdate()
        {
            // Waits two seconds before the first frame, then polls every 0.05 seconds, about 20
            // times a second, doing work only while IsTracking is true.
            yield return new WaitForSeconds(2.0f);

            while (true)
            {
                yield return new WaitForSeconds(0.05f);

                if (IsTracking)
                {
                    // Everything below runs only when a new frame was grabbed; otherwise the tick
                    // does nothing.
                    if (_Tracker.GrabFrame())
                    {
                        TrackerStatus = _Tracker.Track();

                        // The pose is written straight into the public Translation and Rotation
                        // fields, which the callback then receives.
                        _Tracker.Get3DData(out Translation.x, out Translation.y, out Translation.z, out Rotation.x, out Rotation.y, out Rotation.z);
                        OnGet3DData?.Invoke(Translation.x, Translation.y, Translation.z, Rotation.x, Rotation.y, Rotation.z);

                        if (AutoRotateTarget)
                        {
                            // The object is shown only for status 1 and placed at its starting
                            // pose plus the tracked offset.
                            ControllableObject.gameObject.SetActive(TrackerStatus == 1);
                            ControllableObject.position = (_StartingPosition + Translation);
                            ControllableObject.transform.rotation = Quaternion.Euler(_StartingRotation + Rotation);
                        }

                        // This object itself follows the raw tracked pose, without the starting
                        // offset.
                        transform.position = Translation;
                        transform.rotation = Quaternion.Euler(Rotation);

                        _Tracker.GetCameraInfo(out Focus, out ImageWidth, out ImageHeight);
                        // Zero sizes mean there is no camera info yet. The check keeps the ratio
                        // from dividing by zero and skips the mesh, image and action unit updates
                        // for that tick.
                        if (ImageWidth != 0 && ImageHeight != 0)
                        {
                            Debug.Log("image width " + ImageWidth + " image height " + ImageHeight);
                            float ratio = (float)ImageWidth / (float)ImageHeight;
                            // Example: for 360x480, the ratio is 0.75 and fov is 1/0.75 ≈ 1.33.
                            // With Focus 2 this gives 2·atan(0.667) ≈ 1.176 rad ≈ 67.4 degrees.
                            // Landscape images use 1 instead.
                            float fov = (ImageWidth > ImageHeight) ? 1.0f : 1.0f / ratio;
                            Camera.main.fieldOfView = (180.0f / Mathf.PI) * 2.0f * Mathf.Atan(fov / Focus);
                            _Tracker.GetFaceModel(out VertexNumber, _Vertices, out TriangleNumber, _Triangles, _TexCoords);

                            OnGetFaceModel?.Invoke(VertexNumber, _Vertices, TriangleNumber, _Triangles, _TexCoords);

                            // Vertices is reallocated only when the vertex count changes. Each
                            // vertex takes three consecutive floats, so vertex 2 reads
                            // _Vertices[6..8].
                            if (Vertices.Length != VertexNumber)
                            {
                                Vertices = new Vector3[VertexNumber];
                            }
                            for (int i = 0; i < VertexNumber; i++)
                            {
                                Vertices[i] = new Vector3(_Vertices[i * 3], _Vertices[i * 3 + 1], _Vertices[i * 3 + 2]);
                            }

                            if (Triangles.Length != TriangleNumber)
                            {
                                Triangles = new int[TriangleNumber * 3];
                            }
                            for (int i = 0; i < TriangleNumber * 3; i++)
                            {
                                Triangles[i] = _Triangles[i];
                            }

                            if (TexCoords.Length != VertexNumber)
                            {
                                TexCoords = new Vector2[VertexNumber];
                            }
                            // Texture coordinates come from the OBJ-derived _ModelTexCoords, not
                            // the native _TexCoords buffer, and are indexed by vertex number.
                            if (_ModelTexCoords != null)
                            {
                                for (int i = 0; i < VertexNumber; i++)
                                {
                                    TexCoords[i] = new Vector2(_ModelTexCoords[i].x, _ModelTexCoords[i].y);
                                }
                            }

                            RefreshImage();

                            // Checked again because the callbacks invoked above are outside code
                            // and can change IsTracking.
                            if (IsTracking)
                            {

                                if (ActionUnitsEnabled)
                                {
                                    RefreshActionUnits();
                                }

                                if (EnableFaceMap)
                                {
                                    // Update mesh of 3d model
                                    if (ActionUnitCount > 0)
                                    {
                                        _MeshFilter.mesh.vertices = Vertices;
                                        _MeshFilter.mesh.triangles = Triangles;
                                        _MeshFilter.mesh.uv = TexCoords;
                                        _MeshFilter.mesh.uv2 = TexCoords;
                                        _MeshFilter.mesh.RecalculateNormals();
                                        _MeshFilter.mesh.RecalculateBounds();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #region tracker's managment
        protected override void OnDestroyTracker()
        {
            _CamPlugin.Call("CloseCamera");
        }

        protected override bool InitializeTracker(string config, string license)
        {
            // Switches the view material to the built-in unlit texture shader before the tracker
            // loads.
            var shader = Shader.Find("Unlit/Texture");
            CameraViewMaterial.shader = shader;
            // The native library is loaded and the asset files are copied to persistentDataPath
            // before InitTracker, which on Android is given paths in that folder.
            _Tracker.LoadVisageVision();
            Unzip();
            AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            _UnityActivity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            _CamPlugin = new AndroidJavaObject("com.visagetechnologies.visagetrackerunitydemo.CameraActivity");
            _Tracker.InitTracker(config, license);

            return true;
        }

        protected override int GetDeviceOrientation()
        {
            // Infers rotation from a change in camera image size: if the size changed and old and
            // new sizes are all non-zero, the orientation flips between 0 and 1. Example: 640x480
            // then 480x640 with Orientation 0 returns 1; otherwise the current Orientation is
            // returned. The call also refreshes Focus, ImageWidth and ImageHeight.
            int lastImageWidth = ImageWidth;
            int lastImageHeight = ImageHeight;
            _Tracker.GetCameraInfo(out Focus, out ImageWidth, out ImageHeight);
            if (lastImageWidth != ImageWidth || lastImageHeight != ImageHeight)
            {
                if (ImageWidth != 0 && ImageHeight != 0 && lastImageWidth != 0 && lastImageHeight != 0)
                    return (this.Orientation == 1) ? 0 : 1;
            }

            return this.Orientation;
        }

        protected override void OpenCamera(int orientation, int currDevice, int width, int height, int mirrored)
        {
            // Marked as started at once, before the UI-thread work runs. On the UI thread, any
            // open camera is closed first, then capture starts with the given width, height and
            // device.
            _CamStarted = true;
            _UnityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
             {
                 _CamPlugin.Call("CloseCamera");
                 _CamPlugin.Call("GrabFromCamera", new object[]
                 {
                        width,
                        height,
                        currDevice
                 });
             }));
        }

        protected override void CloseCamera()
        {
            // Runs on the calling thread, unlike OpenCamera and Resume.
            _CamPlugin.Call("CloseCamera");
            _CamStarted = false;
            OnCloseCamera?.Invoke();
        }

        protected override void Resume()
        {
            // Asks the plugin to resume on the UI thread; _CamStarted is set at once rather than
            // when the plugin finishes.
            _UnityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
             {
                 _CamPlugin.Call("onResume");
             }));
            _CamStarted = true;
            OnResumeTracking?.Invoke();
        }

        protected override void RefreshImage()
        {
            // The texture is created once, on the first call while tracking, with each side
            // rounded up to a power of two. For 360x480, log2 gives 8.49 and 8.91, both rounded up
            // to 9, so 512x512. Later image-size changes do not resize it, and it is filled with
            // black before first use.
            if (_Texture == null && IsTracking)
            {
                TexWidth = Convert.ToInt32(Math.Pow(2, Math.Ceiling(Math.Log(ImageWidth) / Math.Log(2))));
                TexHeight = Convert.ToInt32(Math.Pow(2, Math.Ceiling(Math.Log(ImageHeight) / Math.Log(2))));
                _Texture = new Texture2D(TexWidth, TexHeight, TextureFormat.RGB24, false);
                Color32[] pixels = _Texture.GetPixels32();
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = Color.black;
                }
                _Texture.SetPixels32(pixels);
                _Texture.Apply(false);
            }

            // While the status is non-zero, the texture is set on the view material on each call,
            // and its native handle, cast to int, is passed to the tracker.
            if (_Texture != null && IsTracking && TrackerStatus != 0)
            {
                //Updating UnityTexture
                CameraViewMaterial.SetTexture("_MainTex", _Texture);
                _Tracker.BindTexture((int)_Texture.GetNativeTexturePtr());
            }

            OnRefreshImage?.Invoke();
        }
        #endregion

        /// <summary>
        /// Copies each listed file from the APK's 'Visage Tracker' assets folder into
        /// persistentDataPath, keeping subfolders. For example, 'bdtsdata/NN/pr.bin' creates
        /// bdtsdata/NN under that path and writes pr.bin there. Each read spins until the request
        /// finishes, blocking the main thread during initialization. Failed reads are logged and
        /// skipped, and existing files are overwritten.
        /// </summary>
        void Unzip()
        {
            string[] files = new string[] {
                "jk_300.fdp",
                "jk_300.wfm",
                "Head Tracker.cfg",
                "visage_powered.png",
                "warning.png",
                "bdtsdata/FF/ff.dat",
                "bdtsdata/LBF/lv",
                "bdtsdata/NN/pr.bin",
                "bdtsdata/NN/fr.bin",
                "bdtsdata/NN/fa.lbf",
                "bdtsdata/NN/fc.lbf",
                "bdtsdata/LBF/ye/lp11.bdf",
                "bdtsdata/LBF/ye/W",
                "bdtsdata/LBF/ye/landmarks.txt",
                "license.vlc"
            };
            string personal_dir;

            string dir_name = "Visage Tracker";

            {
                // Set personal directory.
                personal_dir = Application.persistentDataPath;
            }

            // Make sure the personal directory exists
            if (!Directory.Exists(personal_dir))
            {
                Directory.CreateDirectory(personal_dir);
            }

            // Iterate over each file, we want to extract
            foreach (string filename in files)
            {
                // Load the file from the apk archive
                var www = new WWW("jar:file://" + Application.dataPath + "!/assets/" + dir_name + "/" + filename);

                // Wait until load
                while (!www.isDone) ;

                // Check if load was successfull, else print error.
                if (!String.IsNullOrEmpty(www.error))
                {
                    Debug.Log(www.error + " filename: " + filename);
                }
                else
                {
                    Debug.Log(filename);
                    // Get last appeared / and extract from path if it's a file in a directory
                    if (filename.Contains("/"))
                    {
                        string[] strs = filename.Split('/');
                        string file = "";
                        string directory = "";
                        // Folder parts are appended one by one to build the full directory path,
                        // and the last part is kept as the file name.
                        string accumulate = personal_dir;
                        for (int i = 0; i < strs.Length; i++)
                        {
                            // file name is the last one
                            if (i == strs.Length - 1)
                            {
                                file = strs[i];
                            }
                            // each part with '/' is a directory name
                            else
                            {
                                directory = strs[i];
                                accumulate = accumulate + '/' + directory;
                            }
                        }
                        if (!Directory.Exists(accumulate))
                        {
                            Directory.CreateDirectory(accumulate);
                        }
                        File.WriteAllBytes("/" + accumulate + "/" + file, www.bytes);
                    }
                    else // if no / is found, the file is not in any directory
                    {
                        File.WriteAllBytes("/" + personal_dir + "/" + filename, www.bytes);
                    }

                    Debug.Log("File written " + filename + "\n");
                }
            }
        }
    }
}
