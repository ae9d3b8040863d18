/*
 * Rotates this object from the device gyroscope relative to a stored base attitude. It switches
 * the gyroscope on while enabled and restores its earlier on/off state when disabled.
 */
using PriteVik;
using Sirenix.OdinInspector;
using UnityEngine;

namespace PriteVik
{
    public class MPCameraGyroscope : MonoBehaviour
    {
        public float InterpolateRate = 0.05f;

        public Quaternion BaseGyroAttitude;

        private bool _WasGyroEnabled;

        void OnEnable()
        {
            _WasGyroEnabled = Input.gyro.enabled;

            if (!_WasGyroEnabled)
            {
                Input.gyro.enabled = true;
            }
        }

        void OnDisable()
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
            var userGyroAttitude = Input.gyro.attitude * Quaternion.Inverse(BaseGyroAttitude);
            // Lerping from identity scales the offset down: at 0.05 the object turns roughly a
            // twentieth of the device's rotation.
            var interpolatedAttitude = Quaternion.Lerp(Quaternion.identity, userGyroAttitude, InterpolateRate);
            
            // Yaw of the offset becomes pitch and pitch becomes yaw; roll is dropped.
            transform.localRotation = Quaternion.Euler(new Vector3(interpolatedAttitude.eulerAngles.y, interpolatedAttitude.eulerAngles.x, 0));
        }
    }
}
