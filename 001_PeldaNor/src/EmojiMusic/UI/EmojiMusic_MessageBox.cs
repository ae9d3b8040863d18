/*
 * Modal message box that shows a title and message over a blocking panel, with an optional cancel
 * button, and reports the choice through callbacks. The ShowMessageAsync overloads and the
 * ShowMessage coroutine set the text and go through the private Show. Show marks the box Active,
 * fades the panel in and stores the callbacks in events. Apply and Cancel hide both animators,
 * fade the panel out, clear Active and run the matching callback. While Active, new requests are
 * ignored, not queued.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace EmojiMusic.UI {
	public class EmojiMusic_MessageBox : TaltaZo.Singleton<EmojiMusic_MessageBox>
	{
		public class MessageBoxResult
        {
			public object payload;
			public bool confirmed;
		}
		private event MessageBoxCallback m_ApplyCallback;
		private event MessageBoxCancelCallback m_CancelCallback;

		public Text TextTitle;
		public Text TextMessage;
		public GameObject ConfirmationBox;
		public Text ConfirmationErrorText;

		public Image BlockPanel;

		/// <summary>
		/// Alpha change per frame during fades; the panel fades in until alpha reaches 0.196 and
		/// fades out to 0.
		/// </summary>
		public float AlfaStep = 0.05f;
		public bool Active {get;private set;}
		public Canvas Canvas;
		public GameObject CancelButton;
		public Animator BoxAnimator;
		public Animator ContentAnimator;

		void Start()
		{
			if (!Active)
			{
				transform.GetChild(0).gameObject.SetActive(false);
				BoxAnimator.SetBool("Hidden", true);
				ContentAnimator.SetBool("Hidden", true);
			}
		}

		public IEnumerator ShowMessage(string title, string msg, bool yesno = false)
        {
			if (Active)
			{
				yield break;
			}

			transform.GetChild(0).gameObject.SetActive(true);
			TextMessage.text = msg;
			CancelButton.SetActive(yesno);

			// The callbacks fill result, and the loop waits frame by frame until Apply or Cancel
			// runs, then yields it as the final value; Apply passes a null payload.
			MessageBoxResult result = null;
			Show(title,
				(object payload) =>
				{
					result = new MessageBoxResult();
					result.confirmed = true;
					result.payload = payload;
				},
				() =>
				{
					result = new MessageBoxResult();
					result.confirmed = false;
				});

			while (result == null)
            {
				yield return null;
            }

			yield return result;

		}

		public void ShowMessageAsync(ErrorMessagePair error)
		{
			ShowMessageAsync(error.title, error.message);
		}

		public void ShowMessageAsync(ErrorMessagePair error, bool yesno = false, MessageBoxCallback callback = null, MessageBoxCancelCallback cancelCallback = null)
		{
			ShowMessageAsync(error.title, error.message, yesno, callback, cancelCallback);
		}

		public void ShowMessageAsync(string title, string msg, bool yesno = false, MessageBoxCallback callback = null, MessageBoxCancelCallback cancelCallback = null)
		{
			if (Active)
			{
				return;
			}

			TextMessage.text = msg;
			CancelButton.SetActive(yesno);
			Show(title, callback, cancelCallback);
		}

		private void Show(string title, MessageBoxCallback callback = null, MessageBoxCancelCallback cancelCallback = null)
		{
			if (Active)
			{
				return;
			}
			Canvas.gameObject.SetActive(true);
			Canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			Active = true;
			transform.GetChild(0).gameObject.SetActive(true);
			BlockPanel.gameObject.SetActive(true);
			StartCoroutine(Fade(AlfaStep, 0f));
			BoxAnimator.SetBool("Hidden", false);
			ContentAnimator.SetBool("Hidden", false);
			// Removing before adding keeps the same delegate from being registered twice in the
			// event; a null delegate leaves the event unchanged.
			m_ApplyCallback -= callback;
            m_ApplyCallback += callback;
			m_CancelCallback -= cancelCallback;
			m_CancelCallback += cancelCallback;

			TextTitle.text = title;
			ConfirmationBox.SetActive(false);
			TextMessage.gameObject.SetActive(true);
		}

		public void Apply()
		{
			if (m_ApplyCallback != null)
            {
				m_ApplyCallback(null);
				m_ApplyCallback = null;
			}

			BoxAnimator.SetBool("Hidden", true);
			ContentAnimator.SetBool("Hidden", true);

			// Fades from alpha 50/255 (about 0.196, the fade-in ceiling) down to zero, then
			// deactivates the panel.
			StartCoroutine(Fade(-AlfaStep, 50, true));
			Active = false;
			m_ApplyCallback = null;
			m_CancelCallback = null;
		}

		IEnumerator ClearErrorText()
		{
			yield return new WaitForSeconds(3f);
			ConfirmationErrorText.text = "";
		}

		public void Cancel()
		{
			m_ApplyCallback = null;

			BoxAnimator.SetBool("Hidden", true);
			ContentAnimator.SetBool("Hidden", true);

			StartCoroutine(Fade(-AlfaStep, 50, true));
			Active = false;
			if (m_CancelCallback != null)
            {
				// Copied and cleared before the call, so a callback that opens another box keeps
				// its own cancel callback.
				MessageBoxCancelCallback cancelCallback = m_CancelCallback;
				m_CancelCallback = null;
				cancelCallback();
			}
		}

		IEnumerator Fade(float step, float start, bool deactivate = false)
		{
			if (step != 0f)
			{
				// start is on a 0-255 scale; fading in from 0 by 0.05 sets alpha to 0.05, 0.10,
				// 0.15 and 0.20, stopping after the fourth frame.
				float alpha = start / 255f;

				while (true)
				{
					alpha += step;

					Color c = BlockPanel.color;
					c.a = alpha;
					BlockPanel.color = c;

					yield return new WaitForEndOfFrame();
					if (step > 0f)
					{
						if (alpha >= 0.196f) break;
					}
					else
					{
						if (alpha <= 0)
							break;
					}
				}
			}

			if (deactivate)
			{
				BlockPanel.gameObject.SetActive(false);
			}
		}
	}
}
