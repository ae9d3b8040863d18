/*
 * Shows each error, warning or exception from the assigned logger as a message that fades in over
 * 0.3 seconds and fades out four seconds later.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace StoryPlayer
{
	public class StoryPlayerLogRenderer : MonoBehaviour
	{
		public GameObject RendererRoot;

		public StoryPlayerLogger Logger;

		public CanvasGroup FadeRenderer;

		public Text TextRenderer;

		private bool listening = false;

		void Start()
		{
			RendererRoot.SetActive(true);
			FadeRenderer.alpha = 0;
		}

		void Update()
		{
			if(!listening)
			{
				startListening();
				listening = true;
			}
		}

		void startListening()
		{
			Logger.OnError += OnError;
			Logger.OnWarning += OnError;
			Logger.OnException += OnError;
		}

		void OnError(string message)
		{
			// Cancelling the pending fade-out restarts the four-second timer, so a new message
			// stays visible for its full time.
			CancelInvoke("FadeOutMessage");
			TextRenderer.text = message;
			FadeRenderer.DOFade(1,0.3f);
			Invoke("FadeOutMessage",4f);
		}

		void FadeOutMessage()
		{
			FadeRenderer.DOFade(0,0.3f);
		}
	}
}
