/*
 * Scans camera frames for QR codes on a worker thread and validates matches with the server. The
 * Vuforia trackables callback stores the latest camera image under a lock. The DecodeQR thread
 * reads that image under the same lock, decodes it and publishes new text in _QRCode. Update on
 * the main thread consumes _QRCode, keeps only codes with the expected prefix, pauses scanning,
 * shows the screenlock and starts ValidateQR. Validation either dispatches the unlock and machine
 * actions or shows a message whose dismissal resumes scanning. OnEnable starts the thread, and
 * OnDisable or OnDestroy end it and the focus loop through _ThreadQuit.
 */
using UnityEngine;
using System;
using System.Collections;
using Flux;
using System.Threading;
using ZXing.Multi;
using Vuforia;
using ZXing;
using ZXing.QrCode;
using System.Collections.Generic;
using System.Linq;
using PeldaNor;

#pragma warning disable 618

public class QRScanner : MonoBehaviour {
	/// <summary>
	/// Guards _ImageFeed, which the Vuforia callback replaces while the decoder thread reads it.
	/// </summary>
	private object _LockMe = new object();
	public Animator CrossairAnimator;
	
	private bool isFrameFormatSet = false;
	private Image _ImageFeed;
	private GenericMultipleBarcodeReader _reader;
	private Image.PIXEL_FORMAT _PixelFormat;
	private Dictionary<DecodeHintType, object> _Hints;
	
	private bool _ThreadQuit;
	
	private string _QRCode;
	private string _LastCode;
	private bool _IsPaused;
	private Thread _DecoderThread;
	private bool _Initialized;
	private DateTime _LastCheck;	
	
	// Use this for initialization
	private void Start() {
		// Setup the GenericMultipleBarcodeReader for QR codes.
		_reader = new GenericMultipleBarcodeReader(new QRCodeReader());
		
		// Setup hints for QR codes.
		_Hints = new Dictionary<DecodeHintType, object>();
		// TRY_HARDER trades decode speed for accuracy on each frame.
		_Hints.Add(DecodeHintType.TRY_HARDER, true);
		_Hints[DecodeHintType.POSSIBLE_FORMATS] = new List<BarcodeFormat>
			{
				BarcodeFormat.QR_CODE,
				BarcodeFormat.DATA_MATRIX
			};
		
		_QRCode = string.Empty;
		// A non-empty starting value lets the first decoded text count as new and makes the Equals
		// call at the duplicate check valid.
		_LastCode = "init value";
		_IsPaused = _ThreadQuit = false;

		_PixelFormat = Image.PIXEL_FORMAT.YUV;

		VuforiaBehaviour.Instance.RegisterVuforiaStartedCallback(OnVuforiaStarted);
		VuforiaBehaviour.Instance.RegisterTrackablesUpdatedCallback(OnTrackablesUpdated);
	}
	
	private void OnEnable() {
		_IsPaused = _ThreadQuit = false;
		
		// Create and start thread.
		_DecoderThread = new Thread(new ThreadStart(DecodeQR));
		// Each enable starts a new decoder thread; Stop only sets the quit flag and does not join.
		_DecoderThread.Start();
		
		// If Vuforia is already running the focus loop starts here; otherwise OnVuforiaStarted
		// starts it.
		if (VuforiaBehaviour.Instance.HasStarted)
		{
			StartCoroutine(AutoFocus());
		}
	}

	// Called when Vuforia is started
	private void OnVuforiaStarted() {
		Debug.Log("QRSCAN OnVuforiaStarted");
		// Try register camera image format
		if (CameraDevice.Instance.SetFrameFormat(_PixelFormat, true)) {
			this.Log("Successfully registered pixel format " + _PixelFormat.ToString());
		} 
		StartCoroutine(AutoFocus());
	}
	
	private IEnumerator AutoFocus() {
		Debug.Log("QRSCAN auto focus started");
		// Re-triggers auto focus every 3 seconds until the scanner stops.
		while(!_ThreadQuit){
			CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO);
			yield return new WaitForSeconds(3);
		}
		Debug.Log("QRSCAN auto focus finished");
	}

	private void Update(){
		if (!string.IsNullOrEmpty(_QRCode)) {
			// The prefix match ignores case; text without the prefix is dropped by the reset
			// below.
			if(_QRCode.IndexOf("http://scan.example/", System.StringComparison.InvariantCultureIgnoreCase) >= 0){
				SetPause(true);
				// Strips the prefix so ValidateQR receives only the code part.
				_QRCode = System.Text.RegularExpressions.Regex.Replace(_QRCode,"http://scan.example/",string.Empty,System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				StartCoroutine(ToggleScreenlock(true));
				StartCoroutine(ValidateQR(_QRCode));
				// Restarts the 50-second duplicate window from the moment validation began.
				_LastCheck = System.DateTime.Now;
			}
			_QRCode = string.Empty;
		}
	}
	
	public void OnTrackablesUpdated() {
		lock (_LockMe) {
			_ImageFeed = CameraDevice.Instance.GetCameraImage(_PixelFormat);
		}
	}
	
	// Main Decoder loop
	private void DecodeQR() {
		do {
			if (!_IsPaused) {
				// Wait until on Vuforia callbacks.
				if (_ImageFeed == null) {
					Debug.Log("QRSCAN Image feed is null");
					Thread.Sleep(500);
					continue;
				}
				BinaryBitmap binaryBitmap;
				// The bitmap is built under the lock so the callback cannot swap the image
				// mid-read; decoding then runs outside it.
				lock (_LockMe) {
					// Load into a barcode bitmap for the reader.
					binaryBitmap = new BinaryBitmap(new ZXing.Common.GlobalHistogramBinarizer(new RGBLuminanceSource(_ImageFeed.Pixels,
					_ImageFeed.BufferWidth, _ImageFeed.BufferHeight, RGBLuminanceSource.BitmapFormat.Gray8)));
				}
				
				//Try to find code.
				Result result = _reader.decode(binaryBitmap, _Hints);
				
				if (result != null){
					// The same text is republished only after more than 50 seconds. Seen again
					// after 20 seconds it is ignored; after 51 seconds it is handed to Update
					// again.
					if(!_LastCode.Equals(result.Text) || (DateTime.Now - _LastCheck) > TimeSpan.FromSeconds(50)){
						_LastCode = _QRCode = result.Text;
						_LastCheck = System.DateTime.Now;
					}
				}
				// Waits 50 ms between decode attempts.
				Thread.Sleep(50);
			}
		} while (!_ThreadQuit);
	}
	
	public void SetPause(bool paused){
		_IsPaused = paused;
		// Resuming also removes the screenlock.
		if(!paused){
			StartCoroutine(ToggleScreenlock(false));
		}
	}
	
	private void OnDisable() {
		Stop();
	}
	
	private void OnDestroy() {
		Stop();
	}
	
	private void Stop() {
		this.Log("Stopping cam");
		// note: do not wait for thread since it has a 50ms sleep at the end.
		_ThreadQuit = true;
	}
	
	private IEnumerator ToggleScreenlock(bool isON){
		// Waits for the screenlock singleton to exist before toggling it.
		Coroutine<ScreenlockHelper> result = this.StartCoroutine<ScreenlockHelper>(AssetSingleton<ScreenlockHelper>.WaitForInstance());
		yield return result.coroutine;
		AssetSingleton<ScreenlockHelper>.Instance.Toggle(isON);
		if(isON){
			// When shown, the screenlock is moved to z = 100.
			AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.position = new Vector3(0,0,100);
		}
		yield return true;
	}
	
	/// <summary>
	/// Picks a locked item uniformly at random from the whole catalogue, or returns -1 when every
	/// item is unlocked.
	/// </summary>
	private int GetRandomSurprise(){
		var notUnlockedList = SurpriseryStore.Instance.SurpriseInfo.AllItemList.ToList().FindAll (item => !item.Value.unlocked);
		if(notUnlockedList.Count == 0){
			this.LogError("All surprises are unlocked...");
			return -1;
		}
		var randomIndex = UnityEngine.Random.Range(0, notUnlockedList.Count);
		
		return notUnlockedList[randomIndex].Value.id;
	}
	
	/// <summary>
	/// Prefers a random locked item from the same family and falls back to the whole catalogue when
	/// the family is complete.
	/// </summary>
	private int GetRandomSurpriseFamily(SurpriseItem sItem){
		var notUnlockedList = sItem.Family.ItemList.FindAll (item => !item.unlocked);
		if(notUnlockedList.Count == 0){
			return GetRandomSurprise();
		}
		var randomIndex = UnityEngine.Random.Range(0, notUnlockedList.Count);
		
		return notUnlockedList[randomIndex].id;
	}
	
	private IEnumerator ValidateQR(string code){
		// The key appends the current year, month and day, so the same code scanned on a different
		// day usually produces a new key for the UsedQRCodes check.
		var dateCode = code + System.DateTime.Now.Year + System.DateTime.Now.Month + System.DateTime.Now.Day;
		if(!SurpriseryStore.Instance.UsedQRCodes.ContainsKey(dateCode)){
			int childID = UserManagerStore.Instance.CurrentChild.ChildID;
			if(UserManagerStore.Instance.CurrentUser.IsGuest){
				// Guests are sent as child -1.
				childID = -1;
			}
			SvValidateQR request = new SvValidateQR(
				UserManagerStore.Instance.CurrentUser.Locale.ToString(),
				code,
				childID,
				UserManagerStore.Instance.CurrentUser.CountryID
			);
			
			Coroutine<IServiceRequest> result = this.StartCoroutine<IServiceRequest>(ServiceManager.Instance.GetService( request));
			yield return result.coroutine;
			
			if(result.Value.ResponseCode == 200){
				// The id comes from result.content_id in the response JSON.
				int id = GetID(result.Value.Body);
				if(UserManagerStore.Instance.CurrentUser.IsGuest){
					// For guests, an id not in the catalogue becomes a random locked item, and an
					// already unlocked id becomes a random locked item from its family.
					if(!SurpriseryStore.Instance.SurpriseInfo.AllItemList.ContainsKey(id)){
						id = GetRandomSurprise();
					}else if(SurpriseryStore.Instance.SurpriseInfo.AllItemList.ContainsKey(id) && SurpriseryStore.Instance.SurpriseInfo.AllItemList[id].unlocked){
						id = GetRandomSurpriseFamily(SurpriseryStore.Instance.SurpriseInfo.AllItemList[id]);
					}
				}
				
				// Only positive ids are accepted; zero or -1, such as from a fully unlocked
				// catalogue, is reported as an already used code.
				if(id > 0){
					StartCoroutine(ToggleScreenlock(false));
					CrossairAnimator.SetBool("Camera_ON", false);
					yield return new WaitForSeconds(2);
					FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.ANALYTICS_TRACK_EVENT, new AnalyticsTrackEvent{Category = "QR Code scan completed",Action="Code -> " + code,Label=string.Empty}));
					// The store receives the id, the day key and the raw code before OPEN_MACHINE
					// is dispatched.
					FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.SUP_PROCESS_QR, new UnlockQRCodeAction{QRCodeIndex = id, ProcessedQRCode = dateCode, UnprocessedQRCode = code}));
					FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_MACHINE, null));
				}else{
					FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.ANALYTICS_TRACK_EVENT, new AnalyticsTrackEvent{Category = "QR Code scan failed",Action="Code -> " + code,Label=result.Value.ResponseCode + " : " + result.Value.Body}));
					MessageBox.Instance.ShowMessageAsync(string.Empty, MKLanguageManager.Instance.GetTextValue("SORPRESARIO_QRCODE_ALREADY_USED"), false, delegate(object obj) {
						this.SetPause(false);
						// Dismissing resumes scanning and restarts the duplicate window.
						_LastCheck = System.DateTime.Now;
					});
				}
			} else if (result.Value.ResponseCode == 480){
				FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.ANALYTICS_TRACK_EVENT, new AnalyticsTrackEvent{Category = "QR Code scan failed",Action="Code -> " + code,Label=result.Value.ResponseCode + " : " + result.Value.Body}));
				MessageBox.Instance.ShowMessageAsync(string.Empty, MKLanguageManager.Instance.GetTextValue("SORPRESARIO_QRCODE_ALREADY_USED"), false, delegate(object obj) {
					this.SetPause(false);
					_LastCheck = System.DateTime.Now;
				});
			} else{
				MessageBox.Instance.ShowMessageAsync(string.Empty, MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_NETWORK_NOT_AVAILABLE"), false, delegate(object obj) {
					this.SetPause(false);
					_LastCheck = System.DateTime.Now;
				});
			}
		} else {
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.ANALYTICS_TRACK_EVENT, new AnalyticsTrackEvent{Category = "QR Code scan failed",Action="Code -> " + code,Label= "Already unlocked locally"}));
			MessageBox.Instance.ShowMessageAsync(string.Empty, MKLanguageManager.Instance.GetTextValue("SORPRESARIO_QRCODE_ALREADY_USED"), false, delegate(object obj) {
				// The locally used case resumes scanning without resetting _LastCheck.
				this.SetPause(false);
			});
		}
	}
	
	private int GetID(string body){
		SimpleJSON.JSONNode node = SimpleJSON.JSON.Parse(body);
		return node["result"]["content_id"].AsInt;
	}
}
#pragma warning restore 618
