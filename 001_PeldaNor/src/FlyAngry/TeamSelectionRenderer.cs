/*
 * Drives the team-selection screen. It builds one portrait per flier type and tracks, for each
 * unlocked type, how many copies sit in sling slots against how many are allowed. Clicks on
 * portraits and slots place and remove birds, and each change dispatches a team update. Store
 * events arrive through Refresh and update portraits, the play button, the title bar and toy
 * bonuses. A type starts in either the locked or the unlocked dictionary and can move from locked
 * to unlocked, never back. StartGame closes the popups and, after 0.2 seconds, dispatches
 * TeamSelected and hides the root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FluxUnity;
using MKExternal;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace FlyAngry
{
	public class TeamSelectionRenderer : FluxBaseRenderer
	{
		public RectTransform PortraitRoot;
		public GameObject Root;
		public StarBirdUnlockControl UnlockControl;
		public RectTransform PlayButtonRT;
		public RectTransform TopBarRT;
		/// <summary>
		/// Unlocked types with their placed count and allowed maximum; every portrait or sling
		/// click on a type assumes the type is here.
		/// </summary>
		private Dictionary<FlierType, UnlockedFlierReference> _FlierReferences;
		/// <summary>
		/// Portraits of types that cannot be placed yet; removing a type here and adding it to
		/// _FlierReferences unlocks it.
		/// </summary>
		private Dictionary<FlierType, FlierPortraitControl> _LockedReferences;
		/// <summary>
		/// Holds the slot index returned by ActivateSpecialSlots whenever that index is not -1.
		/// </summary>
		private int _CurrentActiveSlot;
		private FlyAngryStore _Store;
		private FlyAngryConfigurationStore _ConfStore;
		private bool _Unregistered;
		public KeyKeyToyControl KKToyControl;
		public PopupAnimator TitleBarRoot;
		public Text PickTeamText;

		/// <summary>
		/// Saved by HideTeam and restored by ShowTeam; _PlayButtonPos actually stores the top bar's
		/// position.
		/// </summary>
		private Vector3 _PortraitRootPos;
		private Vector3 _PlayButtonPos;

		void Start()
		{
			_Store = FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance;
			// Registering with both stores routes their events into Refresh; OnDestroy undoes
			// this.
			_Store.RegisterObserver(this);

			TitleBarRoot.gameObject.SetActive(false);

			Root.GetComponent<Canvas>().worldCamera = _Store.UICamera;

			_ConfStore = FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance;
			_ConfStore.RegisterObserver(this);

			_FlierReferences = new Dictionary<FlierType, UnlockedFlierReference>();
			_LockedReferences = new Dictionary<FlierType, FlierPortraitControl>();

			PickTeamText.text = FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance.GetLocalizationText("TeamSelect");

			int index = 0;

			// Child i of PortraitRoot is matched to the i-th enum value, so PortraitRoot needs at
			// least one child per enum value, in enum order.
			foreach (FlierType fType in Enum.GetValues(typeof(FlierType)))
			{
				FlierData fData = _ConfStore.PersistentData.GetFlierData(fType);

				FlierPortraitControl control = PortraitRoot.GetChild(index).GetComponent<FlierPortraitControl>();

				// Missing flier data counts as locked, the same as an unlocked count of zero.
				if (fData != null && fData.UnlockedCount > 0)
				{
					control.Initialize(fType, fData.UnlockedCount, OnSelectorClick, OnLockedSelectorClick);
					// Every unlocked type starts with none placed; PopulateTeamSpawn may raise the
					// count below.
					_FlierReferences.Add(fType, new UnlockedFlierReference() { Count = 0, Max = fData.UnlockedCount, Selector = control });
				}
				else
				{
					control.Initialize(fType, 0, OnSelectorClick, OnLockedSelectorClick);
					_LockedReferences.Add(fType, control);
				}

				index++;
			}

			// Clicking a filled sling slot takes its bird back out.
			foreach (SlingSpawnpoint sSpawn in _Store.TeamArea.SlingSpawnList)
			{
				sSpawn.OnClickEvent.AddListener(RemoveBird);
			}

			FluxDispatcher<ABDispatcher>.Instance.Dispatch(new TeamselectorInitialized());

			// A saved selection is placed again; the title bar is only switched on here when there
			// is none.
			List<FlierType> team = FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance.CurrentGameInfo.CurrentSelection;
			if (team != null)
			{
				PopulateTeamSpawn(team);
			}
			else
			{
				TitleBarRoot.gameObject.SetActive(true);
			}

			// A bonus already unlocked in this game is reported again so its effect is reapplied.
			if (FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance.CurrentGameInfo.UnlockedBonus != null)
			{
				FluxDispatcher<ABDispatcher>.Instance.Dispatch(new ToyBonusUsed()
					{
						BonusType = FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance.CurrentGameInfo.UnlockedBonus.Value
					});
			}
		}

		public override void Refresh(IFluxEvent refreshEvent)
		{
			if (refreshEvent is BirdUnlockedEvent)
			{
				BirdUnlockedEvent evt = refreshEvent as BirdUnlockedEvent;
				// For an already unlocked type, only the maximum changes and placed birds stay,
				// e.g. Count 2 of Max 2 becomes 2 of 3.
				if (_FlierReferences.ContainsKey(evt.FlierType))
				{
					FlierData fData = _ConfStore.PersistentData.GetFlierData(evt.FlierType);

					UnlockedFlierReference reference = _FlierReferences[evt.FlierType];
					reference.Max = fData.UnlockedCount;
					reference.Selector.Reset(fData.UnlockedCount, reference.Count);
				}
				else if (_LockedReferences.ContainsKey(evt.FlierType))
				{
					FlierPortraitControl control = _LockedReferences[evt.FlierType];

					// The type is removed from the locked dictionary before it is added to the
					// unlocked one, so it never sits in both.
					_LockedReferences.Remove(evt.FlierType);

					FlierData fData = _ConfStore.PersistentData.GetFlierData(evt.FlierType);

					control.Reset(fData.UnlockedCount, 0);
					_FlierReferences.Add(evt.FlierType, new UnlockedFlierReference() { Count = 0, Max = fData.UnlockedCount, Selector = control });
				}
			}
			else if (refreshEvent is TeamSelectionInitEvent)
			{
				PlayButtonRT.gameObject.SetActive(false);
				KKToyControl.gameObject.SetActive(true);
			}
			else if (refreshEvent is TeamSelectionUpdateEvent)
			{
				// Evaluate must run first, since CanPlay and AllSlotsTaken are read straight
				// after.
				_Store.TeamArea.Evaluate();

				if (_Store.TeamArea.CanPlay)
				{
					PlayButtonRT.gameObject.SetActive(true);
				}
				else
				{
					// The button plays its close animation and is only deactivated once that
					// finishes.
					PlayButtonRT.gameObject.GetComponent<PopupAnimator>().AnimateClose(() =>
					{
						PlayButtonRT.gameObject.SetActive(false);
					});
				}

				// The activeSelf checks make the title bar close only while shown and open only
				// while hidden, so repeated updates don't restart its animation.
				if (_Store.TeamArea.AllSlotsTaken && TitleBarRoot.gameObject.activeSelf)
				{
					TitleBarRoot.AnimateClose(() =>
					{
						TitleBarRoot.gameObject.SetActive(false);
					});
				}
				else if (!_Store.TeamArea.AllSlotsTaken && !TitleBarRoot.gameObject.activeSelf)
				{
					TitleBarRoot.gameObject.SetActive(true);
				}
			}
			else if (refreshEvent is UnlockFlierEvent)
			{
				FlierType fType = ((UnlockFlierEvent)refreshEvent).FlierType;

				FlierData fData = FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance.PersistentData.GetFlierData(fType);
				// The unlock cost and the player's current stars are passed to the unlock popup
				// after the toy popup is closed.
				int starCount = FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance.PersistentData.GetFlierUnlockCost();

				KKToyControl.ClosePopup();
				UnlockControl.Open(fType, starCount, MKExternalInterface.Instance.GetStars());
			}
			else if (refreshEvent is ToyBonusGainedEvent)
			{
				// Brings back the team view that the ToyUsedEvent branch hid before the bonus is
				// applied.
				ShowTeam();

				int slot;
				ToyBonusType bType = ((ToyBonusGainedEvent)refreshEvent).ToyBonusType;

				switch (bType)
				{
					case ToyBonusType.AddLockedBird:
						AddTempLockedFlier();
						break;
					case ToyBonusType.OneExtraSlot:
						// A result of -1 leaves the previous active slot in place.
						slot = _Store.TeamArea.ActivateSpecialSlots(1);
						if (slot != -1)
							_CurrentActiveSlot = slot;
						break;
					case ToyBonusType.TwoExtraSlot:
						slot = _Store.TeamArea.ActivateSpecialSlots(2);
						if (slot != -1)
							_CurrentActiveSlot = slot;
						break;
				}

				// Waits to the end of the frame before attaching removal listeners to the special
				// slots.
				StartCoroutine(InitSpecialSlots());
			}
			else if (refreshEvent is ToyUsedEvent)
			{
				UnlockControl.Close();

				// Before BonusResetTime the toy only shakes; after it, the toy activates and the
				// team hides only when no bonus is current.
				if (Time.time < _ConfStore.CurrentCampaignData.BonusResetTime)
				{
					KKToyControl.Shake();
				}
				else
				{
					if (_Store.CurrentBonus == null)
					{
						KKToyControl.Activate();
						HideTeam();
					}

				}
			}
		}

		/// <summary>
		/// Slides the top bar up by its height plus 50 and the portraits down by their height plus
		/// 100, both over 0.3 seconds. A top bar 120 high at y 0 ends at y 170. The _TeamHidden
		/// guard keeps a second call from saving mid-tween positions.
		/// </summary>
		private void HideTeam()
		{
			if (_TeamHidden)
				return;

			_TeamHidden = true;

			_PlayButtonPos = TopBarRT.anchoredPosition;
			Vector2 targetPos = TopBarRT.anchoredPosition;
			targetPos.y += TopBarRT.sizeDelta.y + 50;
			TopBarRT.DOAnchorPos(targetPos, 0.3f);

			_PortraitRootPos = PortraitRoot.anchoredPosition;
			targetPos = PortraitRoot.anchoredPosition;
			targetPos.y -= PortraitRoot.sizeDelta.y + 50 + 50;
			PortraitRoot.DOAnchorPos(targetPos, 0.3f);
		}

		/// <summary>
		/// Tweens both panels back to the positions HideTeam saved.
		/// </summary>
		private void ShowTeam()
		{
			if (!_TeamHidden)
				return;

			_TeamHidden = false;

			PortraitRoot.DOAnchorPos(_PortraitRootPos, 0.3f);
			TopBarRT.DOAnchorPos(_PlayButtonPos, 0.3f);
		}

		IEnumerator InitSpecialSlots()
		{
			yield return new WaitForEndOfFrame();

			foreach (SlingSpawnpoint sSpawn in _Store.TeamArea.SpecialSlingSpawnList)
			{
                sSpawn.OnClickEvent.AddListener(RemoveBird);
			}
		}

		/// <summary>
		/// Turns one random locked type into an unlocked one for this screen, allowing a single
		/// copy. The dictionary is copied to a list so an index can be drawn, and the global Unity
		/// random state is used.
		/// </summary>
		private void AddTempLockedFlier()
		{
			List<KeyValuePair<FlierType, FlierPortraitControl>> lockedList = _LockedReferences.ToList();

			if (lockedList.Count > 0)
			{
				int rIndex = UnityEngine.Random.Range(0, lockedList.Count);
				UnlockedFlierReference reference = new UnlockedFlierReference();

				reference.Selector = lockedList[rIndex].Value;
				reference.Max = 1;
				reference.Selector.Reset(1, 0);

				_FlierReferences.Add(lockedList[rIndex].Key, reference);
				_LockedReferences.Remove(lockedList[rIndex].Key);

				Debug.LogError("Temp Unlocked: " + lockedList[rIndex].Key);
			}
		}

		/// <summary>
		/// Empty slots are ignored. Otherwise the bird's count drops by one, its portrait updates,
		/// the slot clears and a team update goes out. The bird's type must be in _FlierReferences,
		/// or the indexer throws.
		/// </summary>
		public void RemoveBird(SlingSpawnpoint spawnpoint)
		{
			BaseFlier flier = spawnpoint.Flier;

			if (flier == null)
				return;

			UnlockedFlierReference fRef = _FlierReferences[flier.FlierType];

			fRef.Count--;
			fRef.Selector.Reset(fRef.Max, fRef.Count);

			spawnpoint.ClearFlier();

			FluxDispatcher<ABDispatcher>.Instance.Dispatch(new TeamSelectionUpdate() { FlierList = _Store.TeamArea.GetCurrentTeamSelectiom() });
		}

		/// <summary>
		/// If every allowed copy is placed, the click acts like a locked click and opens the unlock
		/// popup, e.g. Count 2 of Max 2. Otherwise the bird goes into the first empty regular sling
		/// slot in list order. If none is empty, nothing changes and no update is sent.
		/// </summary>
		private void OnSelectorClick(FlierType flier)
		{
			UnlockedFlierReference reference = _FlierReferences[flier];

			if (reference.Count >= reference.Max)
			{
				OnLockedSelectorClick(flier);
				return;
			}

			foreach (SlingSpawnpoint sSpawn in _Store.TeamArea.SlingSpawnList)
			{
				if (!sSpawn.IsSet)
				{
					sSpawn.SetFlier(flier);
					reference.Count++;
					reference.Selector.Reset(reference.Max, reference.Count);

					FluxDispatcher<ABDispatcher>.Instance.Dispatch(new TeamSelectionUpdate() { FlierList = _Store.TeamArea.GetCurrentTeamSelectiom() });
					break;
				}
			}
		}

		/// <summary>
		/// Follows the same placement rule for a saved team. Entries beyond a type's maximum, or
		/// left without a free slot, are skipped, and one update is sent at the end. Every type in
		/// the list must be in _FlierReferences.
		/// </summary>
		void PopulateTeamSpawn(List<FlierType> tList)
		{
			if (tList != null)
			{
				foreach (FlierType fType in tList)
				{
                    UnlockedFlierReference reference = _FlierReferences[fType];
                    if (reference.Count < reference.Max)
                    {
                        foreach (SlingSpawnpoint sSpawn in _Store.TeamArea.SlingSpawnList)
                        {
                            if (!sSpawn.IsSet)
                            {
                                sSpawn.SetFlier(fType);
                                reference.Count++;
                                reference.Selector.Reset(reference.Max, reference.Count);
                                break;
                            }
                        }
                    }
				}

				FluxDispatcher<ABDispatcher>.Instance.Dispatch(new TeamSelectionUpdate() { FlierList = _Store.TeamArea.GetCurrentTeamSelectiom() });
			}
		}

		private void OnLockedSelectorClick(FlierType fType)
		{
			FluxDispatcher<ABDispatcher>.Instance.Dispatch(new OpenUnlockControl() { FlierType = fType });
		}

		bool _StartingGame;
		bool _TeamHidden;

		public void StartGame()
		{
			// Makes repeated presses no-ops once starting has begun.
			if (_StartingGame)
			{
				return;
			}

			_StartingGame = true;

			// Only PopupAnimator components on direct children of Root's first child are closed.
			Transform root = Root.transform.GetChild(0);

			for (int i = 0; i < root.childCount; i++)
			{
				PopupAnimator pAnim = root.GetChild(i).GetComponent<PopupAnimator>();
				if (pAnim != null)
				{
					pAnim.AnimateClose();
				}
			}

			// FinalStart is called by name, so renaming it silently stops the game from starting.
			Invoke("FinalStart", 0.2f);
		}

		private void FinalStart()
		{
			FluxDispatcher<ABDispatcher>.Instance.Dispatch(new TeamSelected());
			Root.SetActive(false);
		}

		void OnDestroy()
		{
			// The flag makes unregistering happen once, and the null checks cover destruction
			// before Start ran.
			if (!_Unregistered)
			{
				_Unregistered = true;

				if (_Store != null)
				{
					_Store.UnregisterObserver(this);
				}

				if (_ConfStore != null)
				{
					_ConfStore.UnregisterObserver(this);
				}
			}
		}

		/// <summary>
		/// A class rather than a struct, so changes made through a local variable update the entry
		/// stored in the dictionary. Count is the number placed in sling slots and Max the number
		/// allowed, and the click paths keep Count between 0 and Max.
		/// </summary>
		private class UnlockedFlierReference
		{
			public int Max;
			public int Count;
			public FlierPortraitControl Selector;
		}
	}
}
