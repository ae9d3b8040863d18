/*
 * Tilts the object by the device gyroscope relative to a stored reference attitude. OnEnable turns
 * the gyro on and OnDisable restores its earlier state, SetBaseGyroAttitude captures the current
 * attitude as the zero point, and Update damps the offset from it and applies that as local
 * rotation each frame.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace MeldeRia
{
    public class PPCameraGyroscope: MonoBehaviour
    {
        #region PROPERTIES
        
        public Quaternion BaseGyroAttitude;
        public float InterpolateRate = 0.05f;

        private bool _WasGyroEnabled;
        
        #endregion
        
        #region METHODS
        
        private void OnEnable()
        {
            _WasGyroEnabled = Input.gyro.enabled;
            
            if (!_WasGyroEnabled) Input.gyro.enabled = true;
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
            var relativeGyroAttitude = Input.gyro.attitude * Quaternion.Inverse(BaseGyroAttitude);
            var adjustedGyroAttitude = Quaternion.Lerp(Quaternion.identity, relativeGyroAttitude, InterpolateRate);
            // Only the y and x Euler angles are kept, swapped into pitch and yaw, and roll is
            // zero; with InterpolateRate 0.05 a 40° offset yields about 2°.
            transform.localRotation = Quaternion.Euler(new Vector3(adjustedGyroAttitude.eulerAngles.y, adjustedGyroAttitude.eulerAngles.x));
        }
        
        #endregion
    }
}
