/*
 * Shows logger errors, warnings and exceptions as one message that fades in, stays for four
 * seconds and fades out.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace PeldaNor.StoryPlayer
{
	public class StoryPlayerLogRenderer : MonoBehaviour
	{
		public GameObject RendererRoot;
		public StoryPlayerLogger Logger;
		public CanvasGroup FadeRenderer;
		public Text TextRenderer;

		bool listening;

		void Start ()
		{
			RendererRoot.SetActive (true);
			FadeRenderer.alpha = 0.0f;
		}

		void Update ()
		{
			// Subscribes only once, on the first Update, guarded by listening.
			if (!listening) {
				startListening ();
				listening = true;
			}
		}

		void startListening ()
		{
			Logger.OnError += OnError;
			Logger.OnWarning += OnError;
			Logger.OnException += OnError;
		}

		void OnError (string message)
		{
			// Cancelling the pending fade-out gives each new message its full four seconds.
			CancelInvoke ("FadeOutMessage");

			TextRenderer.text = message;
			FadeRenderer.DOFade (1.0f, 0.3f);

			Invoke ("FadeOutMessage", 4.0f);
		}

		void FadeOutMessage ()
		{
			FadeRenderer.DOFade (0.0f, 0.3f);
		}
	}
}
