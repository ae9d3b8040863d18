/*
 * Runs the face tracker in the editor, calling the native tracker directly for camera access. Its
 * TrackerUpdate loop grabs and tracks a frame every 0.05 seconds after a two-second delay. It then
 * updates the pose, field of view and mesh arrays on every tracking tick, whatever GrabFrame
 * returns, before refreshing the image, action units and face mesh. Textures are RGBA32 and are
 * handed to the tracker through BindTextureMetal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace PeldaNor
{
    public class VisageTrackerEditor : VisageTracker
    {
        /// <summary>
        /// Shader put on CameraViewMaterial when the tracker is initialized.
        /// </summary>
        public Shader CameraShader;

        void Awake()
        {
            // Created in Awake so the native tracker exists when OnEnable calls Initialize.
            _Tracker = new VisageTrackerNativeEditor();
        }

        protected override IEnumerator TrackerUpdate()
        {
            yield return new WaitForSeconds(2.0f);

            while (true)
            {
                yield return new WaitForSeconds(0.05f);

                if (IsTracking)
                {
                    // The result of GrabFrame does not gate the rest, so tracking and mesh updates
                    // run even on ticks with no new frame.
                    _Tracker.GrabFrame();
                    TrackerStatus = _Tracker.Track();

                    _Tracker.Get3DData(out Translation.x, out Translation.y, out Translation.z, out Rotation.x, out Rotation.y, out Rotation.z);
                    OnGet3DData?.Invoke(Translation.x, Translation.y, Translation.z, Rotation.x, Rotation.y, Rotation.z);

                    if (AutoRotateTarget)
                    {
                        ControllableObject.gameObject.SetActive(TrackerStatus == 1);
                        ControllableObject.position = (_StartingPosition + Translation);
                        ControllableObject.transform.rotation = Quaternion.Euler(_StartingRotation + Rotation);
                    }

                    transform.position = Translation;
                    transform.rotation = Quaternion.Euler(Rotation);

                    _Tracker.GetCameraInfo(out Focus, out ImageWidth, out ImageHeight);
                    float ratio = (float)ImageWidth / (float)ImageHeight;
                    float fov = (ImageWidth > ImageHeight) ? 1.0f : 1.0f / ratio;
                    // Same formula as the Android loop. For example, a 480x360 landscape image
                    // uses fov 1, so Focus 1 gives 2·atan(1) = 90 degrees.
                    Camera.main.fieldOfView = (180.0f / Mathf.PI) * 2.0f * Mathf.Atan(fov / Focus);

                    _Tracker.GetFaceModel(out VertexNumber, _Vertices, out TriangleNumber, _Triangles, _TexCoords);

                    OnGetFaceModel?.Invoke(VertexNumber, _Vertices, TriangleNumber, _Triangles, _TexCoords);

                    if (Vertices.Length != VertexNumber)
                    {
                        Vertices = new Vector3[VertexNumber];
                    }
                    for (int i = 0; i < VertexNumber; i++)
                        Vertices[i] = new Vector3(_Vertices[i * 3], _Vertices[i * 3 + 1], _Vertices[i * 3 + 2]);

                    if (Triangles.Length != TriangleNumber)
                    {
                        Triangles = new int[TriangleNumber * 3];
                    }
                    for (int i = 0; i < TriangleNumber * 3; i++)
                        Triangles[i] = _Triangles[i];

                    if (TexCoords.Length != VertexNumber)
                    {
                        TexCoords = new Vector2[VertexNumber];
                    }

                    if (_ModelTexCoords != null)
                    {
                        for (int i = 0; i < VertexNumber; i++)
                            TexCoords[i] = new Vector2(_ModelTexCoords[i].x, _ModelTexCoords[i].y);
                    }
                }

                // Called on every tick, even while not tracking; RefreshImage then does nothing
                // but raise OnRefreshImage.
                RefreshImage();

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

        #region tracker's managment
        protected override void OnDestroyTracker()
        {
            // Releases the camera through the native tracker.
            _Tracker.CloseCamera();
        }

        protected override bool InitializeTracker(string config, string license)
        {
            CameraViewMaterial.shader = CameraShader;
            _Tracker.InitTracker(config, license);

            return true;
        }

        protected override int GetDeviceOrientation()
        {
            // Every orientation maps to 0 except FaceUp, which keeps the current Orientation.
            if (Input.deviceOrientation == DeviceOrientation.Portrait)
                return 0;
            if (Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown)
                return 0;
            if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
                return 0;
            if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
                return 0;
            if (Input.deviceOrientation == DeviceOrientation.Unknown)
                return 0;
            if (Input.deviceOrientation == DeviceOrientation.FaceUp)
                return this.Orientation;
            if (Input.deviceOrientation == DeviceOrientation.FaceDown)
                return 0;
            return 0;
        }

        protected override void OpenCamera(int orientation, int currDevice, int width, int height, int mirrored)
        {
            // The camera opens synchronously on the calling thread, with orientation and mirroring
            // passed through to the native tracker.
            _CamStarted = true;
            _Tracker.OpenCamera(orientation, currDevice, width, height, mirrored);
        }

        protected override void CloseCamera()
        {
            _Tracker.CloseCamera();
            _CamStarted = false;
            OnCloseCamera?.Invoke();
        }

        protected override void Resume()
        {
            // Reopens the camera with the stored orientation, device, default size and mirroring.
            _Tracker.OpenCamera(this.Orientation, Device, DefaultCameraWidth, DefaultCameraHeight, IsMirrored);
            _CamStarted = true;
            OnResumeTracking?.Invoke();
        }

        protected override void RefreshImage()
        {
            // The same one-time, black, power-of-two texture as on Android, but in RGBA32.
            if (_Texture == null && IsTracking)
            {
                TexWidth = Convert.ToInt32(Math.Pow(2, Math.Ceiling(Math.Log(ImageWidth) / Math.Log(2))));
                TexHeight = Convert.ToInt32(Math.Pow(2, Math.Ceiling(Math.Log(ImageHeight) / Math.Log(2))));
                _Texture = new Texture2D(TexWidth, TexHeight, TextureFormat.RGBA32, false);
                Color32[] pixels = _Texture.GetPixels32();
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = Color.black;
                }
                _Texture.SetPixels32(pixels);
                _Texture.Apply(false);
            }

            if (_Texture != null && IsTracking && TrackerStatus != 0)
            {
                //Updating UnityTexture
                CameraViewMaterial.SetTexture("_MainTex", _Texture);
                // The native texture pointer is passed as an IntPtr on each call while the status
                // is non-zero.
                _Tracker.BindTextureMetal(_Texture.GetNativeTexturePtr());
            }

            OnRefreshImage?.Invoke();
        }
        #endregion
    }
}
