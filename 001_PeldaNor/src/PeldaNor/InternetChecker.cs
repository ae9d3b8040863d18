using System.Collections;
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// Tells whether the app's server can be reached: once started it asks the server for the
    /// device's address every few seconds and dispatches MKInternetAvailabilityChanged whenever
    /// the answer changes. The reply's country code is the country the device is in (the guest's, MK_USR_UPD_GUEST_COUNTRY).
    /// </summary>
    public class InternetChecker : UnitySingleton<InternetChecker>
    {
        private const float CHECK_INTERVAL = 5f;

        private bool m_Started;

        public bool HasInternet { get; private set; }

        public string CountryCode { get; private set; }

        protected override void Initialize()
        {
        }

        /// <summary>
        /// Starts the checks; called by the app's start and again by the engine, it runs them once.
        /// </summary>
        public void Start()
        {
            if (m_Started)
                return;

            m_Started = true;
            StartCoroutine(CheckLoop());
        }

        private IEnumerator CheckLoop()
        {
            while (true)
            {
                var request = new SvGetIPAddress();
                yield return UnitySingleton<ServiceManager>.Instance.GetService(request);

                bool online = request.ResponseCode == 200;
                if (online)
                {
                    string json = request.Body.Trim().Replace("{\"result\":", "");
                    string country = JsonUtility.FromJson<IpAddressResult>(json.Remove(json.Length - 1)).country_code;
                    if (!string.IsNullOrEmpty(country))
                    {
                        CountryCode = country;
                        // The guest takes the country of its address when it is another than the one it has.
                        if (!country.Equals(User.Default.Locale.CountryCode, System.StringComparison.OrdinalIgnoreCase))
                            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_UPD_GUEST_COUNTRY { CountryCode = country });
                    }
                }

                if (online != HasInternet)
                {
                    HasInternet = online;
                    this.Log("Internet availability: " + online);
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKInternetAvailabilityChanged());
                }

                yield return new WaitForSeconds(CHECK_INTERVAL);
            }
        }

        [System.Serializable]
        private class IpAddressResult
        {
            public string ip_address;
            public string country_code;
        }
    }
}
