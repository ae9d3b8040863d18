/*
 * Positions and plays one of two UI particle systems at a touch point, keeping them apart: a tap
 * stops any continuous-press effect, and a continuous press stops the tap effect.
 */
using UnityEngine;


/// <summary>
/// Place 2D particle effects at a user's touch location.
/// </summary>
public class TouchParticleEffects : MonoBehaviour {
    public ParticleSystem m_tapEffects;
    public ParticleSystem m_continuousPressEffects;

    private RectTransform m_tapTransform;
    private RectTransform m_continuousPressTransform;

    private void Start() {
        // The transforms are cached here, so calling the play methods before Start has run meets
        // null transforms.
        m_tapTransform = m_tapEffects.GetComponent<RectTransform>();
        m_continuousPressTransform = m_continuousPressEffects.GetComponent<RectTransform>();
    }

    public void PlaySingleTap(Vector2 touchLocation) {
        if (m_continuousPressEffects.isPlaying) {
            m_continuousPressEffects.Stop();
        }
        m_tapTransform.anchoredPosition = touchLocation;
        m_tapEffects.Play();
    }

    public void ShowContinuousPressParticles(Vector2 touchLocation) {
        if (m_tapEffects.isPlaying) {
            m_tapEffects.Stop();
        }
        m_continuousPressTransform.anchoredPosition = touchLocation;

        // Play is reached only when the tap effect reports not playing after the Stop above.
        if(!m_tapEffects.isPlaying) {
            m_continuousPressEffects.Play();
        }
    }

    public void StopContinuousPress() {
        m_continuousPressEffects.Stop();
    }
}
