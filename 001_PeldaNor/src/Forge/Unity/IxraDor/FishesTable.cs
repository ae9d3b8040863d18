/*
 * Holds the catalogue of creatures as an asset and answers lookups over it: by type, by unlocked
 * types, and which creature counts as the latest. Each entry's LockableObject carries its unlocked
 * and already-seen flags. RegisterToManager passes each of those objects to the save-load
 * callback, so the flags are the part of an entry that takes part in saving and loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// Data asset: every creature of the game, its prefab, texts, tuning ranges and lock state.
    /// </summary>
    [CreateAssetMenu(menuName = "Data/FishesTable")]
    public class FishesTable : ScriptableObject, ISaveLoadRoot
    {
        public enum FishType
        {
            None,
            Crab,
            Turtle
        }

        /// <summary>
        /// The values are powers of two, so one creature can have several sizes; for example, Small
        /// | Big is 5.
        /// </summary>
        [Flags]
        public enum FishSizeMask
        {
            Small = 1,
            Medium = 2,
            Big = 4
        }

        [Serializable]
        public class FishData
        {
            public FishType type;
            public FishSizeMask size;
            public FishView fishPrefab;
            public Sprite sprite;

            [Header("Localization")]
            public string nameLocKey;
            public string sizeLocKey;
            public string dietLocKey;
            public string eduBaloonLocKey;
            public AudioClip eduDubClip;

            public LockableObject lockableObject;

            [Header("Behaviour ranges (x = min, y = max)")]
            public Vector2 speedRange;
            public Vector2 floatTimeRange;
            public Vector2 numberOfRightPoseRange;
            public Vector2 waitPoseTimeRange;
            public Vector2 rightPoseTimeRange;
            public Vector2 spawnTimeRange;
            public Vector2 rotationSpeedRange;
            public Vector2 rotationRange;
            public Vector2 maxNumberOfWaypointsRange;
        }

        public FishData[] fishesList;

        /// <summary>
        /// Returns null when no entry has the type.
        /// </summary>
        public FishData GetFishData(FishType type)
        {
            // First match wins, so a duplicate type later in the list is never returned.
            foreach (FishData fishData in fishesList)
            {
                if (fishData.type == type)
                {
                    return fishData;
                }
            }

            return null;
        }

        /// <summary>
        /// The unlocked creature not seen yet, else the last unlocked one in list order, else None.
        /// </summary>
        public FishType GetLatestUnlockedType()
        {
            // Example: with Crab (unlocked, seen) and Turtle (unlocked, unseen), the loop returns
            // Turtle as soon as it reaches it. With both seen, the loop ends with Turtle as the
            // last unlocked type, and with none unlocked the result stays None. The first unseen
            // entry in list order takes priority over any later one.
            FishType latest = FishType.None;
            foreach (FishData fishData in fishesList)
            {
                if (fishData.lockableObject.unlocked)
                {
                    if (!fishData.lockableObject.alreadySeen)
                    {
                        return fishData.type;
                    }

                    latest = fishData.type;
                }
            }

            return latest;
        }

        /// <summary>
        /// This is a lazy iterator: the list is walked each time the result is enumerated, so it
        /// shows the lock state at that moment and not at the time of the call.
        /// </summary>
        public IEnumerable<FishType> GetUnlockedFishTypes()
        {
            foreach (FishData fishData in fishesList)
            {
                if (fishData.lockableObject.unlocked)
                {
                    yield return fishData.type;
                }
            }
        }

        #region ISaveLoadRoot

        public void RegisterToManager(Action<SaveLoadData> onSaveLoadDataRegistered)
        {
            // A null callback registers nothing; otherwise each entry's lockable object is passed
            // to the callback in list order.
            if (onSaveLoadDataRegistered != null)
            {
                foreach (FishData fishData in fishesList)
                {
                    onSaveLoadDataRegistered(fishData.lockableObject);
                }
            }
        }

        #endregion
    }
}
