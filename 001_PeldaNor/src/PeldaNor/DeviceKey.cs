using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// The reply to the device registration: the token the session start is sent with.
    /// </summary>
    [System.Serializable]
    public class DeviceKey
    {
        public string device_token;

        public static DeviceKey CreateFromJSON(string jsonString)
        {
            string transString = jsonString.Trim().Replace("{\"result\":", "");
            string newString = transString.Remove(transString.Length - 1);
            return JsonUtility.FromJson<DeviceKey>(newString);
        }
    }
}
