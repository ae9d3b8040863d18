// Stand-in for the Unity player loop (devices part): puts input, physics settings, permissions, the network and registered assets back to their start state.
namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>Clears what the device and service stand-ins keep between runs (EngineHost.Reset is meant to call it).</summary>
        public static void ResetDevices()
        {
            Input.ResetInputAxes();
            Physics.ResetSettings();
            Physics2D.ResetSettings();
            Resources.ClearRegistered();
            UnityEngine.Android.Permission.ResetGrants();
            WebCamTexture.devices = new WebCamDevice[0];
            WebCamTexture.ShowImage(null);
            Microphone.Hear(null);
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            AndroidMicrophone.Release();
            AssetBundle.ForgetLoaded();
        }
    }
}
