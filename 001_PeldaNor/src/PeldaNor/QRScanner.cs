using System;
using System.Collections;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using ZXing;

namespace PeldaNor
{
    public class QRScanner : MonoBehaviour, IQRScanner
    {
        /// <summary>
        /// Event triggered when a code is scanned
        /// </summary>
        /// <returns>The text value of the code</returns>
        public Action<string> OnCodeScanned { get; set; }

        /// <summary>
        /// Reference to the raw image, that will be used to display the cam feed
        /// </summary>
        public RawImage CamImage;

        /// <summary>
        /// Thread that we will use to process the cam images
        /// </summary>
        /// <returns>The thread.</returns>
        private Thread m_Thread;

        /// <summary>
        /// The cam in use. The cam is shared resource on the device, so we can only have 1 reference to it at a time
        /// </summary>
        /// <returns>The cam texture.</returns>
        private static WebCamTexture m_CamTexture;

        /// <summary>
        /// Image copy of the camera. We use this to avoid locking up the camera texture. Perforance gains. We do this on the Update thread, since Unity won't allow it on a background thread
        /// </summary>
        /// <returns>The cam pixels.</returns>
        private Color32[] m_CamPixels;

        /// <summary>
        /// Object that handles the bar code reading, this is open source free
        /// </summary>
        /// <returns>The barcode reader.</returns>
        private BarcodeReader m_BarcodeReader;

        /// <summary>
        /// The width of the cam image
        /// </summary>
        /// <returns>The width.</returns>
        private int m_Width;

        /// <summary>
        /// The height of the cam image
        /// </summary>
        /// <returns>The height.</returns>
        private int m_Height;

        /// <summary>
        /// Is the cam ready
        /// </summary>
        /// <returns><c>true</c> if this instance is cam ready; otherwise, <c>false</c>.</returns>
        private bool m_CamReady;

        /// <summary>
        /// The code that was scanned
        /// </summary>
        /// <returns>The text.</returns>
        private string m_Text;

        /// <summary>
        /// The last scanned code
        /// </summary>
        /// <returns>The last code.</returns>
        private string m_LastCode;

        /// <summary>
        /// Flag to tell us that we want to quit the thread
        /// </summary>
        /// <returns><c>true</c> if this instance is thread quit; otherwise, <c>false</c>.</returns>
        private bool m_ThreadQuit;

        /// <summary>
        /// Using a ratio fitter to preserve the ratio of the image
        /// </summary>
        /// <returns>The ration fitter.</returns>
        private AspectRatioFitter m_RationFitter;

        /// <summary>
        /// Store if is playing
        /// </summary>
        /// <returns><c>true</c> if this instance is playing; otherwise, <c>false</c>.</returns>
        private bool _IsPlaying;

        /// <summary>
        /// When the last scan happened
        /// </summary>
        /// <returns>The check.</returns>
        private DateTime _LastCheck;

        /// <summary>
        /// When object is enabled we refresh values and start background thread to manage camera feed and scanning
        /// </summary>
        private void OnEnable()
        {
            m_LastCode = "init";
            m_Text = "";
            // Stop sets the quit flag. It is cleared here so the thread started by Launch keeps
            // running.
            m_CamReady = m_ThreadQuit = false;
            StartCoroutine(Launch());
            if (m_RationFitter == null)
            {
                m_RationFitter = CamImage.gameObject.GetComponent<AspectRatioFitter>();
                // The fitter stays off until Update knows the real frame size.
                m_RationFitter.enabled = false;
            }
        }

        /// <summary>
        /// Initial wait loop to allow cam time to warm up
        /// </summary>
        /// <returns>The launch.</returns>
        IEnumerator Launch()
        {
            // The texture is static, so every instance and every enable cycle reuses the same
            // camera.
            if (m_CamTexture == null)
            {
                m_CamTexture = new WebCamTexture();
            }

            m_CamTexture.Play();
            int loops = 0;
            while (true)
            {
                // Width and height are read once, after the first updated frame. The decoder uses
                // them for every later frame.
                if (m_CamTexture.didUpdateThisFrame && m_CamReady == false)
                {
                    loops = 0;
                    m_CamReady = true;
                    m_Height = m_CamTexture.height;
                    m_Width = m_CamTexture.width;

                    try
                    {

                        // A new thread is started each time the object is enabled and the camera
                        // delivers a frame.
                        m_Thread = new Thread(DecodeQR);
                        m_Thread.Start();
                    }
                    catch (Exception e)
                    {
                        this.Log(e);
                    }
                    break;

                }

                loops++;
                yield return null;
            }
        }

        /// <summary>
        /// We need to rotate the cam image so that it displays properly, this is done for the different devices, usually iphones cameras are at 90 degree angles
        /// </summary>
        void Orient()
        {
            // This counter-rotates by the reported angle. For example, 90 gives -90, and adding
            // 180 for a mirrored feed gives 90.
            int angle = -m_CamTexture.videoRotationAngle;
            if (m_CamTexture.videoVerticallyMirrored)
            {
                angle += 180;
            }
            CamImage.transform.localEulerAngles = new Vector3(0, 0, angle);
            if (m_CamTexture.videoVerticallyMirrored)
            {
                // A negative width flips the image horizontally. Together with the extra 180°
                // rotation this amounts to a vertical flip.
                CamImage.uvRect = new Rect(1, 0, -1, 1);
            }
            else
            {
                CamImage.uvRect = new Rect(0, 0, 1, 1);
            }
        }

        /// <summary>
        /// This all happens on the Unity thread. All textures need to be handled on the Unity thread, so if there is a code we pass it along from the background thread process
        /// </summary>
        void Update()
        {

            // The flag is cached on the Unity thread because the background thread must not touch
            // the texture. It is refreshed even before the camera is ready.
            _IsPlaying = m_CamTexture.isPlaying;
            if (m_CamReady == false)
                return;

            if (m_CamTexture.didUpdateThisFrame)
            {
                if (m_RationFitter.enabled == false)
                {
                    // For example, 1280x720 gives a ratio of 1280 / 720 ≈ 1.78.
                    var ratio = (float)m_CamTexture.width / (float)m_CamTexture.height;
                    m_RationFitter.aspectRatio = ratio;
                    m_RationFitter.enabled = true;
                }

                Orient();

                // m_Text is written by the background thread and consumed only here, on the Unity
                // thread.
                if (string.IsNullOrEmpty(m_Text) == false)
                {
                    if (m_Text.IndexOf("http://qr.example/", StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        // Pausing makes isPlaying false, so _IsPlaying goes false on the next
                        // Update and the decoder idles until Continue.
                        SetPause(true); // pause scanning
                        // Every case-insensitive occurrence of the prefix is removed, and the
                        // remainder is what subscribers receive.
                        m_Text = System.Text.RegularExpressions.Regex.Replace(m_Text, "http://qr.example/", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        OnCodeScanned(m_Text);
                    }

                    // A text without the prefix is dropped here without being reported.
                    m_Text = "";
                    // Clearing the buffer stops the decoder until a fresh frame is copied.
                    // GetPixels32 then allocates a new array.
                    m_CamPixels = null;
                    return;
                }

                if (m_CamTexture.isPlaying)
                {
                    // The existing array is refilled when its size matches, which avoids a new
                    // allocation per frame.
                    m_CamPixels = m_CamTexture.GetPixels32(m_CamPixels);
                    CamImage.texture = m_CamTexture;
                }

            }

        }

      
        /// <summary>
        /// Background thread to handle decoding of the QR code asynchronously
        /// </summary>
        void DecodeQR()
        {
            // Good practice to make sure the thread doesn't run forever (and needs to be check to make sure app doesn't keep running in background when back button is hit)
            while (m_ThreadQuit == false)
            {
                // DecodeQR runs as fast as the CPU will allow so we need to make sure we have an Image to look at first, plus if we are actively scanning
                if (m_CamPixels != null && _IsPlaying)
                {
                    try
                    {
                        // decode the current frame
                        if (m_BarcodeReader == null)
                        {
                            // The reader is created once, lazily, on the background thread.
                            m_BarcodeReader = new BarcodeReader { AutoRotate = true};
                            m_BarcodeReader.Options.TryHarder = true;
                        }
                        var result = m_BarcodeReader.Decode(m_CamPixels, m_Width, m_Height);
                        // A decoded result is accepted only if more than five seconds have passed
                        // since the last accepted one. The first hit passes because _LastCheck
                        // starts at DateTime.MinValue, and setting LastCheck moves this window.
                        if (result != null && DateTime.Now - _LastCheck > TimeSpan.FromSeconds(5))
                        {
                            m_LastCode = m_Text = result.Text;
                            _LastCheck = DateTime.Now;
                        }

                        // Sleep a little bit after a code was found
                        if (result != null)
                        {
                            // The pause happens only after a hit. Without a code the loop starts
                            // the next decode at once.
                            Thread.Sleep(200);
                        }
                    }
                    catch (Exception e)
                    {
                        // The error is logged and the loop carries on with the next frame.
                        this.LogError("Fail: " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Properly stop the camera and all threads
        /// </summary>
        void OnDisable()
        {
            Stop();
        }

        /// <summary>
        /// Hopefully we can properly handle the cam onDestroy as well
        /// </summary>
        void OnDestroy()
        {
            Stop();
            if (m_CamTexture != null)
            {
                m_CamTexture.Stop();
            }
        }


        /// <summary>
        /// Continue scanning the qr code
        /// </summary>
        public void Continue()
        {
            SetPause(false);
        }

        /// <summary>
        /// Pause the scan for qr codes
        /// </summary>
        /// <param name="paused">If set to <c>true</c> paused.</param>
        public void SetPause(bool paused)
        {
            if (paused)
            {
                m_CamTexture.Pause();
                return;
            }
            m_CamTexture.Play();
        }

        /// <summary>
        /// Set the object active or not
        /// </summary>
        /// <param name="active">If set to <c>true</c> active.</param>
        public void SetActive(bool active)
        {
            this.gameObject.SetActive(active);
        }

        /// <summary>
        /// Gets or sets the last check.
        /// </summary>
        /// <value>The last check.</value>
        public DateTime LastCheck
        {
            get
            {
                return _LastCheck;
            }
            set
            {
                _LastCheck = value;
            }
        }

        /// <summary>
        /// Stop the scanner
        /// </summary>
        void Stop()
        {
            this.Log("Stopping cam");
            m_CamReady = false;
            // The thread ends at its next loop check. Stop does not wait for it.
            m_ThreadQuit = true;
            if (m_CamTexture != null)
            {
                // Pause keeps the shared texture so OnEnable can play it again. Only OnDestroy
                // stops it.
                m_CamTexture.Pause();
            }

        }
    }

}
