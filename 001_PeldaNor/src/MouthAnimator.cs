/*
 * Opens and closes a mouth blend shape on a skinned mesh. Initialize finds the mesh if none is set
 * and closes the mouth. PlayMouthAnimation replaces any running loop with one that, after every
 * frame, feeds a wave value to SetMouthNormalizedValue, which smooths it and maps it to a blend
 * shape weight. StopMouthAnimation ends the loop and snaps the weight back to the minimum.
 */
using UnityEngine;

public class MouthAnimator : MonoBehaviour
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

    private float m_mouthSmooth = 0.0f;
    private float m_mouthSmoothVelocity = 0.0f;

    public void SetMouthNormalizedValue(float normalizedOpenValue, float deltaTime)
    {
        // The smoothed value drives the weight below.
        m_mouthSmooth = Mathf.SmoothDamp(m_mouthSmooth, normalizedOpenValue, ref m_mouthSmoothVelocity, SMOOTH_TIME, float.PositiveInfinity, deltaTime);

        // Clamped, so the negative half of the wave keeps the weight at m_minMouthValue.
        float newValue = Mathf.Lerp(m_minMouthValue, m_maxMouthValue, m_mouthSmooth);
        // With the defaults 0 and 60, a smoothed value of 0.5 sets a weight of 30.
        m_skinnedMesh.SetBlendShapeWeight(m_blendShapeIndex, newValue);
    }

    public void PlayMouthAnimation()
    {
        // Stopping first keeps a single loop running even when this is called repeatedly.
        StopAllCoroutines();
        StartCoroutine(mouthLoop());
    }

    public void StopMouthAnimation()
    {
        StopAllCoroutines();

        // Clearing the smoothed value makes the next loop ease open from closed instead of from
        // the last opening.
        m_mouthSmooth = 0f;
        m_skinnedMesh.SetBlendShapeWeight(m_blendShapeIndex, m_minMouthValue);
    }

    public void Initialize()
    {
        if (m_skinnedMesh == null)
        {
            // Falls back to the first SkinnedMeshRenderer on this object or its children.
            m_skinnedMesh = GetComponentInChildren<SkinnedMeshRenderer>();
        }

        m_mouthSmooth = 0f;
        m_skinnedMesh.SetBlendShapeWeight(m_blendShapeIndex, m_minMouthValue);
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

            normalized = (2f / Mathf.PI) * Mathf.Atan(Mathf.Sin(2 * Mathf.PI * time * m_mouthSpeed) / amplitude) / 1.0F;
            Debug.Log("opening => " + normalized);
            SetMouthNormalizedValue(normalized, Time.deltaTime);
        }
    }

    private void Reset()
    {
        m_skinnedMesh = GetComponentInChildren<SkinnedMeshRenderer>();
    }

    private void OnValidate()
    {
        if (m_skinnedMesh != null)
        {
            // Keeps the index inside the mesh's blend shape range and shows that shape's name in
            // the inspector.
            m_blendShapeIndex = Mathf.Clamp(m_blendShapeIndex, 0, m_skinnedMesh.sharedMesh.blendShapeCount - 1);
            m_blendShapeNameDebug = m_skinnedMesh.sharedMesh.GetBlendShapeName(m_blendShapeIndex);
        }
    }
}
