/*
 * Each frame, after Update has run, forces the object's local X Euler angle to value and rebuilds
 * the rotation from the other angles.
 */
using UnityEngine;

public class LockXRotation : MonoBehaviour
{
    public float value;
    void LateUpdate()
    {
        Quaternion localRotation = transform.localRotation;
        Vector3 eulerAngles = localRotation.eulerAngles;
        eulerAngles.x = value;
        transform.localRotation = Quaternion.Euler(eulerAngles);
    }
}
