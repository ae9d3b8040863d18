using FluxUnity;

namespace PeldaNor
{
    public class MKHubOpenPanel : IFluxAction
    {
        public HubScreenState NewState;
    }

    /// <summary>
    /// A catalog item was tapped in the hub; stores mark it viewed and open it.
    /// </summary>
    public class MKHubOpenContent : IFluxAction, IFluxEvent
    {
        public ICatalogItem Item;
    }

    public class MKHubRefreshPortrait : IFluxAction, IFluxEvent { }

    /// <summary>
    /// A deep link brought a QR code that names a content to open.
    /// </summary>
    public class MKReceivedDeepLinkCode : IFluxAction
    {
        public string Code;
    }
}
