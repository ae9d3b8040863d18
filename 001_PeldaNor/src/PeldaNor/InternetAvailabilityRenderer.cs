/*
 * Shows a no-internet indicator whose Animator "Hidden" flag follows InternetChecker.HasInternet.
 * It is re-evaluated on start, on enable, and when CatalogStore sends
 * MKInternetAvailabilityChanged.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Flux;
using UnityEngine.EventSystems;

namespace PeldaNor
{
	public class InternetAvailabilityRenderer : FluxBaseRenderer,  IPointerClickHandler
	{
		public Animator ButtonAnimator;
		
		private CatalogStore _Store;
		/// <summary>
		/// Ensures OnDestroy unregisters at most once. _Store stays null if Start never ran.
		/// </summary>
		private bool _Uregistered = false;

		private void Start()
		{
			this._Store = CatalogStore.Instance;
			this._Store.RegisterObserver(this);

			Invalidate();
		}

		private void OnEnable()
		{
			Invalidate();
		}

		public override void Refresh(IFluxEvent refreshEvent)
		{
			if (refreshEvent is MKInternetAvailabilityChanged )
			{
				Invalidate();
			}
		}

		private void Invalidate()
		{
			// Hidden is true while online.
			ButtonAnimator.SetBool("Hidden",Singleton<InternetChecker>.Instance.HasInternet);
		}

		/// <summary>
		/// The empty handler makes this object the click target, so the EventSystem does not pass
		/// the click to parent handlers.
		/// </summary>
		public void OnPointerClick( PointerEventData eventData )
		{
			return;
		}

		private void OnDestroy()
		{
			if (!_Uregistered)
			{
				this._Uregistered = true;
				if( this._Store != null )
				{
					this._Store.UnregisterObserver(this);
				}
			}

			return;
		}
	}
}
