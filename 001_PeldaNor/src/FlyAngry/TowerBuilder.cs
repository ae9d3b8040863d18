/*
 * Spawns a BuildingTower on demand and breaks it. Create places a single tower at the world
 * origin. Boom activates it, waits a frame and a physics step, breaks it, then drops the reference
 * so Create can build another.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlyAngry
{
    public class TowerBuilder : MonoBehaviour
    {
        public BuildingTower TowerPrefab;
        public int Height = 6;
        public float Scale = 1.0f;

        private BuildingTower _Tower;

        // Use this for initialization
        void Start()
        {

        }

        /// <summary>
        /// The waits give the activated tower one rendered frame and one physics step before Break
        /// is applied at its own position with force 10000.
        /// </summary>
        IEnumerator Activate()
        {
            _Tower.Activate();

            yield return new WaitForEndOfFrame();
            yield return new WaitForFixedUpdate();

            _Tower.Break(_Tower.transform.position, 10000f);
            _Tower = null;
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Does nothing while a tower is still held, so only one exists between Create and Boom.
        /// </summary>
        public void Create()
        {
            if (_Tower != null)
            {
                return;
            }

            _Tower = Instantiate(TowerPrefab);
            _Tower.transform.SetParent(null);
            _Tower.transform.position = Vector3.zero;
        }

        public void Boom()
        {
            if (_Tower == null)
            {
                return;
            }

            Debug.LogError("Boom....");
            StartCoroutine(Activate());
        }

        public void Delete()
        {
            if (_Tower == null)
            {
                return;
            }
        }

    }
}
