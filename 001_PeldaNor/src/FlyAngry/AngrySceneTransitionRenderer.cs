/*
 * Shows and hides a transition canvas whose tip text is the localized onboarding string. It has a
 * prefab-path attribute and a singleton base, and can destroy its own game object.
 */
using FluxUnity;
using PeldaNor;
using UnityEngine;
using UnityEngine.UI;

namespace FlyAngry
{
	[Prefab("Prefabs/AB Transition Renderer")]
	public class AngrySceneTransitionRenderer : UnitySingleton<AngrySceneTransitionRenderer>
	{
		public Canvas canvas;
		public Text TipText;

		private bool shouldHide;
		private WaitForSeconds animationWait;

		public float WaitTime
		{
			get
			{
				// A fixed one-second value that ignores any state.
				return 1f;
			}
		}

		public void Show()
		{
			canvas.gameObject.SetActive(true);
			// The text is looked up again on every Show call.
			TipText.text = FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance.GetLocalizationText(ABTranslationCode.BuildingsOnboarding.ToString());
		}

		public bool IsShowing
		{
			get { return false; }
		}

		public void Hide()
		{
			canvas.gameObject.SetActive(false);
		}

		public void DestroyMe()
		{
			Destroy(gameObject);
		}
	}
}
