/*
 * Holds a fallback ScriptableCatalog set in the inspector and exposes it through a static instance
 * that Awake assigns and keeps across scene loads; the last instance to wake replaces it.
 */
using UnityEngine;


namespace PeldaNor
{
    public class CatalogContainerFallback : MonoBehaviour
    {
        [SerializeField] private ScriptableCatalog _FallbackCatalog;
        
        private static CatalogContainerFallback _Instance;
        public static CatalogContainerFallback Instance => _Instance;
        
        private void Awake()
        {
            _Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        public ScriptableCatalog GetFallbackCatalog()
        {
            return _FallbackCatalog;
        }
    }
}
