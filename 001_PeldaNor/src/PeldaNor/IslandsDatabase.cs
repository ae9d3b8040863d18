/*
 * Asset that maps content and container types to island resources, with DefaultIsland as the
 * fallback for any unmatched lookup.
 */
using System;
using UnityEngine;

namespace PeldaNor {

    /// <summary>
    /// Per-island data: the prefab to spawn, a name, and the two cloud flags that HubIslandRenderer
    /// applies.
    /// </summary>
    [Serializable]
    public class IslandResources
    {
        public GameObject IslandPrefab;
        public string LocalizedName;
        public bool ShowDefaultClouds;
        public bool ShowBrandedClouds;
    }

    [Serializable]
    public class IslandsContentDict : SDictionary<ContentType, IslandResources> { }

    [Serializable]
    public class IslandsContainerDict : SDictionary<CatalogContainerType, IslandResources> { }

    [CreateAssetMenu(fileName = "IslandDatabase", menuName = "Hub/IslandsDatabase", order = 1)]
    public class IslandsDatabase : ScriptableObject
    {
        public IslandsContentDict ContentsDict;
        public IslandsContainerDict ContainersDict;
        public IslandResources DefaultIsland;

        /// <summary>
        /// A null type returns DefaultIsland directly; otherwise entries are scanned in order and
        /// the first matching key wins.
        /// </summary>
        public IslandResources GetResourcesForIsland(ContentType? cType)
        {
            if(cType == null)
            {
                return DefaultIsland;
            }

            foreach(var i in ContentsDict)
            {
                if(i.Key == cType)
                {
                    return i.Value;
                }
            }

            return DefaultIsland;
        }

        /// <summary>
        /// Same scan over ContainersDict, with no null case because the type is not nullable.
        /// </summary>
        public IslandResources GetResourcesForIsland(CatalogContainerType cType)
        {
            foreach(var i in ContainersDict)
            {
                if(i.Key == cType)
                {
                    return i.Value;
                }
            }

            return DefaultIsland;
        }
    }
}
