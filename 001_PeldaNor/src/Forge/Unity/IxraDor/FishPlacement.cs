/*
 * Once at startup, stretches the x world positions of the assigned fish by how much the main
 * camera's aspect differs from an inspector reference aspect.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FishPlacement : MonoBehaviour {

        [SerializeField] private Vector2 aspectRatioReference = Vector2.one;
        [SerializeField] private Transform[] fishes;

        private Camera mainCamera;
        private float previousAspectRatio;

        void Awake()
        {
            mainCamera = Camera.main;
            previousAspectRatio = aspectRatioReference.x / aspectRatioReference.y;

            if(mainCamera.aspect != previousAspectRatio)
            {
                UpdateFishesPosition();
            }
        }

        void UpdateFishesPosition()
        {
            foreach(Transform t in fishes)
            {
                Vector3 pos = t.position;
                // Scaling is around world x = 0: with a 16:9 reference and a 2.0 camera aspect, x
                // is multiplied by 1.125, so x 4 becomes 4.5.
                pos.x *= mainCamera.aspect/previousAspectRatio;
                t.position = pos;
            }

            previousAspectRatio = mainCamera.aspect;
        }

    }
}
