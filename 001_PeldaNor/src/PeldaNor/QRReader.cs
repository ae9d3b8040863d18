/*
 * Scans QR codes from the device camera and turns a recognised code into an unlock request.
 * OnEnable starts the Launch coroutine. Launch plays a shared WebCamTexture and, on its first new
 * frame, starts a background thread running DecodeQR. On each new frame, Update copies camera
 * pixels into m_CamPixels for that thread, and the thread writes decoded text back into m_Text.
 * Update then checks the text, pauses the camera and hands the code to ValidateQR, which asks the
 * server and dispatches Flux actions. OnDisable and OnDestroy end the thread by setting
 * m_ThreadQuit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Flux;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using ZXing;
using TalreNo.Unity.API;

namespace PeldaNor {
	public class QRReader : MonoBehaviour {

		private Thread m_Thread;
		/// <summary>
		/// Static, so every QRReader shares one camera texture and Launch creates it only the first
		/// time; OnDestroy stops it but keeps the reference.
		/// </summary>
		private static WebCamTexture m_CamTexture;

		/// <summary>
		/// Frame buffer passed from Update on the main thread to the decode thread; it is set to
		/// null after a code is handled, so the thread stays idle until Update fills it again.
		/// </summary>
		private Color32[] m_CamPixels;
		private BarcodeReader m_BarcodeReader;

		//texture
		public RawImage CamImage;
		/// <summary>
		/// Frame size captured once in Launch and passed to the decoder together with m_CamPixels.
		/// </summary>
		private int m_Width;
		private int m_Height;

		/// <summary>
		/// True once the camera has produced a frame; Update does nothing until then, and Stop
		/// clears it.
		/// </summary>
		private bool m_CamReady;

		/// <summary>
		/// Written by the decode thread when a code is accepted, then read and cleared by Update.
		/// </summary>
		private string m_Text;
		/// <summary>
		/// Last accepted text, used by DecodeQR to drop repeats; it starts as a non-null sentinel
		/// so the first Equals call has an instance to compare against.
		/// </summary>
		private string m_LastCode;

		private bool m_ThreadQuit;
		private AspectRatioFitter m_RationFitter;

		/// <summary>
		/// Copy of isPlaying taken on the main thread each Update, so the decode thread can read it
		/// without touching the texture.
		/// </summary>
		private bool _IsPlaying;
		public Animator CrossairAnimator;
		/// <summary>
		/// Time of the last accepted decode; the same code is accepted again only once more than 2
		/// seconds have passed since then.
		/// </summary>
		private DateTime _LastCheck;

		void OnEnable ()
		{
			m_LastCode = "init";
			m_Text = String.Empty;
			// Clearing m_ThreadQuit lets a new thread's loop run, and clearing m_CamReady makes
			// Launch wait for a fresh frame, so a re-enabled reader starts a new thread.
			m_ThreadQuit = m_CamReady = false;

			StartCoroutine(Launch());

			if(m_RationFitter == null)
			{
				m_RationFitter = CamImage.gameObject.GetComponent<AspectRatioFitter>();
				
				// Stays disabled until Update knows the real frame size and sets the aspect ratio.
				m_RationFitter.enabled = false;
			}
		}

		private IEnumerator Launch()
		{
			// Init camera
			if(m_CamTexture == null)
			{
				m_CamTexture = new WebCamTexture();
			}

			m_CamTexture.Play();

			int count = 0;

			while(true)
			{
				// Counts frames without a camera update; after 10 such frames the user is asked,
				// and the collection screen is opened whatever the answer.
				if(count == 10)
				{
					var result = this.StartCoroutine<MessageBox.MessageBoxResult>(Singleton<MessageBox>.Instance.ShowMessage(String.Empty, "Camera disabled, do you wish to activate it in the settings?", isShowDontAskAgainFlag: false));

					yield return result.coroutine;

					FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.SUP_OPEN_COLLECTION));

					yield break;
				}

				// The first updated frame is where width and height hold the camera's real size,
				// so they are captured here before the thread starts.
				if(m_CamTexture.didUpdateThisFrame && !m_CamReady)
				{
					count = 0;

					m_CamReady = true;
					m_Height = m_CamTexture.height;
					m_Width = m_CamTexture.width;
					// Start background thread
					try
					{
						m_Thread = new Thread(DecodeQR);
						m_Thread.Start();
					}
					catch (Exception e)
					{
						this.Log(e);
					}

					break;
				}

				count++;

				yield return null;
			}
		}

		/// <summary>
		/// Rotates the preview by the negative of the camera's reported angle, adding 180 degrees
		/// for vertically mirrored video; e.g. an angle of 90 gives -90, or 90 when mirrored.
		/// Update calls it on every new frame.
		/// </summary>
		private void Orient ()
		{
			int videoOrientation = (int) m_CamTexture.videoRotationAngle;

			// rotate image to show correct orientation 
			int orient = -videoOrientation;
			if (m_CamTexture.videoVerticallyMirrored) orient = orient + 180;

			CamImage.transform.localEulerAngles = new Vector3(0, 0, orient);

			// handle front camera
			if (m_CamTexture.videoVerticallyMirrored)
			{
				CamImage.uvRect = new Rect(1, 0, -1, 1);  // means flip on vertical axis
			}
			else
			{
				CamImage.uvRect = new Rect(0, 0, 1, 1);  // means no flip
			}
		}

		void Update ()
		{
			_IsPlaying = m_CamTexture.isPlaying;

			if (m_CamReady && m_CamTexture.didUpdateThisFrame)
			{
				if (!m_RationFitter.enabled)
				{
					// Set only once, e.g. a 1280x720 feed gives about 1.78.
					float ratio = ((float)m_CamTexture.width / m_CamTexture.height);
					m_RationFitter.aspectRatio = ratio;
					m_RationFitter.enabled = true;
				}

				//Display Image rotation
				Orient();

				if (!string.IsNullOrEmpty (m_Text))
				{
					// Only text containing the expected URL prefix is handled; any other decoded
					// text is discarded below and scanning goes on.
					if(m_Text.IndexOf("http://qr.example/", StringComparison.InvariantCultureIgnoreCase) >= 0)
					{
						SetPause(true);

						// Removes the prefix, ignoring case, leaving the code that is sent to the
						// server.
						m_Text = Regex.Replace(m_Text, "http://qr.example/", String.Empty, RegexOptions.IgnoreCase);

						this.StartCoroutine(ToggleScreenlock(true));

						this.StartCoroutine(ValidateQR(m_Text));
					}

					m_Text = string.Empty;

					// With the buffer null, DecodeQR skips work until Update copies in a new
					// frame.
					m_CamPixels = null;
				}
				else
				{
					if (m_CamTexture.isPlaying)
					{
						// get pixels
						m_CamPixels = m_CamTexture.GetPixels32(m_CamPixels);
						CamImage.texture = m_CamTexture;
					}
				}
			}
		}

		/// <summary>
		/// Resolves a scanned code to a surprise id and either dispatches the unlock or shows a
		/// message. A code already in the local table, status 480, or a 200 reply with an id of
		/// zero or less gives the "already used" message; any other status gives the network
		/// message. Dismissing any of these dialogs resumes the camera through SetPause(false),
		/// while the unlock path leaves it paused.
		/// </summary>
		private IEnumerator ValidateQR(string code)
		{
			// Key for the local used-code table, one per code per day: today's year, month and day
			// are appended in brackets without padding, so month 3 appears as [3].
			string dateCode = code + "[" + DateTime.Now.Year + "][" + DateTime.Now.Month + "][" + DateTime.Now.Day + "]";

			if (!Flux.SurpriseryStore.Instance.UsedQRCodes.ContainsKey(dateCode))
			{
				int childID = Flux.UserManagerStore.Instance.CurrentChild.ChildID;
				if (Flux.UserManagerStore.Instance.CurrentUser.IsGuest)
				{
					// Guests are sent to the server as child -1.
					childID = -1;
				}

				SvValidateQR request = new SvValidateQR(Flux.UserManagerStore.Instance.CurrentUser.Locale.ToString(), code, childID,
					Flux.UserManagerStore.Instance.CurrentUser.CountryID);

				var r = this.StartCoroutine<IServiceRequest>(ServiceManager.Instance.GetService(request));

				yield return r.coroutine;

				if(r.Value.ResponseCode == 200)
				{
					int id = GetID(r.Value.Body);

					// For guests the id is replaced on the client: an unknown id becomes a random
					// locked surprise, and an already unlocked one becomes a random locked item
					// from the same family.
					if (Flux.UserManagerStore.Instance.CurrentUser.IsGuest)
					{
						if (!Flux.SurpriseryStore.Instance.SurpriseInfo.AllItemList.ContainsKey(id))
						{
							id = GetRandomSurprise();
						}
						else if (Flux.SurpriseryStore.Instance.SurpriseInfo.AllItemList.ContainsKey(id) &&
						         Flux.SurpriseryStore.Instance.SurpriseInfo.AllItemList[id].unlocked)
						{
							id = GetRandomSurpriseFamily(Flux.SurpriseryStore.Instance.SurpriseInfo.AllItemList[id]);
						}

					}

					// GetRandomSurprise returns -1 when nothing is left, which leads into the
					// failure branch.
					if (id > 0)
					{
						CrossairAnimator.SetBool("Camera_ON", false);
						// The crosshair animation gets 2 seconds before the screen lock is
						// released and the actions are sent.
						yield return new WaitForSeconds(2);
						this.StartCoroutine(ToggleScreenlock(false));

						FluxDispatcher.Instance.Dispatch(new FluxAction (FluxActionType.ANALYTICS_TRACK_EVENT, new AnalyticsTrackEvent {
						                Category = "QR Code scan completed",
						                Action = "Code -> " + code,
						                Label = string.Empty
						}));
						
						FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.SUP_PROCESS_QR, new UnlockQRCodeAction
						{
							QRCodeIndex = id,
							ProcessedQRCode = dateCode,
							UnprocessedQRCode = code
						}));
						
						FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_MACHINE));
					}
					else
					{
						FluxDispatcher.Instance.Dispatch(new FluxAction (FluxActionType.ANALYTICS_TRACK_EVENT, new AnalyticsTrackEvent {
						                Category = "QR Code scan failed",
						                Action = "Code -> " + code,
						                Label = r.Value.ResponseCode + " : " + (r.Value.Body ?? "")
						}));
						
						Singleton<MessageBox>.Instance.ShowMessageAsync(String.Empty, Singleton<MKLanguageManager>.Instance.GetTextValue("SORPRESARIO_QRCODE_ALREADY_USED"), false, (a)=>
						{
							// Resuming also releases the screen lock; resetting _LastCheck
							// restarts the 2-second repeat window from the moment the dialog
							// closes.
							SetPause(false);
							
							_LastCheck = DateTime.Now;
						});
					}
				}
				else if(r.Value.ResponseCode == 480)
				{
					FluxDispatcher.Instance.Dispatch(new FluxAction (FluxActionType.ANALYTICS_TRACK_EVENT, new AnalyticsTrackEvent {
					                Category = "QR Code scan failed",
					                Action = "Code -> " + code,
					                Label = r.Value.ResponseCode + " : " + (r.Value.Body ?? "")
					}));

					Singleton<MessageBox>.Instance.ShowMessageAsync(String.Empty, Singleton<MKLanguageManager>.Instance.GetTextValue("SORPRESARIO_QRCODE_ALREADY_USED"), false, (a)=>
					{
						SetPause(false);

						_LastCheck = DateTime.Now;
					});
				}
				else
				{
					Singleton<MessageBox>.Instance.ShowMessageAsync(String.Empty, Singleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_NETWORK_NOT_AVAILABLE"), false, (a)=>
					{
						SetPause(false);
						
						_LastCheck = DateTime.Now;
					});
				}
			}
			else
			{
				FluxDispatcher.Instance.Dispatch(new FluxAction (FluxActionType.ANALYTICS_TRACK_EVENT, new AnalyticsTrackEvent {
				                Category = "QR Code scan failed",
				                Action = "Code -> " + code,
				                Label = "Already unlocked locally"
				}));
				
				Singleton<MessageBox>.Instance.ShowMessageAsync(String.Empty, Singleton<MKLanguageManager>.Instance.GetTextValue("SORPRESARIO_QRCODE_ALREADY_USED"), false, (a)=>
				{
					SetPause(false);
				});
			}
		}

		/// <summary>
		/// Picks a random locked item from the whole catalogue; the integer Range excludes its
		/// upper bound, so a count of 4 gives index 0 to 3. Returns -1 when everything is unlocked.
		/// </summary>
		private int GetRandomSurprise()
		{
			List<KeyValuePair<int, SurpriseItem>> AvailableSurprises = Flux.SurpriseryStore.Instance.SurpriseInfo.AllItemList.ToList().FindAll(item => !item.Value.unlocked);
			if (AvailableSurprises.Count == 0)
			{
				Debug.LogError("All surprises are unlocked...");
				return -1;
			}
			
			int randIndex = UnityEngine.Random.Range(0, AvailableSurprises.Count);
			
			return AvailableSurprises[randIndex].Value.id;
		}
		
		/// <summary>
		/// Prefers a random locked item from sItem's family and falls back to the whole catalogue
		/// when the family has none left.
		/// </summary>
		private int GetRandomSurpriseFamily(SurpriseItem sItem)
		{
			List<SurpriseItem> AvailableSurprises = sItem.Family.ItemList.FindAll(item => !item.unlocked);
			if (AvailableSurprises.Count == 0)
			{
				return GetRandomSurprise();
			}
			
			int randIndex = UnityEngine.Random.Range(0, AvailableSurprises.Count);
			
			return AvailableSurprises[randIndex].id;
		}

		/// <summary>
		/// Runs on the background thread until m_ThreadQuit is set: it decodes the latest buffer
		/// with ZXing and publishes accepted text through m_Text.
		/// </summary>
		private void DecodeQR()
		{
			while (!m_ThreadQuit)
			{
				if (m_CamPixels == null || !_IsPlaying)
				{
					continue;
				}

				try
				{
					if (m_BarcodeReader == null)
					{
						// Created lazily on this thread; AutoRotate and TryHarder make ZXing also
						// try rotated images and spend more effort on each frame.
						m_BarcodeReader = new BarcodeReader { AutoRotate = true };
						m_BarcodeReader.Options.TryHarder = true;
					}
					
					var result = m_BarcodeReader.Decode(this.m_CamPixels, m_Width, m_Height);

					if (result != null)
					{
						// A result is accepted when it differs from the last code, or when it is
						// the same code and more than 2 seconds have passed; e.g. the same code
						// seen 1.5 s after the last acceptance is ignored.
						if (!m_LastCode.Equals(result.Text) || (DateTime.Now - _LastCheck) > TimeSpan.FromSeconds(2))
						{
							m_LastCode = m_Text = result.Text;
							_LastCheck = DateTime.Now;
						}
					}
					
					if(result != null)
					{
						// After any result the thread waits 200 ms before decoding again.
						Thread.Sleep(200);
					}
				}
				catch (Exception ex) { this.LogError("Fail: " + ex.Message); }
			}

		}

		//Quit the thread when exiting the AR view
		void OnDisable()
		{
			Stop();
		}

		void OnDestroy()
		{
			// Unlike OnDisable, this also stops the shared camera texture.
			Stop();

			if (m_CamTexture != null)
			{
				m_CamTexture.Stop();
			}
		}

		public void Continue()
		{
			SetPause(false);
		}

		/// <summary>
		/// Pausing keeps the texture; resuming also releases the screen lock that Update turned on.
		/// </summary>
		public void SetPause(bool paused)
		{
			if (paused)
			{
				m_CamTexture.Pause();
			}
			else
			{
				StartCoroutine(ToggleScreenlock (false));
				m_CamTexture.Play();
			}
		}

		/// <summary>
		/// Clears m_CamReady so Update stops using the camera, and sets m_ThreadQuit so DecodeQR
		/// leaves its loop on its next check; the thread is not joined.
		/// </summary>
		private void Stop()
		{
			this.Log("Stopping cam");

			m_CamReady = false;
			m_ThreadQuit = true;

			if (m_CamTexture != null)
			{
				m_CamTexture.Pause();
			}
		}

		/// <summary>
		/// Reads result.content_id from the reply body as an integer surprise id.
		/// </summary>
		private int GetID(string body)
		{
			var json = JSON.Parse(body);
			
			return json["result"]["content_id"].AsInt;
		}

		/// <summary>
		/// Waits until the ScreenlockHelper instance exists, then switches it on or off and moves
		/// it to z = 100.
		/// </summary>
		private IEnumerator ToggleScreenlock(bool isON) {
			var result = this.StartCoroutine<ScreenlockHelper> (AssetSingleton <ScreenlockHelper> .WaitForInstance ());
			yield return result.coroutine;
			AssetSingleton <ScreenlockHelper> .Instance.Toggle (isON);
			AssetSingleton <ScreenlockHelper> .Instance.gameObject.transform.position = new Vector3 (0, 0, 100);
			yield return true;
		}
	}
}
