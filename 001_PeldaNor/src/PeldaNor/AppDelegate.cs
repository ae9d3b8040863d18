/*
 * Keeps one object alive across scenes and turns opensection links that open the app into flux
 * actions.
 */
using System;
using UnityEngine;
using Flux;

namespace PeldaNor
{
    public class AppDelegate : MonoBehaviour
    {
        private void Start()
        {
            DontDestroyOnLoad(gameObject);
        }

        // Ex: peldanor://opensection/login
        private void OnAppOpenedByExternalURL(string url)
        {
            string cleanUrl = url.Replace("peldanor://", string.Empty);
            if (cleanUrl.StartsWith("opensection"))
            {
                // After the scheme is stripped and the query after '?' is dropped,
                // opensection/login?x=1 yields section login, which dispatches OPEN_SETTINGS;
                // other sections do nothing.
                string[] splitedUrl = cleanUrl.Split('?');

                string action = splitedUrl[0];
                string section = action.Replace("opensection/", string.Empty);
                if (section == "login")
                {
                    FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_SETTINGS, null));
                    return;
                }
            }
        }
    }
}
