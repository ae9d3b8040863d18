/*
 * Pairs up drawn shapes of the same color. When two such shapes touch, both leave their sheets, a
 * particle effect and an explosion prefab spawn at the contact point sized by the shapes' combined
 * Size, an explosion sound is dispatched and both objects are destroyed after the next physics
 * step. Collision stay events are forwarded only until the first fixed step after Start, so a
 * shape that appears already touching a match still reacts.
 */
using System.Collections;
using FluxUnity;
using UnityEngine;

namespace DorraFen
{
    public class ADShapeCollisionDetector : MonoBehaviour
    {
        public Color Color;
        public GameObject ParticleSystem;
        /// <summary>
        /// Set on both shapes of a pair; a collision where both shapes are already exploded is
        /// ignored.
        /// </summary>
        public bool Exploded;
        public float Size = 1;
        public ADDrawnClassification DrawnClassification;

        private bool _CheckForCollisions;

        private void Start()
        {
            _CheckForCollisions = true;
            StartCoroutine(ResetFlag());
        }

        void OnCollisionStay2D(Collision2D other)
        {
            if (!_CheckForCollisions)
                return;

            OnCollisionEnter2D(other);
        }

        void OnCollisionEnter2D(Collision2D other)
        {
            ADShapeCollisionDetector shapeCollisionDetector = other.gameObject.GetComponentInChildren<ADShapeCollisionDetector>();
            if (shapeCollisionDetector == null)
                return;

            if (shapeCollisionDetector.Color != Color)
                return;

            if (ParticleSystem == null)
                return;

            if (Exploded && shapeCollisionDetector.Exploded)
                return;

            // Animation
            DrawnClassification.RemoveFromSheet();
            shapeCollisionDetector.DrawnClassification.RemoveFromSheet();
            GameObject particleSystem = Instantiate(ParticleSystem);
            particleSystem.transform.parent = Camera.main.transform;
            // Placed in local coordinates under the main camera at the first contact's x and y,
            // keeping the prefab's own local z.
            particleSystem.transform.localPosition = new Vector3(other.contacts[0].point.x, other.contacts[0].point.y, particleSystem.transform.localPosition.z);
            Exploded = true;
            shapeCollisionDetector.Exploded = true;

            float scale = 1f;
            // Scale steps on the summed Size: above 30 gives 4, above 20 gives 3, above 10 gives
            // 2, else 1. Example: sizes 8 and 5 sum to 13, giving scale 2, collider radius 6.5 and
            // force 13000.
            if (Size + shapeCollisionDetector.Size > 30)
            {
                scale = 4f;
            }
            else if (Size + shapeCollisionDetector.Size > 20)
            {
                scale = 3f;
            }
            else if (Size + shapeCollisionDetector.Size > 10)
            {
                scale = 2f;
            }

            particleSystem.transform.localScale = new Vector3(scale, scale, scale);

            // Explosion
            GameObject explosion = Instantiate(FluxBaseMonoBehaviourStore<ADStore>.Instance.ExplosionPrefab);
            explosion.transform.position = particleSystem.transform.position;

            CircleCollider2D[] circleColliders = explosion.GetComponentsInChildren<CircleCollider2D>();
            foreach (CircleCollider2D circleCollider2D in circleColliders)
            {
                circleCollider2D.radius = (Size + shapeCollisionDetector.Size) / 2;
            }

            PointEffector2D pointEffector2D = explosion.GetComponentInChildren<PointEffector2D>();
            if (pointEffector2D != null)
            {
                pointEffector2D.forceMagnitude = (Size + shapeCollisionDetector.Size) * 1000;
            }

            FluxDispatcher<ADDispatcher>.Instance.Dispatch(new ADPlayAudioShot {Type = ADAudioType.Explosion});

            // Destroy
            StartCoroutine(DestroyObject(gameObject));
            StartCoroutine(DestroyObject(other.gameObject));
        }

        private static IEnumerator DestroyObject(Object gameObject)
        {
            // Waiting one fixed update delays removal past the current physics step; the null
            // check covers an object destroyed in the meantime.
            yield return new WaitForFixedUpdate();
            if (gameObject != null)
                Destroy(gameObject);
        }

        IEnumerator ResetFlag()
        {
            yield return new WaitForFixedUpdate();
            _CheckForCollisions = false;
        }
    }
}
