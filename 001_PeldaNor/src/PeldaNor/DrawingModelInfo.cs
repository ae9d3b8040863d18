using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// Sits on a 3D model prefab of a drawing: takes the child's drawing as the model's texture,
    /// places the model at a spawn point and plays its animations.
    /// </summary>
    public class DrawingModelInfo : MonoBehaviour
    {
        public float CreatorScale = 1f;

        public Renderer[] TexturedRenderers;

        public Animator Animator;

        public Texture DrawingTexture { get; private set; }

        /// <summary>
        /// The model becomes a child of the spawn point at its origin and wears the drawing texture.
        /// </summary>
        public void Init(GameObject spawnPoint, Texture drawingTexture)
        {
            DrawingTexture = drawingTexture;
            transform.SetParent(spawnPoint.transform, false);
            LocalReposition(Vector3.zero, Quaternion.identity);
            if (TexturedRenderers != null)
            {
                foreach (var modelRenderer in TexturedRenderers)
                {
                    modelRenderer.material.mainTexture = drawingTexture;
                }
            }
        }

        public void LocalReposition(Vector3 localPosition, Quaternion localRotation)
        {
            transform.localPosition = localPosition;
            transform.localRotation = localRotation;
        }

        public void Reset()
        {
            LocalReposition(Vector3.zero, Quaternion.identity);
        }

        public void Jump() { Play("Jump"); }

        public void Talk() { Play("Talk"); }

        public void Run() { Play("Run"); }

        public void Laugh() { Play("Laugh"); }

        void Play(string trigger)
        {
            if (Animator != null)
            {
                Animator.SetTrigger(trigger);
            }
        }
    }
}
