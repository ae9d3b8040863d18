/*
 * Drives one answer button. SetupAnswer fills the label and its shadow copy, tells the animator
 * whether the answer is valid and unlocks the button 1.5 s later. PickAnswer reports the choice,
 * plays the matching sound and makes the mascot react, and HideAnswer locks the button and plays
 * the disabled animation.
 */
using System.Collections;
using FluxUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Cynero.MK.Planet {

  public class AnswerRenderer : MonoBehaviour {
    [SerializeField] TextMeshProUGUI m_AnswerText;
    [SerializeField] TextMeshProUGUI m_ShadowText;
    [SerializeField] PlanetMascotRenderer m_MascotRenderer;
    [SerializeField] AudioClip m_Correct;
    [SerializeField] AudioClip m_Wrong;

    [SerializeField] Animator m_Animator;
    const string ANIM_CORRECT = "Correct";

    public Answer m_Answer;

    public void ClearText() {
      m_AnswerText.text = m_ShadowText.text = string.Empty;
    }

    public void SetupAnswer(Answer answer) {
      m_Answer = answer;

      m_AnswerText.text = answer.Text;
      m_ShadowText.text = answer.Text;

      m_Animator.SetBool(ANIM_CORRECT, m_Answer.IsValid);
      StartCoroutine(LetChooseQuestion());
    }

    /// <summary>
    /// The animator's Interactable flag is set one frame before the Button itself is enabled.
    /// </summary>
    IEnumerator LetChooseQuestion() {
      yield return new WaitForSeconds(1.5f);
      m_Animator.SetBool("Interactable", true);
      yield return null;
      m_Animator.GetComponent<Button>().interactable = true;
    }

    public void HideAnswer() { StartCoroutine(Hide()); }
    IEnumerator Hide() {
      m_Animator.GetComponent<Button>().interactable = false;
      m_Animator.SetBool("Interactable", true);
      yield return null;
      m_Animator.SetTrigger("Disabled");
      yield return new WaitForSeconds(1.0f);
      m_Animator.SetBool("Interactable", false);
    }

    public void PickAnswer() {
      // SetupAnswer must have run first. The button is disabled right after the pick, so one setup
      // yields one pick. The whoho jump always plays, but a blink only happens if the mascot is
      // idle.
      PlanetDispatcher.Instance.Dispatch(new PlanetChooseAnswer() { IsCorrect = m_Answer.IsValid });
      PlanetStore.Instance.PlayAudioEffect(m_Answer.IsValid ? m_Correct : m_Wrong, 1f);
      m_Animator.GetComponent<Button>().interactable = false;
      if (m_Answer.IsValid) {
        m_MascotRenderer.TriggerWhoho();
      } else {
        m_MascotRenderer.TriggerBlink();
      }
    }
  }

}
