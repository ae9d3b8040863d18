using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Forge.Unity.IxraDor
{
    [System.Serializable]
    public class ScriptField<T> where T : MonoBehaviour
    {
        [SerializeField]
        private T m_ScriptAsset;

        [SerializeField]
        private System.Type m_ScriptType = typeof(GameObject);

        public System.Type ScriptType
        {
            get
            {
                return m_ScriptType;
            }
        }
    }
}
