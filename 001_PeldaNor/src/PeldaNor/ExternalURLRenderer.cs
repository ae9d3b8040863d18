/*
 * Watches the navigation store and acts when the item to render links to external content: it
 * shows the parent gate and, if the gate is passed, opens the external activity with the current
 * avatar id, then dispatches OPEN_CATALOG. Observer registration lasts from Start to OnDestroy.
 * The isOpeningURL flag keeps a second open from starting while one is still in progress.
 */
using Flux;
using Flux.Stores;
using PeldaNor.Flux;
using System.Collections;
using UnityEngine;

namespace PeldaNor
{
	public class ExternalURLRenderer : MonoBehaviour, IFluxStoreObserver
	{
		public ExternalURLRenderer()
		{
		}

		private void Start()
		{
			AppNavigationStore.Instance.RegisterObserver(this);
		}

		private void OnDestroy()
		{
			AppNavigationStore.Instance.UnregisterObserver(this);
		}

		private bool isOpeningURL = false;

		public void Refresh(IFluxEvent refreshEvent)
		{
			var item = AppNavigationStore.Instance.contentItemToRender;
			// Refresh runs for any store event, so the flag is what stops repeated events from
			// stacking gates on top of each other.
			if (!isOpeningURL && item != null && item.isLinkToExternalContent)
			{
				StartCoroutine(OpenExternalContentItem(item));
			}
		}

		private IEnumerator OpenExternalContentItem(CatalogItem item)
		{
			isOpeningURL = true;
			Coroutine<ParentGate> rp = this.StartCoroutine<ParentGate>(AssetSingleton<ParentGate>.WaitForInstance());
			yield return rp.coroutine;

			Coroutine<bool> result = this.StartCoroutine<bool>(AssetSingleton<ParentGate>.Instance.ShowGate());
			yield return result.coroutine;

			if (result.Value) {
				string externalURL = getExternalContentURLForCurrentAvatar(item.urlExternal);
				string packageName = externalURL;
				string extraKey = "AVATAR_ID";
				string extraValue = UserManagerStore.Instance.CurrentChild.ChildID.ToString();

				// Guests open the activity with no AVATAR_ID extra.
				if (UserManagerStore.Instance.CurrentUser.IsGuest)
				{
					extraKey = null;
					extraValue = null;
				}

				DeviceUtils.OpenActivity(packageName, extraKey, extraValue);
			}

			//Returns to wherever it was before openin external content
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG, null));

			isOpeningURL = false;
		}

		/// <summary>
		/// Replaces every "{avatar-id}" with "guest" for guests, or with the child id otherwise.
		/// For example, "x/{avatar-id}" with child id 42 gives "x/42". A URL without the token is
		/// returned as is.
		/// </summary>
		private string getExternalContentURLForCurrentAvatar(string url)
		{
			User user = UserManagerStore.Instance.CurrentUser;
			if (user.IsGuest && url.Contains("{avatar-id}"))
			{
				return url.Replace("{avatar-id}", "guest");
			} 
			else if (url.Contains("{avatar-id}"))
			{
				return url.Replace("{avatar-id}", UserManagerStore.Instance.CurrentChild.ChildID.ToString());
			}
			else
            {
				return url;
			}
		}
	}
}
