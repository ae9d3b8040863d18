/*
 * Scans QR codes from the Vuforia camera feed. The trackables callback stores the latest camera
 * image under a lock. A background thread crops a centred square from that image, decodes it with
 * ZXing and leaves the text in _QRCode. Update on the main thread picks that text up and raises
 * OnCodeScanned only for codes with a fixed URL prefix, which it strips first. A decoded result is
 * kept only if more than five seconds have passed since _LastCheck. Stop sets _ThreadQuit, which
 * ends both the decoder loop and the autofocus coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Vuforia;
using Image = Vuforia.Image;
using ZXing;
using ZXing.Multi;
using PeldaNor;
using ZXing.QrCode;

public class MobileQRScanner : MonoBehaviour, IQRScanner
{
    bool isFrameFormatSet = false;

    // device camera
    Image _ImageFeed;
    GenericMultipleBarcodeReader _reader;

    Image.PIXEL_FORMAT _PixelFormat;
    Dictionary<DecodeHintType, object> _Hints;
    bool _ThreadQuit;
    /// <summary>
    /// Guards _ImageFeed, which the Vuforia callback writes and the decoder thread reads.
    /// </summary>
    object _LockMe = new object();
    /// <summary>
    /// Passes decoded text from the decoder thread to Update. An empty value means no code is
    /// pending.
    /// </summary>
    string _QRCode;
    string _LastCode;
    bool _IsPaused;

    Thread _DecoderThread;

    bool _Initialized;
    DateTime _LastCheck;

    void Start()
    {
        _reader = new GenericMultipleBarcodeReader(new QRCodeReader());
        _Hints = new Dictionary<DecodeHintType, object>();
        _Hints.Add(DecodeHintType.TRY_HARDER, true);
        _Hints.Add(DecodeHintType.POSSIBLE_FORMATS, new List<BarcodeFormat> { BarcodeFormat.QR_CODE, BarcodeFormat.DATA_MATRIX });

        _QRCode = "";
        _LastCode = "init value";
        _IsPaused = _ThreadQuit = false;
        // The same format is registered in OnVuforiaStarted and requested in OnTrackablesUpdated.
        // The decoder reads the buffer as 8-bit gray, one byte per pixel.
        _PixelFormat = Image.PIXEL_FORMAT.YUV;

        VuforiaARController.Instance.RegisterVuforiaStartedCallback(OnVuforiaStarted);

        VuforiaARController.Instance.RegisterTrackablesUpdatedCallback(OnTrackablesUpdated);
    }

    void OnEnable()
    {
        if (_DecoderThread != null)
        {
            // Waits until the previous decoder thread has seen _ThreadQuit and exited, so two
            // decoder threads never run at once. The flags are reset only after this wait.
            _DecoderThread.Join();
        }
        _IsPaused = _ThreadQuit = false;

        _DecoderThread = new Thread(new ThreadStart(DecodeQR));
        _DecoderThread.Start();

        // OnVuforiaStarted starts autofocus the first time. This branch restarts it when the
        // component is re-enabled after Vuforia is already running.
        if (VuforiaARController.Instance.HasStarted)
        {
            StartCoroutine(AutoFocus());
        }
    }

    private void OnVuforiaStarted()
    {
        UnityEngine.Debug.Log("QRSCAN OnVuforiaStarted");
        if (CameraDevice.Instance.SetFrameFormat(_PixelFormat, true))
        {
            this.Log("Successfully registered pixel format " + _PixelFormat.ToString());
        }

        StartCoroutine(AutoFocus());
    }

    IEnumerator AutoFocus()
    {
        UnityEngine.Debug.Log("QRSCAN auto focus started");
        while (!_ThreadQuit)
        {
            // Continuous autofocus is reapplied every three seconds until _ThreadQuit is set.
            CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
            yield return new WaitForSeconds(3.0f);
        }
        UnityEngine.Debug.Log("QRSCAN auto focus finished");
    }

    void Update()
    {
        if (!string.IsNullOrEmpty(_QRCode))
        {
            // Codes without the prefix are dropped, but they are still cleared below.
            if (_QRCode.IndexOf("http://codes.example/", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                // Restarting the window here on the main thread means the decoder ignores new
                // results for the next five seconds.
                _LastCheck = DateTime.Now;
                _QRCode = Regex.Replace(_QRCode, "http://codes.example/", "", RegexOptions.IgnoreCase);
                OnCodeScanned(_QRCode);
            }

            // need to reset the qr code so the loop doesn't send the same qrcode multiple times
            _QRCode = "";
        }
    }

    public void OnTrackablesUpdated()
    {
        lock (_LockMe)
        {
            // Only the image reference is swapped under the lock, so this callback never waits on
            // a decode.
            _ImageFeed = CameraDevice.Instance.GetCameraImage(_PixelFormat);
        }
    }

    void DecodeQR()
    {
        do
        {
            if (!_IsPaused)
            {
                if (_ImageFeed == null)
                {
                    UnityEngine.Debug.Log("QRSCAN Image feed is null");
                    // Until the first camera image arrives, the thread checks again every 500 ms.
                    Thread.Sleep(500);
                }
                else
                {
                    BinaryBitmap binaryBitmap;
                    lock (_LockMe)
                    {
                        // create luminance source

                        LuminanceSource luminanceSource = new RGBLuminanceSource(_ImageFeed.Pixels, _ImageFeed.BufferWidth, _ImageFeed.BufferHeight, RGBLuminanceSource.BitmapFormat.Gray8);

                        if (luminanceSource.CropSupported)
                        {
                            // crop buffer in middle
                            // first we gather some numbers
                            int cropHeight = (int)(_ImageFeed.BufferHeight * 0.80f);
                            int cropWidth = cropHeight;
                            int cropLeft = (int)((_ImageFeed.Width - cropWidth) / 2.0f);
                            int cropTop = (int)((_ImageFeed.Height - cropHeight) / 2.0f);

                            luminanceSource = luminanceSource.crop(cropLeft, cropTop, cropWidth, cropHeight);
                        }

                        // create binary bitmap
                        binaryBitmap = new BinaryBitmap(new ZXing.Common.HybridBinarizer(luminanceSource));
                    }

                    // The decode runs outside the lock so the camera callback is not held up by
                    // it.
                    Result result = _reader.decode(binaryBitmap, _Hints);
                    // Example: a result found three seconds after _LastCheck is discarded, while
                    // one found six seconds after is stored and restarts the window.
                    if (result != null && DateTime.Now - _LastCheck > TimeSpan.FromSeconds(5))
                    {
                        _LastCode = _QRCode = result.Text;
                        _LastCheck = DateTime.Now;
                    }
                    // The thread waits 50 ms between decode attempts.
                    Thread.Sleep(50);
                }
            }
        }
        while (!_ThreadQuit);
    }

    public void SetPause(bool paused)
    {
        _IsPaused = paused;
    }

    void OnDisable()
    {
        Stop();
    }

    void OnDestroy()
    {
        Stop();
    }

    void Stop()
    {
        this.Log("Stopping cam");
        // The decoder thread and the focus coroutine end after their current pass. Stop does not
        // wait for them; OnEnable waits for the old decoder thread before starting a new one.
        _ThreadQuit = true;
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    /// <summary>
    /// Setting this moves the five-second window that the decoder checks before it accepts a
    /// result.
    /// </summary>
    public DateTime LastCheck
    {
        get { return _LastCheck; }
        set { _LastCheck = value; }
    }

    /// <summary>
    /// Called from Update on the main thread with the code after the prefix has been removed.
    /// </summary>
    public System.Action<string> OnCodeScanned { get; set; }
}
