using UnityEngine;

namespace PeldaNor
{
    public static class TransformPositionExtensions
    {
        /// <summary>
        /// Moves the transform to the x and y of the given position and keeps its own z, e.g. a
        /// camera centred over an item without changing its distance.
        /// </summary>
        public static void SetXY(this Transform transform, Vector3 position)
        {
            transform.position = new Vector3(position.x, position.y, transform.position.z);
        }
    }
}
