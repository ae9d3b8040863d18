/*
 * Briefly applies an area force pointing against gravity, taking gravity from the gyroscope when
 * it is enabled. After 0.1 seconds the object leaves the sheet and destroys itself.
 */
using System.Collections;
using UnityEngine;

namespace QuariRio
{
    public class PDExplosion : PDSheetGameObject
    {
        private void Start()
        {
            AddToSheet();
            AreaEffector2D areaEffector = GetComponentInChildren<AreaEffector2D>();
            if (areaEffector != null)
            {
                areaEffector.forceAngle = Input.gyro.enabled ? AngleSigned(-Input.gyro.gravity, Vector3.right) : AngleSigned(-Physics2D.gravity, Vector3.right);
            }
            StartCoroutine(SelfDestroy());
        }

        private IEnumerator SelfDestroy()
        {
            yield return new WaitForSeconds(0.1f);
            RemoveFromSheet();
            Destroy(gameObject);
        }

        private static float AngleSigned(Vector3 v1, Vector3 v2)
        {
            return AngleSigned(v1, v2, Vector3.back);
        }

        /// <summary>
        /// Signed angle in degrees from v1 to v2 about n. For gravity (0, −9.81), −gravity points
        /// straight up and gives 90, so the effector pushes upward.
        /// </summary>
        private static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n)
        {
            return Mathf.Atan2(
                Vector3.Dot(n, Vector3.Cross(v1, v2)),
                Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
        }
    }
}
