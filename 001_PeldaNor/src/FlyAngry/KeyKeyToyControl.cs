/*
 * Drives a clickable toy button that shows a bonus cooldown and an onboarding popup. Each frame
 * Update compares Time.time with the campaign's BonusResetTime from the configuration store. While
 * the timer runs, it locks the animator, shrinks the cutoff fill and shows an mm:ss countdown; it
 * also clears _CanAnimate, which TogglePopup reads to pick the popup text. Clicks toggle the
 * popup, and closing goes through a coroutine that plays the close animation before deactivating.
 */
using DG.Tweening;
using FluxUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FlyAngry
{
	public class KeyKeyToyControl : MonoBehaviour, IPointerClickHandler
	{
		public Image ToyImage;
		public TextMeshProUGUI CDText;

		public GameObject OnBoardingRoot;
		public Text OnBoardingText;

		public AudioClip Wrong;
		public AudioClip Click;
		public Animator ToyAnimator;
		public MeshRenderer ToyRenderer;

		private bool _CanAnimate;
		private AudioSource _AudioSource;
		private Material _Material;
		private bool _TogglingOffPopup;

		void Start()
		{
			OnBoardingRoot.SetActive(false);
			// Renderer.materials gives this renderer its own material instances, so the _Cutoff
			// changes in Update affect only the second material of this toy.
			_Material = ToyRenderer.materials[1];

			if (FlyAngryConfigurationStore.Instance.CanShowToyOnboarding())
			{
				ABDispatcher.Instance.Dispatch(new ToyOnBoardingShown());
				TogglePopup();
			}
		}

		void Update()
		{
			if (Time.time < FlyAngryConfigurationStore.Instance.CurrentCampaignData.BonusResetTime)
			{
				ToyAnimator.SetBool("isLocked", true);
				_CanAnimate = false;

				var timeLeft = FlyAngryConfigurationStore.Instance.CurrentCampaignData.BonusResetTime - Time.time;
				var cooldownTotal = FlyAngryConfigurationStore.Instance.BonusCooldownMinutes * 60;
				var chargeTime = FlyAngryConfigurationStore.Instance.CurrentCampaignData.BonusResetTime - cooldownTotal;

				// The fill runs from 1 down to 0 over the cooldown. With a 5-minute cooldown,
				// cooldownTotal is 300 and chargeTime is BonusResetTime - 300, so the value is 1
				// at charge time, 0.5 after 150 s, and near 0 at reset.
				var pCutOff = 1 - (Time.time - chargeTime) / cooldownTotal;

				_Material.SetFloat("_Cutoff", pCutOff);

				// Minutes and Seconds are the components within the hour, so 125.4 s of time left
				// shows as 02:05.
				var t = System.TimeSpan.FromSeconds(timeLeft);
				CDText.text = string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);
				CDText.gameObject.SetActive(true);
			}
			else
			{
				ToyAnimator.SetBool("isLocked", false);
				_CanAnimate = true;

				CDText.gameObject.SetActive(false);
			}
		}

		protected void Play(AudioClip aClip)
		{
			if (aClip == null)
			{
				return;
			}

			if (_AudioSource == null)
			{
				_AudioSource = GetComponent<AudioSource>();
			}

			// A clip that is already playing is not interrupted; the new clip is simply skipped.
			if (_AudioSource.isPlaying)
			{
				return;
			}

			_AudioSource.clip = aClip;
			_AudioSource.Play();
		}

		public void Shake()
		{
			var pos = this.transform.position;
			// The start position is captured before the tween so OnComplete can put the toy back
			// exactly where it was.
			transform.DOShakePosition(1, new Vector3(10, 10, 0), 10, 90, false, true).OnComplete(() => { transform.position = pos; });
			OnBoardingText.text = FlyAngryConfigurationStore.Instance.GetLocalizationText(ABTranslationCode.ToyOnboardingCooldown.ToString());
			OnBoardingRoot.SetActive(true);
			Play(Wrong);
		}

		public void Activate()
		{
			var scale = this.transform.localScale;
			// The original scale is captured first so the return tween goes back to it rather than
			// to the enlarged size.
			transform.DOScale(transform.localScale * 1.2f, 0.25f).OnComplete(() => transform.DOScale(scale, 0.15f));
			ClosePopup();
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			TogglePopup();
		}

		public void TogglePopup()
		{
			if (!OnBoardingRoot.activeSelf)
			{
				if (_CanAnimate)
				{
					OnBoardingText.text = FlyAngryConfigurationStore.Instance.GetLocalizationText(ABTranslationCode.ToyOnboarding.ToString());
				}
				else
				{
					OnBoardingText.text = FlyAngryConfigurationStore.Instance.GetLocalizationText(ABTranslationCode.ToyOnboardingCooldown.ToString());
				}

				OnBoardingRoot.SetActive(true);
			}
			else if (!_TogglingOffPopup)
            {
				StartCoroutine(ToggleOffPopup());
            }

			Play(Click);
		}

		public void ClosePopup()
		{
			if (OnBoardingRoot.activeSelf)
			{
				StartCoroutine(ToggleOffPopup());
			}
		}

		System.Collections.IEnumerator ToggleOffPopup()
		{
			OnBoardingRoot.GetComponent<PopupAnimator>().AnimateClose();
			// The flag stays set for the 0.2 s wait, which matches the time given to the close
			// animation before the root is hidden.
			_TogglingOffPopup = true;
			yield return new WaitForSeconds(0.2f);
			_TogglingOffPopup = false;
			OnBoardingRoot.SetActive(false);
		}
	}
}
