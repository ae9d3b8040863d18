/*
 * Collects the scene's waypoints and hands them out to roaming fish by weighted random choice.
 * InitWaypoints must run first, because GetNewWayPoint draws only from the list it fills. Each
 * pick filters out waypoints that are busy, that do not accept the fish's size, that lie in the
 * player's front half, or that line up with the fish's previous waypoint. The chosen waypoint is
 * marked busy, and the caller clears that flag when the fish moves on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class WaypointsManager : MonoBehaviour
    {
        /// <summary>
        /// Per-row settings set in the inspector: a distance from the centre and a mask of fish
        /// sizes.
        /// </summary>
        [System.Serializable]
        private class WaypointsRowParameters
        {
            public float distanceFromCenter;
            [EnumFlagsField]
            public FishesTable.FishSizeMask targetType;
        }

        [Header("Waypoints Parameters")]
        [SerializeField]
        private WaypointsRowParameters[] waypointsRowParameters;

        [Header("Prefab")]
        [SerializeField]
        private Waypoint waypointPrefab;

        private List<Waypoint> wayPoints = new List<Waypoint>();

        public void InitWaypoints()
        {
            wayPoints.Clear();

            // Expects two levels under this transform: group objects, each with waypoints as
            // direct children.
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform wayPointsGroup = transform.GetChild(i);

                for (int j = 0; j < wayPointsGroup.childCount; j++)
                {
                    Waypoint wayPoint = wayPointsGroup.GetChild(j).GetComponent<Waypoint>();
                    wayPoints.Add(wayPoint);

                    for (int k = 0; k < wayPoint.transform.childCount; k++)
                    {
                        var childCube = wayPoint.transform.GetChild(k).gameObject;
                        // Weights are reset inside the child loop, so a waypoint with no children
                        // keeps its field defaults, which are also 1.
                        wayPoint.weight = 1f;
                        wayPoint.currentWeight = wayPoint.weight;
                        // Destroy is deferred to the end of the frame, so childCount stays stable
                        // while the children are removed.
                        Destroy(childCube);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the chosen waypoint already marked busy. Working weights are zeroed to exclude
        /// candidates, and every waypoint not chosen is restored to its base weight before
        /// returning.
        /// </summary>
        public Waypoint GetNewWayPoint(
            FishesTable.FishSizeMask fishSize,
            Transform playerTransform,
            Waypoint previousWaypoint)
        {
            Waypoint result = null;
            float totalWeight = 0f;

            foreach (Waypoint wayPoint in wayPoints)
            {
                // Waypoints whose working weight is already zero are skipped by the filters.
                if (wayPoint.currentWeight != 0f)
                {
                    if (wayPoint.busy)
                    {
                        wayPoint.currentWeight = 0f;
                    }
                    else if ((wayPoint.acceptedFishSize & fishSize) == 0)
                    {
                        wayPoint.currentWeight = 0f;
                    }
                    else
                    {
                        var currentDir = (wayPoint.transform.position - playerTransform.position).normalized;
                        var deg = Quaternion.FromToRotation(playerTransform.forward, currentDir).eulerAngles.y;

                        // The y Euler angle of the turn from the player's forward to the waypoint
                        // runs from 0 to 360. Only angles from 90 to 270 are kept, roughly the
                        // half behind the player: a point straight ahead gives about 0 and is
                        // dropped, one straight behind gives about 180 and is kept.
                        if (deg < 90f || deg > 270f)
                        {
                            wayPoint.currentWeight = 0f;
                            continue;
                        }

                        if (previousWaypoint != null)
                        {
                            var direction = wayPoint.transform.position - previousWaypoint.transform.position;

                            // Drops a candidate when the step from the previous waypoint points
                            // the same way as the line from the player to the candidate, that is,
                            // when the previous waypoint lies on that line.
                            if (direction.normalized == currentDir)
                            {
                                wayPoint.currentWeight = 0f;
                            }
                        }
                    }
                }
            }

            foreach (Waypoint wayPoint in wayPoints)
            {
                totalWeight += wayPoint.currentWeight;
            }

            // Same cumulative draw as GameManager.GetSpline. Example: working weights 0, 2, 1 sum
            // to 3; a draw of 2.5 gives running totals 0, 2, 3, so the third waypoint is chosen.
            var random = Random.Range(Mathf.Epsilon, totalWeight);
            totalWeight = 0f;

            foreach (Waypoint wayPoint in wayPoints)
            {
                totalWeight += wayPoint.currentWeight;

                if (null == result && totalWeight >= random)
                {
                    wayPoint.busy = true;
                    result = wayPoint;
                }
                else
                {
                    wayPoint.currentWeight = wayPoint.weight;
                }
            }

            return result;
        }
    }
}
