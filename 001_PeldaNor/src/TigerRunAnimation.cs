using System.Collections;
using UnityEngine;

/// <summary>
/// Animate the Tiger forward and backward.
/// </summary>
public class TigerRunAnimation : MonoBehaviour {
    [Header("Dependencies")]
    public Transform m_animationRootTransform;

    [Header("Animation parameters")]
    public float m_totalAnimationTime = 2.5f;
    public float m_movementSpeed = 2.5f;

    /// <summary>
    /// The coroutine for the tiger going forward and backward.
    /// </summary>
    /// <param name="tigerAnimator">The Animator controller for the tiger.</param>
    /// <param name="runTrigger">The name of the animation.</param>
    /// <param name="idleTrigger">The name of the idle animation.</param>
    /// <returns></returns>
    public IEnumerator TigerRunCoroutine(Animator tigerAnimator, string runTrigger, string idleTrigger) {
        tigerAnimator.SetTrigger(runTrigger);
        // Each leg lasts half the total time, so the defaults give 1.25 seconds at 2.5 units per
        // second, about 3.1 units out.
        float currentTime = m_totalAnimationTime * 0.5f;

        float offsetTravelled = 0;

        while (currentTime > 0) {
            yield return new WaitForEndOfFrame();
            currentTime -= Time.deltaTime;

            offsetTravelled += m_movementSpeed * Time.deltaTime;

            m_animationRootTransform.localPosition = Vector3.forward * offsetTravelled;
        }

        Vector3 tigerOriginalScale = m_animationRootTransform.localScale;
        // Negating z mirrors the model to face back for the return leg. The original scale is
        // restored before the idle trigger.
        Vector3 flipDirection = new Vector3(
                                            tigerOriginalScale.x,
                                            tigerOriginalScale.y,
                                           -tigerOriginalScale.z
                                            );
        m_animationRootTransform.localScale = flipDirection;

        currentTime = m_totalAnimationTime * 0.5f;

        while (currentTime > 0) {
            yield return new WaitForEndOfFrame();
            currentTime -= Time.deltaTime;

            // The return leg subtracts the same speed. Frame timing can overshoot either leg
            // slightly, so the root may end a little off zero.
            offsetTravelled -= m_movementSpeed * Time.deltaTime;
            m_animationRootTransform.localPosition = Vector3.forward * offsetTravelled;
        }

        m_animationRootTransform.localScale = tigerOriginalScale;

        tigerAnimator.SetTrigger(idleTrigger);
    }
}
