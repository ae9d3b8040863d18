using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// This class lets a user lock rotation on a transform, by a float value.  It must have a max of one coordinate to be set (X, Y or Z).
    /// </summary>
    public class LockRotation : MonoBehaviour
    {
        [SerializeField]
        float _ValueX;
        [SerializeField]
        float _ValueY;
        [SerializeField]
        float _ValueZ;
        [SerializeField]
        bool _LockX;
        [SerializeField]
        bool _LockY;
        [SerializeField]
        bool _LockZ;

        /// <summary>
        /// Runs after Update and animation so the locked axes override this frame's rotation.
        /// </summary>
        void LateUpdate()
        {
            Quaternion q = transform.localRotation;
            // Euler angles read back from the quaternion can differ from those set, e.g. (0,180,0)
            // can read as (180,0,180), so locking more than one axis can give unexpected results.
            Vector3 v = q.eulerAngles;
            if (_LockX)
            {
                v.x = _ValueX;
            }
            if (_LockY)
            {
                v.y = _ValueY;
            }
            if (_LockZ)
            {
                v.z = _ValueZ;
            }
            transform.localRotation = Quaternion.Euler(v);
        }
    }
}
