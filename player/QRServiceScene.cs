using PeldaNor;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNorPlayer
{
    /// <summary>
    /// The app's QR service scene, which a content opens through the host (AppServiceManager.OpenQRService):
    /// the scanner screen (QRServiceInterface) over the camera's picture (QRScanner reading the device
    /// camera), the crosshair, the error box with its OK button, the block panel and the back button.
    /// </summary>
    public static partial class StartScenes
    {
        /// <summary>The scene of AppServiceType.QRService in the app's service database.</summary>
        public const string QRServiceSceneName = "QRService";

        static AppServiceInfo QRServiceInfo()
        {
            EngineHost.RegisterScene(QRServiceSceneName, QRServiceScene);
            var info = ScriptableObject.CreateInstance<AppServiceInfo>();
            Set(info, "_ServiceType", AppServiceType.QRService);
            Set(info, "_ScreenOrientation", ScreenOrientation.Portrait);
            Set(info, "_ViewName", "QRService");
            info._SceneName = QRServiceSceneName;
            info._BundleName = "";
            return info;
        }

        static void QRServiceScene()
        {
            new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            var root = new GameObject("QR Service");
            root.SetActive(false);
            var canvas = Child(root.transform, "Canvas");
            canvas.AddComponent<Canvas>();
            var picture = Child(canvas.transform, "Camera Picture");
            picture.AddComponent<RectTransform>();
            picture.AddComponent<AspectRatioFitter>();
            var scanner = picture.AddComponent<PeldaNor.QRScanner>();
            scanner.CamImage = picture.AddComponent<RawImage>();

            var service = root.AddComponent<QRServiceInterface>();
            Set(service, "_Scanner", scanner);
            service.CrossairAnimator = Child(canvas.transform, "Crosshair").AddComponent<Animator>();
            service.ErrorBox = Hidden(canvas.transform, "Error Box");
            service.ErrorBoxText = Child(service.ErrorBox.transform, "Text").AddComponent<Text>();
            Wire(Child(service.ErrorBox.transform, "OK").AddComponent<Button>(), service, "CloseErrorBox");
            service.BlockPanel = Child(canvas.transform, "Block");
            Wire(Child(canvas.transform, "Back").AddComponent<Button>(), service, "Close");
            root.SetActive(true);
        }
    }
}
