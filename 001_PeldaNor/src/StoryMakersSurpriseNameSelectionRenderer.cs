/*
 * Shows a surprise image in an animated name-entry panel and reports the chosen name through a
 * callback. Show loads the image, sets the animator bool and rebinds the Next button. Each
 * end-edit runs the name through ProfanityChecker, clears rejected text and flashes an error for
 * four seconds, then shows Next only while text remains. Clicking Next passes the field's text to
 * the callback given to Show, so Show must be called first.
 */
using System;
using System.Collections;

using PeldaNor;

using UnityEngine;
using UnityEngine.UI;

public class StoryMakersSurpriseNameSelectionRenderer : MonoBehaviour
{
	public Animator Animator;

	public Image SurpriseImageRenderer;
	public Button NextButton;
	public InputField NameInputField;
	public ProfanityChecker ProfanityChecker;
	public GameObject ProfanityFailederroGameObject;

	public string BoolAnimatorParamString = "Shelf_ON";

	// Callback
	private Action<String> OnNameSelected;

	private void Awake()
	{
	}

	public void HideNow()
	{
		gameObject.SetActive(false);
	}

	public void Hide()
	{
		Animator.SetBool(BoolAnimatorParamString, false);
	}

	public void Show(string surpriseImageURL, Action<String> Callback)
	{
		ProfanityFailederroGameObject.SetActive(false);
		this.OnNameSelected = Callback;

		gameObject.SetActive(true);

		StoryMakersSurpriseImageLoader.Instance.LoadSpriteIntoImage(SurpriseImageRenderer, surpriseImageURL);

		Animator.SetBool(BoolAnimatorParamString, true);

		// Clearing the listeners first keeps repeated Show calls from stacking click handlers.
		NextButton.onClick.RemoveAllListeners();
		NextButton.onClick.AddListener(OnNexButtonClicked);

		UpdateNextButtonActiveState();
	}

	private void UpdateNextButtonActiveState()
	{
		NextButton.gameObject.SetActive(NameInputField.text.Length > 0);
	}

	public void OnTextInputEndEdit(string text)
	{
		ValidateNameInput();
		UpdateNextButtonActiveState();
	}

	private void ValidateNameInput()
	{
		if (!ProfanityChecker.IsPhraseValid(NameInputField.text))
		{
			NameInputField.text = null;
			StartCoroutine(ShowProfanityInfo());
		}
	}

	IEnumerator ShowProfanityInfo()
	{
		ProfanityFailederroGameObject.gameObject.SetActive(true);
		yield return new WaitForSeconds(4f);
		ProfanityFailederroGameObject.gameObject.SetActive(false);
	}

	private void OnNexButtonClicked()
	{
		OnNameSelected(NameInputField.text);
	}
}
