using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class DebugDaemon : MonoBehaviour
    {
        [Header("Settings")]

        [SerializeField]
        private bool m_DebugOn = false;

        [SerializeField]
        private SystemLanguage m_DebugLanguage = SystemLanguage.English;

        void Awake()
        {
#if UNITY_EDITOR
            if (m_DebugOn)
            {
                Service.CreateInstance(m_DebugLanguage);
                LogUtil.Log("Debug Daemon is on.");
                LogUtil.Log("Expected Language: [" + Service.Instance.CurrentLanguage + "]");
                LogUtil.Log("Expected Default Language: [" + Service.Instance.DefaultLanguage + "]");
                System.Console.WriteLine("Expected Text:");
                foreach (string key in Service.Instance.SupportedKeys)
                {
                    LogUtil.Log("Key: [" + key + "] = \"" + Service.Instance.GetText(key) + "\"");
                }
                Service.DestroyInstance();
            }
#endif
        }
    }
}
