using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Provides event methods that can be wired hard to UI events
/// in Unity 4.6 so that they trigger animations in an Animator,
/// since currently the UI event system does not support animator triggering
/// </summary>
public class UIPlayTigerAnimations : MonoBehaviour
{
    /// <summary>
    /// Constants that represent the idle animation trigger.
    /// Same as defined in Animator
    /// </summary>
    private const string c_idleAnimationTrigger = "idleTrigger";

    /// <summary>
    /// Constants that represent the Die animation trigger.
    /// Same as defined in Animator
    /// </summary>
    private const string c_dieAnimationTrigger = "dieTrigger";

    /// <summary>
    /// Constants that represent the jump animation trigger.
    /// Same as defined in Animator
    /// </summary>
    private const string c_jumpAnimationTrigger = "jumpTrigger";

    /// <summary>
    /// Constants that represent the laugh animation trigger.
    /// Same as defined in Animator.
    /// </summary>
    private const string c_laughAnimationTrigger = "laughTrigger";

    /// <summary>
    ///  Constants that represent the run animation trigger.
    /// Same as defined in Animator.
    /// </summary>
    private const string c_runAnimationTrigger = "runTrigger";

    /// <summary>
    /// Constants that represent the sound animation trigger.
    /// Same as defined in Animator.
    /// </summary>
    private const string c_soundAnimationTrigger = "soundTrigger";

    /// <summary>
    /// Constants that represent the walk animation trigger.
    /// Same as defined in Animator.
    /// </summary>
    private const string c_walkAnimationTrigger = "walkTrigger";

    /// <summary>
    /// All animations that are going to be triggered are in this animator context.
    /// </summary>
    public Animator m_tigerAnimator;

    /// <summary>
    /// UI buttons that we wish to track.
    /// </summary>
    [Header("UI buttons")]
    public Button m_idleButton;
    public Button m_dieButton;
    public Button m_jumpButton;
    public Button m_laughButton;
    public Button m_runButton;
    public Button m_soundButton;
    public Button m_walkButton;

    /// <summary>
    /// The color we use to indicate an active button.
    /// </summary>
    public Color m_activeColor = new Color(0.23f, 0.73f, 0.07f);

    /// <summary>
    /// If the script is enabled by default then find the animator and defaults
    /// </summary>
    private void Reset()
    {
        // Picks the first Animator found in the scene, which may not be the tiger's.
        m_tigerAnimator = FindObjectOfType<Animator>();
    }

    // player event actions triggered by the tiger owner script
    public void UI_PlayIdle()
    {
        // The trigger names must match the Animator controller's parameters exactly, or SetTrigger
        // does nothing.
        m_tigerAnimator.SetTrigger(c_idleAnimationTrigger);
        // All buttons are reset before the chosen one is highlighted, so exactly one button shows
        // the active colour.
        resetButtonColors();
        m_idleButton.image.color = m_activeColor;
    }

    public void UI_PlayDie()
    {
        m_tigerAnimator.SetTrigger(c_dieAnimationTrigger);
        resetButtonColors();
        m_dieButton.image.color = m_activeColor;
    }

    public void UI_PlayJump()
    {
        m_tigerAnimator.SetTrigger(c_jumpAnimationTrigger);
        resetButtonColors();
        m_jumpButton.image.color = m_activeColor;
    }

    public void UI_PlayLaugh()
    {
        m_tigerAnimator.SetTrigger(c_laughAnimationTrigger);
        resetButtonColors();
        m_laughButton.image.color = m_activeColor;
    }

    public void UI_PlayRun()
    {
        m_tigerAnimator.SetTrigger(c_runAnimationTrigger);
        resetButtonColors();
        m_runButton.image.color = m_activeColor;
    }

    public void UI_PlayMakeSound()
    {
        m_tigerAnimator.SetTrigger(c_soundAnimationTrigger);
        resetButtonColors();
        m_soundButton.image.color = m_activeColor;
    }

    public void UI_PlayWalk()
    {
        m_tigerAnimator.SetTrigger(c_walkAnimationTrigger);
        resetButtonColors();
        m_walkButton.image.color = m_activeColor;
    }

    /// <summary>
    /// Resets the colors on all known buttons to white
    /// </summary>
    private void resetButtonColors()
    {
        // Every button field must be assigned, or this throws and the chosen button is not
        // highlighted.
        m_idleButton.image.color = Color.white;
        m_dieButton.image.color = Color.white;
        m_jumpButton.image.color = Color.white;
        m_laughButton.image.color = Color.white;
        m_runButton.image.color = Color.white;
        m_soundButton.image.color = Color.white;
        m_walkButton.image.color = Color.white;
    }
}
