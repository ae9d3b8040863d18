using FluxUnity;
using UnityEngine;


namespace PeldaNor
{
    /// <summary>
    /// Runs before default scripts so the store exists before others read it.
    /// </summary>
    [DefaultExecutionOrder(-200)]
    public class AppConfigStore : FluxBaseStore<AppConfigStore>
    {
        /// <summary>
        /// DeepLinkRequest use this variable to simulate a string event.  You must check if empty before using it.
        /// </summary>
        string _DeepLinkRequest;

        public override int FluxStoreID { get { return 2; } }
        public override IFluxDispatcher Dispatcher => MKDispatcher.Instance;

        /// <summary>
        /// DeepLinkRequest use this variable to simulate a string event.  You must check if empty before using it.
        /// </summary>
        public string DeepLinkRequest
        {
            get
            {
                // A null field reads as empty, so callers only ever test for an empty string.
                if (_DeepLinkRequest == null)
                {
                    return string.Empty;
                }
                // The value is read once: the copy is returned and the field is cleared, so a
                // second read returns empty until a new request is set.
                var s = string.Copy(_DeepLinkRequest);
                _DeepLinkRequest = string.Empty;
                return s;
            }
        }

        /// <summary>
        /// Number of sessions in current app installation.  Reset if user deletes app.
        /// </summary>
        public int NumberOfSessions { get; private set; }

        /// <summary>
        /// Flag to see if AppRater Modal was accepted or dismissed.
        /// </summary>
        public bool AppRaterAcceptedOrDismissed { get; private set; }

        


        public override void Initialize()
        {
        }

        public override void OnDispatch(IFluxAction action)
        {
            // Only internet availability changes reach listeners; every other action is ignored.
            if(action is MKInternetAvailabilityChanged)
            {
                EmitChanges((MKInternetAvailabilityChanged)action);
            }
        }
    }

}
