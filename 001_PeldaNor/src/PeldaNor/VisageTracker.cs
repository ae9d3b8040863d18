/*
 * Drives a native face tracker through IVisageTrackerNative and turns its output into Unity data.
 * On enable it resolves the config and license paths per platform and has the subclass initialize
 * the tracker and open the camera. It then records the controllable object's starting pose and
 * starts the subclass's TrackerUpdate coroutine. On each tick the subclasses fill Translation,
 * Rotation, the mesh arrays and TrackerStatus, and call RefreshActionUnits, whose results
 * GetActionUnit searches by name. Application pause closes the camera; resume reopens it and
 * restarts the coroutine, and the execution order of -1000 runs these callbacks before default
 * scripts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace PeldaNor
{
    [DefaultExecutionOrder(-1000)]
    public abstract class VisageTracker : MonoBehaviour
    {
        /// <summary>
        /// Optional callbacks raised at the matching points in the lifecycle and update loop; each
        /// is invoked only when it is non-null.
        /// </summary>
        public VisageTrackerOpenCamera OnOpenCamera;
        public VisageTrackerCloseCamera OnCloseCamera;
        public VisageTrackerResume OnResumeTracking;
        public VisageTrackerFinishedInitialization OnFinishInitilization;
        public VisageTrackerGet3DData OnGet3DData;
        public VisageTrackerGetFaceModel OnGetFaceModel;
        public VisageTrackerRefreshImage OnRefreshImage;

        [Header("Visage Config")]
        public string ConfigFile;
        public string LicenseFileFolder;
        public string LicenseFileName;
        /// <summary>
        /// Zero until RefreshActionUnits first queries the tracker. A non-zero value set beforehand
        /// skips that query, so ActionUnits must then already hold that many entries.
        /// </summary>
        public int ActionUnitCount;
        public ActionUnitData[] ActionUnits;
        public Transform ControllableObject;
        public ActionUnitBindingManager BindingManager;
        public bool AutoRotateTarget;

        [Header("Visage Controller")]
        public bool ActionUnitsEnabled = true;
        public int ImageWidth = 360;
        public int ImageHeight = 480;
        public int TexWidth = 512;  //estimated sizes based off of ImageWidth and Height, used for readjusting the texture width/height for background images
        public int TexHeight = 512;
        [HideInInspector]
        public int IsMirrored = 1;

        [Header("Mesh Data")]
        [HideInInspector]
        public const int MaxVertices = 1024;
        [HideInInspector]
        public const int MaxTriangles = 2048;

        /// <summary>
        /// Counts and managed arrays are filled from the native buffers on each tick by the
        /// subclass loop.
        /// </summary>
        [HideInInspector]
        public int VertexNumber;
        [HideInInspector]
        public int TriangleNumber;
        [HideInInspector]
        public Vector2[] TexCoords;
        [HideInInspector]
        public Vector3[] Vertices;
        [HideInInspector]
        public int[] Triangles;
        public TextAsset TexCoordinatesFile;
        /// <summary>
        /// Fixed-size buffers that the native GetFaceModel writes into: three floats per vertex,
        /// three indices per triangle and two floats per texture coordinate, capped at MaxVertices
        /// and MaxTriangles.
        /// </summary>
        protected float[] _Vertices = new float[MaxVertices * 3];
        protected int[] _Triangles = new int[MaxTriangles * 3];
        protected float[] _TexCoords = new float[MaxVertices * 2];

        [Header("View Settings")]
        public Material CameraViewMaterial;
        public Vector3 Translation;
        public Vector3 Rotation;
        public float Focus;

        [Header("Tracker settings")]
        [HideInInspector]
        public bool IsTracking;
        [HideInInspector]
        public int TrackerStatus;
        public bool EnableFaceMap;
        /// <summary>
        /// True while the camera is treated as open; OnApplicationPause uses it to choose between
        /// closing and resuming.
        /// </summary>
        protected bool _CamStarted = false;
        protected Coroutine _TrackerUpdateCr;
        protected Vector3 _StartingPosition;
        protected Vector3 _StartingRotation;
        protected MeshFilter _MeshFilter;
        /// <summary>
        /// Per-vertex texture coordinates read once from TexCoordinatesFile and copied into
        /// TexCoords on each tick.
        /// </summary>
        protected Vector2[] _ModelTexCoords;
        protected Texture2D _Texture;
        protected Color32[] _TexturePixels;
        protected System.Runtime.InteropServices.GCHandle _TexturePixelsHandle;

        public int DefaultCameraWidth = -1;
        public int DefaultCameraHeight = -1;
        [Header("Camera settings")]
        [HideInInspector]
        public int Orientation;
        [HideInInspector]
        public int Device;
        protected int _CurrentOrientation = 0;

        protected IVisageTrackerNative _Tracker;

        #region tracker's managment
        protected abstract void Resume();
        protected abstract void RefreshImage();
        protected abstract IEnumerator TrackerUpdate();
        protected abstract void OnDestroyTracker();

        protected abstract bool InitializeTracker(string config, string license);
        protected abstract int GetDeviceOrientation();
        protected abstract void OpenCamera(int orientation, int currDevice, int width, int height, int mirrored);
        protected abstract void CloseCamera();

        private void Start()
        {
            // Start runs after OnEnable, so the object is hidden once initialization is done. With
            // AutoRotateTarget, the update loop shows it again when TrackerStatus is 1.
            ControllableObject.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Requires a MeshFilter on this object; the face mesh is written into a new Mesh
            // created here.
            _MeshFilter = GetComponent<MeshFilter>();
            _MeshFilter.mesh = new Mesh();

            _ModelTexCoords = GetTextureCoordinates();

            // The pose is zeroed so that nothing is added to the starting pose before the first
            // tracked frame.
            Translation = new Vector3(0f, 0f, 0f);
            Rotation = new Vector3(0f, 0f, 0f);


            // By default the config is ConfigFile and the license is the LicenseFileFolder path
            // under StreamingAssets. iOS, Android and the macOS editor instead join
            // LicenseFileName to a platform folder. The Android folder is persistentDataPath,
            // where the Android subclass copies its assets.
            string config = Application.streamingAssetsPath + "/" + ConfigFile;
            string license = Application.streamingAssetsPath + "/" + LicenseFileFolder;
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    config = "Data/Raw/Visage Tracker/" + ConfigFile;
                    license = "Data/Raw/Visage Tracker/" + LicenseFileName;
                    break;
                case RuntimePlatform.Android:
                    Screen.fullScreen = false;
                    config = Application.persistentDataPath + "/" + ConfigFile;
                    license = Application.persistentDataPath + "/" + LicenseFileName;
                    break;
                case RuntimePlatform.OSXEditor:
                    config = Application.dataPath + "/StreamingAssets/Visage Tracker/" + ConfigFile;
                    license = Application.dataPath + "/StreamingAssets/Visage Tracker/" + LicenseFileName;
                    break;
            }

            // The tracker is initialized first because the orientation query and camera opening go
            // through it on some platforms.
            InitializeTracker(config, license);
            Orientation = GetDeviceOrientation();
            OpenCamera(Orientation, Device, DefaultCameraWidth, DefaultCameraHeight, IsMirrored);
            OnOpenCamera?.Invoke();

            // Captured once here. With AutoRotateTarget, each tick sets the object to these values
            // plus the tracked translation and Euler rotation, so moving it elsewhere is
            // overwritten.
            _StartingPosition = ControllableObject.position;
            _StartingRotation = ControllableObject.rotation.eulerAngles;

            if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGLCore)
            {
                Debug.Log("Notice: if graphics API is set to OpenGLCore, the texture might not get properly updated.");
            }

            IsTracking = true;
            // The handle is kept so OnApplicationPause can stop this loop before starting a new
            // one.
            _TrackerUpdateCr = StartCoroutine(TrackerUpdate());
            OnFinishInitilization?.Invoke();
        }

        /// <summary>
        /// Rebuilds the action unit bindings from a new configuration, with IsTracking false for
        /// the duration and restored to its previous value afterwards.
        /// </summary>
        public void ResetTracker(TextAsset bindings, SkinnedMeshRenderer[] childs)
        {
            bool wasTracking = IsTracking;
            IsTracking = false;
            BindingManager.SetupBinding(this, bindings, childs);
            IsTracking = wasTracking;
        }

        protected void RefreshActionUnits()
        {
            // Lazy setup: a tracker reporting 3 units yields ActionUnits[0..2] with names and used
            // flags. A tracker reporting 0 leaves the count at 0, so setup is tried again on the
            // next call.
            if (ActionUnitCount == 0)
            {
                ActionUnitCount = _Tracker.GetActionUnitCount();
                ActionUnits = new ActionUnitData[ActionUnitCount];
                for (int i = 0; i < ActionUnitCount; i++)
                {
                    // The name arrives as a native pointer to an ANSI string and is copied into a
                    // managed string.
                    string name = Marshal.PtrToStringAnsi(_Tracker.GetActionUnitName(i));
                    bool used = _Tracker.GetActionUnitUsed(i);
                    ActionUnitData data = new ActionUnitData(i, name, used);
                    ActionUnits[i] = data;
                }
            }

            if (ActionUnitCount > 0)
            {
                // A new array receives the current values on each call. They are copied into the
                // existing ActionUnitData objects, so references held elsewhere see the update.
                float[] values = new float[ActionUnitCount];
                _Tracker.GetActionUnitValues(values);

                for (int i = 0; i < ActionUnitCount; i++)
                {
                    ActionUnits[i].Value = values[i];
                }
            }
        }

        void OnDestroy()
        {
            // Native cleanup runs only if the component is still enabled when destroyed.
            if (enabled)
                OnDestroyTracker();
        }

        void OnApplicationPause(bool pauseStatus)
        {
            if (!enabled)
                return;

            // Pausing closes the camera only if it is open. Resuming acts only if it is closed: it
            // reopens the camera, sets IsTracking true even if it was false before, and restarts
            // the loop, which waits through its initial delay again.
            if (pauseStatus && _CamStarted)
            {
                CloseCamera();
            }
            else if (!pauseStatus && _CamStarted == false)
            {
                Resume();
                IsTracking = true;
                if (_TrackerUpdateCr != null)
                    StopCoroutine(_TrackerUpdateCr);
                _TrackerUpdateCr = StartCoroutine(TrackerUpdate());
            }
        }
        #endregion

        /// <summary>
        /// Linear search returning the first unit whose name matches exactly, or null. ActionUnits
        /// must already be filled, which happens on the first RefreshActionUnits call.
        /// </summary>
        public ActionUnitData GetActionUnit(string name)
        {
            foreach (ActionUnitData d in ActionUnits)
            {
                if (d.Name == name)
                    return d;
            }

            return null;
        }

        /// <summary>
        /// Reads OBJ text and gives each vertex the texture coordinate used for it in a face. Only
        /// 'v', 'vt' and 'f' lines matter. Face corners must be 'vertex/texcoord' pairs with
        /// 1-based indices, and only the first three corners count. Example: 'f 3/7 4/8 5/9' copies
        /// vt 7 into slot 2. A vertex used by several faces keeps the last assignment, and unused
        /// slots stay (0,0).
        /// </summary>
        private Vector2[] GetTextureCoordinates()
        {
            List<Vector3> vertices3 = new List<Vector3>();
            List<Vector2> texcoords = new List<Vector2>();
            // Sized to MaxVertices, so vertex indices in faces must lie between 1 and 1024.
            Vector2[] modelTexCoords = new Vector2[MaxVertices];

            //Parse and read .obj file
            // Split the file by lines
            string[] elements = TexCoordinatesFile.text.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

            // Read the file line by line
            foreach (String element in elements)
            {
                // Split the line into type and values
                string[] values = element.Split(' ');

                // If type is vertex, read in vertex values
                if (values[0] == "v")
                {
                    vertices3.Add(new Vector3((float)double.Parse(values[1], CultureInfo.InvariantCulture), float.Parse(values[2], CultureInfo.InvariantCulture), float.Parse(values[3], CultureInfo.InvariantCulture)));
                }
                else if (values[0] == "vt")
                {
                    texcoords.Add(new Vector2(float.Parse(values[1], CultureInfo.InvariantCulture), float.Parse(values[2], CultureInfo.InvariantCulture)));
                }
                else if (values[0] == "f")
                {
                    int[] v = { 0, 0, 0 };
                    int[] t = { 0, 0, 0 };
                    for (int i = 1; i < 4; i++)
                    {
                        v[i - 1] = int.Parse(values[i].Split('/')[0]);
                        t[i - 1] = int.Parse(values[i].Split('/')[1]);
                    }

                    int v1, t1;
                    for (int i = 0; i < 3; i++)
                    {
                        v1 = v[i];
                        t1 = t[i];
                        modelTexCoords[v1 - 1].x = texcoords[t1 - 1].x;
                        modelTexCoords[v1 - 1].y = texcoords[t1 - 1].y;
                    }
                }
            }

            return modelTexCoords;
        }
    }
}
