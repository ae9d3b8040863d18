/*
 * Follow camera that each frame sits at fixed offsets from the target given to SetTarget and looks
 * at it; without a target it stays put.
 */
using UnityEngine;

namespace GarneLia
{
    public class CameraHandler : MonoBehaviour
    {
        public float DistanceToTarget = 25.0f;
        public float VerticalOffset = 25.0f;
        public float HorizontalOffset = 25.0f;

        private Transform _CurrentTarget;
        private Vector3 _Pos;

        // Use this for initialization
        void Start()
        {
            _Pos = new Vector3();
        }

        // Update is called once per frame
        void Update()
        {
            if (_CurrentTarget != null)
            {
                // With the default offsets and a target at (0, 0, 100), the camera goes to (25,
                // 25, 75).
                _Pos.y = VerticalOffset + _CurrentTarget.position.y;
                _Pos.z = _CurrentTarget.position.z - DistanceToTarget;
                _Pos.x = _CurrentTarget.position.x + HorizontalOffset;
                transform.position = _Pos;
                transform.LookAt(_CurrentTarget);
            }
        }

        public void SetTarget(Transform target)
        {
            _CurrentTarget = target;
        }
    }
}
