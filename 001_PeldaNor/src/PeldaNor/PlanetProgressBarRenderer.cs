/*
 * Shows overall quiz progress while the globe view is active. As a PlanetStore observer, Refresh
 * hides the bar in any other state or when no items exist. Otherwise it sums answered and
 * unanswered counts across all items and writes "answered / total". It also widens the bar
 * linearly between the min and max widths. For example, 3 of 12 answered gives a ratio of 0.25 and
 * a width of 31 + 314 × 0.25 = 109.5.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Flux;

namespace PeldaNor
{
	public class PlanetProgressBarRenderer : MonoBehaviour, IFluxStoreObserver, IFluxRenderer 
	{
	public Text counterText;
	public RectTransform progressBar;
	public Animator progressBarAnimator;
	public float progressBarMinWidth = 31;
	public float progressBarMaxWidth = 345;
	/// <summary>
	/// Animator bool name: true hides the bar, false shows it.
	/// </summary>
	public string progressBarAnimatorHiddenBoolParamName = "Hidden";
	private void Start()
	{
		PlanetStore.Instance.RegisterObserver (this);
	}

	private void OnDestroy()
	{
		PlanetStore.Instance.UnregisterObserver (this);
	}

	public void Refresh(IFluxEvent refreshEvent)
	{
		if (PlanetStore.Instance.RenderState != PlanetRenderState.PLANET)
		{
			this.HideProgressBar ();
			return;
		}
		this.ShowProgressBar ();
		if (PlanetStore.Instance.PlanetInfo == null || PlanetStore.Instance.PlanetInfo.planetItems == null)
		{
			this.HideProgressBar ();
			return;
		}
		List < PlanetItem > planetItems = PlanetStore.Instance.PlanetInfo.planetItems;
		int totalItems = 0;
		int unAnsweredItems = 0;
		foreach (PlanetItem pItem in planetItems)
		{
			// The total counts both answered and unanswered entries of every item.
			totalItems += (pItem.AnsweredItems.Count + pItem.UnAnsweredItems.Count);
			unAnsweredItems += pItem.UnAnsweredItems.Count;
		}
		int answeredItems = totalItems - unAnsweredItems;
		// With no entries the ratio is 0 rather than a division by zero, so the bar sits at its
		// minimum width.
		float answeredItemsRatio = totalItems > 0 ? (float) answeredItems / (float) totalItems : 0f;
		TextHelper.SetText (counterText, string.Format ("{0} / {1}", answeredItems, totalItems));
		Vector2 newSize = progressBar.sizeDelta;
		newSize.x = progressBarMinWidth + (progressBarMaxWidth - progressBarMinWidth) * answeredItemsRatio;
		progressBar.sizeDelta = newSize;
	}

	private void ShowProgressBar()
	{
		progressBarAnimator.SetBool (progressBarAnimatorHiddenBoolParamName, false);
	}

	private void HideProgressBar()
	{
		progressBarAnimator.SetBool (progressBarAnimatorHiddenBoolParamName, true);
	}
	}
}
