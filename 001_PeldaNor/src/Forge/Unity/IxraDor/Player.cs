/*
 * Tracks which target fish the player can currently see. It sizes a box collider and a frustum
 * pyramid to the player's UI rectangle and keeps a live list of target fish from the pyramid's
 * enter and exit events. On request it filters that list down to targets that no NPC fish blocks,
 * using a box cast toward the player. Camera queries and pausing are passed through to the
 * pyramid's camera.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class Player : MonoBehaviour
    {
        [SerializeField]
        private FrustumPyramid frustumPyramid;

        [SerializeField]
        private Transform playerTransform;

        private List<Fish> collidingTargetList;
        private List<Fish> collidingTargetSnapshotList;

        private Vector2 newBound;

        private void Awake()
        {
            frustumPyramid.Init();
            // The UI rectangle's width and height set both the collider face and the frustum size,
            // so the catch area matches what the player sees.
            var sizeDeltaCanvaspLayer = playerTransform.GetComponent<RectTransform>().rect.size;

            BoxCollider collider = playerTransform.GetComponent<BoxCollider>();
            // The box reaches 100 units deep along z and sits 1.15 units ahead of the transform.
            collider.size = new Vector3(sizeDeltaCanvaspLayer.x, sizeDeltaCanvaspLayer.y, 100f);
            collider.center = new Vector3(0f, 0f, 1.15f);

            newBound = new Vector2(sizeDeltaCanvaspLayer.x, sizeDeltaCanvaspLayer.y);
            frustumPyramid.SetFrustumSize(newBound);
            collidingTargetList = new List<Fish>();
            collidingTargetSnapshotList = new List<Fish>();
            // The handlers are attached after both lists exist, so an early event never finds a
            // null list.
            frustumPyramid.onCollidingObjectEnter += OnCollidingObjectEnter;
            frustumPyramid.onCollidingObjectExit += OnCollidingObjectExit;
        }

        private void OnCollidingObjectEnter(Collider other)
        {
            Fish target = GetCollidingTarget(other.gameObject);

            if (target != null)
            {
                // Added on each enter event; only fish whose behaviour is Target ever get here.
                collidingTargetList.Add(target);
            }
        }

        private void OnCollidingObjectExit(Collider other)
        {
            Fish target = GetCollidingTarget(other.gameObject);

            if (target != null)
            {
                // Remove drops one matching entry and does nothing when the fish is not in the
                // list.
                collidingTargetList.Remove(target);
            }
        }

        private Fish GetCollidingTarget(GameObject target)
        {
            FishView fishView = target.GetComponent<FishView>();

            if (fishView != null)
            {
                Fish fish = fishView.GetOwner();

                // NPC fish and objects without a FishView give null, so the lists hold only target
                // fish.
                if (fish.GetBehaviourType() == Fish.BehaviourType.Target)
                {
                    return fish;
                }
            }

            return null;
        }

        /// <summary>
        /// Box-casts the fish's collider bounds toward this player, over exactly the distance
        /// between them, and reports whether an NPC fish lies in that path before any target fish
        /// does.
        /// </summary>
        private bool IsFishBlockedByOtherFish(Fish fish)
        {
            var bounds = fish.GetView().GetGlobalColliderBounds();
            var direction = transform.position - fish.transform.position;
            var minDistance = 0f;

            var hits = Physics.BoxCastAll(
                bounds.center,
                bounds.extents,
                direction.normalized,
                fish.transform.rotation,
                direction.magnitude);

            // Sorting by distance lets the first qualifying hit decide. Example: hits ordered as a
            // target at 1 then an NPC at 3 set minDistance to 1, and 3 < 1 fails, so the result is
            // false; an NPC at 2 met first returns true. A target hit at distance 0 leaves
            // minDistance at 0, so a later NPC still blocks.
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

            foreach (var hit in hits)
            {
                FishView otherFish = hit.collider.GetComponent<FishView>();

                if (otherFish != null)
                {
                    if (otherFish.GetOwner().GetBehaviourType() == Fish.BehaviourType.NPC)
                    {
                        if (minDistance == 0f || hit.distance < minDistance)
                        {
                            CustomLog.Log(
                                $"Fish target {fish.name} is colliding with {otherFish.GetOwner().name}");
                            return true;
                        }
                    }
                    else if (otherFish.GetOwner().GetBehaviourType() == Fish.BehaviourType.Target)
                    {
                        // Distance from the fish to that target, the limit used for later NPC
                        // hits.
                        minDistance = hit.distance;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the same reused list on every call, so a result kept from an earlier call is
        /// overwritten by the next one.
        /// </summary>
        public List<Fish> GetCollidingTargetList()
        {
            collidingTargetSnapshotList.Clear();

            foreach (Fish fish in this.collidingTargetList)
            {
                if (!IsFishBlockedByOtherFish(fish))
                {
                    collidingTargetSnapshotList.Add(fish);
                }
            }

            return collidingTargetSnapshotList;
        }

        /// <summary>
        /// Empties the live list together with the frustum's own state, so no stale enter events
        /// carry over to newly spawned fish.
        /// </summary>
        public void ResetCollidingTarget()
        {
            frustumPyramid.Reset();
            collidingTargetList.Clear();
        }

        public float GetFov()
        {
            return frustumPyramid.GetFov();
        }

        public float GetAspectRatio()
        {
            return frustumPyramid.GetAspectRatio();
        }

        public float GetSphereRay()
        {
            return frustumPyramid.GetSphereRay();
        }

        public Camera GetCamera()
        {
            return frustumPyramid.GetCamera();
        }

        public void SetPauseEnabled(bool value)
        {
            GetCamera().GetComponent<MoveCamera>().SetPauseEnabled(value);
        }
    }
}
