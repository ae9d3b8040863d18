/*
 * Base for spawners that add actors to a list using level spawn parameters. Subclasses share a
 * weighted random index pick and a bounds overlap test.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarneLia
{
    public abstract class BaseSpawner: MonoBehaviour
    {
        public int Count;

        public abstract List<IGameActor> Spawn(List<IGameActor> spawnedObjects,
            LevelSpawnParameters parameters);

        /// <summary>
        /// Example: weights 2, 5, 3 with total 10. A pick of 6 passes 2, stops when the running sum
        /// reaches 7 &gt; 6, and returns 1. If weightTotal exceeds the weights' sum, a high pick
        /// falls through and weights.Count is returned.
        /// </summary>
        protected int GetRandomWeighted(List<int> weights, int weightTotal)
        {
            var index = 0;
            var currentPosition = 0;
            var select = Random.Range(0, weightTotal);
            for (index = 0; index < weights.Count; ++index)
            {
                currentPosition += weights[index];
                if (currentPosition > select)
                    break;
            }

            return index;
        }

        protected virtual bool Intersects (IGameActor spawnedObject, GameActor prefab, Vector3 spawnpoint)
        {
            Bounds inBounds = new Bounds( prefab.Bounds.center + spawnpoint, prefab.Bounds.size) ;
            return spawnedObject.Intersect( inBounds);
        }
    }
}
