/*
 * Wall obstacle that, each time it is enabled, returns the pigs it spawned earlier to the pool and
 * fills its spawn points again with a random set of pigs; a bird crash freezes its animation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlyAngry
{
    public class Barrier : Spawnable
    {
        public Animator AnimationControl;

        public Transform SpawnRoot;
        public GameObject PigPrefab;

        List<GameObject> _PigList;

        void Start()
        {
            if (AnimationControl != null)
            {
                AnimationControl.enabled = true;
            }
        }

        void OnEnable()
        {
            if (AnimationControl != null)
            {
                AnimationControl.enabled = true;
            }

            if (SpawnRoot == null || PigPrefab == null) return;

            if (_PigList == null)
            {
                _PigList = new List<GameObject>();
            }
            else
            {
                // Pigs from an earlier use are despawned first, so a reused barrier does not keep
                // stale pigs.
                for (var i = 0; i < _PigList.Count; i++)
                {
                    FlyAngryStore.Instance.MainPool.Despawn(_PigList[i], 0f);
                }

                _PigList.Clear();
            }

            var count = 0;
            for (var i = 0; i < SpawnRoot.childCount; i++)
            {
                // The integer Range excludes 10, so only 0, 1 and 2 pass: each spawn point gets a
                // pig with 3-in-10 odds.
                if (UnityEngine.Random.Range(0, 10) < 3)
                {
                    count++;

                    var p = FlyAngryStore.Instance.MainPool.Spawn(PigPrefab);
                    // Passing false keeps the pig's local placement, which puts it at the spawn
                    // point; its scale is then set back to the prefab's.
                    p.transform.SetParent(SpawnRoot.GetChild(i), false);
                    p.transform.localScale = PigPrefab.transform.localScale;

                    p.GetComponent<BuildingPig>().Reset();
                    _PigList.Add(p);
                }
            }
        }

        public override void OnBirdCrash()
        {
            if (AnimationControl != null)
            {
                AnimationControl.enabled = false;
            }
        }
    }
}
