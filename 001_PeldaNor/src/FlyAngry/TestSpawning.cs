/*
 * Checks whether the prefab, placed at the spawn point, would overlap the already spawned object,
 * and instantiates it there only when it would not. The prefab's Spawnable Bounds is treated as
 * local, so its center is shifted by the spawn position.
 */
using UnityEngine;

namespace FlyAngry
{
    public class TestSpawning : MonoBehaviour
    {
        public Transform SpawnPoint;
        public GameObject Prefab;
        public Spawnable SpawnedObject;

        public void Spawn()
        {
            Bounds b = Prefab.GetComponent<Spawnable>().Bounds;
            Bounds nb = new Bounds(b.center + SpawnPoint.position, b.size);
            if (SpawnedObject.Intersect(nb))
            {
                Debug.LogError("Intersects");
                return;
            }

            GameObject spawned = GameObject.Instantiate(Prefab) as GameObject;
            spawned.transform.position = SpawnPoint.position;

            b = spawned.GetComponent<Spawnable>().Bounds;
            nb = new Bounds(b.center + SpawnPoint.position, b.size);
        }
    }
}
