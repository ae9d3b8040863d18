/*
 * Rotates two mouth transforms about their local Z axis to make a character talk. SpeakAnimation
 * starts a coroutine that, after every frame, turns elapsed time into an opening value and passes
 * it to SetMouthNormalizedValue, which interpolates each transform between its closed and open
 * angle. IdleAnimation puts both transforms back at their closed angles and stops that coroutine.
 * The skinned mesh fields are only touched by the editor callbacks Reset and OnValidate.
 */
using UnityEngine;

public class AnimalAnimator : MonoBehaviour
{
    private const float SMOOTH_TIME = 0.1f;

    [Header("Unity animations - blend shapes")]
    public float m_mouthSpeed = 5f;
    public string m_blendShapeNameDebug = "";


    [Header("Skinned Mesh - mouth controller")]
    public SkinnedMeshRenderer m_skinnedMesh;
    public int m_blendShapeIndex;

    [Header("Skinned Mesh - blend shape mouth values")]
    public float m_minMouthValue;
    public float m_maxMouthValue = 60f;

    [Header("Unity animations - mouth objects")]
    [SerializeField] private Transform m_topMouth;
    [SerializeField] private float m_topMouthClosed = -144.9895F;
    [SerializeField] private float m_topMouthOpen = -113.9F;
    [SerializeField] private Transform m_bottomMouth;
    [SerializeField] private float m_bottomMouthClosed = -105.7638F;
    [SerializeField] private float m_bottomJawOpen = -133.2F;

    private float m_mouthSmooth = 0.0f;
    private float m_mouthSmoothVelocity = 0.0f;

    public void IdleAnimation()
    {
        m_topMouth.localRotation = changeEulerAngles(m_topMouth.localRotation, m_topMouthClosed);
        m_bottomMouth.localRotation = changeEulerAngles(m_bottomMouth.localRotation, m_bottomMouthClosed);
        StopAllCoroutines();
    }

    public void ListeningAnimation()
    {
    }

    public void SpeakAnimation()
    {
        // Does not stop an earlier loop, so each call without IdleAnimation in between adds one
        // more loop writing the same rotations.
        StartCoroutine(mouthLoop());
    }

    /// <summary>
    /// Keeps the X and Y Euler angles read back from the rotation and replaces only Z, in degrees.
    /// </summary>
    private static Quaternion changeEulerAngles(Quaternion localRotation, float newZ)
    {
        Vector3 eulerAngles = localRotation.eulerAngles;
        return Quaternion.Euler(eulerAngles.x, eulerAngles.y, newZ);
    }


    private void Reset()
    {
        m_skinnedMesh = GetComponentInChildren<SkinnedMeshRenderer>();
    }

    private void OnValidate()
    {
        if (m_skinnedMesh != null)
        {
            // Keeps the index between 0 and the mesh's last blend shape, then shows that shape's
            // name in the inspector.
            m_blendShapeIndex = Mathf.Clamp(m_blendShapeIndex, 0, m_skinnedMesh.sharedMesh.blendShapeCount - 1);
            m_blendShapeNameDebug = m_skinnedMesh.sharedMesh.GetBlendShapeName(m_blendShapeIndex);
        }
    }

    private System.Collections.IEnumerator mouthLoop()
    {
        float normalized = 0.0f;
        float time = 0.0f;

        while (isActiveAndEnabled)
        {
            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
            float amplitude = 0.2f;

            // this function will produce the following values
            //      - no discrete jumps at the beginning of the loop

            normalized = Mathf.Max(0f, (2f / Mathf.PI) * Mathf.Atan(Mathf.Sin(2 * Mathf.PI * time * m_mouthSpeed) / amplitude) / 1.0F);
            SetMouthNormalizedValue(normalized, Time.deltaTime);
        }
    }

    public void SetMouthNormalizedValue(float normalizedOpenValue, float deltaTime)
    {
        // Updates the smoothed value and its velocity; the rotations below are computed from
        // normalizedOpenValue itself.
        m_mouthSmooth = Mathf.SmoothDamp(m_mouthSmooth, normalizedOpenValue, ref m_mouthSmoothVelocity, SMOOTH_TIME, float.PositiveInfinity, deltaTime);
        // Unclamped, so negative input rotates past the closed angle; the wave above does not go
        // below 0.
        float top_x = Mathf.LerpUnclamped(m_topMouthClosed, m_topMouthOpen, normalizedOpenValue);
        // At 0.874 the jaw reaches about -105.7638 + 0.874 · (-27.4362) ≈ -129.74 degrees.
        float bottom_x = Mathf.LerpUnclamped(m_bottomMouthClosed, m_bottomJawOpen, normalizedOpenValue);

        m_topMouth.localRotation = changeEulerAngles(m_topMouth.localRotation, top_x);
        m_bottomMouth.localRotation = changeEulerAngles(m_bottomMouth.localRotation, bottom_x);
    }
}
