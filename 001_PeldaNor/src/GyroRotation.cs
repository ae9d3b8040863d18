using UnityEngine;

using Sirenix.OdinInspector;

public class GyroRotation : MonoBehaviour
{
    public float interpolateRate = 0.05f;

    /// <summary>
    /// Device pose treated as "no tilt"; SetBaseGyroAttitude captures the current one.
    /// </summary>
    public Quaternion BaseGyroAttitude = Quaternion.Euler(355.4643f, 31.6485f, 95.16f);

    private bool wasGyroEnabled;

    [ShowInInspector]
    public void SetBaseGyroAttitude()
    {
        BaseGyroAttitude = Input.gyro.attitude;
    }

    void OnEnable ()
    {
        // Remembers the prior state so OnDisable restores it rather than always switching the gyro
        // off.
        wasGyroEnabled = Input.gyro.enabled;
        if (!wasGyroEnabled)
            Input.gyro.enabled = true;
    }

    void OnDisable ()
    {
        Input.gyro.enabled = wasGyroEnabled;
    }

    void Update ()
    {
        // Get the raw difference based on the preset BaseGyroAttitude
        Quaternion rawAdjust = Input.gyro.attitude * Quaternion.Inverse(BaseGyroAttitude);

        // Smoothly interpolate between identity and the raw adjustment
        Quaternion adjust = Quaternion.Lerp(Quaternion.identity, rawAdjust, interpolateRate);

        // Apply the interpolated rotation to the object
        transform.localRotation = Quaternion.Euler(new Vector3(adjust.eulerAngles.y, adjust.eulerAngles.x, 0));
    }
}
