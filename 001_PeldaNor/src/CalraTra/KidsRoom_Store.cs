/*
 * Flux store for the room, loaded before other scripts through DefaultExecutionOrder(-1000). Start
 * gets the app context from the external interface and loads that child's save data. OnDispatch
 * persists a selected object's waypoint index and sends an analytics event for it. A close action
 * shuts everything down; after that, every later action is ignored.
 */
using MKExternal;
using FluxUnity;
using MKEssentials;
using UnityEngine;
using MKInterfaceTester = PeldaNor.MKInterfaceTester;

namespace CalraTra
{
    [DefaultExecutionOrder(-1000)]
    public class KidsRoom_Store : FluxBaseMonoBehaviourStore<KidsRoom_Store>
    {
        public MKAppContextData AppContextData { get; private set; }

        private KidsRoom_PersistentData _PersistentData;
        public KidsRoom_PersistentData PersistentData => _PersistentData;

        private bool _Closing;

        public override int FluxStoreID => 0;

        public override IFluxDispatcher Dispatcher => KidsRoom_Dispatcher.Instance;

        void Start()
        {
            // Without a host app the context delegate is null, so a local tester bridge is set up
            // to supply one, saving under the KidsRoom folder.
            if (MKExternalInterface.Instance.GetAppContext == null)
            {
                Debug.Log("Interface is null. Setting up debug bridge!");
                MKInterfaceTester.Instance.Initialize();
                MKInterfaceTester.Instance.SaveFolder = "KidsRoom";
            }

            AppContextData = MKExternalInterface.Instance.GetAppContext();
            // One save file per child: the ChildID fills the {0} in the file name format.
            _PersistentData = PersistentDataHelper<KidsRoom_PersistentData>.Load(AppContextData, string.Format(KidsRoom_Constants.PersistentDataFileName, AppContextData.ChildID));
        }

        public override void OnDispatch(IFluxAction action)
        {
            if (_Closing)
            {
                return;
            }

            if (action is KidsRoom_ObjectSelected objectSelected)
            {
                // Saved before emitting, so listeners reacting to the event see the updated index
                // on disk.
                _PersistentData.SetNavigationIndex(objectSelected.NavigationIndex);
                _PersistentData.Save();

                MKExternalInterface.Instance.TrackAnalyticsEvent(KidsRoom_Constants.ContentCategory,
                                                                 KidsRoom_Constants.Action_ClickedItem,
                                                                 objectSelected.Area.ToString(),
                                                                 objectSelected.NavigationIndex);

                EmitChanges(objectSelected);
                return;
            }
            if (action is KidsRoom_CloseContent)
            {
                // Emitted before disposal so listeners still receive the close. _Closing is set
                // first so any dispatch during shutdown returns early.
                EmitChanges((KidsRoom_CloseContent)action);

                _Closing = true;
                Dispose();
                MKExternalInterface.Instance.CloseExternalApp();
            }
        }
    }
}
