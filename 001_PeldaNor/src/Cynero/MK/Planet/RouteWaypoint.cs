using System;
using UnityEngine;

namespace Cynero.MK.Planet
{
    /// <summary>
    /// One point of a route segment: x is the latitude and y the longitude, as PlanetRenderer
    /// reads geo positions. The terrain decides between car and boat.
    /// </summary>
    [Serializable]
    public class RouteWaypoint
    {
        public Vector2 Coordinate;
        public TerrainType Terrain;

        /// <summary>
        /// The point on a globe of radius 1, turned as PlanetRenderer.ConvertGeoPositionToWorld
        /// turns it; RouteRenderer only compares these lengths with each other.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return Quaternion.AngleAxis(Coordinate.y, -Vector3.up) *
                    Quaternion.AngleAxis(Coordinate.x, -Vector3.right) * new Vector3(0, 0, 1);
            }
        }
    }
}
