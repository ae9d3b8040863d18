/*
 * Runs the surprise machine screen for one item about to be unlocked. Refresh loads the item image
 * once, either from the daily info texture or through ImageHelper from the store's item, code and
 * image values. A loaded image triggers the button animation, while a failed load shows an error
 * and returns to the catalog. One button press stops both animations and, after a delay, unlocks
 * the item via the server for registered users or locally for guests. Both paths dispatch
 * OPEN_SURPRISERY then SUP_UNLOCK_ITEM.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using PeldaNor;
using System;

namespace Flux
{
	public class MachineRenderer : FluxBaseRenderer
	{
		public GameObject MachineView;
		public GameObject Machine;
		public SpriteRenderer SupSprite;
		public Animator ButtonAnim;
		public Animator MachineAnim;
		public GameObject BackButton;

		private SurpriseryStore m_SurpriseryStore;
		private bool m_Uregistered;
		private int m_ID;
		private string m_Code;
		private string m_ImageURL;
		/// <summary>
		/// Set by the first ButtonClick; blocks further presses and disables the back button.
		/// </summary>
		private bool m_Pressed;
		/// <summary>
		/// Makes Refresh a no-op once an image load has begun or finished.
		/// </summary>
		private bool alreadLoadedSurpriseSprite = false;
		
		private void Start()
		{
			m_SurpriseryStore = SurpriseryStore.Instance;
			m_SurpriseryStore.RegisterObserver(this);
			m_Pressed = false;
		}
		
		private void Update(){
			if(Input.GetKeyDown(KeyCode.Escape))
			{
				ProcessBackButton();
			}
		}
	
		public override void Refresh(IFluxEvent refreshEvent)
		{
			DebugAGExtensionMethods.Log(this, "MachineRenderer => OnRefresh()");
			if(alreadLoadedSurpriseSprite) {
				return;
			}
			// In the daily branch the flag is set only when DailyInfo exists, so a later refresh
			// can retry when the info arrives.
			if(m_SurpriseryStore.CurrentUnlockSource == SurpriseUnlockSource.DAILY) {
				if(m_SurpriseryStore.DailyInfo != null){
					m_ID = int.Parse(m_SurpriseryStore.DailyInfo.id);
					m_ImageURL = m_SurpriseryStore.DailyInfo.imageDetail;
					// Builds the sprite from the whole texture with a centred pivot and 100 pixels
					// per unit.
					SupSprite.sprite = Sprite.Create(m_SurpriseryStore.DailyInfo.texture, new Rect(0.0f, 0.0f, m_SurpriseryStore.DailyInfo.texture.width, m_SurpriseryStore.DailyInfo.texture.height), new Vector2(0.5f, 0.5f), 100.0f, 0, SpriteMeshType.FullRect);
					ButtonAnim.SetTrigger("Surprise_loaded");
					alreadLoadedSurpriseSprite = true;
				}
			} else {
				// Set before the asynchronous load starts so repeated refreshes cannot start a
				// second load.
				alreadLoadedSurpriseSprite = true;
				m_ID = SurpriseryStore.Instance.ItemToUnlock;
				m_Code = SurpriseryStore.Instance.CodeToUnlock;
				m_ImageURL = SurpriseryStore.Instance.ImageToUnlock;
				ImageHelper.LoadSprite(SupSprite, m_ImageURL, 
					delegate {
						OnSpriteLoad();
					},
					delegate {
						StartCoroutine(OnSpriteFailed());
					}
				);
			}
			
			// Runs whenever the guard at the top passes, including the daily case with no info
			// yet.
			MachineView.SetActive(true);
			Machine.SetActive(true);
		}

		public void ButtonClick(){
			if(!m_Pressed){
				m_Pressed = true;
				MachineAnim.SetBool("blStop", true);
				ButtonAnim.SetBool("blStop", true);
				// Guests skip the server call and unlock locally.
				if(!UserManagerStore.Instance.CurrentUser.IsGuest)
				{
					StartCoroutine(NotifyServer());
				} else {
					StartCoroutine(GetGuestSup());
				}
			}
		}
		
		private IEnumerator NotifyServer(){
			// Both unlock paths wait 5 seconds after the press before doing anything else.
			yield return new WaitForSeconds(5f);
			// The item is looked up by m_ID from the full catalogue before the request and passed
			// with the response in SUP_UNLOCK_ITEM.
			var si = SurpriseryStore.Instance.SurpriseInfo.AllItemList[m_ID];
			SurpriseryStore.Instance.CodeToUnlock = m_Code;

			SvUnlockSurprise request = new SvUnlockSurprise(
				UserManagerStore.Instance.CurrentUser.Locale.ToString(),
				UserManagerStore.Instance.CurrentChild.ChildID, 
				m_ID, 
				m_Code,
				UserManagerStore.Instance.CurrentUser.CountryID
			);
			Coroutine<IServiceRequest> result = this.StartCoroutine<IServiceRequest>(ServiceManager.Instance.GetService( request));
			yield return result.coroutine;
			// On 200 the response body is parsed into an unlocked list. OPEN_SURPRISERY is
			// dispatched before SUP_UNLOCK_ITEM.
			if(result.Value.ResponseCode == 200){
				var usl = UnlockedSurpriseList.CreateFromJSON(result.Value.Body);
				SurpriseryStore.Instance.CodeToUnlock = m_Code;
				FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_SURPRISERY, null));
				FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.SUP_UNLOCK_ITEM, new System.Collections.Generic.KeyValuePair<SurpriseItem, UnlockedSurpriseList>(si, usl)));
			} else {
				// Any other response code is tracked with the code and response, then an error box
				// sends the user back to the catalog.
				FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.ANALYTICS_TRACK_EVENT, new AnalyticsTrackEvent{Category = "QR Code server notify failed",Action="Code -> " + m_Code,Label=result.Value.ResponseCode + " : " + result.Value.Body}));
				MessageBox.Instance.ShowMessageAsync(string.Empty, MKLanguageManager.Instance.GetTextValue("ERROR_GENERIC_NETWORK"), false, delegate(object obj) {
					FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG, null));
				});
			}
		}
		
		private IEnumerator GetGuestSup(){
			yield return new WaitForSeconds(5f);
			var si = SurpriseryStore.Instance.SurpriseInfo.AllItemList[m_ID];
			SurpriseryStore.Instance.CodeToUnlock = m_Code;
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_SURPRISERY, null));
			// Guests get a null unlocked list in the pair.
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.SUP_UNLOCK_ITEM, new System.Collections.Generic.KeyValuePair<SurpriseItem, UnlockedSurpriseList>(si, null)));
		}
		
		private void OnSpriteLoad(){
			ButtonAnim.SetTrigger("Surprise_loaded");
		}
		
		private IEnumerator OnSpriteFailed(){
			// The exception is logged only when online, so offline failures go unreported.
			if(InternetChecker.Instance.HasInternet){
				Debug.LogException(new Exception("[Machine Renderer: QR Path]Failed to load image: " + m_ImageURL));
			}
			yield return new WaitForSeconds(1.5f);
			MessageBox.Instance.ShowMessageAsync(string.Empty, MKLanguageManager.Instance.GetTextValue("ERROR_GENERIC_NETWORK"), false, delegate(object obj) {
				FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG, null));
			});
		}
		
		private void OnDestroy()
		{	if(!m_Uregistered)
			{
				m_Uregistered = true;
				SurpriseryStore.Instance.UnregisterObserver(this);
			}
		}
		
		public void ProcessBackButton(){
			// Back works only before the machine button is pressed.
			if(!m_Pressed){
				FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG, null));
			}
		}
	}
}
