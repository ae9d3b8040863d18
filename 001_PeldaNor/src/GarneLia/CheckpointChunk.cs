/*
 * Checkpoint chunk whose sparks burst on enable. After the base setup it stays active only if it
 * lies beyond the stored current checkpoint on z. When a racing vehicle enters its trigger, the
 * sparks stop.
 */
using UnityEngine;
using FlyAngry;

namespace GarneLia
{
    [RequireComponent(typeof(BoxCollider))]
    public class CheckpointChunk : PathwayChunk
    {
        public Transform SlingshotAnchor;
        public ParticleSystem Sparks;

        private bool _CPEnabled;

        public override ChunkType ChunkType => ChunkType.Checkpoint;
        
        private void OnEnable()
        {
            if (Sparks != null)
            {
                Sparks.Play();
                Sparks.Emit(25);          
            }
        }

        public override void Initialize(ChunkManager manager, MyRandom random, Random.State rState, LevelSpawnParameters parameters, int diffThreshold)
        {
            base.Initialize(manager, random, rState, parameters, diffThreshold);

            // Strictly greater, so a chunk exactly at the current checkpoint counts as passed and
            // its particles are stopped.
            _CPEnabled = transform.position.z > CRGameStore.Instance.CurrentCheckpoint.z;

            if (!_CPEnabled)
            {
                StopParticles();
            }
            
            // Turns a CapsuleCollider on this object into a trigger so OnTriggerEnter fires
            // instead of a physical collision.
            var col = GetComponent<CapsuleCollider>();
            if (col != null)
            {
                col.isTrigger = true;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!_CPEnabled) return;
            
            var v = other.gameObject.GetComponent<BaseVehicle>();

            if (v != null && v.IsRacing)
            {
                Debug.LogError("Checkpoint activated!");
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
