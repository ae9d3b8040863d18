using GarneLia;
using UnityEngine;

namespace PeldaNorPlayer
{
    /// <summary>
    /// What the GarneLia content's start menu scene holds, built as Unity would load it: the
    /// configuration store (menu state, vehicles, campaign) with its list of QR codes.
    /// </summary>
    public static class GarneLiaScenes
    {
        public static void Register()
        {
            EngineHost.RegisterScene(GameScene.MainMenuSceneName, () => StartMenu(new VehicleQRCodeDictionary()));
        }

        public static CRConfigurationStore StartMenu(VehicleQRCodeDictionary qrList)
        {
            var go = new GameObject("CRConfigurationStore");
            go.SetActive(false);
            var store = go.AddComponent<CRConfigurationStore>();
            store.QRList = qrList;
            go.SetActive(true);
            return store;
        }
    }
}
