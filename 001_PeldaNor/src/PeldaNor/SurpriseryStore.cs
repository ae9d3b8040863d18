/*
 * Keeps the surprise catalog, which items the current child has unlocked, the daily surprise and
 * the recently used QR codes, and drives the collection, machine and QR reader views through Flux
 * actions. Initialize and the catalog actions call GetSurpriseData, which first loads a cached
 * catalog JSON from the local DB and then asks the server. A successful answer goes to
 * SetSurpriseInfo, which rebuilds unlock flags with SetChildUnlocks, picks a daily with GetDaily
 * and, for signed-in users, merges server unlocks. Failed catalog and daily fetches retry through
 * coroutines, 5 seconds apart, and stop after the sixth failure in a row. Unlocks, the last daily
 * day and the QR list are all persisted through DBManager.
 */
using System.Collections.Generic;
using FluxUnity;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Linq;
using PeldaNor.Cache;
using UnityEngine;
using SurpriseryRenderState = Flux.SurpriseryRenderState;
using SurpriseryColletionState = Flux.SurpriseryColletionState;

namespace PeldaNor
{
	public class SurpriseryStore : FluxUnity.FluxBaseStore<SurpriseryStore>
	{
		public override int FluxStoreID => 4;

		/// <summary>
		/// Prefix of the setting key, followed by the current child's ID. The stored value is a
		/// list of "code,ticks;" pairs written by AddUserQR and read by GetUsedQR.
		/// </summary>
		private const string S_GUEST_QR_LIST = "guest_qr_list";
		/// <summary>
		/// Holds DateTime.Now.DayOfYear as a string, without the year, written when a daily
		/// surprise is unlocked.
		/// </summary>
		private const string S_LAST_DAILY_SUP_UNLOCK_DAY = "last_daily_sup_unlock";
		/// <summary>
		/// Consecutive catalog fetch failures, checked by Retry. It is reset by Initialize, by
		/// SetSurpriseInfo and when the collection is opened.
		/// </summary>
		private int _surpriseryUpdateTimesFailed;
		/// <summary>
		/// Consecutive daily fetch failures, checked by OnDailyFetchFailure and reset once a daily
		/// with a numeric id reaches OnDailySurpriseFetched.
		/// </summary>
		private int _dailySurpriseCheckTimesFailed;
		public SurpriseryRenderState RenderState { get; private set; }
		public SurpriseryColletionState CollectionState { get; private set; }
		public enum SurpriseUnlockSource
		{
			Daily,
			QRCode,
		}

		public override FluxUnity.IFluxDispatcher Dispatcher => FluxUnity.FluxDispatcher<MKDispatcher>.Instance;

		public SurpriseInfo SurpriseInfo { get; private set; }
		public SurpriseFamily CurrentFamily { get; private set; }
		public SupSelectedItem CurrentItem { get; private set; }
		public SurpriseItem SupItem { get; private set; }
		/// <summary>
		/// Surprise ID the next unlock will target, from the daily or from a processed QR code. It
		/// is set to 0 after a QR unlock when no daily is pending.
		/// </summary>
		public int ItemToUnlock { get; private set; } = 0;
		/// <summary>
		/// An empty value marks the pending unlock as the daily one; MK_SUP_UNLOCK_ITEM relies on
		/// this to choose its branch.
		/// </summary>
		public string CodeToUnlock { get; set; }
		public string UnprocessedCodeToUnlock { get; set; }
		public DailyInfo DailyInfo { get; private set; }
		public DailyInfo QRInfo { get; private set; }
		/// <summary>
		/// True once the daily has been claimed or the server reports it as already received.
		/// IsDailySurpriseAvailable then returns false.
		/// </summary>
		public bool DailyUnlocked { get; private set; } = false;
		public string ImageToUnlock { get; private set; }
		public SurpriseUnlockSource CurrentUnlockSource { get; private set; }
		public SurpriseUnlockSource PreviousUnlockSource { get; private set; }

		/// <summary>
		/// Uses a strict comparison, so ties keep the earliest family. If every count is 0 it
		/// returns family 0. Example: counts [2, 5, 5] give index 1. At least one family is
		/// expected.
		/// </summary>
		public SurpriseFamily FamilyWithMostUnlockedItems
		{
			get
			{
				int mostUnlockedItemsOnFamily = 0;
				int indexWithMostUnlockedItems = 0;
				for (int i = 0; i < SurpriseInfo.families.Count; i++)
				{
					if (SurpriseInfo.families[i].unlockedCount > mostUnlockedItemsOnFamily)
					{
						mostUnlockedItemsOnFamily = SurpriseInfo.families[i].unlockedCount;
						indexWithMostUnlockedItems = i;
					}
				}

				return SurpriseInfo.families[indexWithMostUnlockedItems];
			}
		}

		/// <summary>
		/// Maps each used code to the DateTime.Now ticks of its use. GetUsedQR drops entries older
		/// than 24 hours when loading.
		/// </summary>
		public Dictionary<string, long> UsedQRCodes { get; private set; }
		/// <summary>
		/// Set only when a server catalog response arrives, even an empty one. Until then no daily
		/// surprise is offered.
		/// </summary>
		public bool SIUpToDate { get; private set; } = false;

		public bool Initialized { get; private set; }

		/// <summary>
		/// The QR list is loaded before the catalog fetch starts, so UsedQRCodes exists before any
		/// unlock action touches it.
		/// </summary>
		public override void Initialize()
		{
			_surpriseryUpdateTimesFailed = 0;
			ItemToUnlock = 0;
			CodeToUnlock = "";
			GetUsedQR();
			RenderState = SurpriseryRenderState.COLLECTION;
			GetSurpriseData();
		}

		/// <summary>
		/// Returns null both when the catalog is not loaded and when the item ID has no link. Only
		/// the first case is reported.
		/// </summary>
		public SurpriseContentLink GetSurpriseLinkedToCatalogItem(string itemId)
		{
			if (SurpriseInfo == null)
			{
				OnSurpriseLinkFailedToBeCheckedBecauseSurpriseInfoIsNull();
				return default;
			}
			var surpriseLinksToCatalogItem = SurpriseInfo.SurpriseLinkedToCatalogItem;
			return surpriseLinksToCatalogItem.ContainsKey(itemId) ? surpriseLinksToCatalogItem[itemId] : null;
		}

		private void OnSurpriseLinkFailedToBeCheckedBecauseSurpriseInfoIsNull()
		{
			// Offline, a missing catalog is not recorded as an exception.
			if (UnitySingleton<InternetChecker>.Instance.HasInternet)
			{
				CrashlyticsThreadSafe.RecordCustomException("Failed to check if drawing is linked to a surprise", "Surprise info is null", new System.Diagnostics.StackTrace());
			}
		}

		public SurpriseContentLink GetSurpriseLinkedToDrawing(string drawingName)
		{
			if (SurpriseInfo == null)
			{
				OnSurpriseLinkFailedToBeCheckedBecauseSurpriseInfoIsNull();
				return default;
			}
			var surpriseLinksToDrawings = SurpriseInfo.SurpriseLinkedToInternalDrawing;
			return surpriseLinksToDrawings.ContainsKey(drawingName) ? surpriseLinksToDrawings[drawingName] : null;
		}

		/// <summary>
		/// Every condition must hold: a server catalog has arrived, a daily is set and not yet
		/// claimed, a guest has not unlocked one today, and its ID exists in the catalog.
		/// </summary>
		public bool IsDailySurpriseAvailable()
		{
			if(!SIUpToDate)
				return false;

			if (DailyInfo == null || DailyUnlocked || SurpriseInfo == null)
				return false;

			if(!CanGuestGetDaily())
				return false;

			if (IsDailySurprisePresentInCatalog())
			{
				return true;
			}
			
			Debug.LogWarning($"Surprise with id {ItemToUnlock} not present in catalog");
			return false;
		}

		/// <summary>
		/// Only guests are limited here. Signed-in users get their once-a-day limit through
		/// DailyUnlocked, from the server's daily answer.
		/// </summary>
		private bool CanGuestGetDaily()
		{
			if (UserManagerStore.Instance.CurrentUser.IsGuest)
			{
				string day = System.DateTime.Now.DayOfYear.ToString();
				string last_sup_unlock_day = UnitySingleton<DBManager>.Instance.GetSetting(S_LAST_DAILY_SUP_UNLOCK_DAY, null);
				// Example: today is day 200 and the stored value is "200", so this returns false.
				// Any other stored day, or none, allows the daily.
				if (last_sup_unlock_day != null && day.Equals(last_sup_unlock_day))
					return false;
			}
			return true;
		}

		private bool IsDailySurprisePresentInCatalog()
		{
			return SurpriseInfo.AllItemList.ContainsKey(ItemToUnlock);
		}

		public override void OnDispatch(IFluxAction action)
		{
			// Opening the collection returns to the item view if an item was still open. It resets
			// the retry counter, emits the new state at once and only then refetches the catalog.
			if (action is MK_SUP_SETUP || action is MK_SUP_OPEN_COLLECTION)
			{
				RenderState = SurpriseryRenderState.COLLECTION;
				UnitySingleton<ContentManager>.Instance.GetPayload(ContentType.Surprisery);

				if (CurrentItem != null)
					CollectionState = SurpriseryColletionState.VIEW_ITEM;
				else
					CollectionState = SurpriseryColletionState.VIEW_COLLECTION;

				_surpriseryUpdateTimesFailed = 0;
				EmitChanges();
				GetSurpriseData();
			}
			else if (action is MK_SUP_MACHINE_SETUP)
			{
				RenderState = SurpriseryRenderState.MACHINE;
			}
			else if (action is MK_SUP_SELECT_FAMILY)
			{
				// Family selection is ignored while an item is open; MK_SUP_CLOSE_ITEM clears
				// CurrentItem first.
				if (CurrentItem != null)
					return;

				RenderState = SurpriseryRenderState.COLLECTION;

				CollectionState = SurpriseryColletionState.VIEW_COLLECTION;

				CurrentFamily = ((MK_SUP_SELECT_FAMILY)action).SurpriseFamily;
				EmitChanges();
			}
			else if (action is MK_SUP_VIEW_ITEM)
			{
				if (CurrentItem != null)
					return;

				SupItem = null;
				RenderState = SurpriseryRenderState.COLLECTION;

				CurrentItem = ((MK_SUP_VIEW_ITEM)action).SupSelectedItem;

				// A view action with no selected item but a SurpriseProgress shows the collection
				// with that surprise as SupItem and its family as current. This path expects
				// SurpriseInfo to be loaded.
				if (CurrentItem != null)
				{
					CollectionState = SurpriseryColletionState.VIEW_ITEM;
				}
				else
				{
					var surpriseProgress = ((MK_SUP_VIEW_ITEM)action).SurpriseProgress;
					CollectionState = SurpriseryColletionState.VIEW_COLLECTION;
					if (surpriseProgress != null && SurpriseInfo.AllItemList.ContainsKey(surpriseProgress.ID))
					{
						SupItem = SurpriseInfo.AllItemList[surpriseProgress.ID];
						CurrentFamily = SupItem.Family;
					}
				}

				EmitChanges(new SurpriseryViewChanged());
			}
			else if (action is MK_SUP_CLOSE_ITEM)
			{
				RenderState = SurpriseryRenderState.COLLECTION;

				CollectionState = SurpriseryColletionState.VIEW_COLLECTION;
				SupItem = null;

				CurrentItem = null;
				EmitChanges(new SurpriseryViewChanged());
			}
			else if (action is MK_SUP_OPEN_QRREADER)
			{
				CodeToUnlock = "";
				RenderState = SurpriseryRenderState.QRREADER;

				EmitChanges(new QRViewOpened());
			}
			else if (action is MK_SUP_UNLOCK_ITEM)
			{
				MK_SUP_UNLOCK_ITEM act = (action as MK_SUP_UNLOCK_ITEM);

				RenderState = SurpriseryRenderState.COLLECTION;
				CollectionState = SurpriseryColletionState.VIEW_UNLOCKED;

				CurrentItem = null;

				SupItem = act.SurpriseItem;
				// The old source is saved before the QR branch below can switch
				// CurrentUnlockSource to Daily.
				PreviousUnlockSource = CurrentUnlockSource;

				if (SupItem != null)
				{
					CurrentFamily = SupItem.Family;

					// Unlocks are stored under the same ID that SetChildUnlocks reads them by:
					// child ID, or -1 for guests.
					UnitySingleton<DBManager>.Instance.AddSurprise(UserManagerStore.Instance.CurrentUser.IsGuest ? -1 : UserManagerStore.Instance.CurrentChild.ChildID, SupItem.id);
					// Counts and flags are updated in memory right away, so the view does not need
					// a full SetChildUnlocks pass.
					SupItem.Family.unlockedCount++;
					SupItem.unlocked = true;

					// Recording the day here is what makes CanGuestGetDaily and GetDaily refuse a
					// second daily on the same day.
					if (CurrentUnlockSource == SurpriseUnlockSource.Daily)
					{
						int day = System.DateTime.Now.DayOfYear;
						string day_str = day.ToString();
						UnitySingleton<DBManager>.Instance.AddSetting(S_LAST_DAILY_SUP_UNLOCK_DAY, day_str);
					}

					// An empty code means the daily was just unlocked, so it is cleared and marked
					// claimed. Otherwise a QR unlock happened: the code is stored, the pending
					// unlock is reset and, if a daily is still waiting, it becomes the next
					// target.
					if (string.IsNullOrEmpty(CodeToUnlock))
					{
						DailyInfo = null;
						DailyUnlocked = true;
					}
					else
					{
						if (!UsedQRCodes.ContainsKey(CodeToUnlock))
							AddUserQR(CodeToUnlock);

						// Look for next surprise to unlock
						ItemToUnlock = 0;
						CodeToUnlock = "";

						// Suprise del dia
						if (DailyInfo != null)
						{
							CurrentUnlockSource = SurpriseUnlockSource.Daily;
							// DailyInfo only gets set in OnDailySurpriseFetched after its id has
							// parsed, or after it was replaced by a catalog ID, so this parse has
							// a numeric string.
							ItemToUnlock = int.Parse(DailyInfo.id);
							this.Log($"Item to unlock: {ItemToUnlock} {DailyInfo.imageDetail}");
						}
					}

					// When the action carries a server list, it is merged into the DB and the
					// counts are rebuilt from it, replacing the increments above.
					if (act.UnlockedSurpriseList != null)
					{
						UpdateSurprises(act.UnlockedSurpriseList);
						SetChildUnlocks();
					}

					// The event carries the state after the unlock, not the ID just unlocked.
					// After a QR unlock that is the pending daily ID or 0 with an empty code.
					// After a daily unlock it is the daily's ID.
					EmitChanges(new SurpriseUnlocked() { IDUnlocked = ItemToUnlock, UnlockCode = CodeToUnlock });
				}
			}
			else if (action is MK_SUP_PROCESS_QR)
			{
				// QRCodeIndex must be a key of the loaded catalog, because the image lookup uses
				// the indexer directly.
				var unlockqrcodeaction = (action as MK_SUP_PROCESS_QR).UnlockQRCodeAction;
				ItemToUnlock = unlockqrcodeaction.QRCodeIndex;
				CodeToUnlock = unlockqrcodeaction.ProcessedQRCode;
				UnprocessedCodeToUnlock = unlockqrcodeaction.UnprocessedQRCode;
				ImageToUnlock = SurpriseInfo.AllItemList[ItemToUnlock].imageDetail;
				CurrentUnlockSource = SurpriseUnlockSource.QRCode;

				EmitChanges();
			}
			else if (action is MKUserCountryChanged || action is MKUserDoLogin || action is MKUserDoLogout || action is MK_USR_UPD_GUEST_COUNTRY)
			{
				// Any user or country change drops the in-memory catalog and refetches with
				// timestamp "0". Since these actions can change the current child, the QR list is
				// reloaded too.
				CurrentFamily = null;
				GetSurpriseData(countryChanged: true);
				GetUsedQR();
			}
			else if (action is MK_USR_SET_ACTIVE_CHILD)
			{
				// Unlock flags, the QR list and the daily are all tied to the child, so all three
				// are rebuilt for the new one.
				SetChildUnlocks();
				GetUsedQR();
				GetDaily();
			}
			else if (action is MKInternetAvailabilityChanged)
			{
				// Only a switch to online triggers a refetch.
				if (UnitySingleton<InternetChecker>.Instance.HasInternet)
					GetSurpriseData();
			}
			else if (action is RegisterExternalQR)
			{
				RegisterExternalQR qrAction = (RegisterExternalQR) action;
				// Empty codes and codes already in the list are ignored, so their stored time is
				// not refreshed.
				if (!string.IsNullOrEmpty(qrAction.UnlockCode) && !UsedQRCodes.ContainsKey(qrAction.UnlockCode))
					AddUserQR(qrAction.UnlockCode);
			}
		}

		/// <summary>
		/// Stops early if a catalog has arrived meanwhile. Failure counts 1 to 5 wait 5 seconds and
		/// fetch again; the sixth stops retrying.
		/// </summary>
		private IEnumerator Retry(bool countryChanged = false, bool overrideDownload = false)
		{
			if (SIUpToDate)
				yield break;

			_surpriseryUpdateTimesFailed++;
			if (_surpriseryUpdateTimesFailed > 5)
				yield break;

			yield return new WaitForSeconds(5f);
			GetSurpriseData(countryChanged, overrideDownload);
		}

		/// <summary>
		/// With countryChanged, the catalog is cleared and the DB cache skipped. With
		/// overrideDownload, the cache and the timestamp are skipped. Either way the request sends
		/// timestamp "0"; otherwise it sends the timestamp of the catalog held or loaded from the
		/// DB.
		/// </summary>
		public void GetSurpriseData(bool countryChanged = false, bool overrideDownload = false)
		{
			CrashlyticsThreadSafe.Log($"Surprisery: GetSurpriseData called -> {countryChanged}");

			if (countryChanged)
				SurpriseInfo = null;
			string timestamp = "0";
			SurpriseParser parser = new SurpriseParser();

			if (!overrideDownload)
			{
				if (SurpriseInfo == null && !countryChanged)
				{
					DBSupCatalog db_sup = UnitySingleton<DBManager>.Instance.GetSupCatalog(UserManagerStore.Instance.CurrentUser.CountryID);

					if (db_sup != null)
					{
						CrashlyticsThreadSafe.Log("Surprisery: Surprisery info exists in DB, fetching it");
						SurpriseInfo = parser.Parse(db_sup.Json);
						SetChildUnlocks();
						Initialized = true;
					}
				}

				// If we already have sup catalog sets its timestamp
				if (SurpriseInfo != null && !countryChanged)
					timestamp = SurpriseInfo.timestamp;
			}

			SvGetSurpriseryCatalog req = new SvGetSurpriseryCatalog(
				UserManagerStore.Instance.CurrentUser.Locale.ToString(),
				UserManagerStore.Instance.CurrentUser.CountryID,
				timestamp);

			// On success the result goes to SetSurpriseInfo. On failure a Retry coroutine runs
			// with the same flags.
			new DataFetcher<SurpriseInfo>().Fetch(req, parser, SetSurpriseInfo, () =>
			{
				CrashlyticsThreadSafe.LogError("Failed to get surprisery catalog, trying again...");
				UnitySingleton<CoroutineHelper>.Instance.StartCoroutine(Retry(countryChanged, overrideDownload));
			});
		}

		/// <summary>
		/// A result with items replaces the catalog and caches its raw JSON per country. A null or
		/// empty result keeps whatever catalog was already loaded, and the follow-up steps still
		/// run on it.
		/// </summary>
		private void SetSurpriseInfo(IParse<SurpriseInfo> supInfo)
		{
			SIUpToDate = true;

			_surpriseryUpdateTimesFailed = 0;

			if (supInfo.Result != null && supInfo.Result.AllItemList.Count > 0)
			{
				CrashlyticsThreadSafe.Log("Surprisery: Surprisery info fetched from server, number of surprises = " + supInfo.Result.AllItemList.Count);
				SurpriseInfo = supInfo.Result;
				UnitySingleton<DBManager>.Instance.UpdateSupCatalog(UserManagerStore.Instance.CurrentUser.CountryID, supInfo.Json);
			}
			else if (supInfo.Result == null)
			{
				CrashlyticsThreadSafe.Log("Surprisery: ERROR - SetSurpriseInfo was called with a supInfo.Result = null");
			}

			if (SurpriseInfo != null)
			{
				Initialized = true;
				SetChildUnlocks();
				GetDaily();

				// Guest unlocks exist only in the local DB, so only signed-in users ask the server
				// for theirs.
				if (!UserManagerStore.Instance.CurrentUser.IsGuest)
					GetUserUnlockedSurpriseList();
			}
		}

		/// <summary>
		/// Rebuilds from the DB under the child ID, or -1 for guests. Example: the DB holds [3, 7],
		/// items 3 and 7 are in family A and item 9 is in family B, giving A = 2, B = 0, and item 9
		/// locked.
		/// </summary>
		private void SetChildUnlocks()
		{
			if (SurpriseInfo != null)
			{
				// We're using child ID = -1 for guest  
				int child_id = -1;
				if (!UserManagerStore.Instance.CurrentUser.IsGuest)
				{
					child_id = UserManagerStore.Instance.CurrentChild.ChildID;
				}
				List<int> unlocks = UnitySingleton<DBManager>.Instance.GetSurprises(child_id);

				foreach (var fam in SurpriseInfo.families)
				{
					fam.unlockedCount = 0;
				}

				foreach (KeyValuePair<int, SurpriseItem> p in SurpriseInfo.AllItemList)
				{
					if (unlocks.Contains(p.Key))
					{
						p.Value.Family.unlockedCount++;
						p.Value.unlocked = true;
					}
					else
					{
						p.Value.unlocked = false;
					}
				}
			}
		}

		/// <summary>
		/// Marks each locked item unlocked when a random value in [0, 1] exceeds 0.3. This changes
		/// flags in memory only, without family counts or the DB.
		/// </summary>
		private void TestUnlock()
		{
			var all = SurpriseryStore.Instance.SurpriseInfo.AllItemList.ToList().FindAll(item => !item.Value.unlocked);
			foreach (KeyValuePair<int, SurpriseItem> p in all)
			{
				if (UnityEngine.Random.Range(0f, 1f) > 0.3f)
				{
					p.Value.unlocked = true;
				}
			}
		}

		/// <summary>
		/// Only zeroes the family counts and writes each numeric ID to the DB under the current
		/// child's ID; non-numeric entries are skipped. Callers run SetChildUnlocks afterwards to
		/// restore the counts. The DB is flushed even when the list is null.
		/// </summary>
		private void UpdateSurprises(UnlockedSurpriseList uSup)
		{
			if (uSup != null && uSup.unlockedSurprise != null)
			{
				foreach (SurpriseFamily f in SurpriseInfo.families)
				{
					f.unlockedCount = 0;
				}

				for (int i = 0; i < uSup.unlockedSurprise.Count; i++)
				{
					int id;
					if (int.TryParse(uSup.unlockedSurprise[i], out id))
					{
						UnitySingleton<DBManager>.Instance.AddSurprise(UserManagerStore.Instance.CurrentChild.ChildID, id);
					}
				}
			}

			UnitySingleton<DBManager>.Instance.FlushRequests();
		}

		/// <summary>
		/// Parses "code,ticks;" pairs and keeps codes used within the last 24 hours. An entry
		/// without exactly two parts stops the parse. A parse error or a duplicate code throws, is
		/// swallowed, and leaves only the entries read so far.
		/// </summary>
		private void GetUsedQR()
		{
			try
			{
				if (UsedQRCodes == null)
					UsedQRCodes = new Dictionary<string, long>();
				else
					UsedQRCodes.Clear();

				string qr_key = S_GUEST_QR_LIST + UserManagerStore.Instance.CurrentChild.ChildID;

				Setting s = UnitySingleton<DBManager>.Instance.GetSetting(qr_key);
				if (s != null)
				{
					string[] codes = s.Value.Split(';');

					for (int i = 0; i < codes.Length; i++)
					{
						if (!string.IsNullOrEmpty(codes[i]))
						{
							string[] values = codes[i].Split(',');

							if (values.Length != 2)
								return;

							DateTime time = new DateTime(long.Parse(values[1]));

							if ((DateTime.Now - time) > TimeSpan.FromHours(24))
								continue;

							UsedQRCodes.Add(values[0], time.Ticks);
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Rewrites the whole list, loaded entries included, each with a trailing ";". Expired
		/// codes disappear on the next load because GetUsedQR skipped them.
		/// </summary>
		private void AddUserQR(string code)
		{
			if (UsedQRCodes.ContainsKey(code))
			{
				UsedQRCodes[code] = System.DateTime.Now.Ticks;
			}
			else
			{
				UsedQRCodes.Add(code, System.DateTime.Now.Ticks);
			}

			string qr_key = S_GUEST_QR_LIST + UserManagerStore.Instance.CurrentChild.ChildID;

			string value = string.Empty;

			foreach (KeyValuePair<string, long> p in UsedQRCodes)
			{
				value += p.Key + "," + p.Value + ";";
			}

			UnitySingleton<DBManager>.Instance.AddSetting(qr_key, value);
		}

		/// <summary>
		/// Clears the previous daily first. Guests get a random locked item, chosen locally once
		/// per day. Signed-in users ask the server. The final EmitChanges fires right away with
		/// DailyInfo still null, before any asynchronous result.
		/// </summary>
		private void GetDaily()
		{
			if (SurpriseInfo == null)
				return;

			DailyUnlocked = false;
			DailyInfo = null;

			if (UserManagerStore.Instance.CurrentUser.IsGuest)
			{
				List<KeyValuePair<int, SurpriseItem>> all = SurpriseInfo.AllItemList.ToList().FindAll(x => !x.Value.unlocked);
				// When every item is unlocked, guests get no daily and DailyUnlocked stays false.
				if (all.Count == 0)
					return;

				string today = System.DateTime.Now.DayOfYear.ToString();
				string last_day = UnitySingleton<DBManager>.Instance.GetSetting(S_LAST_DAILY_SUP_UNLOCK_DAY, null);
				if (string.IsNullOrEmpty(last_day) || !today.Equals(last_day))
				{
					// The integer Range excludes its upper bound, so the index is always valid.
					int random = UnityEngine.Random.Range(0, all.Count);
					SurpriseItem item = all[random].Value;

					DailyInfo dInfo = new DailyInfo()
					{
						id = item.id.ToString(),
						description = item.description,
						image = item.image,
						imageDetail = item.imageDetail,
						lastUpdate = item.lastUpdate,
						title = item.title
					};

					OnDailySurpriseFetched(dInfo);
				}
				else
				{
					OnDailySurpriseAlreadyReceivedByUser();
				}
			}
			else
			{
				DailyInfoParser parser = new DailyInfoParser();
				SvGetDaily req = new SvGetDaily(UserManagerStore.Instance.CurrentUser.Locale.ToString());
				new DataFetcher<DailyInfo>().Fetch(req, parser,
					(dailyInfoParser) =>
					{
						// A null answer from the server is taken as the daily already being
						// received.
						if (dailyInfoParser == null)
						{
							OnDailySurpriseAlreadyReceivedByUser();
						}
						else
						{
							OnDailySurpriseFetched(dailyInfoParser.Result);
						}
					},
					() =>
					{
						CoroutineHelper.RunIgnoreResult(OnDailyFetchFailure());
					});
			}


			EmitChanges();
		}

		private void GetUserUnlockedSurpriseList()
		{
			UnlockedSurpriseListParser parser = new UnlockedSurpriseListParser();
			SvUnlockedSurprises req = new SvUnlockedSurprises(
				UserManagerStore.Instance.CurrentUser.Locale.ToString(),
				UserManagerStore.Instance.CurrentChild.ChildID,
				UserManagerStore.Instance.CurrentUser.CountryID
			);
			// Success merges the server list into the DB, rebuilds flags and counts, then emits
			// SurpriseryDataUpdated. Failure is only logged, with no retry.
			new DataFetcher<UnlockedSurpriseList>().Fetch(req, parser,
				(data) =>
				{
					UpdateSurprises(data.Result);

					SetChildUnlocks();
					EmitChanges(new SurpriseryDataUpdated());
				},
				() =>
				{
					Debug.LogError("Failed to get user unlocked surprises");
				});
		}

		private void OnDailySurpriseFailedToBeFetchedDueToIncorrectJSON()
		{
			CrashlyticsThreadSafe.RecordCustomException("Failed to get daily surprise", "Couldn't parse the id from dailyInfo", new System.Diagnostics.StackTrace());
		}
		
		private void OnDailySurpriseFailedToBeFetchedBecauseDoesntExistInSurprisery(int surpriseId)
		{
			CrashlyticsThreadSafe.RecordCustomException("Failed to get daily surprise", $"ID {surpriseId} doesn't exist in surprisery", new System.Diagnostics.StackTrace());
		}

		/// <summary>
		/// Overwrites the daily in place with a random locked item, leaving lastUpdate as it was.
		/// With nothing locked, dInfo stays unchanged.
		/// </summary>
		private void SwitchDailyInfoSurpriseToRandomOne(DailyInfo dInfo)
		{
			List<KeyValuePair<int, SurpriseItem>> all = SurpriseInfo.AllItemList.ToList().FindAll(item => !item.Value.unlocked);

			if (all.Count == 0)
				return;

			int random = UnityEngine.Random.Range(0, all.Count);
			SurpriseItem item = all[random].Value;

			dInfo.id = item.id.ToString();
			dInfo.image = item.image;
			dInfo.imageDetail = item.imageDetail;
			dInfo.title = item.title;
			dInfo.description = item.description;
		}

		private void OnDailySurpriseAlreadyReceivedByUser()
		{
			DailyUnlocked = true;
			EmitChanges();
		}
		
		/// <summary>
		/// A non-numeric id is reported and discarded. An ID missing from the catalog is reported
		/// and swapped for a random locked item. The daily becomes visible only once its detail
		/// texture has loaded; if that load fails, no state changes.
		/// </summary>
		private void OnDailySurpriseFetched(DailyInfo dInfo)
		{
			int surpriseId = 0;
			if (int.TryParse(dInfo.id, out surpriseId))
			{
				if (!SurpriseInfo.AllItemList.ContainsKey(surpriseId))
				{
					OnDailySurpriseFailedToBeFetchedBecauseDoesntExistInSurprisery(surpriseId);
					SwitchDailyInfoSurpriseToRandomOne(dInfo);
				}
			}
			else
			{
				OnDailySurpriseFailedToBeFetchedDueToIncorrectJSON();
				return;
			}

			_dailySurpriseCheckTimesFailed = 0;
			
			CacheManager.Instance.LoadResource(dInfo.imageDetail, MKExternal.ResourceType.TEXTURE,
			(ulong id2, object resource2) =>
			{
				DailyUnlocked = false;
				CodeToUnlock = "";

				DailyInfo = dInfo;
				DailyInfo.texture = resource2 as Texture2D;

				CurrentUnlockSource = SurpriseUnlockSource.Daily;
				int itemToUnlock = 0;
				if(DailyInfo != null)
					int.TryParse(DailyInfo.id, out itemToUnlock);
				ItemToUnlock = itemToUnlock;
				EmitChanges(new DailySurpriseEvent(){DailyInfo = dInfo});
			}, 
			(ulong id) =>
			{
				Debug.LogError("Failed to download daily texture.");
			});
		}

		/// <summary>
		/// Failures 1 to 5 wait 5 seconds and call GetDaily again; the sixth stops retrying.
		/// </summary>
		private IEnumerator OnDailyFetchFailure()
		{
			++_dailySurpriseCheckTimesFailed;
			if (_dailySurpriseCheckTimesFailed > 5)
				yield break;

			CrashlyticsThreadSafe.LogError("Failed to get daily surprise, trying again...");
			yield return new WaitForSeconds(5f);
			GetDaily();
		}
	}

	public class QRViewOpened : FluxUnity.IFluxEvent
	{
	}

	public class SurpriseryViewChanged : FluxUnity.IFluxEvent
	{
	}

	public class SurpriseryDataUpdated : FluxUnity.IFluxEvent
	{
	}

	/// <summary>
	/// Filled from ItemToUnlock and CodeToUnlock after the unlock has updated them.
	/// </summary>
	public class SurpriseUnlocked : FluxUnity.IFluxEvent
	{
		public int IDUnlocked;
		public string UnlockCode;
	}

	public class DailySurpriseEvent : FluxUnity.IFluxEvent
	{
		public DailyInfo DailyInfo;
	}

	/// <summary>
	/// When OnDispatch receives this action, it records the code in UsedQRCodes without unlocking
	/// anything.
	/// </summary>
	public class RegisterExternalQR : FluxUnity.IFluxAction
	{
		public string UnlockCode;
	}

	public class SurpriseryParams
	{
		public SurpriseItem Item;
	}
}
