/*
 * Makes two touching shapes of the same Color destroy each other. The collision callback finds the
 * partner's detector and calls RemoveFromSheet on both DrawnClassification objects. It then spawns
 * a particle effect and a physics explosion sized by the two shapes' summed Size, plays an
 * explosion sound, and destroys both objects after the next fixed step. Start opens a window that
 * lasts one fixed step, during which contacts that already persist also count as a new collision.
 */
using System.Collections;
using FluxUnity;
using UnityEngine;

namespace QuariRio
{
    public class PDShapeCollisionDetector : MonoBehaviour
    {
        public Color Color;
        public GameObject ParticleSystem;
        public float Size = 1.0f;
        public bool Exploded;
        public PDDrawnClassification DrawnClassification;

        /// <summary>
        /// True only from Start until the first WaitForFixedUpdate in ResetFlag. Shapes that spawn
        /// already overlapping still explode, while contacts that linger later are ignored.
        /// </summary>
        private bool _CheckForCollisions;

        void Start()
        {
            _CheckForCollisions = true;
            StartCoroutine(ResetFlag());
        }

        private void OnCollisionStay2D(Collision2D other)
        {
            if (!_CheckForCollisions)
                return;


            OnCollisionEnter2D(other);
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            var otherObject = other.gameObject.GetComponentInChildren<PDShapeCollisionDetector>();
            if (otherObject == null) return;

            if (otherObject.Color != Color)
                return;
            // The first of the two colliding detectors to run sets both Exploded flags below, so
            // the partner's own callback stops here instead of spawning a second explosion. A pair
            // where only one side has exploded still passes this check.
            if (ParticleSystem == null || (Exploded && otherObject.Exploded)) return;

            DrawnClassification.RemoveFromSheet();
            otherObject.DrawnClassification.RemoveFromSheet();

            var particle = Instantiate(ParticleSystem);
            particle.transform.parent = Camera.main.transform;
            // The first contact point's x and y become the local position under the camera, and
            // the instance keeps its own z.
            particle.transform.localPosition = new Vector3(other.contacts[0].point.x, other.contacts[0].point.y, particle.transform.localPosition.z);
            Exploded = true;
            otherObject.Exploded = true;

            // The scale steps with the summed sizes. For example, 8 + 5 = 13 is over 10 but not
            // over 20, so the scale is 2; sums of 10 or less keep 1.
            float scale = 1;
            if( Size + otherObject.Size > 30 )
                scale = 4;
            else if( Size + otherObject.Size > 20 )
                scale = 3;
            else if( Size + otherObject.Size > 10 )
                scale = 2;
            particle.transform.localScale = new Vector3(scale,scale,scale);

            var explosion = Instantiate(PDStore.Instance.ExplosionPrefab);
            explosion.transform.position = particle.transform.position;
            var explosionColliders = explosion.GetComponentsInChildren<CircleCollider2D>();
            foreach (var circleCollider2D in explosionColliders)
            {
                // Every circle collider gets half the summed size as its radius, so sizes 8 and 5
                // give 6.5.
                circleCollider2D.radius = (Size + otherObject.Size) / 2f;
            }

            var pointEffector2D = explosion.GetComponentInChildren<PointEffector2D>();
            // The force grows linearly with the summed size, so 8 + 5 gives 13000.
            if (pointEffector2D != null) pointEffector2D.forceMagnitude = (Size + otherObject.Size) * 1000;
            PDDispatcher.Instance.Dispatch(new PDPlayAudioShot() { Type = PDAudioType.Explosion });

            StartCoroutine(DestroyObject(this.gameObject));
            StartCoroutine(DestroyObject(other.gameObject));
        }

        /// <summary>
        /// Destruction waits for the next fixed step. The null check skips an object that is
        /// already gone.
        /// </summary>
        private static IEnumerator DestroyObject(Object gameObject)
        {
            yield return new WaitForFixedUpdate();
            if (gameObject != null)
                Object.Destroy(gameObject);
        }

        private IEnumerator ResetFlag()
        {
            yield return new WaitForFixedUpdate();
            _CheckForCollisions = false;
        }
    }
}
