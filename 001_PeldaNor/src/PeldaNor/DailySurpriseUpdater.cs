/*
 * Fetches daily surprise data for the current user's locale and dispatches SUP_DAILY_UPDT with the
 * parsed result, or null when no valid result arrived. Start runs one fetch, and Update restarts
 * it whenever the selected child's ID changes, stopping any fetch still running first. The static
 * m_GuestGotIT flag is shared by all instances.
 */
using UnityEngine;
using System.Collections;
using PeldaNor;

namespace PeldaNor
{

    public class DailySurpriseUpdater : MonoBehaviour
    {
        IEnumerator currentFetchRoutine = null;
        int currentChildID = -1;

        /// <summary>
        /// Set after any fetch returns an entry with an id; from then on fetches for a guest user
        /// dispatch nothing.
        /// </summary>
        static bool m_GuestGotIT = false;

        void Start()
        {
            currentChildID = Flux.UserManagerStore.Instance.CurrentChild.ChildID;
            currentFetchRoutine = FetchRoutine();
            StartCoroutine(currentFetchRoutine);
        }

        private IEnumerator FetchRoutine()
        {
            if (m_GuestGotIT && Flux.UserManagerStore.Instance.CurrentUser.IsGuest)
            {
                yield return null;
            }
            else
            {
                SvGetDaily request = new SvGetDaily(Flux.UserManagerStore.Instance.CurrentUser.Locale.ToString());

                Coroutine<IServiceRequest> r = this.StartCoroutine<IServiceRequest>(Singleton<ServiceManager>.Instance.GetService(request));
                yield return r.coroutine;

                DailyInfo dInfo = null;
                // A non-200 response, or a parsed entry without an id, dispatches null.
                if (r.Value.ResponseCode == 200)
                {
                    dInfo = new DailyInfoParser().Parse(r.Value.Body);
                    if(dInfo != null && !string.IsNullOrEmpty(dInfo.id))
                    {
                        m_GuestGotIT = true;
                    }
                    else
                    {
                        dInfo = null;
                    }
                }
                Flux.FluxDispatcher.Instance.Dispatch(new Flux.FluxAction(Flux.FluxActionType.SUP_DAILY_UPDT, dInfo));
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Detect changes in the selected child
            if (currentChildID != Flux.UserManagerStore.Instance.CurrentChild.ChildID)
            {
                currentChildID = Flux.UserManagerStore.Instance.CurrentChild.ChildID;
                if (currentFetchRoutine != null)
                {
                    StopCoroutine(currentFetchRoutine);
                    currentFetchRoutine = null;
                }

                currentFetchRoutine = FetchRoutine();
                StartCoroutine(currentFetchRoutine);
            }
        }
    }
}
