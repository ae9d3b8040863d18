/*
 * Sends a code to a validation service and, on success, either dispatches an MkOpenSupMachine
 * action or shows a message box. Click starts the coroutine, which builds the request from the
 * current user and child, waits for the service call, then parses the response body with GetID.
 */
using FluxUnity;
using PeldaNor;
using System.Collections;
using UnityEngine;

public class QRGenerator : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }

    public void Click()
    {
        // Uses the current time's tick count as the code string.
        StartCoroutine(ValidateQR(System.DateTime.Now.Ticks.ToString()));
    }

    IEnumerator ValidateQR(string code)
    {
        SvValidateQR req = new SvValidateQR(
            FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale.ToString(),
            code,
            FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.ChildID,
            FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.CountryID
            );

        var retrieveItemsCoroutine = this.StartCoroutine<IServiceRequest>(UnitySingleton<ServiceManager>.Instance.GetService(req));
        yield return retrieveItemsCoroutine.coroutine;

        if (retrieveItemsCoroutine.Value.ResponseCode == 200)
        {
            var id = GetID(retrieveItemsCoroutine.Value.Body);

            // GetID returns -1 on any parse failure, so only a positive parsed integer leads to
            // the dispatch.
            if (id > 0)
            {
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MkOpenSupMachine());
            }
            else 
            {
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync("", "QR Code already used.");
            }
        }
        else
        {
            UnitySingleton<MessageBox>.Instance.ShowMessageAsync("", "QR Code already used.");
        }
    }

    // {"result":2}
    int GetID(string body)
    {
        // After braces and quotes are stripped, exactly one colon must remain: {"id":5} becomes
        // id:5 and yields 5.
        var parts = body.Trim().Replace("{\"result\":", "").Replace("{", "").Replace("}", "").Replace("\"", "").Split(':');
        if (parts == null || parts.Length != 2)
        {
            return -1;
        }

        int result;

        if (int.TryParse(parts[1], out result))
        {
            return result;
        }

        return -1;
    }
}
