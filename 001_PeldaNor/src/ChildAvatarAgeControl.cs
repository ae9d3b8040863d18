/*
 * Turns a choice among six age-and-gender toggles into a gender code and a birthday in epoch form,
 * then notifies listeners. OnChange skips the switch-off call, checks the toggles in fixed order
 * and invokes OnSetEvent after storing both values.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ChildAvatarAgeControl : MonoBehaviour {
	public Toggle Male15;
	public Toggle Female15;
	public Toggle Male68;
	public Toggle Female68;
	public Toggle Male912;
	public Toggle Female912;

	public string Gender { get; private set; }
	public int Birthday { get; private set; }
	public UnityEvent OnSetEvent;

	void Start() {
		
	}
	
	public void OnChange(Toggle myToggle) {
		// Only continue if the toggle is ON
		if(!myToggle.isOn) return;

		// Default birthday
		var birthdayDate = System.DateTime.Now;

		// Select a Gender and Birthday
		if(Male15.isOn) { Gender = "M"; birthdayDate = System.DateTime.Now.AddYears(-2); }
		else if(Female15.isOn) { Gender = "F"; birthdayDate = System.DateTime.Now.AddYears(-2); }
		else if(Male68.isOn) { Gender = "M"; birthdayDate = System.DateTime.Now.AddYears(-7); }
		else if(Female68.isOn) { Gender = "F"; birthdayDate = System.DateTime.Now.AddYears(-7); }
		else if(Male912.isOn) { Gender = "M"; birthdayDate = System.DateTime.Now.AddYears(-10); }
		else if(Female912.isOn) { Gender = "F"; birthdayDate = System.DateTime.Now.AddYears(-10); }

		// Birthday is the current time moved back by the band's year offset (for example, 7 years
		// for either 68 toggle). With no toggle on, Gender keeps its previous value and the
		// birthday is now.
		Birthday = (int)PeldaNor.EpochConverter.FromDateTime(birthdayDate);

		// Call all attached events
		if(OnSetEvent != null) OnSetEvent.Invoke();
	}
}
