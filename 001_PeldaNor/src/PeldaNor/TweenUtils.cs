using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// Moves its object along a path of points as the islands scroller moves; MaxProgress caps the
    /// path at the last island in use.
    /// </summary>
    public class TweenUtils : MonoBehaviour
    {
        [SerializeField]
        private Transform[] _PathPoints;

        public float MaxProgress = 1f;

        public float PathProgress { get; private set; }

        /// <summary>
        /// Takes the scroller's normalized position (x) and places the object at that point of the
        /// path, scaled by MaxProgress.
        /// </summary>
        public void SetPathProgress(Vector2 scrollPosition)
        {
            PathProgress = Mathf.Clamp01(scrollPosition.x) * MaxProgress;
            if (_PathPoints == null || _PathPoints.Length == 0)
            {
                return;
            }
            if (_PathPoints.Length == 1)
            {
                transform.position = _PathPoints[0].position;
                return;
            }
            float scaled = PathProgress * (_PathPoints.Length - 1);
            int index = Mathf.Min((int)scaled, _PathPoints.Length - 2);
            transform.position = Vector3.Lerp(_PathPoints[index].position, _PathPoints[index + 1].position, scaled - index);
        }
    }
}
