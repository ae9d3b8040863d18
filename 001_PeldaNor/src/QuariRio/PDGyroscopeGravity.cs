/*
 * When the gyroscope is enabled, sets 2D gravity each physics step to its gravity vector times
 * 9.8.
 */
using UnityEngine;

namespace QuariRio
{
    public class PDGyroscopeGravity : MonoBehaviour
    {
        private void FixedUpdate()
        {
            if (!Input.gyro.enabled) return;
            
            Physics2D.gravity = 9.8f * new Vector2(Input.gyro.gravity.x, Input.gyro.gravity.y);
        }
    }
}
