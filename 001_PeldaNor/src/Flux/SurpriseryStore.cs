/*
 * Holds the state of the surprise collection: the catalog of surprise items grouped into families,
 * which of them the current child has unlocked, the QR codes already used and the daily surprise.
 * Dispatched actions change the render and collection state and emit events to renderers. Catalog
 * and daily data arrive asynchronously through fetch callbacks, which update the store and emit
 * again. A scanned QR code or the daily surprise first sets the unlock target, and the unlock
 * action then consumes it: it stores the unlock, records the used code or the daily date, and
 * after a QR unlock makes the pending daily the target again. Unlocks are kept in the local
 * database by child ID, with -1 for guests.
 */
namespace Flux
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System;
	using PeldaNor;
	using PeldaNor.Cache;

	/// <summary>
	/// Payload of the QR processing action: the catalog key the code maps to, plus the code in
	/// processed and raw form.
	/// </summary>
	public class UnlockQRCodeAction
	{
		public int QRCodeIndex;
		public string ProcessedQRCode;
		public string UnprocessedQRCode;
	}

	public class SurpriseryStore : FluxBaseStore
	{
		public enum SurpriseUnlockSource
		{
			Daily,
			QRCode
		}

		/// <summary>
		/// Prefix of the per-child setting that holds used QR codes; the current child ID is
		/// appended to it.
		/// </summary>
		private const string S_GUEST_QR_LIST = "guest_qr_list";
		/// <summary>
		/// Holds the day of year, as text, of the last daily unlock; it limits guests to one daily
		/// surprise per day.
		/// </summary>
		private const string S_LAST_DAILY_SUP_UNLOCK_DAY = "last_daily_sup_unlock";

		public override StoreType StoreType
		{ 
			get { return Flux.StoreType.SURPRISERY_STORE; }
		}

		public SurpriseryRenderState RenderState
		{
			get;
			private set;
		}

		public SurpriseryColletionState CollectionState
		{
			get;
			private set;
		}

		public SurpriseInfo SurpriseInfo
		{
			get;
			private set;
		}

		public SurpriseFamily CurrentFamily
		{
			get;
			private set;
		}

		public SupSelectedItem CurrentItem
		{
			get;
			private set;
		}

		public SurpriseItem SupItem
		{
			get;
			private set;
		}

		/// <summary>
		/// Catalog key of the item the next unlock applies to; it is 0 when no target is set.
		/// </summary>
		public int ItemToUnlock
		{
			get;
			private set;
		}

		/// <summary>
		/// Empty when the target is the daily surprise and holds the scanned code for a QR unlock;
		/// the unlock action uses this to tell the two apart.
		/// </summary>
		public string CodeToUnlock
		{
			get;
			set;
		}

		public string UnprocessedCodeToUnlock
		{
			get;
			set;
		}

		public DailyInfo DailyInfo
		{
			get;
			private set;
		}

		public DailyInfo QRInfo
		{
			get;
			private set;
		}

		public bool DailyUnlocked
		{
			get;
			private set;
		}

		public string ImageToUnlock
		{
			get;
			private set;
		}

		public SurpriseUnlockSource CurrentUnlockSource
		{
			get;
			private set;
		}

		public SurpriseUnlockSource PreviousUnlockSource
		{
			get;
			private set;
		}

		/// <summary>
		/// Scans the families in order and keeps the first one with the strictly highest unlock
		/// count; if no family has any unlocks, the first family is returned. With counts 2, 5, 5
		/// the second family wins.
		/// </summary>
		public SurpriseFamily FamilyWithMostUnlockedItems
		{
			get {

				int maxUnlokedCount = 0;
				int maxIndex = 0;
				for(int i = 0; i < SurpriseInfo.families.Count; ++i)
				{
					if(SurpriseInfo.families[i].unlockedCount > maxUnlokedCount)
					{
						maxUnlokedCount = SurpriseInfo.families[i].unlockedCount;
						maxIndex = i;
					}
				}

				return SurpriseInfo.families[maxIndex];
			}
		}

		public Dictionary<string, QRCode> UsedQRCodes
		{
			get;
			private set;
		}

		public bool SIUpToDate
		{
			get;
			private set;
		}

		public bool Initialized
		{
			get;
			private set;
		}

		int m_RetryUpdate = 0;

		private SurpriseryStore()
		{
			Initialize();
		}

		void Initialize()
		{
			m_RetryUpdate = 0;
			ItemToUnlock = 0;
			CodeToUnlock = string.Empty;
			GetUsedQR();
			FluxDispatcher.Instance.RegisterStore(this);
			RenderState = SurpriseryRenderState.COLLECTION;
			
			GetSurpriseData();
		}
		
		/// <summary>
		/// The instance is created when the class is first used, so the first access to Instance
		/// registers the store with the dispatcher and starts the catalog request.
		/// </summary>
		private static readonly SurpriseryStore m_Instance = new SurpriseryStore();
		
		public static SurpriseryStore Instance
		{
			get
			{
				return m_Instance;
			}
		}

		public bool IsDailySurpriseAvailable()
		{
			// Every condition must hold: the server has confirmed the catalog, a daily item is
			// loaded and not yet unlocked, the guest daily limit allows it, and the item is in the
			// catalog.
			if(!SIUpToDate) return false;
			bool daily_available = DailyInfo != null && !DailyUnlocked && SurpriseInfo != null;
			if(!daily_available) return false;
			if(!CanGuestGetDaily()) return false;
			
			if(IsDailySurprisePresentInCatalog())
			{
				return true;
			}
			Debug.LogWarning("Surprise with id " + ItemToUnlock + " not present in catalog");
			return false;
		}

		private bool CanGuestGetDaily()
		{
			if(UserManagerStore.Instance.CurrentUser.IsGuest)
			{
				// Only guests are limited here. The day-of-year number is compared as text, so a
				// stored "45" blocks the daily for the rest of day 45.
				string todaysDate = System.DateTime.Now.DayOfYear.ToString();
				string lastDatePlayed = DBManager.Instance.GetSetting(S_LAST_DAILY_SUP_UNLOCK_DAY, null);
				if(lastDatePlayed != null && todaysDate.Equals(lastDatePlayed))
				{
					return false;
				}
			}
			return true;
		}
		
		private bool IsDailySurprisePresentInCatalog ()
		{
			return SurpriseInfo.AllItemList.ContainsKey(ItemToUnlock);
		}
		
		public override void OnDispatch(FluxAction action)
		{
			this.Log("SurpriseryStore => ProcessAction() " + action.ActionType);
			switch(action.ActionType)
			{
				case FluxActionType.SUP_OPEN_COLLECTION:
				case FluxActionType.OPEN_SURPRISERY:
					m_RetryUpdate = 0;
					CurrentItem = null;
					RenderState = SurpriseryRenderState.COLLECTION;
					CollectionState = SurpriseryColletionState.VIEW_COLLECTION;
					EmitChanges();
					if(!SIUpToDate && m_RetryUpdate >= 5)
					{
						m_RetryUpdate = 0;
						GetSurpriseData();
					}
					break;
				case FluxActionType.SUP_SELECT_FAMILY:
					// Family selection and item views are ignored while an item view is open;
					// SUP_CLOSE_ITEM clears that view.
					if(CurrentItem != null) return;
					RenderState = SurpriseryRenderState.COLLECTION;
					CollectionState = SurpriseryColletionState.VIEW_COLLECTION;
					CurrentFamily = (SurpriseFamily)action.Payload;
					EmitChanges();
					break;
				case FluxActionType.SUP_VIEW_ITEM:
					if(CurrentItem != null) return;
					SupItem = null;
					RenderState = SurpriseryRenderState.COLLECTION;
					// The payload is either a selected item, which opens the item view, or a
					// progress entry, which keeps the collection view and focuses the family that
					// contains that item.
					CurrentItem = action.Payload as SupSelectedItem;
					if(CurrentItem != null)
					{
						CollectionState = SurpriseryColletionState.VIEW_ITEM;
					}
					else
					{
						SurpriseProgress progressItem = action.Payload as SurpriseProgress;
						CollectionState = SurpriseryColletionState.VIEW_COLLECTION;
						if(progressItem != null && SurpriseInfo.AllItemList.ContainsKey(progressItem.ID))
						{
							SupItem = SurpriseInfo.AllItemList[progressItem.ID];
							CurrentFamily = SupItem.Family;
						}
					}
					EmitChanges(new SurpriseryViewChanged());
					break;
				case FluxActionType.SUP_CLOSE_ITEM:
					RenderState = SurpriseryRenderState.COLLECTION;
					CollectionState = SurpriseryColletionState.VIEW_COLLECTION;
					SupItem = null;
					CurrentItem = null;
					EmitChanges(new SurpriseryViewChanged());
					break;
				case FluxActionType.SUP_OPEN_QRREADER:
					CodeToUnlock = string.Empty;
					RenderState = SurpriseryRenderState.QRREADER;
					EmitChanges(new QRViewOpened());
					break;
				case FluxActionType.SUP_UNLOCK_ITEM:
					RenderState = SurpriseryRenderState.COLLECTION;
					CollectionState = SurpriseryColletionState.VIEW_UNLOCKED;
					CurrentItem = null;
					
					// The payload pairs the unlocked item with an optional server list of unlocks;
					// a guest's unlock is stored under child ID -1.
					var data = (KeyValuePair<SurpriseItem, UnlockedSurpriseList>)action.Payload;
					SupItem = data.Key;
					PreviousUnlockSource = CurrentUnlockSource;
					if(SupItem != null)
					{
						CurrentFamily = SupItem.Family;
						DBManager.Instance.AddSurprise(UserManagerStore.Instance.CurrentUser.IsGuest ? -1 : UserManagerStore.Instance.CurrentChild.ChildID, SupItem.id);
						// The count and flag are updated in memory, so the collection view
						// reflects the unlock without reloading from the database.
						SupItem.Family.unlockedCount++;
						SupItem.unlocked = true;

						if(CurrentUnlockSource == SurpriseUnlockSource.Daily)
						{

							string todaysDate = System.DateTime.Now.DayOfYear.ToString();
							DBManager.Instance.AddSetting(S_LAST_DAILY_SUP_UNLOCK_DAY, todaysDate);
						}

						// No code means the unlock came from the daily surprise, which is then
						// used up until the daily is loaded again.
						if(string.IsNullOrEmpty(CodeToUnlock))
						{
							DailyInfo = null;
							DailyUnlocked = true;
						}
						else
						{
							// A QR unlock records the code and then makes the pending daily the
							// target again, if one exists. The event below is built after this
							// reset, so it carries the daily's ID or 0, with an empty code.
							if(!UsedQRCodes.ContainsKey(CodeToUnlock))
							{
								AddUserQR(CodeToUnlock, ItemToUnlock);
							}
							ItemToUnlock = 0;
							CodeToUnlock = string.Empty;
							if(DailyInfo != null)
							{
								CurrentUnlockSource = SurpriseUnlockSource.Daily;
								ItemToUnlock = Int32.Parse(DailyInfo.id);
								this.Log("Item to unlock: " + ItemToUnlock + " " + DailyInfo.imageDetail);
							}
						}
						// UpdateSurprises sets the family counts to zero, so SetChildUnlocks must
						// follow to rebuild them from the database.
						if(data.Value != null)
						{
							UpdateSurprises(data.Value);
							SetChildUnlocks();
						}
						EmitChanges(new SurpriseUnlocked { IDUnlocked = ItemToUnlock, UnlockCode = CodeToUnlock });
					}
					break;
				case FluxActionType.SUP_PROCESS_QR:
					var payload = (UnlockQRCodeAction)action.Payload;
					ItemToUnlock = payload.QRCodeIndex;
					CodeToUnlock = payload.ProcessedQRCode;
					UnprocessedCodeToUnlock = payload.UnprocessedQRCode;
					// QRCodeIndex must be a key in the catalog; the lookup throws for an unknown
					// key.
					ImageToUnlock = SurpriseInfo.AllItemList[ItemToUnlock].imageDetail;
					CurrentUnlockSource = SurpriseUnlockSource.QRCode;
					EmitChanges();
					break;
				case FluxActionType.SUP_UPDATE_SUPS:
					UpdateSurprises((UnlockedSurpriseList)action.Payload);
					SetChildUnlocks();
					EmitChanges(new SurpriseryDataUpdated());
					break;
				case FluxActionType.USR_DO_LOGIN:
				case FluxActionType.USR_DO_LOGOUT:
				case FluxActionType.USR_COUNTRY_CHANGED:
					CurrentFamily = null;
					// A user or country change drops the cached catalog and asks for the full
					// catalog with timestamp "0". It then reloads the used codes and the daily for
					// the new user.
					GetSurpriseData(true);
					GetUsedQR();
					GetDaily();
					break;
				case FluxActionType.USR_SET_ACTIVE_CHILD:
					SetChildUnlocks();
					GetUsedQR();
					GetDaily();
					break;
				case FluxActionType.INTERNET_AVAILABILITY_CHANGED:
					if(InternetChecker.Instance.HasInternet)
					{
						GetSurpriseData();
					}
					break;
				default: break;
			}
		}


		private IEnumerator Retry(bool countryChanged = false, bool overrideDownload = false)
		{
			// Skips the retry when another request has already brought the catalog up to date.
			if(SIUpToDate)
				yield break;        
			yield return new WaitForSeconds(5);
			GetSurpriseData(countryChanged, overrideDownload);
		}

		/// <summary>
		/// Sends the stored catalog's timestamp, or "0" when there is no stored catalog, the
		/// country changed or overrideDownload is set. If no catalog is loaded, the cached one for
		/// the country is parsed first, so the collection works before the request returns. On
		/// failure the request is repeated after five seconds, for as long as the catalog is not up
		/// to date.
		/// </summary>
		public void GetSurpriseData(bool countryChanged = false, bool overrideDownload = false)
		{
			if(countryChanged)
			{
				SurpriseInfo = null;
			}
			var timestamp = "0";
			var parser = new SurpriseParser();
			if(!overrideDownload)
			{
				if(SurpriseInfo == null && !countryChanged)
				{
					var catalog = DBManager.Instance.GetSupCatalog(UserManagerStore.Instance.CurrentUser.CountryID);
					if(catalog != null)
					{
						SurpriseInfo = parser.Parse(catalog.Json);
						SetChildUnlocks();
						Initialized = true;
					}
				}
				if(SurpriseInfo != null && !countryChanged)
				{
					timestamp = SurpriseInfo.timestamp;
				}
			}

			var request = new SvGetSurpriseryCatalog(UserManagerStore.Instance.CurrentUser.Locale.ToString(),
			                                        UserManagerStore.Instance.CurrentUser.CountryID, timestamp);
			new DataFetcher<SurpriseInfo>().Fetch(request, parser, SetSurpriseInfo, () =>
			                                      {
				Debug.LogError("Failed to get surprise data, trying again...");
				Singleton<CoroutineHelper>.Instance.StartCoroutine(Retry(countryChanged, overrideDownload));
				
			});
		}

		private void SetSurpriseInfo(IParse<SurpriseInfo> supInfo)
		{
			// An empty or failed parse keeps the current catalog, but SIUpToDate is still set,
			// which stops pending retries.
			if(supInfo.Result != null && supInfo.Result.AllItemList.Count > 0)
			{
				SurpriseInfo = supInfo.Result;
				// The raw JSON is cached per country, so the next GetSurpriseData call can parse
				// it without waiting for a request.
				DBManager.Instance.UpdateSupCatalog(UserManagerStore.Instance.CurrentUser.CountryID, supInfo.Json);
			}
			SIUpToDate = true;
			if(SurpriseInfo != null)
			{
				Initialized = true;
				SetChildUnlocks();
				GetDaily();
			}
		}

		private void OnSurpriseFetchFailure()
		{
			m_RetryUpdate++;
			if(m_RetryUpdate < 5)
			{
				GetSurpriseData();
			}
			else
			{
				if(SurpriseInfo != null)
				{
					SetChildUnlocks();
				}
				EmitChanges();
			}
		}

		/// <summary>
		/// Rebuilds unlock flags and per-family counts from the database unlocks of the current
		/// child, or of ID -1 for a guest. Every item is reset, so items missing from the list end
		/// up locked.
		/// </summary>
		private void SetChildUnlocks()
		{
			if(SurpriseInfo != null)
			{
				int selectedChildId = -1;
				if(!UserManagerStore.Instance.CurrentUser.IsGuest)
				{
					selectedChildId = UserManagerStore.Instance.CurrentChild.ChildID;
				}
				
				var unlockedSup = DBManager.Instance.GetSurprises(selectedChildId);
				foreach(var fam in SurpriseInfo.families)
				{
					fam.unlockedCount = 0;
				}
				foreach(KeyValuePair<int, SurpriseItem> item in SurpriseInfo.AllItemList)
				{
					if(unlockedSup.Contains(item.Key))
					{
						item.Value.Family.unlockedCount++;
						item.Value.unlocked = true;
					}
					else
					{
						item.Value.unlocked = false;
					}
				}
			}
		}

		private void TestUnlock()
		{
			List<KeyValuePair<int, SurpriseItem>> lockedItems = Instance.SurpriseInfo.AllItemList.ToList().FindAll( item => !item.Value.unlocked  );
			foreach(var item in lockedItems)
			{
				if(UnityEngine.Random.Range(0.0f, 1.0f) > 0.3f)
				{
					item.Value.unlocked = true;
				}
			}
		}

		private void UpdateSurprises(UnlockedSurpriseList uSup)
		{
			if(uSup.unlockedSurprise != null)
			{
				foreach(var fam in SurpriseInfo.families)
				{
					fam.unlockedCount = 0;
				}
				for (int i = 0; i < uSup.unlockedSurprise.Count; i++) 
				{
					int supID;
					// IDs that are not numbers are skipped; the others are written under the
					// current child's ID.
					if(Int32.TryParse(uSup.unlockedSurprise[i],out supID))
					{
						DBManager.Instance.AddSurprise(UserManagerStore.Instance.CurrentChild.ChildID, supID);
					}
				}
			}
			DBManager.Instance.FlushRequests();
		}

		private void GetUsedQR()
		{
			if(UsedQRCodes == null)
			{
				UsedQRCodes = new Dictionary<string, QRCode>();
			}
			else
			{
				UsedQRCodes.Clear();
			}

			// Each used code is stored as "code,itemID,ticks" and the entries are joined by ';',
			// so "a,7,100;b,9,200" loads two entries keyed "a" and "b".
			string key = S_GUEST_QR_LIST + UserManagerStore.Instance.CurrentChild.ChildID;
			var qrSetting = DBManager.Instance.GetSetting(key);
			if(qrSetting != null)
			{
				var setting = qrSetting.Value;
				string[] qrInfo = setting.Split(';');
				for(int i = 0; i < qrInfo.Length; ++i)
				{
					string[] vals = qrInfo[i].Split(',');
					UsedQRCodes.Add(vals[0], 
					                new QRCode() { Code = vals[0],
						ID = int.Parse(vals[1]),
						Timestamp = long.Parse(vals[2])
					});
				}
			}
		}

		private void AddUserQR(string code, int supID)
		{
			string key = S_GUEST_QR_LIST + UserManagerStore.Instance.CurrentChild.ChildID;
			// Dictionary.Add throws for a code that is already present, which is why the unlock
			// action checks UsedQRCodes first.
			UsedQRCodes.Add(code,
			                 new QRCode() { Code = code,
							   ID = supID,
							   Timestamp = System.DateTime.Now.Ticks
			});
			
			var qrSetting = DBManager.Instance.GetSetting(key);
			string val = string.Empty;
			if(qrSetting != null)
			{
				val = qrSetting.Value;
			}
			
			if(!string.IsNullOrEmpty(val))
			{
				val += ";";
			}
			// Appends to the stored text instead of rewriting it from the dictionary; the
			// separator is added only when earlier entries exist.
			val += code + "," + supID + "," + System.DateTime.Now.Ticks;
			DBManager.Instance.AddSetting(key, val);
		}

		private void GetDaily()
		{
			// The daily is cleared first and only becomes available again after its texture loads
			// in GetDailyTexture, so the emit at the end reports no daily yet.
			DailyUnlocked = false;
			DailyInfo = null;

			if(UserManagerStore.Instance.CurrentUser.IsGuest)
			{
				if(SurpriseInfo == null) return;

				// Guests get a random locked item picked on the device, at most once per day of
				// year; when no items are left locked there is no daily.
				List<KeyValuePair<int, SurpriseItem>> lockedItems = SurpriseInfo.AllItemList.ToList().FindAll( x => !x.Value.unlocked  );

				if(lockedItems.Count == 0) return;

				string todaysDate = System.DateTime.Now.DayOfYear.ToString();
				string lastDatePlayed = DBManager.Instance.GetSetting(S_LAST_DAILY_SUP_UNLOCK_DAY, null);
				if(string.IsNullOrEmpty(lastDatePlayed) || 
				   !todaysDate.Equals(lastDatePlayed))
				{
					int randomItemIndex = UnityEngine.Random.Range(0, lockedItems.Count);
					
					KeyValuePair<int, SurpriseItem> randomItem = lockedItems[randomItemIndex];
					SurpriseItem item = randomItem.Value;
					DailyInfo dinfo = new DailyInfo();
					dinfo.id = item.id.ToString();
					dinfo.description = item.description;
					dinfo.image = item.image;
					dinfo.imageDetail = item.imageDetail;
					dinfo.lastUpdate = item.lastUpdate;
					dinfo.title = item.title;
					GetDailyTexture(dinfo);
				}
			}
			else
			{
				// Registered users get the daily from the server, with a new attempt 60 seconds
				// after a failure.
				var parser = new DailyInfoParser();
				var request = new SvGetDaily(UserManagerStore.Instance.CurrentUser.Locale.ToString());
				new DataFetcher<DailyInfo>().Fetch(request, parser, (dinfo) =>
				                                   {
					GetDailyTexture(dinfo.Result);
				},
				                                () => 
				                                   { 
					CoroutineHelper.Run(OnDailyFetchFailure());
				});
			}
			EmitChanges();
		}
		
		private void GetDailyTexture(DailyInfo dInfo)
		{
			CacheManager.Instance.LoadResource(dInfo.imageDetail, ResourceType.TEXTURE, (id2, resource2) => 
			{
				// All of this is set only when the texture arrives. It also clears any scanned
				// code, which makes the daily the current target; an ID that does not parse gives
				// target 0.
				DailyUnlocked = false;
				CodeToUnlock = string.Empty;
				DailyInfo = dInfo; 
				DailyInfo.texture = resource2 as Texture2D;
				CurrentUnlockSource = SurpriseUnlockSource.Daily;
				int supId = 0;
				if(DailyInfo != null)
				{
					int.TryParse(DailyInfo.id, out supId);
				}
				ItemToUnlock = supId;
				EmitChanges(new DailySurpriseEvent {
					DailyInfo = dInfo
				});
			}, (id2) => 
			{
				Debug.LogError("Failed to download daily texture.");
			}, null, false);
		}
		
		private IEnumerator OnDailyTexFetchFailure(DailyInfo dInfo)
		{
			yield return new WaitForSeconds(60);
			GetDailyTexture(dInfo);
		}
		
		private IEnumerator OnDailyFetchFailure()
		{
			yield return new WaitForSeconds(60);
			GetDaily();
		}
	}

	public class QRViewOpened : IFluxEvent
	{
	}

	public class SurpriseryViewChanged : IFluxEvent
	{
	}

	public class SurpriseryDataUpdated : IFluxEvent
	{
	}

	public class SurpriseUnlocked : IFluxEvent
	{
		public int IDUnlocked;
		public string UnlockCode;
	}

	public class DailySurpriseEvent : IFluxEvent
	{
		public DailyInfo DailyInfo;
	}
}
