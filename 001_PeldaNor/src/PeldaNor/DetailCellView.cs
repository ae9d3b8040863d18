/*
 * Shows one detail page in the scroller: its title, its text, a quiz button and three
 * asynchronously loaded images. SetData resets the cell to placeholders and rebinds the quiz
 * button. It then starts LoadImages, which spaces out the background, thumbnail and country loads
 * by fixed-update steps. Cells are reused, so every SetData bumps m_LoadId. Each load callback
 * compares its captured id with the current one and drops a texture meant for earlier data.
 * ClearImages is the counterpart used when the cell leaves view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using UnityEngine.UI;
using DG.Tweening;
using Flux;

namespace PeldaNor
{
	public class DetailCellView : EnhancedScrollerCellView
	{
		public Text Title;
		public Text Description;
		public RawImage BackgroundImage;
		public RawImage ThumbImage;
		public RawImage CountryImage;
		public GameObject CountryHolder;
		public Button QuizButton;
		public Sprite CountryShadow;
		public Sprite Ring;
		public Sprite DefaultImage;
		public Animator BackFadeAnimator;

		private RectTransform m_BackImageRT;
		/// <summary>
		/// Appended to detailImage to name the blurred background variant, e.g. "moon" becomes
		/// "moon_BLUR".
		/// </summary>
		private static string BLUR_POSTFIX = "_BLUR";
		/// <summary>
		/// Generation token: it goes up on each SetData, and stale callbacks are ignored when their
		/// captured id differs.
		/// </summary>
		private int m_LoadId;
		private Coroutine m_LoadRoutine;

		/// <summary>
		/// Use this for initialization.
		/// </summary>
		private void Start()
		{
		}

		public void SetData(DetailInfo dInfo)
		{
			m_LoadId++;
			if (m_LoadRoutine != null)
			{
				// Stops the previous coroutine so it starts no further loads; loads already
				// running are filtered by the id check instead.
				StopCoroutine (m_LoadRoutine);
			}
			// Placeholders show until the new textures arrive, so old data never lingers on a
			// reused cell.
			ThumbImage.texture = DefaultImage.texture;
			BackgroundImage.texture = DefaultImage.texture;
			CountryImage.texture = DefaultImage.texture;	
			TextHelper.SetText (Title, dInfo.title);
			TextHelper.SetText (Description, dInfo.text);
			// Without clearing, a reused cell would stack listeners and open quizzes for earlier
			// data too.
			QuizButton.onClick.RemoveAllListeners ();
			QuizButton.onClick.AddListener (() => this.OpenQuiz (dInfo));
			BackFadeAnimator.SetTrigger ("trgStartFade");
			m_LoadRoutine = StartCoroutine (this.LoadImages (dInfo));
		}

		private IEnumerator LoadImages(DetailInfo dInfo)
		{
			// Captured once, before the first yield, so every callback below is tied to this
			// SetData call.
			int loadId = m_LoadId;
			yield return new WaitForFixedUpdate ();
			// The blurred background is requested first, and its parameterless callback starts the
			// full-resolution background load.
			ImageHelper.LoadImage (BackgroundImage.gameObject, dInfo.detailImage + BLUR_POSTFIX, null,
				(Texture2D texture) => { if (loadId == m_LoadId) SetTexture (texture); },
				() => 
				{
					// The cell may have been destroyed or reused while the first load ran.
					if (BackgroundImage == null || loadId != m_LoadId)
					{
						return;
					}
					ImageHelper.LoadImage (BackgroundImage.gameObject, dInfo.detailImage, null,
						(Texture2D texture) => { if (loadId == m_LoadId) SetTexture (texture); },
						() => 
						{
							return;
						});
				});

			// Five fixed-update waits between loads keep the three requests from starting in the
			// same step.
			for (int i = 0; i < 5; i++) 
			{
				yield return new WaitForFixedUpdate ();
			}
			ImageHelper.LoadImage (ThumbImage.gameObject, dInfo.circleImage, null,
				(Texture2D texture) =>
				{
					if (loadId != m_LoadId) return;
					ThumbImage.texture = texture;
					// The thumbnail and country holder are shown only after a matching texture
					// arrives; ClearImages hides them again.
					ThumbImage.gameObject.SetActive (true);
				}, () =>
				{
					return;
				});
			
			for (int i = 0; i < 5; i++) 
			{
				yield return new WaitForFixedUpdate ();
			}
			ImageHelper.LoadImage (CountryImage.gameObject, dInfo.locationImage, null,
				(Texture2D texture) =>
				{
					if (loadId != m_LoadId) return;
					CountryImage.texture = texture;
					CountryHolder.SetActive (true);
				}, () =>
				{
					return;
				});
		}

		private void OpenQuiz(DetailInfo dInfo)
		{
			FluxDispatcher.Instance.Dispatch (new FluxAction (FluxActionType.PLANET_OPEN_QUIZ, dInfo));
		}

		/// <summary>
		/// Restores the placeholder state so an off-screen cell holds no loaded textures or text.
		/// </summary>
		public void ClearImages()
		{
			ThumbImage.texture = DefaultImage.texture;
			BackgroundImage.texture = DefaultImage.texture;
			CountryImage.texture = DefaultImage.texture;
			ThumbImage.gameObject.SetActive (false);
			CountryHolder.SetActive (false);
			Title.text = string.Empty;
			Description.text = string.Empty;
		}

		private void SetTexture(Texture2D texture)
		{
			BackgroundImage.texture = texture;
			if (m_BackImageRT == null)
			{
				// The RectTransform is cached on first use.
				m_BackImageRT = this.BackgroundImage.GetComponent<RectTransform>();
			}
			// The UV rect is derived from the image's displayed rect and the texture.
			BackgroundImage.uvRect = TextureHelper.CalcUVRect (m_BackImageRT.rect, texture);
		}

	}
}
