/*
 * Sets the main camera's orthographic size at start so the visible width is 16 world units.
 */
using UnityEngine;

public class AspectFixer : MonoBehaviour
{
    const float BaseCameraWidth = 16;

    float m_LastAspect;

    void Start()
    {
        UpdateAspect();
    }

    void Update()
    {
    }

    void UpdateAspect()
    {
        Camera.main.orthographicSize = BaseCameraWidth / (2 * Camera.main.aspect);
    }
}
