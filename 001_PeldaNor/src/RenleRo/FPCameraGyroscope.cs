/*
 * Turns this object by a small fraction of how far the device gyroscope has rotated from a stored
 * base attitude. The gyro is switched on while the component is enabled, and its earlier on/off
 * state is restored on disable. The base attitude is captured on demand from the inspector.
 */
using UnityEngine;
using FluxUnity;
using MKExternal;
using Sirenix.OdinInspector;

namespace RenleRo
{
    public class FPCameraGyroscope : MonoBehaviour
    {
        public float InterpolateRate = 0.05f;
        public Quaternion BaseGyroAttitude;
        
        private bool _WasGyroEnabled;

        private void OnEnable()
        {
            _WasGyroEnabled = Input.gyro.enabled;

            if (!_WasGyroEnabled)
                Input.gyro.enabled = true;
        }

        private void OnDisable()
        {
            Input.gyro.enabled = _WasGyroEnabled;
        }

        [ShowInInspector]
        public void SetBaseGyroAttitude()
        {
            BaseGyroAttitude = Input.gyro.attitude;
        }

        private void Update()
        {
            Quaternion diffRot = Input.gyro.attitude * Quaternion.Inverse(BaseGyroAttitude);

            // Only InterpolateRate of the offset is applied: at 0.05 that is 5%. It is recomputed
            // from scratch each frame, not accumulated.
            Quaternion targetRot = Quaternion.Lerp(Quaternion.identity, diffRot, InterpolateRate);
            // The angles about the x and y axes trade places, and roll is dropped.
            transform.localRotation = Quaternion.Euler(new Vector3(targetRot.eulerAngles.y, targetRot.eulerAngles.x, 0));
        }
    }
}
