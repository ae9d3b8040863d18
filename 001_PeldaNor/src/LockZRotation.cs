using UnityEngine;

public class LockZRotation : MonoBehaviour
{

    public float value;
    /// <summary>
    /// LateUpdate runs after every Update, so rotation set elsewhere this frame is overwritten.
    /// </summary>
    void LateUpdate()
    {
        // Get the current rotation of the object
        Quaternion localRotation = transform.localRotation;


        // Get the current euler angles from the local rotation
        Vector3 eulerAngles = localRotation.eulerAngles;

        // Modify the z-axis euler angle
        eulerAngles.z = value; 

        // Convert the modified euler angles back to a quaternion
        transform.localRotation = Quaternion.Euler(eulerAngles);
    }
}
