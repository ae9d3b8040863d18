using UnityEngine;

/// <summary>
/// Specific stuff to render when a island
/// is in a container.
/// </summary>
namespace PeldaNor
{
    /// <summary>
    /// Spawned islands are parented under Placeholder; Island holds the current instance so
    /// RefreshIslands can destroy it.
    /// </summary>
    public class IslandPlaceholder : MonoBehaviour
    {
        public Transform DefaultClouds;
        public Transform BrandedClouds;

        public Transform Placeholder;

        [HideInInspector]
        public Transform Island;
    }
}
