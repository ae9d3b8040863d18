/*
 * Watches page navigation and reports progress. On a page change or on the first page load, it
 * dispatches a milestone event carrying the current page's index whenever that page is marked as a
 * milestone.
 */
using FluxUnity;
using UnityEngine;

namespace StoryPlayer
{
	public class StoryProgressNotifier : FluxBaseRenderer
	{

        //
		// Fields
		//
		private bool _Unregistered;



		//
		// Methods
		//
		private void Start()
		{
			FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.RegisterObserver(this);    
		}

		private void OnDestroy()
		{
			if(!_Unregistered)
			{
				_Unregistered = true;

				if(FluxBaseMonoBehaviourStore<StoryNavigationStore>.InstanceExists)
				{
					FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.UnregisterObserver(this);  
				}
			}
		}

		public override void Refresh(IFluxEvent transition)
		{
			if((transition is PageChanged) || (transition is FirstPageLoaded))
			{
                var currentPage = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentPage;
                // Example: reaching a milestone page with Index 4 dispatches an event with
                // Milestone = 4, while non-milestone pages dispatch nothing.
                if (currentPage.IsMilestone)
                    SPDispatcher.Instance.Dispatch(new STORYPROGRESS_REACHED_MILESTONE_PAGE() { Milestone = currentPage.Index });
            }
        }
    }
}
