using System.Collections.Generic;
using FluxUnity;
using UnityEngine.Events;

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

    public class MKHubPanelStateChanged : IFluxEvent { }

    /// <summary>
    /// A drag through the catalog ended half a second ago (DragNotifier).
    /// </summary>
    public class MK_CATALOG_END_SECTION_DRAG : IFluxAction { }

    public class MKHubPanelProcessNewState : IFluxAction
    {
        public HubScreenState NewState;
    }

    public class MKHubFocusInIsland : IFluxAction, IFluxEvent
    {
        public HubIslandRenderer FocusedIsland;
    }

    public class MKHubNavigateToIsland : IFluxAction, IFluxEvent
    {
        public HubIslandRenderer TargetIsland;
        public float Time;
    }

    public class MKHubFinishedCreatingIslands : IFluxAction
    {
        public List<HubIslandRenderer> Islands;
        public float IslandSpacing;
    }

    public class MkHubNavigateToIslandContainer : IFluxAction, IFluxEvent
    {
        public CatalogContainer Container;
        public float OpenDelay;
    }

    public class MkHubCloseIslandContainer : IFluxAction, IFluxEvent { }

    public class MkHubPassiveRefreshIslands : IFluxAction, IFluxEvent
    {
        public float ScrollPos;
    }

    public class MKHubCameraIntroFinished : IFluxAction, IFluxEvent { }

    /// <summary>
    /// Asks the download overlay to download an item and report back.
    /// </summary>
    public class MKItemStartDownload : IFluxEvent
    {
        public ICatalogItem Item;
        public UnityAction OnFinished;
        public UnityAction OnCanceled;
        public UnityAction OnFailed;
        public UnityAction<float> OnProgress;
    }

    public class MKDownloadChange : IFluxAction, IFluxEvent
    {
        public enum DownloadState
        {
            Start,
            Started,
            Finish,
            FinishedWithSuccess,
            FinishedWithError,
            Cancel
        }

        public string ItemName;
        public DownloadState State;
    }

    public class MKOpenPlanet : IFluxAction { }
    public class MKOpenSup : IFluxAction { }
    public class MkOpenSupMachine : IFluxAction { }
    public class MKOpenUserSettings : IFluxAction, IFluxEvent { }
    public class MKOpenPrivacyPolicy : IFluxAction { }

    public class MKParentGateOpen : IFluxAction { }
    public class MKParentGateVerified : IFluxAction { }
    public class MKParentGateCancel : IFluxAction { }

    public class MKReasonDoRegister : IFluxAction { }
    public class MKReasonRegisterFailed : IFluxAction { }
    public class MKCancelReasonToRegister : IFluxAction { }

    public class MK_SLEEP_LOCK_DID_SHOW : IFluxAction { }
    public class MK_SLEEP_LOCK_DID_HIDE : IFluxAction { }

    /// <summary>
    /// Store ids that other stores wait for by number.
    /// </summary>
    public enum MKStore
    {
        Navigation = 1,
        ApplicationState = 2,
        User = 3,
        Tracking = 5
    }

    public enum MKAppStoreID
    {
        HubNavigator = 8
    }
}
