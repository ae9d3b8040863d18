/*
 * For a registered user, polls the server every 30 seconds until it receives the list of unlocked
 * surprises for the current child. It then dispatches that list once to the surprisery store and
 * stops. Guests never poll.
 */
using Flux;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace PeldaNor
{
    public class SurpriseFetcher : MonoBehaviour
    {
        void Start()
        {
            if(UserManagerStore.Instance.CurrentUser.IsGuest) return;
            StartCoroutine(FetchData());
        }

        IEnumerator FetchData()
        {
            while(true)
            {
                if(InternetChecker.Instance.HasInternet)
                {
                    var request = new SvUnlockedSurprises(UserManagerStore.Instance.CurrentUser.Locale.ToString(), 
                                                     UserManagerStore.Instance.CurrentChild.ChildID,
                                                     UserManagerStore.Instance.CurrentUser.CountryID);

                    var r = this.StartCoroutine<IServiceRequest>(Singleton<ServiceManager>.Instance.GetService(request));
                    // Waits for the request to finish before the response is read.
                    yield return r.coroutine;

                    // A non-200 response, a list that fails to parse, or no internet all lead to
                    // the 30-second wait and another attempt.
                    if(r.Value.ResponseCode == 200)
                    {
                        UnlockedSurpriseList usl = UnlockedSurpriseList.CreateFromJSON(r.Value.Body);
                        if(usl != null)
                        {
                            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.SUP_UPDATE_SUPS, usl));
                            yield break;
                        }
                    }
                }
                yield return new WaitForSeconds(30);
            }
        }
    }
}
