/*
 * Shows the content download panel and runs a ContentManager update when a start-download event
 * arrives for downloadable content. It registers with the navigator store to receive Refresh
 * calls, and unregisters once on destroy. The progress bar and text follow the update's progress,
 * and a cancel button stops it. On finish or cancel it dispatches a download event, tracks
 * analytics and hides the panel before calling the payload's callbacks. _IsDownloadBeingShown
 * keeps showing, hiding and progress updates in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using FluxUnity;
using UnityEngine.UI;

namespace PeldaNor
{
	public class DownloadRenderer : FluxBaseRenderer
	{
		[SerializeField]
		private Text _ProgressText;
		[SerializeField]
		private Text _LoadingText;
		[SerializeField]
		private GameObject _Root;
		[SerializeField]
		private Button _CancelButton;
		[SerializeField]
		private Animator _DownloadAreaAnimator;
		[SerializeField]
		private RectTransform _ProgressBar;
		[SerializeField]
		private float _ProgressBarMinWidth = 80f;
		[SerializeField]
		private float _ProgressBarMaxWidth = 480f;
		private bool _IsDownloadBeingShown;
		private bool _Unregistered;

		void Start()
		{
			_Root.gameObject.SetActive(false);
			_IsDownloadBeingShown = false;
			HubNavigatorStore.Instance.RegisterObserver(this);
		}
		void OnDestroy()
		{
			if (!_Unregistered && HubNavigatorStore.InstanceExists)
			{
				_Unregistered = true;
				HubNavigatorStore.Instance.UnregisterObserver(this);
			}
		}

		public override void Refresh(IFluxEvent refreshEvent)
		{
			if (refreshEvent is MKItemStartDownload)
			{
				MKItemStartDownload payload = (MKItemStartDownload)refreshEvent;
				// Only content items with a known type other than Surprisery start a download;
				// everything else is ignored.
				if (payload.Item.ItemType == CatalogItemType.Content)
				{
					ContentType? cType = UnitySingleton<ContentManager>.Instance.GetContentType(((CatalogContent)payload.Item).ContentID);
					if (cType == null || cType == ContentType.Surprisery)
					{
						return;
					}

					// StartCoroutine runs Show up to its first yield at once, so the shown flag is
					// already set when progress callbacks begin.
					StartCoroutine(Show());
					_CancelButton.gameObject.SetActive(true);
					// Old listeners are cleared so that a later download's cancel button does not
					// also cancel an earlier content type.
					_CancelButton.onClick.RemoveAllListeners();
					_CancelButton.onClick.AddListener(() =>
					{
						StartCoroutine(HideDownloadArea());
						UnitySingleton<ContentManager>.Instance.CancelUpdate(cType.Value);
					});

					FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKDownloadChange()
					{
						State = MKDownloadChange.DownloadState.Start,
						ItemName = payload.Item.EnglishTitle
					});
					MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent("Content Download", payload.Item.EnglishTitle, "Started");
					
					// The second callback dispatches Cancel, hides the panel and calls OnFailed.
					// OnFinished runs only after the finish animation delay.
					UnitySingleton<ContentManager>.Instance.UpdateContent(cType.Value, () =>
					{
						FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKDownloadChange()
						{
							State = MKDownloadChange.DownloadState.Finish,
							ItemName = payload.Item.EnglishTitle
						});
						MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent("Content Download", payload.Item.EnglishTitle, "Finished");

						StartCoroutine(ShowDownloadFinishedAndHide(payload.OnFinished));
					}, () =>
					{
						FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKDownloadChange()
						{
							State = MKDownloadChange.DownloadState.Cancel,
							ItemName = payload.Item.EnglishTitle
						});
						MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent("Content Download", payload.Item.EnglishTitle, "Canceled");

						StartCoroutine(HideDownloadArea());
						payload.OnFailed?.Invoke();
					}, progress: (float progress) =>
					{
						UpdateProgress(progress);
						payload.OnProgress?.Invoke(progress);
					});
				}
			}
		}

		IEnumerator Show()
		{
			if (_IsDownloadBeingShown)
			{
				Debug.LogError("Download renderer is already active!");
				yield break;
			}
			_IsDownloadBeingShown = true;
			TextHelper.SetText(_LoadingText, UnitySingleton<MKLanguageManager>.Instance.GetTextValue("fun_fact_title") + "\n" + GetRandomFunFact());
			// The text is set first, and one frame passes before the root becomes visible.
			yield return null;
			_Root.SetActive(true);
		}

		IEnumerator HideDownloadArea()
		{
			if (!_IsDownloadBeingShown)
			{
				yield break;
			}
			_DownloadAreaAnimator.SetTrigger("Close_Window");
			// The flag is cleared only after this wait, so a new Show during those 0.8 seconds
			// logs an error and is skipped.
			yield return new WaitForSeconds(.8f);
			_Root.SetActive(false);
			_IsDownloadBeingShown = false;
		}

		IEnumerator ShowDownloadFinishedAndHide(UnityAction onFinished)
		{
			UpdateProgress(1f);
			_DownloadAreaAnimator.SetTrigger("Loaded");
			yield return new WaitForSeconds(1.3f);
			_Root.SetActive(false);
			_IsDownloadBeingShown = false;
			onFinished?.Invoke();
		}

		void UpdateProgress(float progress)
		{
			if (!_IsDownloadBeingShown)
			{
				Debug.LogError("Download renderer is not active! Call Show() before updating the download progress.");
				return;
			}
			// The bar width grows with progress, from 80 at 0 up to 480 at 1 with the
			// defaults; at 0.5 it is 280.
			float x = _ProgressBarMinWidth + (_ProgressBarMaxWidth - _ProgressBarMinWidth) * progress;
			Vector2 sizeDelta = _ProgressBar.sizeDelta;
			sizeDelta.x = x;
			_ProgressBar.sizeDelta = sizeDelta;
			// The percent text is truncated, so 0.999 shows 99% until UpdateProgress(1) runs on
			// finish.
			_ProgressText.text = (int)(progress * 100f) + "%";
		}

		string GetRandomFunFact()
		{
			// Range with integer bounds excludes the upper bound, so the keys run from fun_fact_1
			// to fun_fact_9.
			int unlikelyWinner = UnityEngine.Random.Range(1, 10);
			return UnitySingleton<MKLanguageManager>.Instance.GetTextValue("fun_fact_" + unlikelyWinner);
		}
	}
}
