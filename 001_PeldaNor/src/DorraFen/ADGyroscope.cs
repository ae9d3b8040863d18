/*
 * Rotates this object by a damped share of how far the device gyroscope has turned from a stored
 * base attitude. It switches the gyroscope on while enabled and restores its earlier state when
 * disabled.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace DorraFen
{
    public class ADGyroscope : MonoBehaviour
    {
        public float InterpolateRate = 0.05f;
        public Quaternion BaseGyroAttitude = Quaternion.Euler(355.4643f, 31.6485f, 95.16f);

        // Private
        bool _WasGyroEnabled;

        private void OnEnable()
        {
            _WasGyroEnabled = Input.gyro.enabled;
            if (!_WasGyroEnabled)
            {
                Input.gyro.enabled = true;
            }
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
            // The difference is scaled toward identity by InterpolateRate; its Euler y and x then
            // become x and y, and roll is dropped.
            Quaternion uninterpolatedDiff = Input.gyro.attitude * Quaternion.Inverse(BaseGyroAttitude);
            Quaternion interpolatedDiff = Quaternion.Lerp(Quaternion.identity, uninterpolatedDiff, InterpolateRate);
            transform.localRotation = Quaternion.Euler(new Vector3(interpolatedDiff.eulerAngles.y, interpolatedDiff.eulerAngles.x, 0f));
        }
    }
}
