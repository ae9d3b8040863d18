/*
 * Holds the route as an ordered list of segments. Each segment has two endpoints, two control
 * points, a continent, the waypoints the vehicle walks through and an airplane distance threshold.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cynero.MK.Planet
{
    [CreateAssetMenu(fileName = "New Planet Data Container", menuName = "PeldaNor/Planet/Data Container", order = 0)]
    public class PlanetDataContainer : ScriptableObject
    {
        public List<PlanetRouteSegmentData> PlanetRoute = new List<PlanetRouteSegmentData>();
    }
    
    [Serializable]
    public class PlanetRouteSegmentData
    {
        public int 				Id;
        public string 			SegmentName;
        public Vector2          PointA;
        public Vector2          PointB;
        public Vector2 			ControlPointA;
        public Vector2 			ControlPointB;
        /// <summary>
        /// VehicleController picks the airplane when the world-space distance between the first and
        /// last waypoint is at least this value.
        /// </summary>
        public float 			MinDistanceAirplane;
        public Continents       Continent;
        /// <summary>
        /// VehicleController reads Waypoints[0] and Waypoints[1] unconditionally, so a travelled
        /// segment needs at least two waypoints.
        /// </summary>
        public List<RouteWaypoint> Waypoints;
    }
}
