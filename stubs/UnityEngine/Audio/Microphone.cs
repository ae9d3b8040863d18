// Stand-in for UnityEngine.Microphone: a device stand-in with no microphones.
namespace UnityEngine
{
    public partial class Microphone
    {
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            Debug.LogWarning("Microphone: no recording device");
            return null;
        }

        public static void End(string deviceName) { }

        public static bool IsRecording(string deviceName) { return false; }
    }
}
