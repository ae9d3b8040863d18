/*
 * A parental gate: Validate shows three randomly drawn numbers as localized words and waits until
 * the user types them as digits into three input fields. Filling a field moves the focus to the
 * next one, and filling the third checks all three. Any check clears the fields; a match sets
 * ValidationComplete and ends the coroutine, and a mismatch shakes the numbers and puts the focus
 * back on the first field for another try with the same numbers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace PeldaNor
{
	public class ParentalControl : MonoBehaviour 
	{
	   
		public bool ValidationComplete {get; private set;}
		public Text titleText;
		public Text confirmationText;
		public InputField randomNumber1InputField;
		public InputField randomNumber2InputField;
		public InputField randomNumber3InputField;
		public RectTransform numbersParent;
		public float wrongAnswerShakeDuration = 0.5f;
		public float wrongAnserShakeStrength = 2 ;
		private int randomNumber1 ;
		private int randomNumber2 ;
		private int randomNumber3 ;

		/// <summary>
		/// Callers yield on this coroutine; it resumes them once ValidationComplete becomes true.
		/// </summary>
		public IEnumerator Validate()
	    {
			ValidationComplete = false;
			TextHelper.SetText(titleText, UnitySingleton<MKLanguageManager>.Instance.GetTextValue( "PARENTAL_GATE_HEADER"));
			GenerateRandomNumbers();
			ShowRandomNumbers();
			// Input starts in the first field; the chain set up in Start carries the focus forward
			// from there.
			randomNumber1InputField.ActivateInputField();
			while (ValidationComplete == false)
	        {
				yield return null;
			}


			yield break;
		}

	    // Use this for initialization
	    void Start () 
		{
	        randomNumber1InputField.onValueChanged.AddListener((string value) => 
			{
	            // The empty check keeps the clearing in CheckIfInputIsValid from moving the focus
	            // or starting another check.
	            if(string.IsNullOrEmpty(value)) return;
	            randomNumber2InputField.ActivateInputField();	
	        });
	        randomNumber2InputField.onValueChanged.AddListener((string value) => 
			{
	            if(string.IsNullOrEmpty(value)) return;
	            randomNumber3InputField.ActivateInputField();});
	        randomNumber3InputField.onValueChanged.AddListener((string value) => 
			{
	            if(string.IsNullOrEmpty(value)) return;
	            CheckIfInputIsValid();
			});
		}
		
		private void CheckIfInputIsValid()
		{
			// Each field must equal its number exactly as text, so a leading zero or extra spaces
			// fail the match.
			if ( randomNumber1InputField.text.Equals(randomNumber1.ToString()) && 
				 randomNumber2InputField.text.Equals(randomNumber2.ToString()) &&  
				 randomNumber3InputField.text.Equals(randomNumber3.ToString()))
			{
				ValidationComplete = true;
			}

			// The fields are cleared whether the check passed or failed.
			randomNumber1InputField.text = "";
			randomNumber2InputField.text = "";
			randomNumber3InputField.text = "";

	        if (!ValidationComplete)
			{
				// The shake is horizontal only, with wrongAnserShakeStrength on the x axis.
				numbersParent.DOShakePosition(wrongAnswerShakeDuration, new Vector3(wrongAnserShakeStrength, 0,0));
				randomNumber1InputField.ActivateInputField();
			}
			else
	        {
				randomNumber1InputField.DeactivateInputField();
			}
		}
		

		/// <summary>
		/// UnityEngine.Random.Range with int arguments excludes the upper bound, so each number is
		/// 1 through 8.
		/// </summary>
		private void GenerateRandomNumbers()
	    {
			randomNumber1 = UnityEngine.Random.Range(1,9);
			randomNumber2 = UnityEngine.Random.Range(1,9);
			randomNumber3 = UnityEngine.Random.Range(1,9);
		}


		private void ShowRandomNumbers ()
	    {
			confirmationText.text = ConfirmationString();
		}

		string ConfirmationString()
	    {
			// The localized template is filled with the three number words, in order.
			return (string.Format(UnitySingleton<MKLanguageManager>.Instance.GetTextValue("PARENTAL_GATE_TEXT")  ,NumberString(randomNumber1),NumberString(randomNumber2),NumberString(randomNumber3)));
		}
		
		/// <summary>
		/// Maps a digit to its localized word; any number outside 1–9 gives an empty string.
		/// </summary>
		string NumberString(int number)
	    {
			string returnValue = ("");

			if ( number == 1)
	        {
				returnValue = UnitySingleton<MKLanguageManager>.Instance.GetTextValue("PARENTAL_GATE_NUMBER_ONE");;
			}
			else if (number == 2)
	        {
				returnValue = UnitySingleton<MKLanguageManager>.Instance.GetTextValue("PARENTAL_GATE_NUMBER_TWO");;
			}
			else if (number == 3)
	        {
				returnValue = UnitySingleton<MKLanguageManager>.Instance.GetTextValue("PARENTAL_GATE_NUMBER_THREE");;
			}
			else if (number == 4)
	        {
				returnValue = UnitySingleton<MKLanguageManager>.Instance.GetTextValue("PARENTAL_GATE_NUMBER_FOUR");;
			}
			else if (number == 5)
	        {
				returnValue = UnitySingleton<MKLanguageManager>.Instance.GetTextValue("PARENTAL_GATE_NUMBER_FIVE");;
			}
			else if (number == 6)
	        {
				returnValue = UnitySingleton<MKLanguageManager>.Instance.GetTextValue("PARENTAL_GATE_NUMBER_SIX");;
			}
			else if (number == 7)
	        {
				returnValue = UnitySingleton<MKLanguageManager>.Instance.GetTextValue("PARENTAL_GATE_NUMBER_SEVEN");;
			}
			else if (number == 8)
	        {
				returnValue = UnitySingleton<MKLanguageManager>.Instance.GetTextValue("PARENTAL_GATE_NUMBER_EIGHT");;
			}
			else if (number == 9)
	        {
				returnValue = UnitySingleton<MKLanguageManager>.Instance.GetTextValue("PARENTAL_GATE_NUMBER_NINE");;
			}
			
			return returnValue;
		}
	}
}
