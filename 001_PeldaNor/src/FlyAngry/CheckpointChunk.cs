/*
 * A checkpoint stretch of track whose trigger, when hit by a flying bird, dispatches
 * ActivateCheckPoint with the slingshot anchor's position. A checkpoint is live only when it lies
 * beyond the store's current checkpoint along z. Sparks play on enable and are stopped for
 * checkpoints that are not live and once the checkpoint is used.
 */
using UnityEngine;
using FluxUnity;

namespace FlyAngry
{
    [RequireComponent(typeof(BoxCollider))]
    public class CheckpointChunk : PathwayChunk
    {
        public Transform SlingshotAnchor;

        public ParticleSystem Sparks;

        public override ChunkType ChunkType
        {
            get { return global::FlyAngry.ChunkType.Checkpoint; }
        }

        /// <summary>
        /// Starts the particle system and emits an immediate burst of 25 particles.
        /// </summary>
        void OnEnable()
        {
            if (Sparks != null)
            {

                Sparks.Play();
                Sparks.Emit(25);
            }
        }

        private bool _CPEnabled;
        public override void Initialize(ChunkManager manager, MyRandom random, Random.State rState, LevelSpawnParameters parameters, int diffThreshold)
        {
            base.Initialize(manager, random, rState, parameters, diffThreshold);

            // Checkpoints at or behind the current checkpoint stay inert, so passing one already
            // reached does nothing.
            _CPEnabled = transform.position.z > FlyAngryStore.Instance.CurrentCheckpoint.z;
            if (!_CPEnabled)
            {
                StopParticles();
            }

            // A capsule collider, when present, is made a trigger so OnTriggerEnter fires for it.
            var capsuleCollider = GetComponent<CapsuleCollider>();
            if (capsuleCollider != null)
            {
                capsuleCollider.isTrigger = true;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!_CPEnabled)
            {
                return;
            }
            // Only a BaseFlier that is currently flying counts; any other collider entering the
            // trigger is ignored.
            var bird = other.gameObject.GetComponent<BaseFlier>();
            if (bird != null && bird.IsFlying)
            {
                Debug.LogError("Checkpoint activated!");
                FluxDispatcher<ABDispatcher>.Instance.Dispatch(new ActivateCheckPoint { Position = SlingshotAnchor.position });
                Sparks.Stop();
            }
        }

        public void StopParticles()
        {
            if (Sparks != null)
            {
                Sparks.Stop();
            }
        }
    }
}
