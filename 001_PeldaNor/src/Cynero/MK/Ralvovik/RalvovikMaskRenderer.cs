/*
 * Spawns the selected mask's prefab at the spawn point when the store enters the main view and
 * turns face tracking on. On moving to any state other than the photo view, it destroys the mask
 * and turns tracking off.
 */
using UnityEngine;
using FluxUnity;
using PeldaNor;

namespace Cynero.MK.Ralvovik
{
	public class RalvovikMaskRenderer : FluxBaseRenderer
	{
		[SerializeField] private VisageTrackerInitializer _TrackerInitializer = default;
		[SerializeField] private Transform m_SpawnPoint = default;
		[SerializeField] private Transform _UiTransform = default;
		private RalvovikStore _Store;
		private bool m_Unregistered;

		[SerializeField] private RalvovikBaseMask _ActiveMask = default;

		void Start()
		{
			// Get the store from the store controller
			_Store = FluxBaseMonoBehaviourStore<RalvovikStore>.Instance;

			// Register it
			_Store.RegisterObserver(this);
		}
		
		// Called every time the store signals a change
		public override void Refresh(IFluxEvent refreshEvent)
		{
			if(_Store.ScreenState == RalvovikMenuState.MainView)
            {
				// A mask is spawned only when none is active, so repeated main-view refreshes keep
				// the current instance.
				if(_ActiveMask == null)
                {
					UpdateRalvovik(_Store.SelectedMask);
                    _TrackerInitializer.CurrentTracker.IsTracking = true;
                }
			}
			else if (_ActiveMask != null && _Store.ScreenState != RalvovikMenuState.PhotoView)
            {
				// The photo view is excluded here, so the same mask instance survives a trip to
				// the photo view and back.
				Destroy(_ActiveMask.gameObject);
				_ActiveMask = null;
                _TrackerInitializer.CurrentTracker.IsTracking = false;

            }
		}

		void UpdateRalvovik(RalvovikScriptable newActiveMask)
        {
			// A null selection spawns nothing, yet Refresh still turns tracking on afterwards.
			if(newActiveMask == null)
            {
				return;
            }
            if(_ActiveMask != null) 
			{
				Destroy(_ActiveMask.gameObject);
			}
			// The prefab needs a RalvovikBaseMask component on its root.
			_ActiveMask = Instantiate(newActiveMask.Prefab, m_SpawnPoint).GetComponent<RalvovikBaseMask>();
			// The mouth flag is reset for the new mask; the main view's open-mouth prompt watches
			// that flag.
			_ActiveMask.Initialize(_TrackerInitializer, _UiTransform);
            _Store.SelectedMask.MouthIsOpen = false;
        }

		void OnDestroy()
		{
			if (!m_Unregistered)
			{
				m_Unregistered = true;
				
				if(_Store != null)
					_Store.UnregisterObserver(this);
			}
		}
	}
}
