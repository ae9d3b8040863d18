/*
 * Controls one quiz answer button. Reset binds an AnswerInfo and restores the button. Press
 * accepts a valid answer once, with animation and particles. A wrong answer plays a sound and
 * shakes the button back to its start position. Press returns Pressed, so repeated presses after a
 * correct answer do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace PeldaNor
{
	public class QuizButtonHandler : MonoBehaviour
	{
		public Animator ButtonAnim;
		public Text AnswerText;
		public Button Button;
		public ParticleSystem StartParticle;
		public AudioSource wrongAudioSource;
		private RectTransform m_Rect;
		/// <summary>
		/// Nullable because Reset may run before Start records the position; in that case the
		/// position is not restored.
		/// </summary>
		private Vector2? m_StartPos;
		public bool Pressed
		{
			get;
			private set;
		}
		public AnswerInfo AnswerInfo
		{
			get;
			private set;
		}
		private void Start()
		{
			if (m_Rect == null)
			{
				m_Rect = this.GetComponent<RectTransform> ();
			}
			m_StartPos = m_Rect.anchoredPosition;
		}

		public void Reset(AnswerInfo aInfo)
		{
			if (m_Rect == null)
			{
				m_Rect = this.GetComponent<RectTransform> ();
			}
			AnswerInfo = aInfo;
			this.Pressed = false;
			if (m_StartPos.HasValue)
			{
				m_Rect.anchoredPosition = m_StartPos.Value;	
			}
			Button.gameObject.SetActive (true);
			TextHelper.SetText (AnswerText, aInfo.answer);
			if (StartParticle.isPlaying)
			{
				StartParticle.Stop ();
			}
		}

		public bool Press()
		{
			if (this.Pressed)
			{
				// Once a correct answer is pressed, further presses return true without replaying
				// effects.
				return Pressed;
			}
			if (this.AnswerInfo.isValid)
			{
				this.Pressed = true;
				this.ButtonAnim.SetTrigger ("Pressed");
				this.StartParticle.Play ();
			}
			else
			{
				wrongAudioSource.Play();
				// Shakes horizontally for one second, then snaps back to the recorded start
				// position.
				this.m_Rect.DOShakePosition (1f, new Vector3 (30f, 0f, 0f), 10, 90, false).OnComplete ( () => m_Rect.anchoredPosition = m_StartPos.Value );
			}
			return Pressed;
		}
	}
}
