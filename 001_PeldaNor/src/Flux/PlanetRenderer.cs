/*
 * Drives the globe scene's screen switching from PlanetStore state. Start registers with the
 * store. Each Refresh reads RenderState and shows one of three views: the globe canvas with pins,
 * the detail scroller, or the quiz scroller. The detail and quiz views share QuizCanvas. Pins are
 * built once, from the first PLANET refresh that has PlanetInfo, and are kept per PlanetItem. The
 * back key and ProcessBackButton use the same state to step back one view: quiz to detail, detail
 * to globe, and globe to the catalog.
 */
using System.Collections.Generic;
using UnityEngine;
using PeldaNor;

namespace Flux
{
	/// <summary>
	/// Represents the renderer of the GlobeScene.
	/// </summary>
	public class PlanetRenderer : FluxBaseRenderer 
	{
		public DetailScrollerHandler DetailHandler;
		public QuizScrollerHandler QuizHandler;
		public Canvas PlanetCanvas;
		public Canvas QuizCanvas;
		public GlobeHandler m_GlobeHandler;
		public GameObject PinPrefab;
		public Sprite NormalBack;
		public Sprite QuizBack;
		private PlanetStore m_PlanetStore;
		/// <summary>
		/// Stays false until pins are built, so a PLANET refresh that arrives before PlanetInfo is
		/// loaded retries on the next refresh.
		/// </summary>
		private bool m_MarkersInit;
		/// <summary>
		/// Guards OnDestroy so UnregisterObserver is called at most once.
		/// </summary>
		private bool m_Uregistered;
		/// <summary>
		/// Maps each item to its pin so the back button can refresh that pin's unanswered-count
		/// badge.
		/// </summary>
		private Dictionary<PlanetItem, PlanetPin> m_PinList;
 
		/// <summary>
		/// Register the renderer as observer.
		/// </summary>
		private void Start () 
		{
			// Both fields are set before registering, because Refresh and AddMarker read them.
			m_PinList = new Dictionary <PlanetItem, PlanetPin> ();
			m_PlanetStore = PlanetStore.Instance;
			m_PlanetStore.RegisterObserver (this);
		}

		private void Update()
		{
			// In Unity, KeyCode.Escape is also raised by the Android back button.
			if (Input.GetKeyDown (KeyCode.Escape)) 
			{
				this.ProcessBackButton ();
			}
		}

		/// <summary>
		/// Unregister the renderrer as observer.
		/// </summary>
		private void OnDestroy () 
		{
			if (! m_Uregistered)
			{
				m_Uregistered = true;
				PlanetStore.Instance.UnregisterObserver (this);
			}
		}


		/// <summary>
		/// Refresh the specified refreshEvent.
		/// </summary>
		/// <param name="refreshEvent">Refresh event.</param>
		public override void Refresh (IFluxEvent refreshEvent) 
		{
			this.Log ("PlanetRenderer => OnRefresh()");
			switch (m_PlanetStore.RenderState)
			{
				case PlanetRenderState.PLANET:
					// The flag is set before the loop, so the pins are created only once for the
					// renderer's lifetime.
					if (! m_MarkersInit && m_PlanetStore.PlanetInfo != null)
					{
						m_MarkersInit = true;
						foreach (PlanetItem planetItem in m_PlanetStore.PlanetInfo.planetItems)
						{
							AddMarker (planetItem);
						}
					}
					QuizCanvas.gameObject.SetActive (false);
					PlanetCanvas.gameObject.SetActive (true);
					m_GlobeHandler.SetInteractable (true);
					break;
				case PlanetRenderState.DETAIL:
					// Frees assets that are no longer referenced, such as textures from the
					// previous view, when switching to an overlay.
					Resources.UnloadUnusedAssets ();
					PlanetCanvas.gameObject.SetActive (false);
					// Detail and quiz share QuizCanvas, so the other scroller must be hidden
					// explicitly.
					QuizHandler.gameObject.SetActive (false);
					QuizCanvas.gameObject.SetActive (true);
					DetailHandler.gameObject.SetActive (true);
					// Globe input is off while an overlay covers it.
					m_GlobeHandler.SetInteractable (false);
					break;
				case PlanetRenderState.QUIZ:
					Resources.UnloadUnusedAssets ();
					DetailHandler.gameObject.SetActive (false);
					PlanetCanvas.gameObject.SetActive (false);
					QuizCanvas.gameObject.SetActive (true);
					QuizHandler.gameObject.SetActive (true);
					m_GlobeHandler.SetInteractable (false);
					break;
			}
		}

		private void AddMarker (PlanetItem pi)
		{
			var ball =  GameObject.Instantiate(PinPrefab) as GameObject;
			PlanetPin pinScript = ball.GetComponent< PlanetPin > ();
			pinScript.SetInfo(pi, PlanetCanvas);
			// Latitude and longitude are narrowed to float for the globe placement call.
			m_GlobeHandler.AddMarker(ball, (float)pi.latitude, (float)pi.longitude, 0.02f);
			// Dictionary.Add throws on a repeated key, so the same PlanetItem must not be added
			// twice; the m_MarkersInit guard keeps Refresh from doing that.
			m_PinList.Add (pi, pinScript);
		}

		/// <summary>
		/// Processes the back button.
		/// </summary>
		public void ProcessBackButton()
		{
			this.Log ("[PlanetRenderer] ProcessBackButton");
			switch (m_PlanetStore.RenderState)
			{
				case PlanetRenderState.PLANET:
					FluxDispatcher.Instance.Dispatch (new FluxAction (FluxActionType.OPEN_CATALOG));
					break;
				case PlanetRenderState.DETAIL:
					// Answers given in the quiz can change the item's unanswered count, so the
					// pin's badge is recomputed before returning to the globe.
					if (PlanetStore.Instance.CurrentItem != null && m_PinList.ContainsKey (PlanetStore.Instance.CurrentItem))
					{
						m_PinList [PlanetStore.Instance.CurrentItem].Invalidate ();
					}
					FluxDispatcher.Instance.Dispatch (new FluxAction (FluxActionType.PLANET_OPEN));
					break;
				case PlanetRenderState.QUIZ:
					// Quiz goes back to the detail view of the same current item.
					FluxDispatcher.Instance.Dispatch (new FluxAction (FluxActionType.PLANET_OPEN_DETAIL, PlanetStore.Instance.CurrentItem));
					break;
			}
		}
	}
}
