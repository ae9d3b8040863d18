/*
 * Main menu view that turns its button calls into events for other code and manages which popup,
 * section and crab intro animation is visible. Awake hides the crab animator and subscribes to the
 * quit confirmation popup, whose cancel and confirm callbacks are routed back out through events.
 * SelectExit swaps the main popup for the confirmation popup and reports it through onPopupShown;
 * cancelling restores the main popup. SetCurrentSection keeps at most one listed section root
 * active at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Forge.Unity.IxraDor
{
	public class MainMenuUI : GenericUI
	{
		/// <summary>
		/// Looked up by sectionType in SetCurrentSection; each entry's root is switched on or off
		/// by that method.
		/// </summary>
		[SerializeField] private Section[] sections;

		// Main Page
		[Header("Main Page")]
		[SerializeField] private UIObject mainPopup;
		[SerializeField] private UIButton playArButton;
		[SerializeField] private Popup confirmPopup;
		[SerializeField] private UIButton playVideoButton;
		[SerializeField] private Animator crabIntroAnimator;
		[SerializeField] private UIObject talkBaloonUI;
		[SerializeField] private Text talkBaloonText;
		[SerializeField] private Widget.LocalizedText crabText;

		public event Action onPlay3dPressed;
		public event Action onPlayArPressed;
		public event Action onPlayVideoPressed;
		public event Action onExitButtonConfirmed;
		public event Action<bool> onPopupShown;

		/// <summary>
		/// Stays null until SetCurrentSection first finds a matching entry, so the first switch has
		/// nothing to deactivate.
		/// </summary>
		private Section currentSection;

		void Awake()
		{
			// Kept hidden until StartCrabIntro activates it.
			crabIntroAnimator.gameObject.SetActive(false);
			confirmPopup.onCloseButtonPressed += OnQuitPopupCanceled;
			confirmPopup.onConfirmButtonPressed += OnQuitPopupConfirmed;
		}

		public void SelectPlay3d()
		{
			this.onPlay3dPressed?.Invoke();
		}

		public void SelectPlayAr()
		{
			this.onPlayArPressed?.Invoke();
		}

		public void SelectPlayVideo()
		{
			this.onPlayVideoPressed?.Invoke();
		}

		public void SelectExit()
		{
			mainPopup.Hide();
			confirmPopup.Show();
			onPopupShown?.Invoke(true);
		}

		public void SetVideoButtonEnabled(bool enable)
		{
			this.playVideoButton.gameObject.SetActive(enable);
		}

		public void EnablePlayArButton()
		{
			playArButton.SetInteractable(true);
		}

		public void DisablePlayArButton()
		{
			playArButton.SetInteractable(false);
		}

		/// <summary>
		/// Confirming does not reshow the main popup, only cancelling does.
		/// </summary>
		private void OnQuitPopupCanceled()
		{
			mainPopup.Show();
			onPopupShown?.Invoke(false);
		}

		private void OnQuitPopupConfirmed()
		{
			this.onExitButtonConfirmed?.Invoke();
		}

		public void SetEnabled(bool value)
		{
			this.gameObject.SetActive(value);
		}

		public void SetCurrentSection(SectionType type)
		{
			for (int i = 0; i < sections.Length; i++)
			{
				var section = sections[i];
				if (type == section.sectionType)
				{
					// Deactivating before reassigning also handles reselecting the same section:
					// its root is turned off, then straight back on.
					if (currentSection != null)
					{
						currentSection.sectionRoot.SetActive(false);
					}
					// The loop does not stop at a match, so if two entries share a type the last
					// one ends up current. A type with no entry leaves the current section
					// unchanged.
					currentSection = section;
					currentSection.sectionRoot.SetActive(true);
				}
			}
		}

		public IEnumerator StartCrabIntro()
		{
			crabIntroAnimator.gameObject.SetActive(true);
			crabIntroAnimator.SetTrigger("TriggerStart");

			// Yields nothing, so a caller yielding on this coroutine continues in the same frame.
			yield break;
		}

		public IEnumerator StopCrabIntro()
		{
			crabIntroAnimator.SetTrigger("TriggerStop");
			AudioManager.Instance.PlayAndDestroySFX(AudioClipEnum.EFFECTS_BUBBLES);

			// Callers yielding on this resume two seconds after the stop trigger.
			yield return new WaitForSeconds(2f);
		}

		public void ShowTalkBallon(string fishTalkText)
		{
			talkBaloonText.text = fishTalkText;
			talkBaloonUI.Show();
		}

		public void HideTalkBallon()
		{
			talkBaloonText.text = string.Empty;
			talkBaloonUI.Hide();
		}

		public void SetCrabText(string text)
		{
			crabText.UpdateLocalizedText(text);
		}

		public void ShowMainPopup()
		{
			mainPopup.Show();
		}

		public void HideMainPopup()
		{
			mainPopup.Hide();
		}

		[Serializable]
		public class Section
		{
			public GameObject sectionRoot;
			public SectionType sectionType;
		}

		public enum SectionType
		{
			Unknown = 0,
			Main_Page = 1,
			SelectMode_Page = 2,
		}
	}
}
