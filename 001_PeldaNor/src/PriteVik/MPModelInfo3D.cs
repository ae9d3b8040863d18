/*
 * Holds the data for one 3D model asset created from the editor menu: a resource name, an optional
 * UV channel and a marker PDF. LoadModelPrefab loads the named resource into the runtime-only
 * Prefab field, and UnloadPrefab clears it.
 */
using MKExternal;
using Sirenix.OdinInspector;
using UnityEngine;

namespace PriteVik
{
    [CreateAssetMenu(fileName = "NewModelInfo3D", menuName = "Data/Model Info 3D", order = 2)]
    [System.Serializable]
    public class MPModelInfo3D : ScriptableObject
    {
        public string PrefabName;
        public bool UseCustomUVChannel;
        
        /// <summary>
        /// The Odin attribute shows this field in the inspector only while UseCustomUVChannel is
        /// ticked.
        /// </summary>
        [ShowIf(nameof(ShowIfUVChannelSelected), true)]
        public int CustomUVChannel;

        public TextAsset MarkerPDF;
        
        [System.NonSerialized]
        public GameObject Prefab;
        
        [System.NonSerialized]
        public bool Loaded;

        private bool ShowIfUVChannelSelected => UseCustomUVChannel;

        public void LoadModelPrefab()
        {
            if (!string.IsNullOrEmpty(PrefabName))
            {
                var prefab = MKExternalInterface.Instance.LoadResource(PrefabName) as GameObject;
                Prefab = prefab;
            }

            // Loaded becomes true even when the name is empty or nothing loads, so it means a load
            // was tried, not that Prefab is set.
            Loaded = true;
        }
        
        public void UnloadPrefab()
        {
            Prefab = null;
            Loaded = false;
        }

    }
}
