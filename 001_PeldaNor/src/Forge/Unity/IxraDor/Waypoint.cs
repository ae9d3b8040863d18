/*
 * Waypoint that holds links to small, medium and large child cubes.
 */
namespace Forge.Unity.IxraDor
{
    [System.Serializable]
    public class Waypoint : WeightedGamePoint
    {
        public UnityEngine.GameObject smallCube;
        public UnityEngine.GameObject mediumCube;
        public UnityEngine.GameObject largeCube;
    }
}
