using System;
using MKExternal;
using UnityEngine;

namespace PriteVik
{
    /// <summary>
    /// One colouring page. Its prefab (holding the page's area textures) comes from the host's
    /// resources by PrefabName unless set directly; a page with a StarsCost stays locked until
    /// the child unlocks it.
    /// </summary>
    [Serializable]
    public class MPDrawing
    {
        public int Index;
        public string PrefabName;
        public bool IsFreeDrawing;
        public int StarsCost;
        public MPModelInfo3D ModelInfo3D;

        [NonSerialized]
        public GameObject Prefab;

        [NonSerialized]
        public bool Loaded;

        public string Name { get { return PrefabName; } }

        public void Load()
        {
            if (Loaded)
                return;
            if (Prefab == null && !string.IsNullOrEmpty(PrefabName) && MKExternalInterface.Instance.LoadResource != null)
            {
                Prefab = MKExternalInterface.Instance.LoadResource(PrefabName) as GameObject;
            }
            Loaded = true;
        }

        public void Unload()
        {
            Loaded = false;
        }

        public bool IsLocked()
        {
            return StarsCost > 0 && !MPStore.Instance.PersistentData.IsDrawingUnlocked(Name);
        }
    }
}
