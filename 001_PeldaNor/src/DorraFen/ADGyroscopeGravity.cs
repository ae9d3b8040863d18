using UnityEngine;

namespace DorraFen
{
    public class ADGyroscopeGravity : MonoBehaviour
    {
        void FixedUpdate()
        {
            if (Input.gyro.enabled)
            {
                // Gravity follows the device's gravity vector scaled by 9.8, but only while the
                // gyro reports enabled.
                Physics2D.gravity = 9.8f * new Vector2(Input.gyro.gravity.x, Input.gyro.gravity.y);
            }
        }
    }
}
